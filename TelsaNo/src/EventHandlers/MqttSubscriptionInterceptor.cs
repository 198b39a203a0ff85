/*
 * Runs as the broker's subscription interceptor and copies its decision into the shared client
 * list. An accepted subscription adds the topic filter to the client's entry. A request marked to
 * close the connection removes that topic. The context flags are read here but never written, so
 * the broker's own decision stands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MQTTnet.Server;

namespace TelsaNo.EventHandlers
{
    public class MqttSubscriptionInterceptor : BrokerMessageHandler, IMqttServerSubscriptionInterceptor
    {
        public MqttSubscriptionInterceptor(
            ref List<ConnectedClient> clientList,
            ref NorleRioInterfaceConfig config) : base(ref clientList, ref config) { }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }

        public Task InterceptSubscriptionAsync(MqttSubscriptionInterceptorContext context)
        {
            // Accepted subscriptions take this branch; a client missing from the list is only
            // logged.
            if (context.AcceptSubscription)
            {
                var x = ReferenceList.FirstOrDefault(c => c.ClientId.Equals(context.ClientId));
                if (x != null)
                {
                    // A topic that is already recorded returns without logging, the same as in the
                    // subscribed-event handler, so repeated subscribes do not grow the list.
                    if (x.SubscribedTopics.Select(t => t.Topic).Contains(context.TopicFilter.Topic))
                    {
                        return Task.CompletedTask;
                    }
                    x.SubscribedTopics.Add(context.TopicFilter);
                }


                Console.WriteLine("Topic subscribed client " + context.ClientId + " Topic Name "
                                + context.TopicFilter.Topic);
                return Task.CompletedTask;
            }

            // Reached only when the subscription was not accepted; with CloseConnection also set,
            // every filter with this topic is removed from the client's entry.
            if (context.CloseConnection)
            {
                var x = ReferenceList.FirstOrDefault(c => c.ClientId.Equals(context.ClientId));
                if (x != null)
                {
                    // If the topic was never recorded for this client, this returns without
                    // logging.
                    if (!x.SubscribedTopics.Select(t => t.Topic).Contains(context.TopicFilter.Topic))
                    {
                        return Task.CompletedTask;
                    }
                    x.SubscribedTopics.RemoveAll(t => t.Topic == context.TopicFilter.Topic);
                }

                Console.WriteLine("Topic subscribed client " + context.ClientId + " Topic Name "
                                + context.TopicFilter.Topic);
                return Task.CompletedTask;
            }

            // A rejected subscription without CloseConnection changes nothing and logs nothing.
            return Task.CompletedTask;
        }
    }
}
