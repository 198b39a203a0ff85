/*
 * Describes an outgoing command that disables one sensor by its ID, published at-least-once;
 * BigEndianConverter turns the unsigned ID into the payload bytes.
 */
using System.Text;
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;

// ReSharper disable CheckNamespace

namespace TelsaNo.Topics.Collect
{
    public class CollectSensorDisable : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => @"norlerio/collect/sensor/disable";
        /// <summary>
        /// Settable, and null unless assigned, unlike the prefix command, whose response topic is a
        /// fixed empty string.
        /// </summary>
        public string ResponseTopic { get; set; }
        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
        public uint SensorId { get; set; }

        public byte[] PayloadBytes()
        {
            return BigEndianConverter.GetBytes(SensorId);
        }
    }
}
