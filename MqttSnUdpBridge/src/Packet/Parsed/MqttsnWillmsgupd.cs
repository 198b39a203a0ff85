/*
 * Reads and writes an MQTT-SN WILLMSGUPD, laid out like WILLMSG: the body is only the will message
 * string, and no DecodedText is built.
 */
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWillmsgupd : MqttsnParsedMsg
    {
        public MqttsnStringByteConverter WillMsg;

        public MqttsnWillmsgupd(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Willmsgupd)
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


        // optional: use this to create a willmsgupd packet from an empty one
        public void Encode()
        {
            // 2 header bytes plus the message; for example, a 5-byte message gives 7.
            EncodeStart(2 + WillMsg.Length);
            WillMsg.Encode(this);
            EncodeEnd();
        }
    }
}
