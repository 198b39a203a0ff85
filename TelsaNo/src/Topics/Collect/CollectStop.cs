/*
 * Describes the command that stops collection, published at-least-once on a fixed topic; it
 * implements only the base interface, so it has no payload bytes.
 */
using MQTTnet.Protocol;

// ReSharper disable CheckNamespace

namespace TelsaNo.Topics.Collect
{
    public class CollectStop : INorleRioOutputTopic
    {
        public string PublishTopic => @"norlerio/collect/stop";
        public string ResponseTopic { get; set; }
        public bool HasPayload => false;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }
}
