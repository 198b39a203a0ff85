/*
 * Tests NorleRioBrokerManager on loopback: launching twice and after a stop, the client list as a
 * peer connects, subscribes, unsubscribes and disconnects, and publishing requests while parsed
 * replies go to a handler. MqttPeer plays the board through MQTTnet, and Until polls for up to 5 s
 * because the broker updates its client list on its own threads. Each test stops its broker at the
 * end, which matters most for the two tests on the default port 1883.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using TelsaNo;
using TelsaNo.Topics;
using TelsaNo.Topics.Snapshot;
using TelsaNo.Topics.Storage;
using TelsaNo.Topics.System;
using Xunit;
using static MqttPeer;

/// <summary>
/// The broker and the console's client on a real broker on loopback.
/// </summary>
public class BrokerTests
{
    /// <summary>
    /// When errors is null, the ?. drops every reported message, so a test that only checks return
    /// values can leave it out.
    /// </summary>
    static NorleRioInterfaceConfig Config(int port, List<string> errors = null)
    {
        return new NorleRioInterfaceConfig { BrokerPort = port, ErrorMsg = msg => errors?.Add(msg) };
    }

    [Fact]
    public async Task LaunchGivesFalseWhenTheBrokerRunsOrThePortIsTaken()
    {
        var errors = new List<string>();
        var broker = new NorleRioBrokerManager(Config(18840));
        // A second launch on the same running manager fails instead of starting another listener.
        Assert.True(await broker.LaunchMqttBroker());
        Assert.False(await broker.LaunchMqttBroker());
        // It listens on the configured address, loopback, alone.
        Assert.Equal(new[] { IPAddress.Loopback },
            IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Where(e => e.Port == 18840).Select(e => e.Address));

        // A second manager on the same port fails while the first still listens, and reports
        // exactly one message through ErrorMsg.
        Assert.False(await new NorleRioBrokerManager(Config(18840, errors)).LaunchMqttBroker());
        Assert.Equal(new[] { "Port 18840 is being used by another process" }, errors);

        // Stopping frees the port, so the same manager can launch again.
        await broker.StopMqttBroker();
        Assert.True(await broker.LaunchMqttBroker());
        await broker.StopMqttBroker();
    }

    [Fact]
    public async Task ClientListFollowsConnectSubscribeUnsubscribeAndDisconnect()
    {
        var broker = new NorleRioBrokerManager(Config(18841));
        await broker.LaunchMqttBroker();

        var board = new MqttPeer("board", 18841);
        Until(() => broker.BrokerHasConectedClients);
        // The single client object is kept, and the later waits re-read its SubscribedTopics, so
        // this test expects that entry to follow subscribe and unsubscribe.
        var client = broker.ClientList.Single();
        Assert.Equal("board", client.ClientId);
        board.Subscribe("norlerio/sys/version/req");
        Until(() => client.SubscribedTopics.Any(t => t.Topic == "norlerio/sys/version/req"));
        board.Unsubscribe("norlerio/sys/version/req");
        Until(() => client.SubscribedTopics.Count == 0);
        board.Dispose();
        Until(() => !broker.BrokerHasConectedClients);

        await broker.StopMqttBroker();
    }

    [Fact]
    public async Task BrokerPublishesAndHandsParsedRepliesToItsHandler()
    {
        var parsed = new BlockingCollection<(string Topic, object Msg)>();
        // The handler gets the topic and the parsed object; the BlockingCollection lets the test
        // thread wait for what the broker's thread adds.
        var broker = new NorleRioBrokerManager((topic, msg) => { parsed.Add((topic, msg)); return Task.CompletedTask; });
        Assert.True(await broker.LaunchMqttBroker());
        // The peer uses its default port 1883, so this broker must listen there.
        using var board = new MqttPeer("board");
        board.Subscribe("norlerio/storage/del");

        // The file path goes out as the ASCII payload on norlerio/storage/del.
        await broker.PublishMessage(new StorageDelete { FileToDelete = "/default/a.bin" });
        var request = board.Take();
        Assert.Equal("norlerio/storage/del", request.Topic);
        Assert.Equal("/default/a.bin", Encoding.ASCII.GetString(request.Payload));

        // The board's raw ASCII reply reaches the handler already parsed into a
        // SystemVersionResponse.
        board.Publish(SystemVersionResponse.Topic, Encoding.ASCII.GetBytes("1.4.2"));
        Assert.True(parsed.TryTake(out var reply, 5000));
        Assert.Equal(SystemVersionResponse.Topic, reply.Topic);
        Assert.Equal("1.4.2", ((SystemVersionResponse)reply.Msg).SystemVersionString);

        await broker.StopMqttBroker();
    }

    /// <summary>
    /// As the program joins them: the broker built from the config, the console's client on
    /// 127.0.0.1:1883, and the board as a second client.
    /// </summary>
    [Fact]
    public async Task ClientConnectionPublishesRequestsAndHandsEveryParsedReplyToItsHandler()
    {
        var broker = new NorleRioBrokerManager(new NorleRioInterfaceConfig());
        Assert.True(await broker.LaunchMqttBroker());
        using var board = new MqttPeer("board");
        board.Subscribe("norlerio/storage/dir/req");

        var parsed = new BlockingCollection<(string Topic, object Msg)>();
        var connection = new MqttClientConnection((topic, msg) => { parsed.Add((topic, msg)); return Task.CompletedTask; });
        Assert.True(await connection.ConnectClientToBroker("console"));
        // The connection subscribes once per response topic, so its count is compared with the
        // number of distinct topics in SupportedResponseTopics.
        Until(() => broker.ClientList.Any(c => c.ClientId == "console"
            && c.SubscribedTopics.Count == ResponseTopics.SupportedResponseTopics.Distinct().Count()));

        Assert.True(await connection.PublishMessageWithWait(new StorageDirRequest(), 10));
        Assert.Equal("/default/*.*", Encoding.ASCII.GetString(board.Take().Payload));

        // SNAPSHOT list reply: buffer size 256, sensor 7, rate 100 Hz, format "<hhh".
        board.Publish(SnapshotListResponse.Topic, 0, 0, 1, 0, 0, 0, 0, 7, 0, 0, 0, 100, (byte)'<', (byte)'h', (byte)'h', (byte)'h');
        // Each field is four bytes, most significant first: 0,0,1,0 is 0x100, which is 256, and
        // 0,0,0,100 is 100.
        Assert.True(parsed.TryTake(out var reply, 5000));
        var snapshot = (SnapshotListResponse)reply.Msg;
        Assert.Equal((256u, 7u, 100u, "<hhh"), (snapshot.BufferSize, snapshot.SensorId, snapshot.SampleRate, snapshot.PythonStructFormat));

        connection.Disconnect();
        Until(() => !connection.Client.IsConnected);
        // Once the client is disconnected, publishing returns false rather than throwing.
        Assert.False(await connection.PublishMessage(new SystemVersionRequest()));
        await broker.StopMqttBroker();
    }
}
