/*
 * Runs a background task that reads a serial port and feeds the bytes to a packet parser, whose
 * complete frames go to the bridge's socket sender. Send writes frames coming the other way to the
 * port. Connect opens the port, Start launches the reader loop, and Stop clears the shared run
 * flag and waits for the loop to end. The loop tries to reopen a missing or failed port every two
 * seconds, caps each read at what the parser still needs, and takes its read timeout from the
 * parser. After bad input it drops incoming bytes until the line stays quiet for one timeout.
 */
namespace MqttSnUdpBridge.Device
{
    using System;
    using System.Threading.Tasks;
    using TelsaNo;
    using System.IO.Ports;
    using System.Threading;
    using Packet;

    public class MqttsnSerialDevice: LogHelper, IDisposable
    {
        private SerialPort uart;
        /// <summary>
        /// Run flag shared between Stop and the reader loop, which checks it once per pass, so a
        /// stop takes effect only after the current read returns or times out.
        /// </summary>
        private bool shouldRun;
        private Task uartTask;
        /// <summary>
        /// Milliseconds to sleep between attempts to reopen a port that is closed or absent.
        /// </summary>
        private readonly int UartReopenPeriod = 2000; // 2 seconds
        private GatewayUdpBridge parent;
        private NorleRioInterfaceConfig config;
        private MqttsnBytes2Packet packetParser;

        public void Dispose()
        {
            // The reader task must have ended before it can be disposed.
            this.Stop();
            uartTask?.Dispose();
            this.uart?.Dispose();
            packetParser?.Dispose();
        }

        public MqttsnSerialDevice(GatewayUdpBridge parent, NorleRioInterfaceConfig config)
        {
            this.uartTask = null;
            this.shouldRun = false;
            this.config = config;
            this.parent = parent;
            // Only creates the port object; it stays closed until Connect, or the reader loop's
            // Reconnect, opens it.
            this.uart = new SerialPort(this.config.SerialPortString,this.config.BaudRate,Parity.None);
            // Frames this parser completes are passed, with the parent, to StaticSocketSend, which
            // relays them to the UDP side.
            this.packetParser = new MqttsnBytes2Packet("uart", "socket",
                new MqttsnBytes2Packet.Sender(GatewayUdpBridge.StaticSocketSend),
                this.parent);
            this.uart.Handshake = Handshake.None;
            this.uart.StopBits = StopBits.One;
        }

        public void Send(MqttsnRawPacket pkt)
        {
            bool errorOccurred = false;

            // A closed port drops the frame after logging it; nothing is queued or retried.
            if (!this.uart.IsOpen)
            {
                pkt.HexDump(LogLevel.Error, "uart-is-gone");
            }
            else
            {
                pkt.HexDump(LogLevel.Trace);
                try
                {
                    this.uart.Write(pkt.DataBytes,0,pkt.DataBytes.Length);
                }
                catch (InvalidOperationException e)
                {
                    errorOccurred = true;
                    string msg = this.uart.PortName+": error: "+e.Message;
                    pkt.HexDump(LogLevel.Error,msg);
                }

                if (errorOccurred)
                {
                    // Closing on a write error makes the reader loop see a closed port and start
                    // reconnecting.
                    this.uart.Close();
                }
            }
        }
        
        public bool IsOpen => this.uart.IsOpen;

        /// <summary>
        /// Any failure to open counts as the port still being absent; the caller then sleeps
        /// UartReopenPeriod and tries again.
        /// </summary>
        private bool Reconnect()
        {
            try
            {
                this.uart.Open();
                this.LogInfo("uart: {0} restored", this.uart.PortName);
                return true;
            }
            catch (Exception)
            {
                this.LogInfo("uart: {0} still not present", this.uart.PortName);
                return false;
            }
        }

        private void CloseUart()
        {
            // Closing a port whose device has vanished can throw IOException; it is swallowed so
            // the loop can go on to reopen.
            try 
            {
                this.uart.Close();
            }
            catch (System.IO.IOException)
            {
                // ignore
            }
        }

