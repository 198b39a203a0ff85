using System;

namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>
    /// Placeholder for unrecognised message types; constructing one always throws, so callers must
    /// not create it.
    /// </summary>
    internal class MqttsnUnknown : MqttsnParsedMsg
    {
        public MqttsnUnknown(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Unknown)
        {
            throw new NotImplementedException("not done yet");
        }


        public override void Decode(MqttsnRawPacket pkt)
        {
            throw new NotImplementedException();
        }


        public void Encode()
        {
            throw new NotImplementedException();
        }
    }
}
