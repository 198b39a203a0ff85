/*
 * Numeric codes for MQTT-SN topic id types and message types.
 */
namespace MqttSnUdpBridge.Packet
{
    internal enum MqttsnFlagTopicIdType
    {
        Normal=0,
        Predefined,
        Short,
        Reserved=3
    };

    public enum MqttsnMsgType
    {
        /// <summary>
        /// Members without an initializer count up by one, so Reserved11 is 17 (0x11) and
        /// Willmsgresp is 29; Unknown, at 999, lies outside any one-byte value.
        /// </summary>
        Advertise=0,
        Searchgw,
        Gwinfo,
        Reserved3,
        Connect,
        Connack,
        Willtopicreq,
        Willtopic,
        Willmsgreq,
        Willmsg,
        Register,
        Regack,
        Publish,
        Puback,
        Pubcomp,
        Pubrec,
        Pubrel,
        Reserved11,
        Subscribe,
        Suback,
        Unsubscribe,
        Unsuback,
        Pingreq,
        Pingresp,
        Disconnect,
        Reserved19,
        Willtopicupd,
        Willtopicresp,
        Willmsgupd,
        Willmsgresp,
        EncapsualtedMsg=0xFE,
        Unknown=999
    }
}
