/*
 * Defines the snapshot exchange: a list request with no payload, a list response that decodes into
 * buffer size, sensor id, sample rate and format text, and a data request that encodes a sensor id
 * and sample count. The response keeps its MQTT message from construction and decodes it only when
 * ParseMessagePayload is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelsaNo.Topics.Snapshot
{ 
    /// <summary>
    /// The request carries no payload, since HasPayload is false.
    /// </summary>
    public class SnapshotListRequest : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/snap/list/req";

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;

        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
    }


    /// <summary>
    /// The payload is BufferSize (4), SensorId (4) and SampleRate (4), big-endian, then the
    /// PythonStructFormat as ASCII to the end.
    /// </summary>
    public class SnapshotListResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/snap/list/rsp";

        public uint BufferSize { get; set; }
        public uint SensorId { get; set; }
        public uint SampleRate { get; set; }
        public string PythonStructFormat { get; set; }

        public MQTTnet.MqttApplicationMessage Message { get; set; }

        /// <summary>
        /// Each call overwrites all four properties from the current payload, so calling it again
        /// gives the same values.
        /// </summary>
        public void ParseMessagePayload()
        {
            byte[] data = this.Message.Payload;

            BufferSize = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(data, 0);
            SensorId = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(data, 4);
            SampleRate = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(data, 8);
            // Offset 12 skips the three 4-byte fields and the rest is text, so a payload of
            // exactly 12 bytes yields an empty string; Encoding.ASCII turns bytes above 127 into
            // '?'.
            PythonStructFormat = Encoding.ASCII.GetString(data, 12, data.Length - 12);
        }

        public SnapshotListResponse(MQTTnet.MqttApplicationMessage msg)
        {
            this.Message = msg;
        }

    }

    /// <summary>
    /// The payload is SensorId (4) then NumberOfSamples (4), both big-endian.
    /// </summary>
    public class SnapshotDataRequest : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/snap/data/req";

        public string ResponseTopic { get; set; }

        public bool HasPayload =>true;

        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
        public uint SensorId { get; set; }
        public uint NumberOfSamples { get; set; }

        public byte[] PayloadBytes()
        {
            List<byte> bytes = new List<byte>();

            // With SensorId 1 and NumberOfSamples 256 the payload is 00 00 00 01 00 00 01 00;
            // swapping these lines would send the count as the id.
            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.SensorId));
            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.NumberOfSamples));
            return bytes.ToArray();


        }
    }
}
