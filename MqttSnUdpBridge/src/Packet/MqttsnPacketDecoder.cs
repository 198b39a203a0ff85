/*
 * Maps the type byte of a received raw packet to the parsed-message class for that type and
 * returns it as a plain object for the caller to inspect. ReadPacketType skips the one-byte or
 * three-byte length prefix and reads the next byte. It throws InvalidOperationException when fewer
 * than 2 bytes are buffered. Most constructors reached here decode at once: they copy the bytes
 * into their own buffer and throw MqttsnDecodeError or MqttsnRdError if the body does not match.
 * Those errors leave this method as exceptions, never as a null return.
 */
using MqttSnUdpBridge.Packet.Parsed;
namespace MqttSnUdpBridge.Packet
{
    /// <summary>Simple factory to decode packets.</summary>
    class MqttsnPacketDecoder
    {

        /// <summary>Decode a packet, pick the right decoder.</summary>
        /// <param name="pkt">The packet to be decoded.</param>
        public static object DecodePacket(MqttsnRawPacket pkt)
        {
            // determine the type.
            var t = pkt.ReadPacketType();
            // no such thing as a illegal packet, just unknown values. can be handled upstream.
            switch (t)
            {
                case MqttsnMsgType.Advertise:
                    return new MqttsnAdvertise(pkt);
                case MqttsnMsgType.Searchgw:
                    return new MqttsnSearchGateway(pkt);
                case MqttsnMsgType.Gwinfo:
                    return new MqttsnGatewayInfo(pkt);
                // Reserved types get their own classes, whose Decode skips whatever body is
                // present instead of failing on it.
                case MqttsnMsgType.Reserved3:
                    return new MqttsnReserved3(pkt);
                case MqttsnMsgType.Connect:
                    return new MqttsnConnect(pkt);
                case MqttsnMsgType.Connack:
                    return new MqttsnConnAck(pkt);
                case MqttsnMsgType.Willtopicreq:
                    return new MqttsnWilltopicreq(pkt);
                case MqttsnMsgType.Willtopic:
                    return new MqttsnWilltopic(pkt);
                case MqttsnMsgType.Willmsgreq:
                    return new MqttsnWillmsgreq(pkt);
                case MqttsnMsgType.Willmsg:
                    return new MqttsnWillmsg(pkt);
                case MqttsnMsgType.Register:
                    return new MqttsnRegister(pkt);
                case MqttsnMsgType.Regack:
                    return new MqttsnRegack(pkt);
                case MqttsnMsgType.Publish:
                    return new MqttsnPublish(pkt);
                case MqttsnMsgType.Puback:
                    return new MqttsnPuback(pkt);
                case MqttsnMsgType.Pubcomp:
                    return new MqttsnPubcomp(pkt);
                case MqttsnMsgType.Pubrec:
                    return new MqttsnPubrec(pkt);
                case MqttsnMsgType.Pubrel:
                    return new MqttsnPubrel(pkt);
                case MqttsnMsgType.Reserved11:
                    return new MqttsnReserved11(pkt);
                case MqttsnMsgType.Subscribe:
                    return new MqttsnSubscribe(pkt);
                case MqttsnMsgType.Suback:
                    return new MqttsnSuback(pkt);
                case MqttsnMsgType.Unsubscribe:
                    return new MqttsnUnsubscribe(pkt);
                case MqttsnMsgType.Unsuback:
                    return new MqttsnUnsuback(pkt);
                case MqttsnMsgType.Pingreq:
                    return new MqttsnPingreq(pkt);
                case MqttsnMsgType.Pingresp:
                    return new MqttsnPingresp(pkt);
                case MqttsnMsgType.Disconnect:
                    return new MqttsnDisconnect(pkt);
                case MqttsnMsgType.Reserved19:
                    return new MqttsnReserved19(pkt);
                case MqttsnMsgType.Willtopicupd:
                    return new MqttsnWilltopicupd(pkt);
                case MqttsnMsgType.Willtopicresp:
                    return new MqttsnWilltopicresp(pkt);
                case MqttsnMsgType.Willmsgupd:
                    return new MqttsnWillmsgupd(pkt);
                case MqttsnMsgType.Willmsgresp:
                    return new MqttsnWillmsgresp(pkt);
                // This constructor passes only the type to the base constructor, so the returned
                // object's buffer stays empty and none of pkt's bytes are copied.
                case MqttsnMsgType.EncapsualtedMsg:
                    return new MqttsnEncapsualtedMsg(pkt);
                // Any type byte without a case lands here, including values outside the named enum
                // members, so an odd type never throws at this point.
                default:
                    return new MqttsnUnknown(pkt);
            }
            // unreachable.
        }
    }   // MqttsnPacketDecoder
}
