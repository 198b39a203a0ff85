/*
 * Holds a gateway search message whose body is a single radius byte, decoded from a raw packet or
 * encoded as a 3-byte message.
 */
using MqttSnUdpBridge;
using MqttSnUdpBridge.Packet;
using MqttSnUdpBridge.Packet.Parsed;

namespace MqttSnUdpBridge.Packet.Parsed
{
    /* ---------------------------------------------------------------- */
    /* BODY */

    sealed class MqttsnSearchGateway : MqttsnParsedMsg
    {
        /// <summary>Search radius.
        /// </summary>
        public int Radius;

        public MqttsnSearchGateway(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Searchgw)
        {
            this.Radius = 0;
            if (raw != null)
            {
                this.Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            this.Radius = this.Rd8();
            // Exactly one body byte is accepted. An empty body makes Rd8 throw MqttsnRdError, and
            // extra bytes make DecodeEnd throw MqttsnDecodeError.
            this.DecodeEnd(); // throws if fail
            // decode text specific
            if (this.DecodeOk)
            {
                this.DecodedText += "radius: " + this.Radius;
            }
        }               // decode

        public void Encode()
        {
            // 3 = length + type + radius. Wr8 keeps only the low 8 bits, so a radius of 300 is
            // sent as 44.
            this.EncodeStart(3);
            this.Wr8(this.Radius);
            this.EncodeEnd();
        }
    }       // MqttsnSearchGateway
}
