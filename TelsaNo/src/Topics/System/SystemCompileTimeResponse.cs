/*
 * Wraps a received compile-time message. After parsing, it exposes the whole payload decoded as an
 * ASCII string and sets Updated to true.
 */
using System.Text;

using MQTTnet;

namespace TelsaNo.Topics.System
{
    public class SystemCompileTimeResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sys/compdatetime/rsp";
        public string SystemCompileTimeString { get; private set; }

        public bool Updated { get; set; }
        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            this.SystemCompileTimeString = Encoding.ASCII.GetString(Message.Payload);
            this.Updated = true;
        }

        /// <summary>
        /// Leaves SystemCompileTimeString null until ParseMessagePayload runs. The parameterless
        /// constructor starts the string empty but sets no Message, so only call
        /// ParseMessagePayload on an instance built with a message.
        /// </summary>
        public SystemCompileTimeResponse(MqttApplicationMessage msg)
        {
            Message = msg;
            Updated = false;
        }

        public SystemCompileTimeResponse()
        {
            SystemCompileTimeString = string.Empty;
            Updated = false;
        }

    }

}
