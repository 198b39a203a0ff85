/*
 * Builds the payload that adds a sensor: its id and rate through BigEndianConverter, then any
 * configuration bytes appended unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static TelsaNo.Utilities.ArrayUtilities;

namespace TelsaNo.Topics.Sensor
{
    public class SensorAdd : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/sensor/add";
        public string ResponseTopic { get; set; }
        public bool HasPayload => true;
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public SensorCommonItems SensorCommon { get; set; }

        /// <summary>
        /// SensorCommon must be set before this is called. When SensorConfigurationBytes is null,
        /// nothing is written after the rate.
        /// </summary>
        public byte[] PayloadBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(BigEndianConverter.GetBytes(this.SensorCommon.SensorId));
            bytes.AddRange(BigEndianConverter.GetBytes(this.SensorCommon.RateHz));

            if(this.SensorCommon.SensorConfigurationBytes != null)
            {
                bytes.AddRange(SensorCommon.SensorConfigurationBytes);
            }
            return bytes.ToArray();
        }
    }
}
