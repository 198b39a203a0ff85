/*
 * Describes a payload-free QoS 1 request for the device's class and specific UUIDs. ResponseTopic
 * is fixed to an empty string and cannot be set, unlike the other request classes.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.System
{
    /// <summary>
    /// publish norlerio/sys/device/uuids/req
    /// </summary>
    public class SystemDeviceUuidRequest : INorleRioOutputTopic
    {
        public string PublishTopic { get { return "norlerio/sys/device/uuids/req"; } }
        public string ResponseTopic { get { return ""; } }
        public bool HasPayload { get { return false; } }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }
    }
}
