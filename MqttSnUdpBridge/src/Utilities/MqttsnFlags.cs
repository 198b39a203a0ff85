namespace MqttSnUdpBridge.Utilities
{
    using Packet;

    /// <summary>
    /// The flags byte: DUP (bit 7), QoS (bits 6-5), retain (bit 4), will (bit 3), clean session
    /// (bit 2) and the topic id type (bits 1-0).
    /// </summary>
    public class MqttsnFlags
    {
        public int ByteValue;

        internal MqttsnFlagTopicIdType TopicIdType => (MqttsnFlagTopicIdType)(this.ByteValue & 0x03);

        public override string ToString()
        {
            return "flags(" +
                   ((this.ByteValue & 0x80) != 0 ? "dup " : "") +
                   "qos" + ((this.ByteValue >> 5) & 0x03) +
                   ((this.ByteValue & 0x10) != 0 ? " retain" : "") +
                   ((this.ByteValue & 0x08) != 0 ? " will" : "") +
                   ((this.ByteValue & 0x04) != 0 ? " clean" : "") +
                   " " + this.TopicIdType + ")";
        }

        public void Encode(MqttsnRawPacket packet)
        {
            packet.Wr8(this.ByteValue);
        }
    }
}
