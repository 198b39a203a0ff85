// Stand-in for the MQTTnet 3.0 client API that TelsaNo calls; every real step is handed to the
// MQTTnet 5 client over TCP.
extern alias V5;

using System;
using System.Threading.Tasks;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Publishing;
using MQTTnet.Client.Receiving;

namespace MQTTnet.Client
{
    public interface IMqttClient
    {
        bool IsConnected { get; }

        IMqttClient UseConnectedHandler(Action<MqttClientConnectedEventArgs> handler);
        IMqttClient UseDisconnectedHandler(Action<MqttClientDisconnectedEventArgs> handler);
        IMqttClient UseApplicationMessageReceivedHandler(IMqttApplicationMessageReceivedHandler handler);

        Task<MqttClientAuthenticateResult> ConnectAsync(IMqttClientOptions options);
        Task SubscribeAsync(params TopicFilter[] topicFilters);
        Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage);
        Task DisconnectAsync();
    }

    class MqttClient : IMqttClient
    {
        private readonly V5::MQTTnet.IMqttClient client = new V5::MQTTnet.MqttClientFactory().CreateMqttClient();
        private Action<MqttClientConnectedEventArgs> connectedHandler;
        private Action<MqttClientDisconnectedEventArgs> disconnectedHandler;
        private IMqttApplicationMessageReceivedHandler receivedHandler;

        public MqttClient()
        {
            // The connected and disconnected handlers get empty arguments, unlike MQTTnet 3's,
            // which carry the connect result, or whether the client was connected and any
            // exception.
            client.ConnectedAsync += e => { connectedHandler?.Invoke(new MqttClientConnectedEventArgs()); return Task.CompletedTask; };
            client.DisconnectedAsync += e => { disconnectedHandler?.Invoke(new MqttClientDisconnectedEventArgs()); return Task.CompletedTask; };
            client.ApplicationMessageReceivedAsync += e => MqttApplicationMessageReceivedEventArgs.Hand(receivedHandler, e.ApplicationMessage);
        }

        public bool IsConnected => client.IsConnected;

        public IMqttClient UseConnectedHandler(Action<MqttClientConnectedEventArgs> handler) { connectedHandler = handler; return this; }

        public IMqttClient UseDisconnectedHandler(Action<MqttClientDisconnectedEventArgs> handler) { disconnectedHandler = handler; return this; }

        public IMqttClient UseApplicationMessageReceivedHandler(IMqttApplicationMessageReceivedHandler handler) { receivedHandler = handler; return this; }

        public async Task<MqttClientAuthenticateResult> ConnectAsync(IMqttClientOptions options)
        {
            var result = await client.ConnectAsync(((MqttClientOptions)options).Options);
            // The result code is cast by number, and only Success is named in this enum, so any
            // other code arrives as a bare number.
            return new MqttClientAuthenticateResult { ResultCode = (MqttClientConnectResultCode)result.ResultCode };
        }

        public async Task SubscribeAsync(params TopicFilter[] topicFilters)
        {
            var options = new V5::MQTTnet.MqttClientSubscribeOptionsBuilder();
            foreach (var topicFilter in topicFilters)
            {
                options.WithTopicFilter(topicFilter.Topic);
            }
            await client.SubscribeAsync(options.Build());
        }

        public async Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage)
        {
            var result = await client.PublishAsync(applicationMessage.ToV5());
            return new MqttClientPublishResult { ReasonCode = (MqttClientPublishReasonCode)result.ReasonCode };
        }

        public Task DisconnectAsync() => V5::MQTTnet.MqttClientExtensions.DisconnectAsync(client);
    }
}

namespace MQTTnet.Client.Options
{
    public interface IMqttClientOptions
    {
    }

    class MqttClientOptions : IMqttClientOptions
    {
        internal readonly V5::MQTTnet.MqttClientOptions Options;

        internal MqttClientOptions(V5::MQTTnet.MqttClientOptions options)
        {
            Options = options;
        }
    }

    public class MqttClientOptionsBuilder
    {
        private readonly V5::MQTTnet.MqttClientOptionsBuilder builder = new V5::MQTTnet.MqttClientOptionsBuilder();

        public MqttClientOptionsBuilder WithClientId(string clientId) { builder.WithClientId(clientId); return this; }

        public MqttClientOptionsBuilder WithTcpServer(string server, int? port) { builder.WithTcpServer(server, port); return this; }

        public MqttClientOptionsBuilder WithCleanSession(bool value) { builder.WithCleanSession(value); return this; }

        public IMqttClientOptions Build() => new MqttClientOptions(builder.Build());
    }
}

namespace MQTTnet.Client.Connecting
{
    public class MqttClientConnectedEventArgs
    {
    }

    public enum MqttClientConnectResultCode
    {
        Success = 0
    }

    public class MqttClientAuthenticateResult
    {
        public MqttClientConnectResultCode ResultCode { get; set; }
    }
}

namespace MQTTnet.Client.Disconnecting
{
    public class MqttClientDisconnectedEventArgs
    {
    }
}

namespace MQTTnet.Client.Publishing
{
    public enum MqttClientPublishReasonCode
    {
        Success = 0
    }

    public class MqttClientPublishResult
    {
        public MqttClientPublishReasonCode ReasonCode { get; set; }
    }
}
