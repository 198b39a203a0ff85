/*
 * Decode reads the single return code byte and builds no DecodedText. Encode writes it back from
 * ReturnCode, which stays 0 until a decode or an assignment.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>
    /// Decoded form of an MQTT-SN WILLMSGRESP, carrying a single return code byte.
    /// </summary>
    internal class MqttsnWillmsgresp : MqttsnParsedMsg
    {
        public int ReturnCode;

        public MqttsnWillmsgresp(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Willmsgresp)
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


        public void Encode()
        {
            // 3 = 2 header bytes + 1 return code.
            EncodeStart(3);
            Wr8(ReturnCode);
            EncodeEnd();
        }
    }
}
