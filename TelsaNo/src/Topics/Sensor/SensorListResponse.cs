/*
 * Decodes a reply that lists sensor ids, each read as a consecutive 4-byte value once
 * ParseMessagePayload runs.
 */
using static TelsaNo.Utilities.ArrayUtilities;
using System.Collections.Generic;

namespace TelsaNo.Topics.Sensor
{ 
    public class SensorListResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sensor/list/rsp";

        public List<uint> SensorIdList { get; set; } = new List<uint>();

        public MQTTnet.MqttApplicationMessage Message { get; set; }

        /// <summary>
        /// Example: a 12-byte payload yields three ids from offsets 0, 4 and 8. Ids are appended,
        /// so a second parse repeats them.
        /// </summary>
        public void ParseMessagePayload()
        {
            byte[] data = this.Message.Payload;

            for(int i = 0; i < data.Length; i += 4)
            {
                this.SensorIdList.Add(BigEndianConverter.ToUInt32(data, i));
            }
        }

        public SensorListResponse(MQTTnet.MqttApplicationMessage msg)
        {
            this.Message = msg;
        }
    }

}
