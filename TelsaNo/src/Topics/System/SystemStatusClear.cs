/*
 * Describes a payload-free command published at QoS 1 on norlerio/sys/status/clr. ResponseTopic
 * can be set, but PublishMessage does not read it.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.System
{

    /// <summary>
    /// publish norlerio/sys/status/clr
    /// </summary>
    public class SystemStatusClear : INorleRioOutputTopic
    {
        public string PublishTopic { get { return "norlerio/sys/status/clr"; } }
        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return false; } }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }
    }
}
