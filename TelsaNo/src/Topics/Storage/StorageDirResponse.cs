using System;
using System.Text;

using MQTTnet;
using MQTTnet.Protocol;

using TelsaNo.Utilities;

namespace TelsaNo.Topics.Storage
{
    /// <summary>
    /// list directory - response
    /// subscribe on norlerio/storage/dir/rsp
    /// </summary>
    public class StorageDirResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/storage/dir/rsp";

        public UInt16 Index { get; set; }
        public UInt32 FileByteSize { get; set; }
        public DateTime UnixTime { get; set; }
        public string FileName { get; set; }

        public MqttApplicationMessage Message { get; set; }

        /// <summary>
        /// Layout: UInt16 index, UInt32 size, UInt32 Unix seconds, then the ASCII name from byte 10
        /// onward. The zero-length end-of-list reply leaves FileName null: no file.
        /// </summary>
        public void ParseMessagePayload()
        {
            byte[] p = Message.Payload;
            if (p.Length == 0)
                return;
            Index = ArrayUtilities.BigEndianConverter.ToUInt16(p, 0);
            FileByteSize = ArrayUtilities.BigEndianConverter.ToUInt32(p, 2);
            uint rawTime = ArrayUtilities.BigEndianConverter.ToUInt32(p, 6);
            // The DateTime has Kind Unspecified even though the seconds count from the Unix epoch.
            DateTime epochStart = new DateTime(1970, 1, 1);
            UnixTime = epochStart.Add(TimeSpan.FromSeconds(rawTime));
            FileName = Encoding.ASCII.GetString(p, 10, p.Length - 10);
        }

        public StorageDirResponse(MqttApplicationMessage msg)
        {
            Message = msg;
        }
    }
}
