/*
 * Removes a disconnecting client from the shared client list, matching it by client ID, and in
 * DEBUG builds reports the ID and disconnect type through InfoMsg.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MQTTnet.Server;

namespace TelsaNo.EventHandlers
{
    internal class MqttClientDisconnectMessageHandler : BrokerMessageHandler, IMqttServerClientDisconnectedHandler
    {
        /// <summary>
        /// The Conditional attribute removes every call to this method from builds without DEBUG,
        /// so release builds log nothing on disconnect.
        /// </summary>
        [Conditional("DEBUG")]
        private void PrintDisconnect(MqttServerClientDisconnectedEventArgs eventArgs)
        {
            Config.InfoMsg?.Invoke(
                                   $"Client disconnected with ID {eventArgs.ClientId}, type {eventArgs.DisconnectType}");
        }

        public Task HandleClientDisconnectedAsync(MqttServerClientDisconnectedEventArgs eventArgs)
        {
            PrintDisconnect(eventArgs);

            // Only the first entry with a matching ID is removed; if the same ID was added twice,
            // one entry stays. An unknown ID leaves the list unchanged.
            var x = ReferenceList.FirstOrDefault(r => r.ClientId.Equals(eventArgs.ClientId));
            if (x != null)
            {
                ReferenceList.Remove(x);
            }

            return Task.CompletedTask;
        }

        public MqttClientDisconnectMessageHandler(ref List<ConnectedClient> clientList,
                                                  ref NorleRioInterfaceConfig config) :
            base(ref clientList, ref config) { }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }
    }
}
