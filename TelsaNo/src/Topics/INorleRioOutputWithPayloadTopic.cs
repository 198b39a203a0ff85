/*
 * Contract for outgoing commands. Each command names its publish topic, response topic, payload
 * flag and QoS, and commands with a payload also supply its bytes.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics
{
    public interface INorleRioOutputTopic
    {
        string                 PublishTopic  { get; }
        string                 ResponseTopic { get; }
        bool                   HasPayload    { get; }
        MqttQualityOfServiceLevel QoS          { get; }
    }

    public interface INorleRioOutputWithPayloadTopic : INorleRioOutputTopic
    {
        byte[] PayloadBytes();
    }
}
