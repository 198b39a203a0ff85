/*
 * Sends the time to set on norlerio/sys/unixtime/set as a 4-byte big-endian count of seconds since
 * the Unix epoch. The default value comes from the local clock at construction.
 */
using MQTTnet.Protocol;
using TelsaNo.Utilities;
using System;

namespace TelsaNo.Topics.System
{
    public class SystemSetDateTime : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic { get { return "norlerio/sys/unixtime/set"; } }
        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return true; } }

        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }

        public byte[] PayloadBytes()
        {
            // The uint cast truncates fractional seconds, for example 90.7 s is sent as 90.
            return ArrayUtilities.BigEndianConverter.GetBytes((uint)TimeEpochToSet.TotalSeconds);
        }

        public TimeSpan TimeEpochToSet { get; set; }

        public SystemSetDateTime()
        {
            // DateTime.Now is local time, so the default counts seconds to local wall-clock time,
            // including the machine's offset from UTC.
            TimeEpochToSet = DateTime.Now.Subtract(new DateTime(1970, 1, 1));
        }
    }
}
