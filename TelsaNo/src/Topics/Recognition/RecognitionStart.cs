/*
 * Publishes a payload-free recognition start command on its fixed topic at QoS AtLeastOnce, with
 * ResponseTopic left to the caller.
 */
namespace TelsaNo.Topics.Recognition
{ 
    public class RecognitionStart : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/recog/start";

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;

        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
    }


}
