/*
 * Holds a ping response, which has no body: just the length and type.
 */
using MqttSnUdpBridge.Packet;

namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>Pingresp packet.</summary>
    sealed class MqttsnPingresp : MqttsnParsedMsg
    {
        public MqttsnPingresp(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Pingresp)
        {
            if (raw != null)
                this.Decode(raw);
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            // No fields are read, so any byte after the type leaves the cursor short of the buffer
            // end and DecodeEnd throws.
            this.DecodeEnd();
        }

        public void Encode()
        {
            this.EncodeStart(2);
            this.EncodeEnd();
        }
    }
}
