/*
 * Xunit tests that fix the wire format of the board's MQTT topics. Each request object's
 * PayloadBytes is compared with a hand-built byte array, and each reply type is given a hand-built
 * payload through Parse before its fields are checked. Integers in these payloads are big-endian,
 * so 0x0102 is sent as 1, 2. Guids are the exception and keep Guid.ToByteArray order. LiveTopics
 * changes the sensor byte order through one MqttClientConnection, yet parses without that
 * connection, so the setting is shared state and the test restores it in a finally block.
 */
using System;
using System.Linq;
using System.Text;
using MQTTnet;
using TelsaNo;
using TelsaNo.Topics;
using TelsaNo.Topics.Collect;
using TelsaNo.Topics.LiveSensors;
using TelsaNo.Topics.Recognition;
using TelsaNo.Topics.Results;
using TelsaNo.Topics.Sensor;
using TelsaNo.Topics.Snapshot;
using TelsaNo.Topics.Storage;
using TelsaNo.Topics.System;
using Xunit;

/// <summary>
/// The board's topics: the bytes each request sends and the fields each reply parses.
/// </summary>
public class TopicTests
{
    /// <summary>
    /// Builds the reply from a message holding the payload, then calls ParseMessagePayload as a
    /// separate step, because the fields are read only there. With no payload bytes, it tests the
    /// empty-reply case.
    /// </summary>
    static T Parse<T>(Func<MqttApplicationMessage, T> reply, params byte[] payload) where T : INorleRioResponseTopic
    {
        var parsed = reply(new MqttApplicationMessage { Payload = payload });
        parsed.ParseMessagePayload();
        return parsed;
    }

    static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

    [Fact]
    public void SystemTopics()
    {
        // Whole seconds become four big-endian bytes, so 0x61020304 is sent as 61 02 03 04.
        Assert.Equal(new byte[] { 0x61, 0x02, 0x03, 0x04 }, new SystemSetDateTime { TimeEpochToSet = TimeSpan.FromSeconds(0x61020304) }.PayloadBytes());
        Assert.Equal(Ascii("app"), new SystemSendReboot("app").PayloadBytes());
        // A null application name is sent as one zero byte, not as an empty payload.
        Assert.Equal(new byte[1], new SystemSendReboot(null).PayloadBytes());

        Assert.Equal("v1.2", Parse(m => new SystemVersionResponse(m), Ascii("v1.2")).SystemVersionString);
        Assert.Equal("Dec 14 2026", Parse(m => new SystemCompileTimeResponse(m), Ascii("Dec 14 2026")).SystemCompileTimeString);

        var classUuid = Guid.NewGuid();
        var deviceUuid = Guid.NewGuid();
        // The reply is 32 bytes: the class Guid and then the device Guid, each in ToByteArray
        // order.
        var uuids = Parse(m => new SystemDeviceUuidResponse(m), classUuid.ToByteArray().Concat(deviceUuid.ToByteArray()).ToArray());
        Assert.Equal((classUuid, deviceUuid), (uuids.DeviceClassUuid, uuids.DeviceSpecificUuid));

        // Saved bytes, flags (recording and recognition), Rx, Tx, live overruns, file overruns,
        // sticky error, error count.
        var status = Parse(m => new SystemStatusResponse(m),
            0, 0, 1, 0, 0, 0, 0, 5, 0, 7, 0, 8, 0, 1, 0, 0, 22, 3);
        // Trace: 0,0,1,0 gives 256 saved bytes. The flag word 0,0,0,5 (binary 101) sets recording
        // and recognition but not live stream. The 16-bit counters then give Rx 7, Tx 8, live
        // overruns 1 and file overruns 0. The last two bytes are sticky error 22 and error count
        // 3.
        Assert.Equal((256u, (ushort)7, (ushort)8, (ushort)1, (ushort)0, (byte)22, (byte)3),
            (status.StorageBytesSaved, status.CommProtocolRxPackets, status.CommProtocolTxPackets, status.LiveOverrunCount,
             status.FileSystemOverrunCount, status.StickyErrNo, status.ErrorCounter));
        // Here the last three flags are true, true and false, alongside sticky error 22, a live
        // overrun count of 1 and a file overrun count of 0.
        Assert.Equal((true, false, true, true, true, false),
            (status.IsRecording, status.LiveStreamActive, status.LiveStreamRecognitionActive, status.AnyError,
             status.LiveStreamOverrun, status.StorageCollectionOverrun));

        // The layout is three 16-bit ids (1, 2, 3), a one-byte sticky code (16) and a 32-bit
        // extended code (0,0,0,78 gives 78), for 11 bytes in all.
        var error = Parse(m => new SystemErrorMessage(m), 0, 1, 0, 2, 0, 3, 16, 0, 0, 0, 78);
        Assert.Equal((1, 2, 3, 16, 78u), (error.MessageId, error.DynamicTopicId, error.FixedTopicId, error.StickyErrorCode, error.ExtendedErrorCode));
        // A short error message keeps what it holds instead of throwing.
        Assert.Equal(9, Parse(m => new SystemErrorMessage(m), 0, 9, 0).MessageId);
    }

