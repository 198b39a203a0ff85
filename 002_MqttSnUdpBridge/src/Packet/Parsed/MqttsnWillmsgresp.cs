using System;

namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>
    /// Placeholder message type; constructing one always throws.
    /// </summary>
    internal class MqttsnWillmsgresp : MqttsnParsedMsg
    {
        public MqttsnWillmsgresp(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Willmsgresp)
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
