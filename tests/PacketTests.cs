/*
 * Tests the MQTT-SN frame reader, the decoder, the Encode of each message type, and the
 * process-wide topic table. Frame feeds bytes into a MqttsnRawPacket in one RxMoreBytes call, as a
 * device reader would, and Decode passes that frame to MqttsnPacketDecoder. The round trip encodes
 * each message, frames the bytes, decodes them and encodes again to compare. The topic table test
 * swaps in a fresh static table first, because StaticTopicTable.TopicTable is shared by the whole
 * process.
 */
using System;
using System.Linq;
using System.Text;
using MqttSnUdpBridge;
using MqttSnUdpBridge.Packet;
using MqttSnUdpBridge.Packet.Parsed;
using MqttSnUdpBridge.Utilities;
using Xunit;

/// <summary>
/// MQTT-SN framing, decoding and encoding, and the topic table behind the decoded text.
/// </summary>
public class PacketTests
{
    static MqttsnRawPacket Frame(params byte[] bytes)
    {
        var raw = new MqttsnRawPacket("board", "gateway");
        raw.RxMoreBytes(bytes);
        return raw;
    }

    static MqttsnParsedMsg Decode(params byte[] bytes) => (MqttsnParsedMsg)MqttsnPacketDecoder.DecodePacket(Frame(bytes));

    static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

    [Fact]
    public void FramingCountsWhatEachLengthFormStillNeeds()
    {
        var raw = new MqttsnRawPacket("board", "gateway");
        // A frame with no bytes needs two, the length byte and the type or the second length byte,
        // and waits with the long timeout.
        Assert.Equal((2, raw.LongTimeout), (raw.RxNeedCount, raw.GetTimeout()));
        raw.RxMoreBytes(new byte[] { 5, 0x0C });
        // Length 5 with two bytes in leaves 3 to come, and a frame already begun waits only the
        // short timeout.
        Assert.Equal((3, raw.ShortTimeout), (raw.RxNeedCount, raw.GetTimeout()));
        raw.RxMoreBytes(new byte[] { 1, 2, 3 });
        Assert.Equal((0, 5), (raw.RxNeedCount, raw.PacketLength));

        // The 3-byte form: 01, then the length, which counts those 3 bytes.
        raw = Frame(1);
        // A first byte of 1 marks the 3-byte form, so two more length bytes are needed before the
        // length is known.
        Assert.Equal(2, raw.RxNeedCount);
        raw.RxMoreBytes(new byte[] { 0x01, 0x04 });
        // 0x0104 is 260; three bytes are present, so 257 remain.
        Assert.Equal((257, 260), (raw.RxNeedCount, raw.PacketLength));

        // Lengths that can't be: zero, and beyond MaxRxTx.
        Assert.Equal(-1, Frame(0, 0x0C).RxNeedCount);
        // 0xFFFF in the 3-byte form is beyond MaxRxTx, so the frame gives -1 rather than a count.
        Assert.Equal(-1, Frame(1, 0xFF, 0xFF).RxNeedCount);

        // A partial frame is dropped once it is older than the short timeout.
        raw = Frame(5, 0x0C);
        // A check made right after the bytes arrived keeps them.
        raw.TimeoutCheck();
        Assert.Equal(2, raw.BytesPresent);
        // Moving the timestamp back by ShortTimeout ages the frame enough for the check to drop
        // it, leaving a fresh frame that again needs two bytes.
        raw.LastTxRxTimeStamp -= (uint)raw.ShortTimeout;
        raw.TimeoutCheck();
        Assert.Equal((0, 2), (raw.BytesPresent, raw.RxNeedCount));
    }

