extern alias V5;

using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using V5::MQTTnet;
using Xunit;

/// <summary>
/// Another client on the broker, on MQTTnet 5 itself: the board, or a client of the test's own.
/// </summary>
sealed class MqttPeer : IDisposable
{
    readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
    readonly BlockingCollection<(string Topic, byte[] Payload)> received = new BlockingCollection<(string, byte[])>();

    public MqttPeer(string clientId, int port = 1883)
    {
        client.ApplicationMessageReceivedAsync += e =>
        {
            received.Add((e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray()));
            return Task.CompletedTask;
        };
        client.ConnectAsync(new MqttClientOptionsBuilder().WithClientId(clientId).WithTcpServer("127.0.0.1", port).Build()).Wait();
    }

    public void Subscribe(string topic) => client.SubscribeAsync(topic).Wait();

    public void Unsubscribe(string topic) => client.UnsubscribeAsync(topic).Wait();

    public void Publish(string topic, params byte[] payload) => client.PublishBinaryAsync(topic, payload).Wait();

    public (string Topic, byte[] Payload) Take()
    {
        Assert.True(received.TryTake(out var message, 5000), "no message came");
        return message;
    }

    public void Dispose()
    {
        // A broker stopped first may have closed the connection while the disconnect is sent.
        try { client.DisconnectAsync().Wait(); } catch (AggregateException) { }
        client.Dispose();
    }

    public static void Until(Func<bool> condition)
    {
        Assert.True(SpinWait.SpinUntil(condition, 5000), "timed out");
    }
}