        /// <summary>
        /// External serial device reader and Mqtt-Sn packet parser
        /// </summary>
        private void SerialTask()
        {
            // Set after a read failure so the next pass closes the port before testing it.
            bool reopen = false;
            // While set, every received chunk is logged and discarded; only a read timeout clears
            // it, so resync waits for a quiet gap of ShortTimeout.
            bool shouldFlush = false;
            int timeout = packetParser.InitialTimeout; // default timeout with error

            byte[] bytes = new byte[MqttsnRawPacket.MaxRxTx];

            for (; ; )
            {
                if (!this.shouldRun)
                {
                    this.LogInfo("uart: {0} stop acknowledged", this.uart.PortName);
                    break;
                }

                if (reopen)
                {
                    reopen = false;
                    this.CloseUart();
                }

                // The parser is cleared before each reopen attempt so that a partial frame from
                // before the outage is not joined to new bytes.
                if (!this.uart.IsOpen)
                {
                    packetParser.Clear();
                    if (!this.Reconnect())
                    {
                        // reader has been destroyed or it's not there, we will wait for a while and test again
                        Thread.Sleep(UartReopenPeriod);
                        continue;
                    }
                }

                // The read is capped at the count the parser asks for; a negative count means its
                // state is unusable, so it is reset and the loop enters flush mode with the short
                // timeout.
                int rxNeedCount=packetParser.RxNeedCount;
                if (rxNeedCount<0)
                {
                    packetParser.Clear();
                    shouldFlush = true;
                    rxNeedCount=packetParser.RxNeedCount;
                    timeout = packetParser.ShortTimeout; // it really should not happen
                    System.Diagnostics.Debug.Assert(rxNeedCount>0);
                }

                int bytesRead = 0;

                try
                {
                    // Read blocks until data comes or ReadTimeout passes, which ends flushing.
                    this.uart.ReadTimeout = timeout;
                    bytesRead = this.uart.Read(bytes,0,rxNeedCount);
                }
                catch (TimeoutException)
                {
                    // A timeout means the line went quiet: flushing ends, the parser may expire a
                    // partial frame, and its CurrentTimeout becomes the next read's timeout; idle
                    // is logged only when no bytes were pending.
                    shouldFlush = false;
                    bytesRead = 0;
                    int t1 = packetParser.BytesPresent;
                    packetParser.TimeoutCheck();
                    if(t1==0)
                    {
                        this.LogTickTock(LogLevel.Info, 1, this.uart.PortName + ": idle");
                    }

                    timeout = packetParser.CurrentTimeout;
                    continue;
                }
                catch (Exception e)
                {
                    // Exceptions other than the three listed fall through with bytesRead at zero,
                    // so the pass ends at the zero check below.
                    bytesRead = 0;
                    if (
                        e is System.IO.IOException ||
                        e is System.InvalidOperationException ||
                        e is UnauthorizedAccessException
                    )
                    {
                        // These errors mean the device is gone: the parser is reset, the next pass
                        // closes and reopens the port, and the bridge raises DeviceDisconnected.
                        this.LogError("uart-{0}: disconnected", this.uart.PortName);
                        packetParser.Clear();
                        reopen = true;
                        this.parent.OnDeviceDisconnected(
                            new DeviceDisconnectedArgs() { Device = this.uart.PortName });

                        continue;
                    }
                }

                if (bytesRead==0)
                {
                    continue;
                }

                if(shouldFlush)
                {
                    this.LogHexDump(LogLevel.Error,uart.PortName+": error flushing, rx data", bytes);
                    timeout = packetParser.ShortTimeout;
                    continue;
                }

                // ProcessBytes returns the timeout for the next read, so a return of 50 makes the
                // next read wait 50 ms; zero or below is treated as an abort and starts flushing.
                int newTimeout=packetParser.ProcessBytes(bytes, 0, bytesRead);
                if(newTimeout>0)
                {
                    timeout=newTimeout;
                }
                else // abort, flush
                {
                    shouldFlush = true;
                    timeout = packetParser.ShortTimeout; // abort, flush
                    continue;
                }
            }
        }

        /// <summary>
        /// Task entry point; the instance arrives as a plain object.
        /// </summary>
        private static void StaticSerialTask(object o)
        {
            MqttsnSerialDevice self = (MqttsnSerialDevice)o;
            self.SerialTask();
        }
        
        public void Disconnect()
        {
            this.Stop();

            // Stop has already waited for the reader to finish, so the loop cannot reopen the port
            // after the buffers are discarded and it is closed.
            if(this.uart.IsOpen)
            {
                this.uart.DiscardInBuffer();
                this.uart.DiscardOutBuffer();
                this.uart.Close();
            }
        }
        
        public bool Connect()
        {
            this.LogInfo("uart: {0} @ {1}",this.uart.PortName,this.uart.BaudRate);

            bool retv = false;

            try
            {
                this.uart.Open();
                retv = true;
            }
            catch(Exception e)
            {
                this.LogError("open-uart: {0} @ {1}, Fail: {2}",this.uart.PortName,this.uart.BaudRate, e.Message);
            }

            return(retv);
        }

        public bool Start()
        {
            this.LogInfo("uart: {0} start",this.uart.PortName);
            this.shouldRun = false;
            bool retv;
            try
            {
                // The flag is set before the task starts so that the loop's first check does not
                // end it at once.
                this.shouldRun = true;
                this.uartTask = Task.Factory.StartNew(() => StaticSerialTask(this));
                retv = true;
            }
            catch (System.IO.IOException)
            {
                this.LogError("uart failed to start: " + this.uart.PortName);
                retv = false;
            }

            return(retv);
        }

        public void Stop()
        {
            this.LogInfo("uart: {0} stop",this.uart.PortName);
            this.shouldRun = false;
            if (this.uartTask != null)
            {
                // Blocks until the loop sees the cleared flag, which can take up to the current
                // read timeout or the two-second reopen sleep.
                Task.WaitAll(this.uartTask);
            }
        }
    }
}
