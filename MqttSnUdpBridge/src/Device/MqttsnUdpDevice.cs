/*
 * Relays frames between a UDP gateway and a packet parser: a background task receives datagrams
 * from the connected gateway and passes them to a parser, whose complete frames go to the bridge's
 * device sender. Send writes frames from the device side to the gateway. Connect builds a new
 * UdpClient aimed at the configured address, Start launches the receive loop, and Stop cancels its
 * token and clears ShouldRun. The loop reconnects whenever Connected is false and takes its
 * receive timeout from the parser. After a parse abort it discards datagrams until one timeout
 * passes without data.
 */
namespace MqttSnUdpBridge.Device
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using TelsaNo;
    using Packet;
    using System.Threading;

    public class MqttsnUdpDevice: LogHelper, IDisposable
    {
        /// <summary>
        /// Loop condition of the reader task, checked once per pass.
        /// </summary>
        public bool ShouldRun;
        /// <summary>
        /// Set only by a successful Connect and cleared by Disconnect, including the one after a
        /// failed send, which makes the reader loop connect again.
        /// </summary>
        public bool Connected;
        private GatewayUdpBridge parent;
        private NorleRioInterfaceConfig config;
        private MqttsnRawPacket curPacket;
        private MqttsnBytes2Packet parser; 
        private Task readerTask;

        public UdpClient UdpClient { get; private set; }
        /// <summary>
        /// Replaced by each Start; Stop cancels whichever source is current.
        /// </summary>
        private CancellationTokenSource udpTaskCancelSource;
        private CancellationToken udpCancelToken;

        public MqttsnUdpDevice(
            GatewayUdpBridge parent,
            NorleRioInterfaceConfig config
        )
        {
            this.Connected = false;
            this.config = config;
            this.ShouldRun = false;
            this.parent = parent;
            this.InsurePacket();
            this.parser = new MqttsnBytes2Packet(
                "udp", "device", 
                new MqttsnBytes2Packet.Sender(GatewayUdpBridge.StaticDeviceSend), 
                this.parent);

            // This first source serves only a Stop or Dispose that comes before the first Start.
            this.udpTaskCancelSource = new CancellationTokenSource();
            this.udpCancelToken=this.udpTaskCancelSource.Token;
        }

        public string GatewayAddressAsString => this.config.GatewayIpAddress.ToString() + ":" + this.config.GatewayPort.ToString();

        /// <summary>
        /// Cancel the reader task and clear the run flag
        /// </summary>
        public void Stop()
        {
            this.udpTaskCancelSource.Cancel(false);
            ShouldRun = false;
        }

        /// <summary>
        /// Creates the packet once and returns that same instance on later calls.
        /// </summary>
        private MqttsnRawPacket InsurePacket()
        {
            return this.curPacket ?? (this.curPacket=new MqttsnRawPacket("socket", "device"));
        }

        #region disposable

        public void Dispose()
        {
            this.Stop();
            this.Disconnect();
            this.udpTaskCancelSource.Dispose();
            this.parser?.Dispose();
            this.parent = null;
            this.curPacket?.Dispose();
        }

        #endregion

        public void Disconnect()
        {
            // Guarded by Connected so that a second call, or one before any successful Connect,
            // does not touch a closed or missing client.
            if(this.Connected)
            {
                this.LogInfo("Disconnect: {0}", this.GatewayAddressAsString);
                this.Connected=false;
                this.UdpClient.Close();
            }
        }
        
        public bool Connect()
        {
            // Each call builds a fresh client, because a closed UdpClient cannot be used again;
            // any previous one is simply replaced.
            this.UdpClient = new UdpClient();
            this.Connected = false;

            try
            {
                this.LogInfo("Connect: {0}", this.GatewayAddressAsString);
                // For UDP this only fixes the default remote endpoint; a failure is just logged
                // and leaves Connected false.
                this.UdpClient.Connect(this.config.GatewayIpAddress,this.config.GatewayPort);
                this.Connected=true;
            }
            catch (Exception e)
            {
                this.LogError(e.Message);
            }

            return(this.Connected);
        }

        /// <summary>
        /// Primitive call to send a byte array specified to Gateway
        /// No retries etc.
        /// </summary>
        public int Send(MqttsnRawPacket pkt)
        {
            int bytes;
            // Only SocketException is caught here; any other exception reaches the caller.
            try
            {
                bytes = this.UdpClient.Send(pkt.DataBytes, pkt.DataBytes.Length);
            }
            catch (System.Net.Sockets.SocketException)
            {
                // -1 marks failure and also disconnects; the reader task then connects again.
                bytes = -1;
                pkt.HexDump(LogLevel.Error,"Error: cannot send, "+this.GatewayAddressAsString);
                Disconnect();
            }

            return (bytes);
        }

        /// <summary>
        /// Start is going to spawn a dedicated reader in a separate task.
        /// </summary>
        public void Start()
        {
            this.ShouldRun = true;
            // A stopped device's token is cancelled, so each start takes a new one.
            this.udpTaskCancelSource = new CancellationTokenSource();
            this.udpCancelToken = this.udpTaskCancelSource.Token;
            // The token keeps the task from starting only if it is already cancelled; once
            // running, the loop exits through ShouldRun.
            this.readerTask = Task.Factory.StartNew(() => StaticUdpTask(this),this.udpCancelToken);
        }

        private static void StaticUdpTask(MqttsnUdpDevice pThis)
        {
            pThis.UdpTask();
        }

        private void UdpTask()
        {
            bool shouldFlush=false;
            int timeout = this.parser.InitialTimeout; // default timeout with error
            // Receive overwrites this with the sender's endpoint on each datagram.
            IPEndPoint remoteIp = new IPEndPoint(IPAddress.Any, 0);

            this.LogInfo("Start: Gateway {0}", this.GatewayAddressAsString);
            while(ShouldRun)
            {
                this.InsurePacket();

                if(!this.Connected)
                {
                    // A client closed by Disconnect, after a failed send, is replaced here.
                    this.Connect();
                }

                // The timeout is in milliseconds; when it passes, Receive throws SocketException,
                // which is handled below like an empty datagram.
                this.UdpClient.Client.ReceiveTimeout = timeout;
                byte[] data = null;

                try
                {
                    data = this.UdpClient.Receive(ref remoteIp);
                }
                catch (SocketException)
                {
                    data = null;
                }

                // No data means a timeout: flushing ends, the parser may expire a partial frame,
                // and its CurrentTimeout is used next; with nothing pending 5 ms are added, so a
                // CurrentTimeout of 100 gives a wait of 105.
                if((data==null)||(data.Length==0))
                {
                    shouldFlush=false;
                    int t1 = this.parser.BytesPresent;
                    this.parser.TimeoutCheck();
                    timeout=parser.CurrentTimeout;
                    if(t1==0)
                    {
                        this.LogTickTock(LogLevel.Info, 0, "udp-idle: {0}", this.GatewayAddressAsString);
                        timeout += 5; // idle device longer sleep
                    }

                    continue;
                }

                // dump first bytes of the frame            
                if(shouldFlush)
                {
                    this.LogHexDump(LogLevel.Error,$"socket: Flushing invalid data", data);
                    timeout=this.parser.ShortTimeout; // assume we got some of the trash! re-sync
                    continue;
                }

                // A negative result aborts parsing and starts flushing; any other result, zero
                // included, becomes the next receive timeout.
                int newTimeout=this.parser.ProcessBytes(data,0,data.Length);
                if(newTimeout<0)
                {
                    shouldFlush=true;
                    timeout=this.parser.ShortTimeout; // abort, flush
                }
                else
                {
                    timeout=newTimeout;
                }
            }

            this.LogInfo("Stop: Gateway {0}", this.GatewayAddressAsString);
        }
    }
}
