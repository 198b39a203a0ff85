/*
 * Lists the topic strings that MqttClientConnection subscribes to after each connect. Entries come
 * either from the Topic constants of the response classes or from literal strings.
 */
using System.Collections.Generic;

namespace TelsaNo.Topics
{
    public static class ResponseTopics
    {
        /// <summary>
        /// A new response type needs its topic added here, or the broker never delivers that topic
        /// to this client.
        /// </summary>
        public static readonly List<string> SupportedResponseTopics = new List<string>()
        {
            System.SystemDeviceUuidResponse.Topic,
            System.SystemVersionResponse.Topic,
            System.SystemCompileTimeResponse.Topic,
            System.SystemStatusResponse.Topic,
            System.SystemErrorMessage.Topic,
            "norlerio/sensor/list/rsp",
            "norlerio/live/sensor/list/rsp",
            "norlerio/live/raw/data",
            "norlerio/live/set/rate/rsp",
            "norlerio/result/class/data",
            "norlerio/recog/model/uuid/rsp",
            Storage.StorageDirResponse.Topic,
            "norlerio/storage/space/rsp",
            "norlerio/storage/get/data/rsp",
            "norlerio/storage/space/rsp",
            Snapshot.SnapshotListResponse.Topic
        };


    }
}
