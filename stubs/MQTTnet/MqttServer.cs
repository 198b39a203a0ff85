// Stand-in for the MQTTnet 3.0 broker API that TelsaNo calls; every real step is handed to the
// MQTTnet 5 broker (MQTTnet.Server), a real TCP broker.
extern alias V5;

using System;
using System.Threading.Tasks;
using MQTTnet.Client.Publishing;
using MQTTnet.Client.Receiving;

namespace MQTTnet.Server
{
    public interface IMqttServerOptions
    {
    }

    public interface IMqttServer
    {
        IMqttServerClientConnectedHandler ClientConnectedHandler { get; set; }
        IMqttServerClientDisconnectedHandler ClientDisconnectedHandler { get; set; }
        IMqttServerClientSubscribedTopicHandler ClientSubscribedTopicHandler { get; set; }
        IMqttServerClientUnsubscribedTopicHandler ClientUnsubscribedTopicHandler { get; set; }
        IMqttServerStartedHandler StartedHandler { get; set; }
        IMqttServerStoppedHandler StoppedHandler { get; set; }
        IMqttApplicationMessageReceivedHandler ApplicationMessageReceivedHandler { get; set; }

        Task StartAsync(IMqttServerOptions options);
        Task StopAsync();
        Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage);
    }

    public interface IMqttServerClientConnectedHandler
    {
        Task HandleClientConnectedAsync(MqttServerClientConnectedEventArgs eventArgs);
    }

    public interface IMqttServerClientDisconnectedHandler
    {
        Task HandleClientDisconnectedAsync(MqttServerClientDisconnectedEventArgs eventArgs);
    }

    public interface IMqttServerClientSubscribedTopicHandler
    {
        Task HandleClientSubscribedTopicAsync(MqttServerClientSubscribedTopicEventArgs eventArgs);
    }

    public interface IMqttServerClientUnsubscribedTopicHandler
    {
        Task HandleClientUnsubscribedTopicAsync(MqttServerClientUnsubscribedTopicEventArgs eventArgs);
    }

    public interface IMqttServerStartedHandler
    {
        Task HandleServerStartedAsync(EventArgs eventArgs);
    }

    public interface IMqttServerStoppedHandler
    {
        Task HandleServerStoppedAsync(EventArgs eventArgs);
    }

    public interface IMqttServerSubscriptionInterceptor
    {
        Task InterceptSubscriptionAsync(MqttSubscriptionInterceptorContext context);
    }

    public enum MqttClientDisconnectType
    {
        Clean,
        NotClean,
        Takeover
    }

    public class MqttServerClientConnectedEventArgs
    {
        public string ClientId { get; set; }
    }

    public class MqttServerClientDisconnectedEventArgs
    {
        public string ClientId { get; set; }
        public MqttClientDisconnectType DisconnectType { get; set; }
    }

    public class MqttServerClientSubscribedTopicEventArgs
    {
        public string ClientId { get; set; }
        public TopicFilter TopicFilter { get; set; }
    }

    public class MqttServerClientUnsubscribedTopicEventArgs
    {
        public string ClientId { get; set; }
        public string TopicFilter { get; set; }
    }

    public class MqttSubscriptionInterceptorContext
    {
        public string ClientId { get; set; }
        public TopicFilter TopicFilter { get; set; }
        public bool AcceptSubscription { get; set; }
        public bool CloseConnection { get; set; }
    }

    public class MqttServerOptionsBuilder
    {
        private readonly V5::MQTTnet.Server.MqttServerOptionsBuilder builder = new V5::MQTTnet.Server.MqttServerOptionsBuilder().WithDefaultEndpoint();
        private IMqttServerSubscriptionInterceptor subscriptionInterceptor;

        public MqttServerOptionsBuilder WithSubscriptionInterceptor(IMqttServerSubscriptionInterceptor value) { subscriptionInterceptor = value; return this; }

        public MqttServerOptionsBuilder WithDefaultEndpointBoundIPAddress(System.Net.IPAddress value) { builder.WithDefaultEndpointBoundIPAddress(value); return this; }

        public MqttServerOptionsBuilder WithDefaultEndpointBoundIPV6Address(System.Net.IPAddress value) { builder.WithDefaultEndpointBoundIPV6Address(value); return this; }

        public MqttServerOptionsBuilder WithDefaultEndpointPort(int port) { builder.WithDefaultEndpointPort(port); return this; }

        public MqttServerOptionsBuilder WithoutEncryptedEndpoint() { builder.WithoutEncryptedEndpoint(); return this; }

        public MqttServerOptionsBuilder WithPersistentSessions() { builder.WithPersistentSessions(true); return this; }

        public IMqttServerOptions Build() => new MqttServerOptions(builder.Build(), subscriptionInterceptor);
    }

    class MqttServerOptions : IMqttServerOptions
    {
        internal readonly V5::MQTTnet.Server.MqttServerOptions Options;
        internal readonly IMqttServerSubscriptionInterceptor SubscriptionInterceptor;

        internal MqttServerOptions(V5::MQTTnet.Server.MqttServerOptions options, IMqttServerSubscriptionInterceptor subscriptionInterceptor)
        {
            Options = options;
            SubscriptionInterceptor = subscriptionInterceptor;
        }
    }

    class MqttServer : IMqttServer
    {
        private V5::MQTTnet.Server.MqttServer server;

        public IMqttServerClientConnectedHandler ClientConnectedHandler { get; set; }
        public IMqttServerClientDisconnectedHandler ClientDisconnectedHandler { get; set; }
        public IMqttServerClientSubscribedTopicHandler ClientSubscribedTopicHandler { get; set; }
        public IMqttServerClientUnsubscribedTopicHandler ClientUnsubscribedTopicHandler { get; set; }
        public IMqttServerStartedHandler StartedHandler { get; set; }
        public IMqttServerStoppedHandler StoppedHandler { get; set; }
        public IMqttApplicationMessageReceivedHandler ApplicationMessageReceivedHandler { get; set; }

        public async Task StartAsync(IMqttServerOptions options)
        {
            var v3Options = (MqttServerOptions)options;
            server = new V5::MQTTnet.Server.MqttServerFactory().CreateMqttServer(v3Options.Options);

            server.ClientConnectedAsync += e =>
                ClientConnectedHandler?.HandleClientConnectedAsync(new MqttServerClientConnectedEventArgs { ClientId = e.ClientId }) ?? Task.CompletedTask;
            server.ClientDisconnectedAsync += e =>
                ClientDisconnectedHandler?.HandleClientDisconnectedAsync(new MqttServerClientDisconnectedEventArgs { ClientId = e.ClientId, DisconnectType = (MqttClientDisconnectType)e.DisconnectType }) ?? Task.CompletedTask;
            // The filter passed on carries only the topic, so its QoS and the other subscription
            // options are dropped.
            server.ClientSubscribedTopicAsync += e =>
                ClientSubscribedTopicHandler?.HandleClientSubscribedTopicAsync(new MqttServerClientSubscribedTopicEventArgs { ClientId = e.ClientId, TopicFilter = new TopicFilter { Topic = e.TopicFilter.Topic } }) ?? Task.CompletedTask;
            server.ClientUnsubscribedTopicAsync += e =>
                ClientUnsubscribedTopicHandler?.HandleClientUnsubscribedTopicAsync(new MqttServerClientUnsubscribedTopicEventArgs { ClientId = e.ClientId, TopicFilter = e.TopicFilter }) ?? Task.CompletedTask;
            server.StartedAsync += e => StartedHandler?.HandleServerStartedAsync(e) ?? Task.CompletedTask;
            server.StoppedAsync += e => StoppedHandler?.HandleServerStoppedAsync(e) ?? Task.CompletedTask;
            server.InterceptingPublishAsync += e => MqttApplicationMessageReceivedEventArgs.Hand(ApplicationMessageReceivedHandler, e.ApplicationMessage);
            // With no interceptor, the broker's own decision stands. Otherwise only
            // AcceptSubscription and CloseConnection are copied back, so a TopicFilter changed by
            // the interceptor has no effect, unlike in MQTTnet 3.
            server.InterceptingSubscriptionAsync += async e =>
            {
                if (v3Options.SubscriptionInterceptor == null)
                    return;
                var context = new MqttSubscriptionInterceptorContext
                {
                    ClientId = e.ClientId,
                    TopicFilter = new TopicFilter { Topic = e.TopicFilter.Topic },
                    AcceptSubscription = e.ProcessSubscription,
                    CloseConnection = e.CloseConnection
                };
                await v3Options.SubscriptionInterceptor.InterceptSubscriptionAsync(context);
                e.ProcessSubscription = context.AcceptSubscription;
                e.CloseConnection = context.CloseConnection;
            };

            await server.StartAsync();
        }

        public async Task StopAsync()
        {
            if (server != null)
                await V5::MQTTnet.Server.MqttServerExtensions.StopAsync(server);
        }

        public async Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage)
        {
            await server.InjectApplicationMessage(new V5::MQTTnet.Server.InjectedMqttApplicationMessage(applicationMessage.ToV5()));
            return new MqttClientPublishResult { ReasonCode = MqttClientPublishReasonCode.Success };
        }
    }
}