    [Fact]
    public void SensorTopics()
    {
        var add = new SensorAdd { SensorCommon = new SensorCommonItems { SensorId = 0x0102, RateHz = 100 } };
        // A 4-byte sensor id is followed by a 4-byte rate. Configuration bytes are added to the
        // end only when they are set.
        Assert.Equal(new byte[] { 0, 0, 1, 2, 0, 0, 0, 100 }, add.PayloadBytes());
        add.SensorCommon.SensorConfigurationBytes = new byte[] { 9, 8 };
        Assert.Equal(new byte[] { 0, 0, 1, 2, 0, 0, 0, 100, 9, 8 }, add.PayloadBytes());

        // The reply is a run of 4-byte ids, so 0,0,0x0A,0x0B reads as 0x0A0B.
        Assert.Equal(new uint[] { 1, 0x0A0B }, Parse(m => new SensorListResponse(m), 0, 0, 0, 1, 0, 0, 0x0A, 0x0B).SensorIdList);
    }

    [Fact]
    public void LiveTopics()
    {
        var start = new LiveSensorStart();
        start.SensorRequestData.Add(new LiveSensorRequestData { SensorId = 3, MinimumSamplesPerPacket = 10 });
        // A one-byte sensor count comes first. Each sensor then takes a 4-byte id and a one-byte
        // minimum sample count.
        Assert.Equal(new byte[] { 1, 0, 0, 0, 3, 10 }, start.PayloadBytes());

        var rate = new LiveSensorSetRateRequest();
        rate.SensorRateList.Add(new SensorCommonItems { SensorId = 3, RateHz = 100, SensorCountDown = 4 });
        // The count byte and the id are followed by SensorCountDown as 4 bytes. RateHz (100) is
        // not sent.
        Assert.Equal(new byte[] { 1, 0, 0, 0, 3, 0, 0, 0, 4 }, rate.PayloadBytes());

        // Each entry is a 4-byte id followed by a 4-byte rate.
        var rates = Parse(m => new LiveSensorSetRateResponse(m), 0, 0, 0, 3, 0, 0, 0, 50);
        Assert.Equal((3u, 50u), (rates.SensorSetRates.Single().SensorId, rates.SensorSetRates.Single().RateHz));
        var list = Parse(m => new LiveSensorListResponse(m), 0, 0, 0, 3, 0, 0, 0, 50, 0, 0, 0, 4, 0, 0, 0, 25);
        Assert.Equal(new[] { (3u, 50u), (4u, 25u) }, list.SensorList.Select(s => (s.SensorId, s.RateHz)));
        // The same object parsing a later reply holds that reply's sensors only.
        list.Message = new MqttApplicationMessage { Payload = new byte[] { 0, 0, 0, 5, 0, 0, 0, 10 } };
        // The second parse replaces the list instead of appending to it.
        list.ParseMessagePayload();
        Assert.Equal(new[] { (5u, 10u) }, list.SensorList.Select(s => (s.SensorId, s.RateHz)));
        // An empty payload gives an empty list, not null.
        Assert.Empty(Parse(m => new LiveSensorListResponse(m)).SensorList);

        // Sensor 3, sequence 9, samples 0x0102 and 0x0304 in the sensors' byte order.
        byte[] raw = { 0, 0, 0, 3, 9, 0x02, 0x01, 0x04, 0x03 };
        // The header is a 4-byte id and a 1-byte sequence number; every byte after it is sample
        // data.
        var data = Parse(m => new LiveSensorDataIn(m), raw);
        Assert.Equal((3u, (byte)9), (data.SensorId, data.PacketSequenceNum));
        // SamplesAsBytes is the payload after the 5-byte header, unchanged.
        Assert.Equal(raw.Skip(5), data.SamplesAsBytes);
        // With the default setting, samples are read little-endian: 0x02,0x01 gives 0x0102.
        Assert.Equal(new short[] { 0x0102, 0x0304 }, data.SamplesAsInt16);
        // The connection is built with null only to reach SetSensorsEndian. Setting false reads
        // the same bytes big-endian.
        var connection = new MqttClientConnection(null);
        connection.SetSensorsEndian(false);
        try
        {
            Assert.Equal(new short[] { 0x0201, 0x0403 }, Parse(m => new LiveSensorDataIn(m), raw).SamplesAsInt16);
        }
        finally
        {
            // Restoring the setting even when an assertion fails keeps other sample parsing on the
            // default order.
            connection.SetSensorsEndian(true);
        }
        // An odd number of sample bytes gives no Int16 samples.
        Assert.Empty(Parse(m => new LiveSensorDataIn(m), 0, 0, 0, 3, 9, 1).SamplesAsInt16);
    }

