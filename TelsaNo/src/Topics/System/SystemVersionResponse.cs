/*
 * Holds a received version message. After parsing, it exposes the whole payload decoded as ASCII
 * and sets Updated to true.
 */
using System.Text;

using MQTTnet;

namespace TelsaNo.Topics.System
{
    public class SystemVersionResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sys/version/rsp";

        public string SystemVersionString { get; private set; }
        public bool Updated { get; set; }
        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            this.SystemVersionString = Encoding.ASCII.GetString(Message.Payload);
            this.Updated = true;
        }

        /// <summary>
        /// Leaves SystemVersionString null and Updated false until parsing. The parameterless
        /// constructor sets no message, so its version string stays empty.
        /// </summary>
        public SystemVersionResponse(MqttApplicationMessage msg)
        {
            this.Message = msg;
        }

        public SystemVersionResponse()
        {
            Updated = false;
            SystemVersionString = string.Empty;
        }
    }
}
