/*
 * Builds outbound live-sensor requests and decodes their inbound replies. Each request names a
 * fixed publish topic and QoS, and some also build a byte payload field by field. Each reply wraps
 * a received MqttApplicationMessage and fills its properties only when ParseMessagePayload is
 * called, so that call must come before any property is read. Multi-byte integers go through
 * BigEndianConverter in both directions, and list counts in outbound payloads are single bytes.
 */
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelsaNo.Topics.LiveSensors
{ 
    /// <summary>
    /// Payload layout: 4-byte sensor id, 1-byte sequence number, then raw sample bytes read in
    /// pairs. Example: a 9-byte payload gives the id, the sequence number and four sample bytes,
    /// which become two Int16 samples.
    /// </summary>
    public class LiveSensorDataIn : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/live/raw/data";
        
        public uint SensorId { get; set; }
        public Byte PacketSequenceNum { get; set; }
        public List<byte> SamplesAsBytes { get; private set; }
        public List<short> SamplesAsInt16 { get; private set; }

        public LiveSensorDataIn(MQTTnet.MqttApplicationMessage msg)
        {
            Message = msg;
            SamplesAsBytes = new List<byte>();
            SamplesAsInt16 = new List<short>();
            
      
        }

        public MQTTnet.MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            int index = 0;
            byte[] payload = this.Message.Payload;

            this.SensorId = BigEndianConverter.ToUInt32(payload, index);
            index += 4;
            this.PacketSequenceNum = payload[index++];
            // Sample bytes are appended to the existing list, so parsing the same object twice
            // doubles both sample lists.
            this.SamplesAsBytes.AddRange(payload.Skip(index));

            // With an odd number of sample bytes the pairing is skipped, so SamplesAsInt16 stays
            // empty while SamplesAsBytes keeps the raw bytes. Example: an 8-byte payload leaves
            // three sample bytes.
            if (this.SamplesAsBytes.Count % 2 != 0) return;

            var samples = this.SamplesAsBytes.ToArray();
            for(int i = 0; i < samples.Length; i+=2)
            {
                this.SamplesAsInt16.Add(SensorBitConverter.ToInt16(samples, i));
            }
                              
        }
    }

    /// <summary>
    /// Payload-free request whose ResponseTopic is left for the caller to set.
    /// </summary>
    public class LiveSensorListRequest : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/live/sensor/list/req";

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;

        /// <summary>
        /// AtLeastOnce is MQTT QoS 1, so the broker may deliver this request more than once.
        /// </summary>
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
    }

    public class LiveSensorListResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/live/sensor/list/rsp";

        public List<SensorCommonItems> SensorList { get; set; }

        public LiveSensorListResponse(MQTTnet.MqttApplicationMessage msg)
        {
            Message = msg;
            SensorList = new List<SensorCommonItems>();
        }

        /// <summary>
        /// This form has no Message, so ParseMessagePayload needs Message assigned before it is
        /// called.
        /// </summary>
        public LiveSensorListResponse()
        {

            SensorList = new List<SensorCommonItems>();
        }

        public bool Updated { get; set; }
        public MQTTnet.MqttApplicationMessage Message { get; set; }
        public void ParseMessagePayload()
        {
            // A null or empty payload means no sensors: the list is emptied and Updated is still
            // set.
            if (this.Message.Payload == null || Message.Payload.Length == 0)
            {
                this.SensorList.Clear();
                this.Updated = true;
                
            }
            else
            {
                byte[] data = this.Message.Payload;
                // The list holds this reply's sensors only.
                this.SensorList.Clear();

                // Each entry is 8 bytes, id then rate, because the body adds 4 and the loop header
                // adds another 4. Example: a 16-byte payload reads id at 0, rate at 4, id at 8 and
                // rate at 12, giving two entries.
                for (int i = 0; i < data.Length; i += 4)
                {
                    var id = BigEndianConverter.ToUInt32(data, i); i += 4;
                    var rate = BigEndianConverter.ToUInt32(data, i);
                    SensorList.Add(new SensorCommonItems() { SensorId = id, RateHz = rate });

                }

                this.Updated = true;

            }
        }
    }

    public class LiveSensorSetRateResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/live/set/rate/rsp";

        public LiveSensorSetRateResponse(MQTTnet.MqttApplicationMessage msg)
        {
            SensorSetRates = new List<SensorCommonItems>();
            this.Message = msg;

        }
        public List<SensorCommonItems> SensorSetRates { get; set; }

        public MQTTnet.MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {

        byte[] data = this.Message.Payload;

            // Uses the same 8-byte id/rate layout as the list response, but entries are appended
            // without clearing SensorSetRates first.
            for (int i = 0; i < data.Length; i += 4)
            {
                var id = BigEndianConverter.ToUInt32(data, i); i += 4;
                var rate = BigEndianConverter.ToUInt32(data, i);
                SensorSetRates.Add(new SensorCommonItems() { SensorId = id, RateHz = rate });

            }
        }
    }



    public class LiveSensorRequestData
    {
        public uint SensorId { get; set; }
        public byte MinimumSamplesPerPacket { get; set; }

        /// <summary>
        /// Returns the sensor id through BigEndianConverter followed by the one-byte
        /// MinimumSamplesPerPacket, forming one record of the start payload.
        /// </summary>
        public IEnumerable<byte> GetBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.SensorId));
            bytes.Add(this.MinimumSamplesPerPacket);


            return bytes;
        }
    }

    public class LiveSensorStart : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/live/start";

        public string ResponseTopic { get; }

        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public bool HasPayload => true;

        public List<LiveSensorRequestData> SensorRequestData { get; private set; }

        /// <summary>
        /// Payload is a one-byte count followed by each request record in list order. The byte cast
        /// keeps only the low 8 bits of Count.
        /// </summary>
        public byte[] PayloadBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.Add((byte)SensorRequestData.Count);

            foreach(LiveSensorRequestData requestData in SensorRequestData)
            {
                bytes.AddRange(requestData.GetBytes());
            }

            return bytes.ToArray();
        }

        public LiveSensorStart()
        {
            SensorRequestData = new List<LiveSensorRequestData>();
        }

    }


    public class LiveSensorStop : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/live/stop";

        public string ResponseTopic { get; }
        public bool HasPayload => false;

        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

    }

    public class LiveSensorSetRateRequest : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/live/set/rate/req";

        public string ResponseTopic { get; set; }
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public bool HasPayload => true;

        /// <summary>
        /// Payload is a one-byte count, then SensorId and SensorCountDown for each entry through
        /// BigEndianConverter. RateHz is not written.
        /// </summary>
        public byte[] PayloadBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.Add((byte)this.SensorRateList.Count);

            foreach (SensorCommonItems rate in this.SensorRateList)
            {
                bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(rate.SensorId));
                bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(rate.SensorCountDown));

            }

            return bytes.ToArray();
        }

        public List<SensorCommonItems> SensorRateList { get; set; }

        public LiveSensorSetRateRequest()
        {
            // An initial capacity of 255 equals the largest count the leading byte holds, but it
            // is only a capacity and not a limit.
            SensorRateList = new List<SensorCommonItems>(255);
        }
    }

}
