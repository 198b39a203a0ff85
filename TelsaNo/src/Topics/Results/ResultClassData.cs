/*
 * Decodes a classification result message into its fields once ParseMessagePayload is called on
 * the wrapped message, with feature data present only for one result type.
 */
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelsaNo.Topics.Results
{ 
    public class ResultClassData : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/result/class/data";
        

        public ulong TimeStamp { get; set; }
        public ushort ModelNum { get; set; }
        public byte FeatureVectorCount { get; set; }
        public List<byte> FeatureVector { get; set; }
        public ResultDataType DataType { get; set; }
        public UInt16 Classification { get; set; }


        public ResultClassData(MQTTnet.MqttApplicationMessage msg)
        {
            this.Message = msg;
        }

        public MQTTnet.MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            byte[] payload = this.Message.Payload;

            Int32 index = 0;

            // The fixed header is 14 bytes read in order: 2-byte data type, 8-byte timestamp,
            // 2-byte model number and 2-byte classification, with index moved past each field.
            DataType = (ResultDataType)BigEndianConverter.ToUInt16(payload, index); index += 2;
            TimeStamp = BigEndianConverter.ToUInt64(payload, index); index += 8;
            ModelNum = BigEndianConverter.ToUInt16(payload, index); index += 2;
            Classification = BigEndianConverter.ToUInt16(payload, index); index += 2;

            // Only ResultsWithFeatures payloads carry a count byte at offset 14 and feature bytes
            // from offset 15 on. For other types FeatureVector stays null. FeatureVector takes
            // every remaining byte rather than FeatureVectorCount of them.
            if(DataType == ResultDataType.ResultsWithFeatures)
            {
                FeatureVectorCount = payload[index++];
                FeatureVector = new List<byte>();
                FeatureVector.AddRange(payload.Skip(index));
                
            }
        }
    }
}
