/*
 * Builds the reboot command for norlerio/sys/reboot. The payload is the application name as ASCII,
 * for example "Boot" gives 4 bytes, or a single zero byte when the name is null or empty.
 */
using MQTTnet.Protocol;
using System.Text;

namespace TelsaNo.Topics.System
{
    public class SystemSendReboot : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic { get { return "norlerio/sys/reboot"; } }
        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return true; } }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }
        public byte[] PayloadBytes()
        {
            return string.IsNullOrEmpty(RebootAppName) ? new byte[1] : Encoding.ASCII.GetBytes(RebootAppName);
        }
        public string RebootAppName { get; set; }

        /// <summary>
        /// A null or empty name is accepted here; PayloadBytes replaces it with the one zero byte.
        /// </summary>
        public SystemSendReboot(string rebootApp)
        {
            RebootAppName = rebootApp;
        }
    }
}
