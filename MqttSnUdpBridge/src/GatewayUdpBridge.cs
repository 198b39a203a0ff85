namespace MqttSnUdpBridge
{
    using Device;
    using Packet;
    using TelsaNo;

    /// <summary>
    /// Raised with the port name when the serial link drops.
    /// </summary>
    public delegate void DeviceDisconnectedHandler(object sender, DeviceDisconnectedArgs e);

    public class DeviceDisconnectedArgs : System.EventArgs
    {
        public string Device { get; set; }
    }

    /// <summary>
    /// Relays MQTT-SN frames between the device (the serial port, or the BLE UART when no serial
    /// port is configured) and the gateway on UDP.
    /// </summary>
    public class GatewayUdpBridge
    {
        private readonly MqttsnSerialDevice serialDevice;
        private readonly MqttsnUdpDevice udpDevice;
        private readonly SocketSend deviceSend;

        public event DeviceDisconnectedHandler DeviceDisconnected;

        public NorleRioInterfaceConfig Config { get; }

        public bool UseBle => string.IsNullOrEmpty(this.Config.SerialPortString);

        public MqttsnBleUartServiceDevice BleDevice { get; }

        public GatewayUdpBridge(NorleRioInterfaceConfig config)
        {
            this.Config = config;
            this.udpDevice = new MqttsnUdpDevice(this, config);
            if (this.UseBle)
            {
                this.BleDevice = new MqttsnBleUartServiceDevice(this, config);
                this.deviceSend = this.BleDevice.Send;
            }
            else
            {
                this.serialDevice = new MqttsnSerialDevice(this, config);
                this.deviceSend = this.serialDevice.Send;
            }
        }

        public bool ConnectDevice()
        {
            return this.UseBle ? this.BleDevice.Connect() : this.serialDevice.Connect();
        }

        public bool ConnectSocket()
        {
            return this.udpDevice.Connect();
        }

        public void StartBridge()
        {
            if (this.UseBle)
                this.BleDevice.Start();
            else
                this.serialDevice.Start();
            this.udpDevice.Start();
        }

        public void Stop()
        {
            if (this.UseBle)
                this.BleDevice.Stop();
            else
                this.serialDevice.Stop();
            this.udpDevice.Stop();
        }

        /// <summary>
        /// The sender of the device side's parser: a frame from the device goes to the gateway.
        /// </summary>
        public static void StaticSocketSend(GatewayUdpBridge parent, MqttsnRawPacket packet)
        {
            parent.udpDevice.Send(packet);
        }

        /// <summary>
        /// The sender of the UDP side's parser: a frame from the gateway goes to the device.
        /// </summary>
        public static void StaticDeviceSend(GatewayUdpBridge parent, MqttsnRawPacket packet)
        {
            parent.deviceSend(packet);
        }

        public void OnDeviceDisconnected(DeviceDisconnectedArgs e)
        {
            this.DeviceDisconnected?.Invoke(this, e);
        }
    }
}
