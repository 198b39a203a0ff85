/*
 * Records each client that connects by adding a new ConnectedClient with its ID to the list shared
 * with the other broker handlers, after reporting the connection through the optional InfoMsg
 * callback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MQTTnet.Server;

namespace TelsaNo.EventHandlers
{
    internal class MqttClientConnectedMessageHandler : BrokerMessageHandler, IMqttServerClientConnectedHandler
    {
        public MqttClientConnectedMessageHandler(ref List<ConnectedClient> clientList,
                                                 ref NorleRioInterfaceConfig config) :
            base(ref clientList, ref config) { }

        public Task HandleClientConnectedAsync(MqttServerClientConnectedEventArgs eventArgs)
        {
            Config.InfoMsg?.Invoke($"Client connected with ID {eventArgs.ClientId}");
            // No existing entry is checked, so the same client ID connecting twice without a
            // disconnect in between is listed twice.
            ReferenceList.Add(new ConnectedClient(eventArgs.ClientId));
            return Task.CompletedTask;
        }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }
    }
}