    [Fact]
    public void EveryMessageEncodesToBytesThatDecodeBackToIt()
    {
        // The list holds every message type that the bridge encodes, some in two forms: PUBLISH
        // with short data and with 300 bytes, which forces the 3-byte length, SUBSCRIBE by name
        // (flags 0x20) and by topic id (0x21), DISCONNECT with and without a duration, and
        // WILLTOPICUPD empty and with a topic.
        MqttsnParsedMsg[] messages =
        {
            new MqttsnAdvertise(null) { GwId = 1, Duration = 900 },
            new MqttsnSearchGateway(null) { Radius = 2 },
            new MqttsnGatewayInfo(null) { GwId = 3, GwAddr = new byte[] { 10, 0, 0, 1 } },
            new MqttsnConnect(null) { Flags = new MqttsnFlags { ByteValue = 0x04 }, ProtocolId = 1, Duration = 60, ClientId = new MqttsnStringByteConverter("board") },
            new MqttsnConnAck(null) { ReturnCode = 3 },
            new MqttsnWilltopicreq(null),
            new MqttsnWilltopic(null) { Flags = new MqttsnFlags { ByteValue = 0x30 }, WillTopic = new MqttsnStringByteConverter("will/t") },
            new MqttsnWillmsgreq(null),
            new MqttsnWillmsg(null) { WillMsg = new MqttsnStringByteConverter("bye") },
            new MqttsnRegister(null) { MsgId = 5, TopicName = new MqttsnStringByteConverter("a/b") },
            new MqttsnRegack(null) { TopicIdInPacket = 3, MsgId = 5, ReturnCode = 0 },
            new MqttsnPublish(null) { Flags = new MqttsnFlags { ByteValue = 0x20 }, TopicIdInPacket = 3, MsgId = 6, Data = new MqttsnStringByteConverter(new byte[] { 0, 1, 0xFF }) },
            new MqttsnPublish(null) { TopicIdInPacket = 3, MsgId = 7, Data = new MqttsnStringByteConverter(new string('x', 300)) },
            new MqttsnPuback(null) { TopicIdInPacket = 3, MsgId = 6, ReturnCode = 1 },
            new MqttsnPubrec(null) { MsgId = 7 },
            new MqttsnPubrel(null) { MsgId = 7 },
            new MqttsnPubcomp(null) { MsgId = 7 },
            new MqttsnSubscribe(null) { Flags = new MqttsnFlags { ByteValue = 0x20 }, MsgId = 8, TopicName = new MqttsnStringByteConverter("a/#") },
            new MqttsnSubscribe(null) { Flags = new MqttsnFlags { ByteValue = 0x21 }, MsgId = 8, TopicIdInPacket = 4 },
            new MqttsnSuback(null) { Flags = new MqttsnFlags { ByteValue = 0x20 }, TopicIdInPacket = 4, MsgId = 8, ReturnCode = 0 },
            new MqttsnUnsubscribe(null) { MsgId = 9, TopicName = new MqttsnStringByteConverter("a/#") },
            new MqttsnUnsuback(null) { MsgId = 9 },
            new MqttsnPingreq(null) { ClientId = new MqttsnStringByteConverter("board") },
            new MqttsnPingresp(null),
            new MqttsnDisconnect(null),
            new MqttsnDisconnect(null) { DurationPresent = true, Duration = 30 },
            new MqttsnWilltopicupd(null),
            new MqttsnWilltopicupd(null) { IsDelete = false, Flags = new MqttsnFlags { ByteValue = 0x10 }, WillTopic = new MqttsnStringByteConverter("w") },
            new MqttsnWilltopicresp(null) { ReturnCode = 1 },
            new MqttsnWillmsgupd(null) { WillMsg = new MqttsnStringByteConverter("bye2") },
            new MqttsnWillmsgresp(null) { ReturnCode = 2 },
        };

        foreach (var message in messages)
        {
            // Encode is looked up on the runtime type and invoked by reflection; it fills
            // DataBytes and EncodeOk.
            message.GetType().GetMethod("Encode").Invoke(message, null);
            Assert.True(message.EncodeOk);
            var raw = Frame(message.DataBytes);
            // The encoded bytes make exactly one whole frame, with nothing more needed.
            Assert.Equal(0, raw.RxNeedCount);
            var decoded = (MqttsnParsedMsg)MqttsnPacketDecoder.DecodePacket(raw);
            Assert.IsType(message.GetType(), decoded);
            Assert.True(decoded.DecodeOk);
            // Encoding the decoded message again gives the same bytes, so every field came back.
            var bytes = message.DataBytes;
            decoded.GetType().GetMethod("Encode").Invoke(decoded, null);
            Assert.Equal(bytes, decoded.DataBytes);
        }
        // 7 bytes and 300 of data in the 1-byte form are 309 in the 3-byte form.
        Assert.Equal(new byte[] { 1, 0x01, 0x35 }, messages[12].DataBytes.Take(3));
        // Data that is not text is shown by AsStringSafe as hex bytes separated by spaces.
        Assert.Equal("00 01 ff", ((MqttsnPublish)Decode(messages[11].DataBytes)).Data.AsStringSafe);
    }

