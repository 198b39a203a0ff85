/*
 * Reads and writes an MQTT-SN WILLTOPICRESP, a single return code byte. Decode builds no
 * DecodedText, and ReturnCode stays 0 until it is set.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWilltopicresp : MqttsnParsedMsg
    {
        public int ReturnCode;


        public MqttsnWilltopicresp(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Willtopicresp)
        {
            this.ReturnCode = 0;
            if (raw == null)
                return;
            this.Decode(raw);
        }


        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            this.ReturnCode = this.Rd8();
            this.DecodeEnd();
        }

        // optional: use this to create a willtopicresp packet from an empty one
        public void Encode()
        {
            // 3 = 2 header bytes + 1 return code.
            EncodeStart(3);
            Wr8(ReturnCode);
            EncodeEnd();
        }
    }
}