    [Fact]
    public void CollectTopics()
    {
        // The prefix is sent as ASCII with no terminator.
        Assert.Equal(Ascii("run1_"), new CollectPrefixSet { FileNamePrefix = "run1_" }.PayloadBytes());
        Assert.Equal(new byte[] { 0, 0, 1, 2 }, new CollectSensorEnable { SensorId = 0x0102 }.PayloadBytes());
        Assert.Equal(new byte[] { 0, 0, 0, 5 }, new CollectSensorDisable { SensorId = 5 }.PayloadBytes());
        var collection = Guid.NewGuid();
        // The collection Guid is sent in ToByteArray order.
        Assert.Equal(collection.ToByteArray(), new CollectStart(collection).PayloadBytes());
    }

    [Fact]
    public void RecognitionAndResultTopics()
    {
        // The model number is 16-bit.
        Assert.Equal(new byte[] { 0, 2 }, new RecognitionRequestModelGuid { ModelNumberRequested = 2 }.PayloadBytes());
        var model = Guid.NewGuid();
        // A 2-byte index is followed by the 16-byte model Guid.
        var modelReply = Parse(m => new RecognitionModelGuidResponse(m), new byte[] { 0, 2 }.Concat(model.ToByteArray()).ToArray());
        Assert.Equal(((ushort)2, model), (modelReply.ModelIndex, modelReply.ModelGuid));

        var start = new ResultClassStart(ResultDataType.ResultsWithFeatures);
        Assert.True(start.HasPayload);
        // ResultsWithFeatures is sent as the 16-bit value 2.
        Assert.Equal(new byte[] { 0, 2 }, start.PayloadBytes());

        // The header is a 2-byte type (1, ResultsOnly), an 8-byte timestamp (256), a 2-byte model
        // (3) and a 2-byte class (7), for 14 bytes.
        byte[] header = { 0, 1, 0, 0, 0, 0, 0, 0, 1, 0, 0, 3, 0, 7 };
        var resultOnly = Parse(m => new ResultClassData(m), header);
        Assert.Equal((ResultDataType.ResultsOnly, 256ul, (ushort)3, (ushort)7), (resultOnly.DataType, resultOnly.TimeStamp, resultOnly.ModelNum, resultOnly.Classification));
        Assert.Null(resultOnly.FeatureVector);
        // With type 2, the parser reads a count byte and then that many feature bytes.
        header[1] = 2;
        var withFeatures = Parse(m => new ResultClassData(m), header.Concat(new byte[] { 2, 11, 12 }).ToArray());
        Assert.Equal((ResultDataType.ResultsWithFeatures, (byte)2), (withFeatures.DataType, withFeatures.FeatureVectorCount));
        Assert.Equal(new byte[] { 11, 12 }, withFeatures.FeatureVector);
    }

