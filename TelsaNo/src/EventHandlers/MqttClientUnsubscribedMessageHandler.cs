/*
 * When a client unsubscribes, removes that topic from the client's entry in the shared list, then
 * writes the event to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MQTTnet.Server;

namespace TelsaNo.EventHandlers
{
    internal class MqttClientUnsubscribedMessageHandler : BrokerMessageHandler, IMqttServerClientUnsubscribedTopicHandler
    {
        /// <summary>
        /// Looks up the client and drops the topic from its recorded topics.
        /// </summary>
        public Task HandleClientUnsubscribedTopicAsync(MqttServerClientUnsubscribedTopicEventArgs eventArgs)
        {
            var x = ReferenceList.FirstOrDefault(c => c.ClientId.Equals(eventArgs.ClientId));
            if(x != null)
            {
                // Here TopicFilter is a string compared with == against each stored filter's
                // Topic, an exact ordinal match; every matching entry is removed, and finding none
                // is not an error.
                x.SubscribedTopics.RemoveAll(t => t.Topic == eventArgs.TopicFilter);
            }

            // Unlike the subscribe handler, this writes to the console instead of InfoMsg, and it
            // does so even when the client is not in the list.
            Console.WriteLine("Topic UNsubscribed client " + eventArgs.ClientId + " filter " + eventArgs.TopicFilter);
            return Task.CompletedTask;
        }

        public MqttClientUnsubscribedMessageHandler(ref List<ConnectedClient> clientList,
                                                    ref NorleRioInterfaceConfig config) :
            base(ref clientList, ref config) { }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }
    }
}
