using MQTTnet;
using MQTTnet.Protocol;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    /// <summary>
    /// list directory - RamDisk or Flash is selectable. Target device responses with list of the files
    /// in path area. Each file with flags that compose RecordingCredentialsMessage file.
    ///
    /// Each file is separate norlerio/storage/dir/rsp topic. 0 length rsp is end of files.
    /// 
    /// wildcards: * any chars, ? a single char
    /// publish norlerio/storage/dir/req
    /// </summary>
    public class StorageDirRequest : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic { get { return "norlerio/storage/dir/req"; } }
        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return true; } }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }

        /// <summary>
        /// By default this lists every file under /default. The device replies once per file and
        /// ends with a zero-length response.
        /// </summary>
        public string PathToList { get; set; } = "/default/*.*";

        public byte[] PayloadBytes()
        {
            return Encoding.ASCII.GetBytes(PathToList);
        }

        public StorageDirRequest()
        {
        }
    }
}
