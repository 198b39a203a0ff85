/*
 * Describes an outgoing command that sets a file-name prefix. It is published at-least-once on a
 * fixed topic, has an empty response topic, and carries the prefix as ASCII bytes.
 */
using System.Text;
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;

// ReSharper disable CheckNamespace

namespace TelsaNo.Topics.Collect
{
    public class CollectPrefixSet : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => @"norlerio/collect/prefix/set";
        public string ResponseTopic => string.Empty;
        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
        public string FileNamePrefix { get; set; }

        /// <summary>
        /// Encoding.ASCII turns characters outside ASCII into '?' bytes, and a null prefix throws.
        /// </summary>
        public byte[] PayloadBytes() { return Encoding.ASCII.GetBytes(FileNamePrefix); }
    }
}
