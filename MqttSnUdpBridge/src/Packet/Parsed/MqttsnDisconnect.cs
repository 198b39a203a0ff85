/*
 * Holds a disconnect message whose 2-byte duration may be absent, and records whether it was
 * present so Encode writes the same shape back.
 */
using MqttSnUdpBridge.Packet;

namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>Represent this message. optional timeout.
    /// </summary>
    class MqttsnDisconnect : MqttsnParsedMsg
    {
        public int Duration;
        public bool DurationPresent;

        public MqttsnDisconnect(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Disconnect)
        {
            this.Duration = 0;
            this.DurationPresent = false;
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            int remaining = this.RdGetRemainingLength();
            // The body must be empty or exactly one 16-bit duration; any other count, such as 1 or
            // 3 bytes, sets DecodeFail so DecodeEnd throws.
            switch (remaining)
            {
                case 0:        
                    this.DurationPresent = false;
                    break;
                case 2:     // not 1, 1 = illegal!
                    this.DurationPresent = true;
                    this.Duration = this.Rd16();
                    break;
                default:
                    this.DecodeFail = true;
                    break;
            }
            this.DecodeEnd(); // throws if fail
        }               // decode

        public void Encode()
        {
            // Length byte + type, plus 2 when the duration is sent, so the message is either 2 or
            // 4 bytes.
            this.EncodeStart(2 + 
                (DurationPresent ? 2 : 0));
            if (DurationPresent)
            {
                this.Wr16(this.Duration);
            }
            this.EncodeEnd();
        }
    }
}
