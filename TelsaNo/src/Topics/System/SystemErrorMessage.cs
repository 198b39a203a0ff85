/*
 * Decodes the error report on norlerio/sys/error. The payload holds three big-endian UInt16 ids at
 * offsets 0, 2 and 4, a sticky error byte at 6 and a big-endian UInt32 extended code at 7 to 10,
 * so 11 bytes are needed in all.
 */
using System;

using MQTTnet;
using TelsaNo.Utilities;


namespace TelsaNo.Topics.System
{
    public class SystemErrorMessage : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sys/error";
        public UInt16 MessageId { get; set; }
        public UInt16 DynamicTopicId { get; set; }
        public UInt16 FixedTopicId { get; set; }
        public byte StickyErrorCode { get; set; }
        public UInt32 ExtendedErrorCode { get; set; }

        public MqttApplicationMessage Message { get; set; }
        public void ParseMessagePayload()
        {
            byte[] msg = Message.Payload;

            // Fields are read in order, so when a read throws ArgumentOutOfRangeException the
            // fields read before it keep their new values and the rest keep their defaults. Only
            // that exception type is caught.
            try
            {
                MessageId = ArrayUtilities.BigEndianConverter.ToUInt16(msg, 0);
                DynamicTopicId = ArrayUtilities.BigEndianConverter.ToUInt16(msg, 2);
                FixedTopicId = ArrayUtilities.BigEndianConverter.ToUInt16(msg, 4);
                StickyErrorCode = msg[6];
                ExtendedErrorCode = ArrayUtilities.BigEndianConverter.ToUInt32(msg, 7);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        public SystemErrorMessage(MqttApplicationMessage msg)
        {
            Message = msg;
        }

    }
}
