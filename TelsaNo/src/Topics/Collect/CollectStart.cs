/*
 * Describes the command that starts a collection. The collection is identified by the GUID passed
 * to the constructor, and the command is published at-least-once with that GUID as the payload.
 */
using System;
using MQTTnet.Protocol;

// ReSharper disable CheckNamespace

namespace TelsaNo.Topics.Collect
{
    public class CollectStart : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => @"norlerio/collect/start";
        public string ResponseTopic { get; set; }
        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
        /// <summary>
        /// Guid.ToByteArray yields 16 bytes in which the first three GUID fields are little-endian,
        /// not in the order of the text form.
        /// </summary>
        public Guid CollectionId { get; set; }

        /// <inheritdoc />
        public byte[] PayloadBytes() { return CollectionId.ToByteArray(); }

        public CollectStart(Guid recordingGuid) { CollectionId = recordingGuid; }
    }
}
