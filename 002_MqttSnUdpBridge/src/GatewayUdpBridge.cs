namespace MqttSnUdpBridge
{
    /// <summary>
    /// Raised with the port name when the serial link drops.
    /// </summary>
    public delegate void DeviceDisconnectedHandler(object sender, DeviceDisconnectedArgs e);
}
