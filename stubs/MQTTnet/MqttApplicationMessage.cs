// Stand-in for MQTTnet 3.0, which NuGet no longer serves: the v3 names and members that TelsaNo
// calls, as a thin layer whose broker and client hand every real step to MQTTnet 5.
extern alias V5;

using System.Buffers;
using MQTTnet.Client.Receiving;
using MQTTnet.Protocol;

namespace MQTTnet
{
    public class MqttFactory
    {
        public Server.IMqttServer CreateMqttServer() => new Server.MqttServer();

        public Client.IMqttClient CreateMqttClient() => new Client.MqttClient();
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public string ResponseTopic { get; set; }
        public byte[] Payload { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }

        /// <summary>
        /// Only topic, response topic, payload and QoS are carried across. MQTTnet 3's retain flag,
        /// content type, correlation data and user properties are not, so a message passed on is
        /// never retained.
        /// </summary>
        internal static MqttApplicationMessage FromV5(V5::MQTTnet.MqttApplicationMessage message)
        {
            return new MqttApplicationMessage
            {
                Topic = message.Topic,
                ResponseTopic = message.ResponseTopic,
                Payload = message.Payload.ToArray(),
                QualityOfServiceLevel = (MqttQualityOfServiceLevel)message.QualityOfServiceLevel
            };
        }

        internal V5::MQTTnet.MqttApplicationMessage ToV5()
        {
            return new V5::MQTTnet.MqttApplicationMessageBuilder()
                .WithTopic(Topic)
                .WithResponseTopic(ResponseTopic)
                .WithPayload(Payload)
                .WithQualityOfServiceLevel((V5::MQTTnet.Protocol.MqttQualityOfServiceLevel)QualityOfServiceLevel)
                .Build();
        }
    }

    public class MqttApplicationMessageBuilder
    {
        private readonly MqttApplicationMessage message = new MqttApplicationMessage();

        public MqttApplicationMessageBuilder WithTopic(string topic) { message.Topic = topic; return this; }

        public MqttApplicationMessageBuilder WithResponseTopic(string topic) { message.ResponseTopic = topic; return this; }

        public MqttApplicationMessageBuilder WithPayload(byte[] payload) { message.Payload = payload; return this; }

        public MqttApplicationMessageBuilder WithQualityOfServiceLevel(MqttQualityOfServiceLevel qos) { message.QualityOfServiceLevel = qos; return this; }

        /// <summary>
        /// Build hands out the builder's one message without checking the topic, so later With
        /// calls change messages already built. MQTTnet's builder makes a new message on each Build
        /// and rejects a missing topic.
        /// </summary>
        public MqttApplicationMessage Build() => message;
    }

    public class MqttApplicationMessageReceivedEventArgs
    {
        public MqttApplicationMessage ApplicationMessage { get; }

        public MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage)
        {
            ApplicationMessage = applicationMessage;
        }

        internal static System.Threading.Tasks.Task Hand(IMqttApplicationMessageReceivedHandler handler, V5::MQTTnet.MqttApplicationMessage message)
        {
            return handler?.HandleApplicationMessageReceivedAsync(new MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage.FromV5(message)))
                   ?? System.Threading.Tasks.Task.CompletedTask;
        }
    }

    public class TopicFilter
    {
        public string Topic { get; set; }
    }

    public class TopicFilterBuilder
    {
        private string topic;

        public TopicFilterBuilder WithTopic(string topic) { this.topic = topic; return this; }

        public TopicFilter Build() => new TopicFilter { Topic = topic };
    }
}

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }
}

namespace MQTTnet.Client.Receiving
{
    public interface IMqttApplicationMessageReceivedHandler
    {
        System.Threading.Tasks.Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs);
    }
}
