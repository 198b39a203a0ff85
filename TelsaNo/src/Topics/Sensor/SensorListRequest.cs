/*
 * Publishes a payload-free sensor list request on its fixed topic at QoS AtLeastOnce, with
 * ResponseTopic set by the caller.
 */
namespace TelsaNo.Topics.Sensor
{ 
    public class SensorListRequest : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/sensor/list/req";
        public string ResponseTopic { get; set; }
        public bool HasPayload => false;
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

       
       
    }
}
