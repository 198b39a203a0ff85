/*
 * Pairs a client identifier with a topic filter list that starts empty; callers can add filters to
 * it but cannot replace it.
 */
using System.Collections.Generic;
using MQTTnet;

namespace TelsaNo
{
    public class ConnectedClient
    {
        public string ClientId { get; set; }
        public List<TopicFilter> SubscribedTopics { get; private set; }

        public ConnectedClient(string clientId)
        {
            ClientId = clientId;
            SubscribedTopics = new List<TopicFilter>();
        }
    }
}
