namespace MqttSnUdpBridge.Utilities
{
    using System.Linq;
    using System.Text;
    using Packet;

    /// <summary>
    /// A string field of a message: printable text, or the raw bytes when they are not printable.
    /// </summary>
    public class MqttsnStringByteConverter
    {
        private readonly byte[] bytes;
        private readonly string text;

        public MqttsnStringByteConverter() : this(string.Empty)
        {
        }

        public MqttsnStringByteConverter(string text)
        {
            this.text = text;
            this.bytes = Encoding.ASCII.GetBytes(text);
        }

        public MqttsnStringByteConverter(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public int Length => this.bytes.Length;

        /// <summary>
        /// The text, or the bytes in hex when they are not printable.
        /// </summary>
        public string AsStringSafe => this.text ?? string.Join(" ", this.bytes.Select(b => b.ToString("x2")));

        public void Encode(MqttsnRawPacket packet)
        {
            packet.WrBytes(this.bytes, 0, this.bytes.Length);
        }
    }
}
