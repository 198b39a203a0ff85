/*
 * Decodes the device status reply into counters and flags. FromMessage builds and parses in one
 * step. Otherwise construct with a message and call ParseMessagePayload, which reads big-endian
 * fields in a fixed sequence and derives the overrun and error booleans from the counts. Updated
 * is set only when a parse reaches its end.
 */
using System;

using MQTTnet;

using TelsaNo.Utilities;


namespace TelsaNo.Topics.System
{
    /// <summary>
    /// subscribe norlerio/sys/status/rsp
    /// </summary>
    public class SystemStatusResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sys/status/rsp";

        /// <summary>
        /// If parsing throws on a short payload, the exception leaves this method and no response
        /// is returned.
        /// </summary>
        public static SystemStatusResponse FromMessage(MqttApplicationMessage msg)
        {
            SystemStatusResponse response = new SystemStatusResponse(msg);
            response.ParseMessagePayload();
            return response;
        }

        public UInt32 StorageBytesSaved { get; set; }
        public UInt16 CommProtocolRxPackets { get; set; }
        public UInt16 CommProtocolTxPackets { get; set; }
        public UInt16 FileSystemOverrunCount { get; set; }
        public UInt16 LiveOverrunCount { get; set; }
        public byte StickyErrNo { get; set; }
        public byte ErrorCounter { get; set; }
        public bool AnyError { get; set; }
        public bool LiveStreamActive { get; set; }
        public bool LiveStreamOverrun { get; set; }
        public bool LiveStreamRecognitionActive { get; set; }
        public bool StorageCollectionOverrun { get; set; }
        public bool Updated { get; set; }

        public bool IsRecording { get; set; }

        public MqttApplicationMessage Message { get; set; }
        /// <summary>
        /// Big-endian layout: bytes 0 to 3 hold the saved byte count and bytes 4 to 7 the flags
        /// word, then the counters. A payload of at least 18 bytes is needed.
        /// </summary>
        public void ParseMessagePayload()
        {
            // A null Message leaves every field untouched and Updated false, so parsing an
            // instance built by the parameterless constructor does nothing instead of throwing.
            if (Message == null)
                return;

            // idx advances by each field's width: the saved count at 0, flags at 4, four UInt16
            // counters at 8, 10, 12 and 14, the sticky error at 16 and the error counter at 17,
            // which totals 18 bytes.
            int idx = 0;

            byte[] p = Message.Payload;
            StorageBytesSaved = ArrayUtilities.BigEndianConverter.ToUInt32(p, idx); idx += 4;
            uint flags = ArrayUtilities.BigEndianConverter.ToUInt32(p, idx); idx += 4;
            // Only bits 0 to 2 are decoded and higher bits are ignored. For example, flags 0x5
            // gives recording and recognition on with the live stream off.
            IsRecording = (flags & 1) != 0;
            LiveStreamActive = (flags & 2) != 0;
            LiveStreamRecognitionActive = (flags & 4) != 0;
            CommProtocolRxPackets = ArrayUtilities.BigEndianConverter.ToUInt16(p, idx); idx += 2;
            CommProtocolTxPackets = ArrayUtilities.BigEndianConverter.ToUInt16(p, idx); idx += 2;
            // The live overrun count comes before the file system overrun count in the payload,
            // which is the reverse of their declaration order above.
            LiveOverrunCount = ArrayUtilities.BigEndianConverter.ToUInt16(p, idx); idx += 2;
            FileSystemOverrunCount = ArrayUtilities.BigEndianConverter.ToUInt16(p, idx); idx += 2;
            StickyErrNo = p[idx++];
            // The last read does not advance idx; nothing follows it.
            ErrorCounter = p[idx];
            // Derived flags: for example, ErrorCounter 3 gives AnyError true. StickyErrNo does not
            // affect AnyError.
            AnyError = ErrorCounter > 0;
            LiveStreamOverrun = LiveOverrunCount > 0;
            StorageCollectionOverrun = FileSystemOverrunCount > 0;
            Updated = true;
        }

        public SystemStatusResponse(MqttApplicationMessage msg)
        {
            Message = msg;
        }

        public SystemStatusResponse()
        {

        }
    }
}
