using System;
using System.Net;
using System.Threading;
using MqttSnUdpBridge;
using MqttSnUdpBridge.Device;
using MqttSnUdpBridge.Packet;
using TelsaNo;
using Xunit;

/// <summary>
/// The bridge as the program runs it: GatewayUdpBridge between a board on a pty (serial, or BLE
/// through the stand-in radio) and a gateway on loopback UDP.
/// </summary>
public class BridgeTests
{
    // PUBLISH, flags 0, topic id 1, msg id 2, data "hi".
    static readonly byte[] Publish = { 0x09, 0x0C, 0x00, 0x00, 0x01, 0x00, 0x02, 0x68, 0x69 };
    // PINGRESP
    static readonly byte[] Pingresp = { 0x02, 0x17 };

    // The readers block pool threads, and an earlier test's UDP reader winds down for up to 5 s,
    // while the serial read timeouts need a free pool thread to fire on time.
    static BridgeTests() => ThreadPool.SetMinThreads(32, 32);

    static GatewayUdpBridge StartBridge(NorleRioInterfaceConfig config) => StartBridgeOn(new GatewayUdpBridge(config));

    static GatewayUdpBridge StartBridgeOn(GatewayUdpBridge bridge)
    {
        Assert.True(bridge.ConnectDevice());
        Assert.True(bridge.ConnectSocket());
        bridge.StartBridge();
        return bridge;
    }

    [Fact]
    public void SerialBridgeRelaysFramesBothWaysAndStartsAgainAfterStop()
    {
        using var console = new ConsoleCapture();
        using var pty = new Pty();
        using var gateway = new Gateway();
        var bridge = StartBridge(new NorleRioInterfaceConfig { SerialPortString = pty.Path, GatewayPort = gateway.Port });

        pty.Write(Publish);
        Assert.Equal(Publish, gateway.Receive());
        gateway.Send(Pingresp);
        Assert.Equal(Pingresp, pty.Read(2));

        // A frame that arrives in two reads.
        pty.Write(Publish[..4]);
        Thread.Sleep(100);
        pty.Write(Publish[4..]);
        Assert.Equal(Publish, gateway.Receive());

        // A bad length is flushed until the line is quiet; the next frame goes through.
        pty.Write(0x00, 0x0C, 0x01);
        Thread.Sleep(800);
        pty.Write(Publish);
        Assert.Equal(Publish, gateway.Receive());

        // S, S, S: stopped, then started again once both readers have ended.
        bridge.Stop();
        console.WaitFor("Stop: Gateway");
        bridge.StartBridge();
        pty.Write(Publish);
        Assert.Equal(Publish, gateway.Receive());
        gateway.Send(Pingresp);
        Assert.Equal(Pingresp, pty.Read(2));
        bridge.Stop();
    }

    /// <summary>
    /// A failed send disconnects the UDP device; its reader connects again and the relay goes on.
    /// A device disposed while its reader runs ends the reader and releases what it holds.
    /// </summary>
    [Fact]
    public void DevicesGoOnAfterAFailedSendAndAreDisposedWhileReading()
    {
        using var pty = new Pty();
        using var gateway = new Gateway();
        var config = new NorleRioInterfaceConfig { SerialPortString = pty.Path, GatewayPort = gateway.Port };
        var bridge = new GatewayUdpBridge(config);
        Assert.True(bridge.ConnectDevice());
        var udp = new MqttsnUdpDevice(bridge, config);
        Assert.True(udp.Connect());
        udp.Start();

        udp.Disconnect();
        Assert.True(SpinWait.SpinUntil(() => udp.Connected, 3000));
        var frame = new MqttsnRawPacket("uart", "socket");
        frame.RxMoreBytes(Publish);
        udp.Send(frame);
        Assert.Equal(Publish, gateway.Receive());
        gateway.Send(Pingresp);
        Assert.Equal(Pingresp, pty.Read(2));

        udp.Dispose();
        // Disposed while its reader runs, the serial device ends the reader and closes the port.
        var serial = new MqttsnSerialDevice(bridge, new NorleRioInterfaceConfig { SerialPortString = pty.Path });
        Assert.True(serial.Connect());
        serial.Start();
        serial.Dispose();
        Assert.False(serial.IsOpen);
    }

    [Fact]
    public void DecodedFramesAreLoggedWithTheTopicNameOnceRegistered()
    {
        using var console = new ConsoleCapture();
        using var pty = new Pty();
        using var gateway = new Gateway();
        var bridge = StartBridge(new NorleRioInterfaceConfig { SerialPortString = pty.Path, GatewayPort = gateway.Port, DecodeMqttSN_Packets = true });

        // REGISTER msg id 5 "sensor/t", REGACK topic id 3, then PUBLISH on topic id 3.
        pty.Write(0x0E, 0x0A, 0x00, 0x00, 0x00, 0x05, (byte)'s', (byte)'e', (byte)'n', (byte)'s', (byte)'o', (byte)'r', (byte)'/', (byte)'t');
        gateway.Receive();
        gateway.Send(0x07, 0x0B, 0x00, 0x03, 0x00, 0x05, 0x00);
        pty.Read(7);
        pty.Write(0x09, 0x0C, 0x20, 0x00, 0x03, 0x00, 0x06, 0x68, 0x69);
        gateway.Receive();
        bridge.Stop();

        Assert.Contains("uart->socket Register  msgid(0x0005) topic(0x0000)\n", console.Text);
        Assert.Contains("udp->device Regack  msgid(0x0005) rc(0) topic(0x0003) sensor/t\n", console.Text);
        Assert.Contains("uart->socket Publish flags(qos1 Normal) msgid(0x0006) topic(0x0003) sensor/t\n", console.Text);
    }

    [Fact]
    public void BleBridgeScansSelectsAndRelaysFramesThroughTheStandInRadio()
    {
        using var console = new ConsoleCapture();
        using var pty = new Pty();
        using var gateway = new Gateway();
        Environment.SetEnvironmentVariable("BLE_UART_DEVICES", "board=" + pty.Path);
        var bridge = new GatewayUdpBridge(new NorleRioInterfaceConfig { GatewayPort = gateway.Port });
        Assert.True(bridge.UseBle);

        var ble = bridge.BleDevice;
        ble.ScanStart();
        console.WaitFor("0 board " + pty.Path);
        Assert.Null(ble.DiscoveredDevices_nth(1));
        ble.SelectedDevice = ble.DiscoveredDevices_nth(0);
        ble.ScanStop();
        Assert.True(SpinWait.SpinUntil(() => !ble.ScanIsActive, 3000));
        bridge = StartBridgeOn(bridge);

        pty.Write(Publish);
        Assert.Equal(Publish, gateway.Receive());
        // Longer than one 20-byte notification: the rest is read from the characteristic.
        var longPublish = new byte[30];
        Publish.CopyTo(longPublish, 0);
        longPublish[0] = 30;
        pty.Write(longPublish);
        Assert.Equal(longPublish, gateway.Receive());
        // A partial frame and then silence: the frame times out and the next one goes through.
        pty.Write(Publish[..4]);
        Thread.Sleep(1500);
        pty.Write(Publish);
        Assert.Equal(Publish, gateway.Receive());
        gateway.Send(Pingresp);
        Assert.Equal(Pingresp, pty.Read(2));
        bridge.Stop();
    }
}
