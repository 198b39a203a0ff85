/*
 * Declares two payload-free QoS 1 commands, a status request and a stop-all command. Each has the
 * same shape as the other INorleRioOutputTopic classes, so PublishMessage sends them without a
 * payload cast.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.System
{
    /// <summary>
    /// publish norlerio/sys/status/req
    /// </summary>
    public class SystemStatusRequest : INorleRioOutputTopic
    {
        /// <summary>
        /// SystemStatusResponse parses messages on the matching norlerio/sys/status/rsp topic.
        /// </summary>
        public string PublishTopic { get { return "norlerio/sys/status/req"; } }
        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return false; } }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }

        public SystemStatusRequest() { }
    }

    /// <summary>
    /// publish norlerio/sys/all/stop
    /// </summary>
    public class SystemAllStop : INorleRioOutputTopic
    {
        /// <summary>
        /// Same shape as the status request; only the topic differs.
        /// </summary>
        public string PublishTopic { get { return "norlerio/sys/all/stop"; } }
        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return false; } }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }

        public SystemAllStop() { }
    }
}
