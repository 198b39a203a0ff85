namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>
    /// WILLTOPICREQ has no body, so decoding only checks the framing.
    /// </summary>
    sealed internal class MqttsnWilltopicreq : MqttsnParsedMsg
    {
        public MqttsnWilltopicreq(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Willtopicreq)
        {
            if (raw == null)
                return;
            this.Decode(raw);
        }
        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            this.DecodeEnd();
        }


        // optional: use this to create a willtopicreq packet from an empty one

        public void Encode()
        {
            // Header only, 2 bytes.
            EncodeStart(2);
            EncodeEnd();
        }

    }
}
