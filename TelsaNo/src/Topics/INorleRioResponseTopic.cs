/*
 * Contract for incoming responses: the object holds the received MQTT message, and
 * ParseMessagePayload decodes it.
 */
using MQTTnet;

namespace TelsaNo.Topics
{
    
    public interface INorleRioResponseTopic
    {
        MqttApplicationMessage Message { get; set; }

        void ParseMessagePayload();
    }
}
