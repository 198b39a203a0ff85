namespace MqttSnUdpBridge.Packet
{
    using System;
    using System.Linq;

    /// <summary>
    /// Reassembles MQTT-SN frames from the bytes that one side of the bridge reads, and hands each
    /// whole frame to the other side through its sender.
    /// </summary>
    public class MqttsnBytes2Packet : MqttsnRawPacket
    {
        public delegate void Sender(GatewayUdpBridge parent, MqttsnRawPacket packet);

        private readonly Sender sender;
        private readonly GatewayUdpBridge parent;

        public MqttsnBytes2Packet(string from, string to, Sender sender, GatewayUdpBridge parent) : base(from, to)
        {
            this.sender = sender;
            this.parent = parent;
        }

        public int InitialTimeout => this.LongTimeout;

        public int CurrentTimeout => this.GetTimeout();

        /// <summary>
        /// Takes the bytes in, at most one frame's need at a time, and sends each frame that is
        /// complete. Returns the timeout for the next read, or -1 when a frame's length is bad; the
        /// held bytes are then dropped.
        /// </summary>
        public int ProcessBytes(byte[] bytes, int offset, int count)
        {
            while (count > 0)
            {
                int n = Math.Min(count, this.RxNeedCount);
                this.RxMoreBytes(bytes.Skip(offset).Take(n).ToArray());
                offset += n;
                count -= n;

                int need = this.RxNeedCount;
                if (need < 0)
                {
                    this.Clear();
                    return -1;
                }
                if (need == 0)
                {
                    this.SendFrame();
                }
            }

            return this.GetTimeout();
        }

        private void SendFrame()
        {
            if (this.parent.Config.DecodeMqttSN_Packets)
            {
                try
                {
                    this.LogInfo(((MqttsnParsedMsg)MqttsnPacketDecoder.DecodePacket(this)).Title);
                }
                catch (Exception e)
                {
                    this.HexDump(LogLevel.Error, "decode error: " + e.GetType().Name);
                }
            }

            this.sender(this.parent, this);
            this.Clear();
        }
    }
}
