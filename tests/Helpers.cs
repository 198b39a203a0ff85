using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Xunit;

// The bridge, the broker on 1883, the logger and the topic table are shared by the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A pseudo terminal from libc's openpty, standing in for a board on a serial line: the bridge
/// opens Path, and the test writes and reads the board's side.
/// </summary>
sealed class Pty : IDisposable
{
    [DllImport("libc", SetLastError = true)]
    static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);

    [DllImport("libc")]
    static extern IntPtr ttyname(int fd);

    [DllImport("libc")]
    static extern int close(int fd);

    readonly FileStream board;
    readonly int slave;
    readonly BlockingCollection<byte> received = new BlockingCollection<byte>();

    public string Path { get; }

    public Pty()
    {
        Assert.Equal(0, openpty(out int master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
        Path = Marshal.PtrToStringAnsi(ttyname(slave));
        board = new FileStream(new SafeFileHandle((IntPtr)master, true), FileAccess.ReadWrite, 1);
        new Thread(() =>
        {
            var buffer = new byte[256];
            try
            {
                for (int n; (n = board.Read(buffer, 0, buffer.Length)) > 0;)
                    foreach (var b in buffer.Take(n)) received.Add(b);
            }
            catch (IOException) { }
        }) { IsBackground = true }.Start();
    }

    public void Write(params byte[] bytes)
    {
        board.Write(bytes, 0, bytes.Length);
        board.Flush();
    }

    public byte[] Read(int count)
    {
        var bytes = new byte[count];
        for (int i = 0; i < count; i++)
            Assert.True(received.TryTake(out bytes[i], 3000), "the board received too few bytes");
        return bytes;
    }

    public void Dispose()
    {
        close(slave);
        board.Dispose();
    }
}

/// <summary>
/// The MQTT-SN gateway on a loopback UDP port.
/// </summary>
sealed class Gateway : IDisposable
{
    readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    IPEndPoint bridge;

    public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

    public Gateway(int timeout = 3000)
    {
        udp.Client.ReceiveTimeout = timeout;
    }

    public byte[] Receive() => udp.Receive(ref bridge);

    public void Send(params byte[] bytes) => udp.Send(bytes, bytes.Length, bridge);

    public void Dispose() => udp.Dispose();
}

/// <summary>
/// Collects what is written to the console while it lives.
/// </summary>
sealed class ConsoleCapture : IDisposable
{
    readonly TextWriter original = Console.Out;
    readonly StringWriter captured = new StringWriter();
    readonly TextWriter writer;

    public ConsoleCapture()
    {
        writer = TextWriter.Synchronized(captured);
        Console.SetOut(writer);
    }

    // The synchronized writer locks itself on each write.
    public string Text { get { lock (writer) return captured.ToString(); } }

    public void WaitFor(string text, int timeout = 10000)
    {
        Assert.True(SpinWait.SpinUntil(() => Text.Contains(text), timeout), "not written: " + text);
    }

    public void Dispose() => Console.SetOut(original);
}
