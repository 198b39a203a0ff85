/*
 * Reads and writes an MQTT-SN UNSUBACK, whose body is only a 16-bit message id; DecodedText gets
 * the id after a successful decode.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnUnsuback : MqttsnParsedMsg
    {
        public int MsgId;

        public MqttsnUnsuback(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Unsuback)
        {
            MsgId = 0;
            if (raw == null)
                return;
            this.Decode(raw);
        }
        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            this.MsgId = this.Rd16();
            this.DecodeEnd();
            if (!this.DecodeOk)
                return;
            this.DecodedText_AddMsgId(this.MsgId);
        }

        // optional: use this to create a unsuback packet from an empty one
        public void Encode()
        {
            // 4 = 2 header bytes + 2 for the message id.
            EncodeStart(4);
            Wr16(MsgId);
            EncodeEnd();
        }
    }
}
