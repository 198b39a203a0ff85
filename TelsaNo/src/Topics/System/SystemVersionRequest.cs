/*
 * Describes the payload-free version request published at QoS 1 on norlerio/sys/version/req.
 * SystemVersionResponse parses messages on the matching rsp topic.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.System
{
    /// <summary>
    /// publish norlerio/sys/version/req
    /// </summary>
    public class SystemVersionRequest : INorleRioOutputTopic
    {
        public string PublishTopic { get { return "norlerio/sys/version/req"; } }
        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return false; } }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }
        public SystemVersionRequest() { }
    }
}
