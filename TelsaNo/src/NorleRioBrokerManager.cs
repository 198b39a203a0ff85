/*
 * Runs an in-process MQTT broker on a configured address and port, and publishes outgoing topic
 * messages through it. A constructor sets the config, either given or a loopback default, and an
 * empty client list. LaunchMqttBroker then builds the server, wires the subscription interceptor
 * and the connect, disconnect, subscribe, unsubscribe, start and stop handlers to that list and
 * config, and starts it. PublishMessage and StopMqttBroker act on the server that the launch
 * created. BrokerIsLaunched records whether the last start succeeded and no stop has followed.
 */
using MQTTnet;
using MQTTnet.Server;
using TelsaNo.EventHandlers;
using TelsaNo.Topics;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TelsaNo
{
    /// <summary>
    /// Hosts the local MQTT broker. connectedClients and the config are passed by ref to the
    /// interceptors and handlers, which share the same list.
    /// </summary>
    public class NorleRioBrokerManager
    {
        private IMqttServer mqttServer;
        private List<ConnectedClient> connectedClients;
        private ParsedMessageHandler appParsedMessageHandler;

        public NorleRioInterfaceConfig ManagerConfig { get; set; }

        public List<ConnectedClient> ClientList
        {
            get { return connectedClients; }
            set { connectedClients = value; }
        }

        public bool BrokerIsLaunched { get; private set; }

        /// <summary>
        /// This constructor leaves appParsedMessageHandler null.
        /// </summary>
        public NorleRioBrokerManager(NorleRioInterfaceConfig config)
        {
            BrokerIsLaunched = false;
            ClientList = new List<ConnectedClient>();
            ManagerConfig = config;
        }

        public NorleRioBrokerManager(ParsedMessageHandler applicationHandler)
        {
            appParsedMessageHandler = applicationHandler;
            BrokerIsLaunched = false;
            ClientList = new List<ConnectedClient>();
            // Port 1883 is the standard unencrypted MQTT port. Both endpoints bind to loopback
            // only, so no other machine can reach them.
            ManagerConfig = new NorleRioInterfaceConfig() { BrokerPort = 1883, GatewayPort = 1884, BrokerIpAddress = System.Net.IPAddress.Loopback, GatewayIpAddress = System.Net.IPAddress.Loopback };
        }


        #region Broker
        /// <summary>
        /// Returns false if the broker is already running or the port is taken; in the second case
        /// ErrorMsg is called.
        /// </summary>
        public async Task<bool> LaunchMqttBroker()
        {
            // A second launch returns here, before a new server replaces the running one.
            if (BrokerIsLaunched)
                return false;

            // Each launch creates a fresh server, so a stopped broker can be launched again.
            mqttServer = new MqttFactory().CreateMqttServer();
            // A property can't be passed by ref, so this local stands in. Any ref assignment by a
            // handler changes only this variable, not ManagerConfig.
            var norleRioBrokerConfig = ManagerConfig;

            

            IMqttServerOptions options = new MqttServerOptionsBuilder()
                .WithSubscriptionInterceptor(new MqttSubscriptionInterceptor(ref connectedClients, ref norleRioBrokerConfig))
                .WithDefaultEndpointBoundIPAddress(norleRioBrokerConfig.BrokerIpAddress)
                .WithDefaultEndpointBoundIPV6Address(System.Net.IPAddress.None)
                .WithDefaultEndpointPort(norleRioBrokerConfig.BrokerPort)
                .WithoutEncryptedEndpoint()
                .WithPersistentSessions()
                .Build();

            mqttServer.ClientConnectedHandler = new MqttClientConnectedMessageHandler(ref connectedClients, ref norleRioBrokerConfig);
            mqttServer.StartedHandler = new MqttServerStartedHandler(ref norleRioBrokerConfig);
            mqttServer.StoppedHandler = new MqttServerStoppedHandler(ref norleRioBrokerConfig);
            // Only the constructor that takes a ParsedMessageHandler sets one. With the config
            // constructor, received application messages go to no handler.
            if (appParsedMessageHandler != null)
                mqttServer.ApplicationMessageReceivedHandler = new MqttApplicationMessageRxMessageHandler(appParsedMessageHandler);
            mqttServer.ClientDisconnectedHandler = new MqttClientDisconnectMessageHandler(ref connectedClients, ref norleRioBrokerConfig);
            mqttServer.ClientSubscribedTopicHandler = new MqttClientSubscribedMessageHandler(ref connectedClients, ref norleRioBrokerConfig);
            mqttServer.ClientUnsubscribedTopicHandler = new MqttClientUnsubscribedMessageHandler(ref connectedClients, ref norleRioBrokerConfig);

            try
            {
                await mqttServer.StartAsync(options);
                // This is set only after StartAsync returns, so a failed start leaves the flag
                // false.
                BrokerIsLaunched = true;
            }
            catch (SocketException)
            {
                // If ErrorMsg is null, the failure is reported by the false result alone.
                norleRioBrokerConfig.ErrorMsg?.Invoke(string.Format("Port {0} is being used by another process", ManagerConfig.BrokerPort));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Safe to call before launch; BrokerIsLaunched is reset in either case.
        /// </summary>
        public async Task StopMqttBroker()
        {
            if (mqttServer != null)
                await mqttServer.StopAsync();
            // mqttServer is kept after stopping. PublishMessage would still reach the stopped
            // instance.
            BrokerIsLaunched = false;

            return;
        }
        #endregion

        #region MQTT-SN Gateway
        public async Task LaunchMqttsnGateway()
        {
            await Task.CompletedTask;
        }

        public async Task StopMqttsnGateway()
        {
            await Task.CompletedTask;
        }


        #endregion

        /// <summary>
        /// Requires LaunchMqttBroker to have created mqttServer first. Unlike the client path, the
        /// topic's QoS is not applied here.
        /// </summary>
        public async Task PublishMessage(INorleRioOutputTopic msg)
        {
            var appMsg = new MqttApplicationMessageBuilder();
            appMsg.WithTopic(msg.PublishTopic);
            appMsg.WithResponseTopic(msg.ResponseTopic);

            if (msg.HasPayload)
            {
                // A topic that sets HasPayload must also implement
                // INorleRioOutputWithPayloadTopic. Otherwise the as-cast yields null and this call
                // throws.
                appMsg.WithPayload((msg as INorleRioOutputWithPayloadTopic).PayloadBytes());
            }
           
            await mqttServer.PublishAsync(appMsg.Build());
        }

        public bool BrokerHasConectedClients
        {
            get
            {
                // Before any launch, this reads the empty list made by the constructor, so it
                // returns false.
                return ClientList.Count > 0;
            }
        }
    }
}
