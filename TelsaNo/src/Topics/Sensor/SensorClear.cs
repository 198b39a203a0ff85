/*
 * Publishes a payload-free sensor clear command on its fixed topic at QoS AtLeastOnce, with
 * ResponseTopic set by the caller.
 */
namespace TelsaNo.Topics.Sensor
{ 
    public class SensorClear : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/sensor/clr";
        public string ResponseTopic { get; set; }
        public bool HasPayload => false;
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
    }
}
