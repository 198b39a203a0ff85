/*
 * Publishes a payload-free command on the result class stop topic at QoS AtLeastOnce, with
 * ResponseTopic set by the caller.
 */
namespace TelsaNo.Topics.Results
{
    public class ResultClassStop : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/result/class/stop";
        public string ResponseTopic { get; set; }
        public bool HasPayload => false;
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
        
    }
}
