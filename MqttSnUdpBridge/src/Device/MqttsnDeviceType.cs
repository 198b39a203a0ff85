/*
 * Declares the callback type used to hand one raw packet to a sender.
 */
namespace MqttSnUdpBridge.Device
{
    using Packet;

    public delegate void SocketSend(MqttsnRawPacket pkt);
}