    [Fact]
    public void ReservedEncapsulatedAndUnknownTypesStillDecode()
    {
        Assert.IsType<MqttsnReserved3>(Decode(3, 0x03, 1));
        Assert.IsType<MqttsnReserved11>(Decode(2, 0x11));
        Assert.IsType<MqttsnReserved19>(Decode(2, 0x19));
        Assert.IsType<MqttsnEncapsualtedMsg>(Decode(3, 0xFE, 1));
        // Type 0x30 has no class of its own, so it decodes to MqttsnUnknown, and this still counts
        // as a good decode.
        var unknown = Decode(4, 0x30, 1, 2);
        Assert.IsType<MqttsnUnknown>(unknown);
        Assert.True(unknown.DecodeOk);
        // A body that does not fit its type is a decode error.
        Assert.Throws<MqttsnDecodeError>(() => Decode(4, 0x05, 0, 0));
    }

    [Fact]
    public void RegisterAndRegackNameATopicIdThatTheDecodedTextShows()
    {
        // A new table drops any topic that earlier tests registered.
        StaticTopicTable.TopicTable = new MqttsnTopicTable();
        // Length 11 is 6 header bytes plus the 5 of "a/b/c"; the topic id field is 0 and the msg
        // id is 5.
        byte[] register = new byte[] { 11, 0x0A, 0, 0, 0, 5 }.Concat(Ascii("a/b/c")).ToArray();
        Decode(register);
        // A REGACK with return code 2, and one whose msg id 6 matches no REGISTER, add no entry.
        Decode(7, 0x0B, 0, 3, 0, 5, 2);
        Decode(7, 0x0B, 0, 3, 0, 6, 0);
        Assert.Null(StaticTopicTable.TopicTable.FindById(3));

        // With return code 0 and msg id 5, the REGACK gives topic id 3 the name that REGISTER 5
        // carried.
        Assert.EndsWith("topic(0x0003) a/b/c", Decode(7, 0x0B, 0, 3, 0, 5, 0).Title);
        Assert.Equal("a/b/c", StaticTopicTable.TopicTable.FindById(3).Name);
        // PUBLISH, PUBACK, SUBSCRIBE by id, SUBACK and UNSUBSCRIBE by id each look topic 3 up and
        // show its name.
        Assert.EndsWith("topic(0x0003) a/b/c", Decode(9, 0x0C, 0, 0, 3, 0, 7, 1, 2).Title);
        Assert.EndsWith("topic(0x0003) a/b/c", Decode(7, 0x0D, 0, 3, 0, 7, 0).Title);
        Assert.EndsWith("topic(0x0003) a/b/c", Decode(7, 0x12, 0x21, 0, 8, 0, 3).Title);
        Assert.EndsWith("topic(0x0003) a/b/c", Decode(8, 0x13, 0x20, 0, 3, 0, 8, 0).Title);
        Assert.EndsWith("topic(0x0003) a/b/c", Decode(7, 0x14, 0x21, 0, 9, 0, 3).Title);
    }
}
