/*
 * Keeps each tracked client's list of subscribed topic filters up to date as subscribe events
 * arrive, then logs the subscription through the optional InfoMsg callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MQTTnet.Server;

namespace TelsaNo.EventHandlers
{
    internal class MqttClientSubscribedMessageHandler : BrokerMessageHandler, IMqttServerClientSubscribedTopicHandler
    {
        public Task HandleClientSubscribedTopicAsync(MqttServerClientSubscribedTopicEventArgs eventArgs)
        {
            // A client that is not in the shared list gets nothing recorded, but the subscription
            // is still logged below.
            var x = ReferenceList.FirstOrDefault(c => c.ClientId.Equals(eventArgs.ClientId));
            if (x != null)
            {
                // Compares only the Topic strings; a topic that is already recorded returns early,
                // so it is neither stored twice nor logged again.
                if (x.SubscribedTopics.Select(t => t.Topic).Contains(eventArgs.TopicFilter.Topic))
                {
                    return Task.CompletedTask;
                }
                // The whole filter object is stored, so later lookups and removals compare against
                // its Topic property.
                x.SubscribedTopics.Add(eventArgs.TopicFilter);
            }

            Config.InfoMsg?.Invoke("Topic subscribed client " + eventArgs.ClientId + " Topic Name "
                                 + eventArgs.TopicFilter.Topic);
            return Task.CompletedTask;
        }

        public MqttClientSubscribedMessageHandler(ref List<ConnectedClient> clientList,
                                                  ref NorleRioInterfaceConfig config) :
            base(ref clientList, ref config) { }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }
    }
}
