/*
 * Wraps one MQTTnet client that connects to a broker, subscribes to every response topic and
 * publishes request objects. ConnectClientToBroker must run first. It registers the connect,
 * receive and disconnect handlers, opens the session and then subscribes. Incoming messages go
 * through MqttApplicationMessageRxMessageHandler to the ParsedMessageHandler given at
 * construction. PublishMessage turns an INorleRioOutputTopic into an MQTT message and reports
 * success as a bool. SetSensorsEndian changes a static setting in ArrayUtilities, so it affects
 * sensor decoding for every connection in the process.
 */
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using TelsaNo.EventHandlers;
using TelsaNo.Topics;
using System.Linq;
using TelsaNo.Utilities;
using System.Diagnostics;
using System.Threading.Tasks;

namespace TelsaNo
{
    public class MqttClientConnection
    {
        /// <summary>
        /// This handler is wrapped into the receive handler each time ConnectClientToBroker runs,
        /// so replacing it takes effect only at the next connect.
        /// </summary>
        public ParsedMessageHandler MessageHandler { get; set; }

        public DisconnectedHandler DisconnectHandler { get; set; }

        public IMqttClient Client { get; private set; }

        public MqttClientConnection(ParsedMessageHandler handler)
        {
            Client = new MqttFactory().CreateMqttClient();
            MessageHandler = handler;
        }

        public async Task<bool> ConnectClientToBroker(string clientId)
        {
            // The broker address and port are fixed in this method. With a clean session the
            // broker keeps no subscriptions from earlier sessions, which is why the subscribe
            // below runs after every successful connect.
            var options = new MqttClientOptionsBuilder()
                .WithClientId(clientId)
                .WithTcpServer("127.0.0.1", 1883)
                .WithCleanSession(true)
                .Build();

            // Handlers are registered before ConnectAsync so the connected event and any message
            // arriving right after the session opens are not missed.
            Client.UseConnectedHandler(ClientConnectedHandler);
            Client.UseApplicationMessageReceivedHandler(new MqttApplicationMessageRxMessageHandler(MessageHandler));
            Client.UseDisconnectedHandler(ClientDisconnectedHandler);

            var result = await Client.ConnectAsync(options);
            if (result.ResultCode != MqttClientConnectResultCode.Success)
            {
                // A refused connect returns false before any subscription is made.
                return false;
            }

            // Builds one topic filter for each entry of ResponseTopics.SupportedResponseTopics, so
            // a response topic missing from that list is never delivered to this client.
            var topicFilters = Topics.ResponseTopics.SupportedResponseTopics.Select(expectedTopic => new TopicFilterBuilder().WithTopic(expectedTopic).Build()).ToArray();
            await Client.SubscribeAsync(topicFilters);

            return true;
        }

        /// <summary>
        /// Returns false instead of throwing when the publish fails or raises an exception. Topics
        /// whose HasPayload is true must implement INorleRioOutputWithPayloadTopic, or the cast
        /// yields null.
        /// </summary>
        public async Task<bool> PublishMessage(INorleRioOutputTopic msgOut)
        {
            var msg = new MqttApplicationMessageBuilder();
            msg.WithTopic(msgOut.PublishTopic);
            msg.WithQualityOfServiceLevel(msgOut.QoS);

            if (msgOut.HasPayload)
            {
                msg.WithPayload((msgOut as INorleRioOutputWithPayloadTopic).PayloadBytes());
            }

            try
            {
                var sent = await Client.PublishAsync(msg.Build());
                // True only for the Success reason code; any other reason code yields false
                // without an exception.
                return (sent.ReasonCode == MQTTnet.Client.Publishing.MqttClientPublishReasonCode.Success);
            }
            catch (System.Exception e)
            {
                Debug.WriteLine(string.Format("Exception: {0} Type: {1}", e.Message, e.GetType()));
                return false;
            }
        }

        /// <summary>
        /// The pause happens only after a successful publish. A failed publish returns false at
        /// once; for example, with a delay of 200 the caller waits about 200 ms only when true
        /// comes back.
        /// </summary>
        public async Task<bool> PublishMessageWithWait(INorleRioOutputTopic msgOut, int delayMilliseconds)
        {
            var msgSent = await PublishMessage(msgOut);
            if (!msgSent) return false;
            await Task.Delay(delayMilliseconds);
            return true;
        }

        #region Private Functions

        private void ClientDisconnectedHandler(MqttClientDisconnectedEventArgs arg)
        {
        }

        private void ClientConnectedHandler(MqttClientConnectedEventArgs obj)
        {
        }

        /// <summary>
        /// Sets a process-wide static that also swaps ArrayUtilities.SensorBitConverter, so it
        /// changes sensor decoding for all callers, not just this connection.
        /// </summary>
        public void SetSensorsEndian(bool isLittleEndian)
        {
            ArrayUtilities.SensorsLittleEndian = isLittleEndian;
        }

        /// <summary>
        /// Declared async void, so callers cannot await the disconnect, and it returns at the first
        /// await. An ObjectDisposedException from the IsConnected check or from the disconnect is
        /// swallowed, as is a cancellation during the disconnect.
        /// </summary>
        public async void Disconnect()
        {
            try
            {
                if (Client.IsConnected)
                {
                    try
                    {
                        await Client.DisconnectAsync();
                    }
                    catch (System.OperationCanceledException)
                    {
                    }
                }
            }
            catch (System.ObjectDisposedException)
            {
            }
        }

        #endregion
    }
}
