/*
 * Builds the outgoing message that starts result delivery, fixing the result type when constructed
 * and encoding it only when the payload is requested.
 */
using System;
using System.Text;

namespace TelsaNo.Topics.Results
{ 
    /// <summary>
    /// The payload is the result type as a 2-byte big-endian value.
    /// </summary>
    public class ResultClassStart : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/result/class/start";
        public string ResponseTopic { get; set; }
        public bool HasPayload => true;
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public ResultDataType ResultType { get; set; }

        public byte[] PayloadBytes()
        {
            // The cast to UInt16 fixes the width at 2 bytes, matching how ResultClassData reads
            // DataType back with ToUInt16.
            return Utilities.ArrayUtilities.BigEndianConverter.GetBytes((UInt16)this.ResultType);
        }

        public ResultClassStart(ResultDataType resultType)
        {
            this.ResultType = resultType;
        }
    }
}
