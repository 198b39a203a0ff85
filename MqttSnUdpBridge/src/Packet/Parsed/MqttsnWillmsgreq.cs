namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>
    /// WILLMSGREQ has no body, so decoding only checks the framing.
    /// </summary>
    sealed internal class MqttsnWillmsgreq : MqttsnParsedMsg
    {
        public MqttsnWillmsgreq(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Willmsgreq)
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

        // optional: use this to create a willmsgreq packet from an empty one
        public void Encode()
        {
            // Header only, 2 bytes.
            EncodeStart(2);
            EncodeEnd();
        }
    }
}
