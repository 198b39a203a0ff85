using MQTTnet.Protocol;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    /// <summary>
    /// delete file from storage - RamDisk or Flash. This action can only be performed when all
    /// applications are stopped. Response is comming from Storage Put Request.
    /// 'filename' as payload of this message contains name of the file and can be suffixed by
    /// '.csv' for comma separated file or  '.bin' for bytes or empty for bytes.
    /// File name is case sensitive.
    ///
    /// publish norlerio/storage/del
    /// </summary>
    public class StorageDelete : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic { get { return "norlerio/storage/del"; } }
        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return true; } }

        /// <summary>
        /// Full path to file. /default followed by wild card filter.
        /// </summary>
        public string FileToDelete { get; set; }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }

        /// <summary>
        /// FileToDelete has no default; a null value makes GetBytes throw. The name is sent as
        /// ASCII, so non-ASCII characters are replaced.
        /// </summary>
        public byte[] PayloadBytes()
        {
            return Encoding.ASCII.GetBytes(FileToDelete);
        }

        public StorageDelete()
        {
        }
    }
}
