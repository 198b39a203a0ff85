/*
 * Publishes a payload-free sensor done command on its fixed topic at QoS AtLeastOnce, with
 * ResponseTopic set by the caller.
 */
namespace TelsaNo.Topics.Sensor
{ 
    public class SensorDone : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/sensor/done";
        public string ResponseTopic { get; set; }
        public bool HasPayload => false;
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
    }
}
