/*
 * Reads and writes an MQTT-SN WILLMSG, whose whole body is the will message. Decode replaces
 * WillMsg with what it reads and builds no DecodedText.
 */
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWillmsg : MqttsnParsedMsg
    {
        public MqttsnStringByteConverter WillMsg;

        public MqttsnWillmsg(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Willmsg)
        {
            this.WillMsg = new MqttsnStringByteConverter();
            if (raw == null)
                return;
            this.Decode(raw);
        }
        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            this.WillMsg = this.RdString(-1);
            this.DecodeEnd();
        }


        // optional: use this to create a willmsg packet from an empty one
        public void Encode()
        {
            int var_byte_length = WillMsg.Length;
            // 2 header bytes plus the message; for example, a 10-byte message gives 12.
            EncodeStart(2 + var_byte_length);
            WillMsg.Encode(this);
            EncodeEnd();
        }
    }
}
