/*
 * Reads and writes an MQTT-SN WILLTOPIC: a flags byte followed by the will topic, which fills the
 * rest of the message. A successful decode appends the flags and the topic to DecodedText.
 */
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWilltopic : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;
        public MqttsnStringByteConverter WillTopic;


        public MqttsnWilltopic(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Willtopic)
        {
            this.Flags = new MqttsnFlags();
            this.WillTopic = new MqttsnStringByteConverter();
            if (raw == null)
                return;
            this.Decode(raw);
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            this.Flags.ByteValue = this.Rd8();
            this.WillTopic = this.RdString(-1);
            this.DecodeEnd();
            if (!this.DecodeOk)
                return;
            // += appends after any text DecodedText already held.
            this.DecodedText += this.Flags.ToString();
            this.DecodedText = this.DecodedText + " topic: " + this.WillTopic.AsStringSafe;
        }

        // optional: use this to create a willtopic packet from an empty one
        public void Encode()
        {
            // For example, a 6-byte topic makes a 9-byte message.
            int var_byte_length = WillTopic.Length;

            // 2 header + 1 flags, plus the name length.
            EncodeStart(3 + var_byte_length);

            // Flags go first, in the order Decode reads them.
            Flags.Encode(this);
            WillTopic.Encode(this);

            EncodeEnd();
        }
    }
}
