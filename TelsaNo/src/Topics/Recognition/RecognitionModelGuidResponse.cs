/*
 * Asks for a recognition model's GUID by model number and decodes the reply into a model index and
 * a Guid. ParseMessagePayload must run before the reply's properties are read.
 */
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Linq;
using System.Text;

namespace TelsaNo.Topics.Recognition
{
    public class RecognitionModelGuidResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/recog/model/uuid/rsp";

        public Guid ModelGuid { get; private set; }
        public ushort ModelIndex { get; private set; }

        public RecognitionModelGuidResponse(MQTTnet.MqttApplicationMessage msg)
        {
            this.Message = msg;
        }

        public MQTTnet.MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            byte[] data = this.Message.Payload;
            ModelIndex = BigEndianConverter.ToUInt16(data, 0);
                // The reply holds a 2-byte model index followed by the GUID bytes. Guid(byte[])
                // needs exactly 16 bytes, so any payload other than 18 bytes makes it throw
                // ArgumentException.
                ModelGuid = new Guid(data.Skip(2).ToArray());

        }
    }




    public class RecognitionRequestModelGuid : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/recog/model/uuid/req";

        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public ushort ModelNumberRequested { get; set; }



        /// <summary>
        /// The payload is only the requested model number passed through BigEndianConverter.
        /// </summary>
        public byte[] PayloadBytes()
        {
            return Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.ModelNumberRequested);
        }
    }

}
