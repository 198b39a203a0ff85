/*
 * Describes a payload-free request published at QoS 1 (at least once) on
 * norlerio/sys/compdatetime/req. SystemCompileTimeResponse parses messages on the matching rsp
 * topic.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.System
{
    public class SystemCompileTimeRequest : INorleRioOutputTopic
    {
        public string PublishTopic { get { return "norlerio/sys/compdatetime/req"; } }
        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return false; } }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }

        public SystemCompileTimeRequest()
        {

        }
    }
}