    [Fact]
    public void StorageTopics()
    {
        // A CRC of the nine ASCII digits is a standard check of the algorithm. The block checksums
        // below must match this value.
        Assert.Equal(0x31C3, Crc16.CalculateCrc(Ascii("123456789")));

        Assert.Equal(Ascii("/default/*.*"), new StorageDirRequest().PayloadBytes());
        var entry = Parse(m => new StorageDirResponse(m), new byte[] { 0, 1, 0, 0, 4, 0, 0, 0, 0, 60 }.Concat(Ascii("a.bin")).ToArray());
        // The entry is a 2-byte index, a 4-byte size (0,0,4,0 gives 1024), 4-byte Unix seconds (60
        // gives 00:01:00 on 1 January 1970) and then the ASCII name up to the end.
        Assert.Equal(((ushort)1, 1024u, new DateTime(1970, 1, 1, 0, 1, 0), "a.bin"), (entry.Index, entry.FileByteSize, entry.UnixTime, entry.FileName));
        // The empty reply ends the listing: no file.
        Assert.Null(Parse(m => new StorageDirResponse(m)).FileName);

        Assert.Equal(Ascii("/default/a.bin"), new StorageDelete { FileToDelete = "/default/a.bin" }.PayloadBytes());
        Assert.Equal(Ascii("/default/"), new StorageSpaceRequest().PayloadBytes());
        // The fields are total 256, in use 64, put 8 and get 4. FreeSpaceKbytes (192) is not in
        // the payload and is computed as 256 minus 64.
        var space = Parse(m => new StorageSpaceResponse(m), 0, 0, 1, 0, 0, 0, 0, 64, 0, 0, 0, 8, 0, 0, 0, 4).StorageFileInfo;
        Assert.Equal((256u, 64u, 192u, 8u, 4u), (space.TotalSize, space.KBytesInUse, space.FreeSpaceKbytes, space.PutSize, space.GetSize));

        // A 4-byte transaction id and a 4-byte block size (256 as 0,0,1,0) are followed by the
        // ASCII path.
        Assert.Equal(new byte[] { 0, 0, 0, 7, 0, 0, 1, 0, (byte)'/', (byte)'f' }, new StorageGetStart { TransactionId = 7, BlockSize = 256, FilePathToGet = "/f" }.PayloadBytes());
        Assert.Equal(new byte[] { 0, 0, 0, 7, 0, 0, 0, 2 }, new StorageGetDataRequest { TransactionId = 7, BlockNumber = 2 }.PayloadBytes());
        Assert.Equal(new byte[] { 0, 0, 0, 7 }, new StorageGetDone { TransactionId = 7 }.PayloadBytes());

        byte[] block = Ascii("123456789");
        // The fields are transaction 7, block 2, 2-byte size 9 and 2-byte CRC 0x31C3, the check
        // value above, followed by the data.
        byte[] blockHeader = { 0, 0, 0, 7, 0, 0, 0, 2, 0, 9, 0x31, 0xC3 };
        var good = Parse(m => new StorageGetDataResponse(m), blockHeader.Concat(block).ToArray());
        Assert.True(good.ValidData);
        Assert.Equal((7u, 2u, (ushort)9), (good.FileDataBlock.TransactionId, good.FileDataBlock.BlockNumber, good.FileDataBlock.ActualSize));
        Assert.Equal(block, good.FileDataBlock.ByteBuffer);
        // A wrong CRC byte only clears ValidData; parsing does not throw.
        blockHeader[11] = 0xC4;
        Assert.False(Parse(m => new StorageGetDataResponse(m), blockHeader.Concat(block).ToArray()).ValidData);

        var file = new StorageFileSendData { TransactionId = 8, TotalSize = 5, BlockSize = 2, FileName = "b" };
        // Five bytes in blocks of two give blocks 0, 1 and 2 with sizes 2, 2 and 1. The last block
        // holds only the one remaining byte.
        file.CreateDataBlocks(new byte[] { 1, 2, 3, 4, 5 });
        Assert.Equal(new[] { (0u, (ushort)2), (1u, (ushort)2), (2u, (ushort)1) }, file.BlocksToSend.Select(b => (b.BlockNumber, b.ActualSize)));
        Assert.All(file.BlocksToSend, b => Assert.True(b.CheckCrc()));
        Assert.Equal(new byte[] { 5 }, file.BlocksToSend[2].ByteBuffer);
        Assert.Equal(Crc16.CalculateCrc(new byte[] { 1, 2, 3, 4, 5 }), file.FileCrc16);
        // BitConverter uses host byte order. Swapping crc[1] and crc[0] gives big-endian order on
        // a little-endian host.
        var crc = System.BitConverter.GetBytes(file.FileCrc16);
        // The payload is transaction id, total size, block size, the 2-byte file CRC and then the
        // name.
        Assert.Equal(new byte[] { 0, 0, 0, 8, 0, 0, 0, 5, 0, 0, 0, 2, crc[1], crc[0], (byte)'b' }, new StoragePutStart { FileToSend = file }.PayloadBytes());
        Assert.Equal(new byte[] { 0, 0, 0, 8 }, new StoragePutDone { TransactionId = 8 }.PayloadBytes());
    }

    [Fact]
    public void SnapshotTopics()
    {
        // A 4-byte sensor id is followed by a 4-byte sample count.
        Assert.Equal(new byte[] { 0, 0, 0, 7, 0, 0, 1, 0 }, new SnapshotDataRequest { SensorId = 7, NumberOfSamples = 256 }.PayloadBytes());
        // Buffer size, sensor id and rate are each 4 bytes, followed by the format text "<h" to
        // the end.
        var list = Parse(m => new SnapshotListResponse(m), 0, 0, 0, 64, 0, 0, 0, 7, 0, 0, 0, 50, (byte)'<', (byte)'h');
        Assert.Equal((64u, 7u, 50u, "<h"), (list.BufferSize, list.SensorId, list.SampleRate, list.PythonStructFormat));
    }
}
