/*
 * Carries the encapsulated-message type on a parsed message with no fields of its own.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    ///3.18	ENCAPSULATED_MESSAGE
    /// <summary>Variable length.</summary>
    class MqttsnEncapsualtedMsg : MqttsnParsedMsg
    {

        public MqttsnEncapsualtedMsg(MqttsnRawPacket raw) : base(null, MqttsnMsgType.EncapsualtedMsg)
        {
        }
    }

}
