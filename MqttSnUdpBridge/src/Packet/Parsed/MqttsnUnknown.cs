using System;

namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>
    /// Placeholder for unrecognised message types; its body is taken whole, as by the generic
    /// decode.
    /// </summary>
    internal class MqttsnUnknown : MqttsnParsedMsg
    {
        public MqttsnUnknown(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Unknown)
        {
            if (raw != null)
                this.Decode(raw);
        }


        public void Encode()
        {
            throw new NotImplementedException();
        }
    }
}
