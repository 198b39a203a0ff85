/*
 * Parses the device UUID reply. The first 32 bytes of the payload hold two 16-byte GUIDs, the
 * class UUID then the device-specific one, and any bytes after them are ignored. Updated becomes
 * true only after both GUIDs are built.
 */
using System;

using MQTTnet;

using TelsaNo.Utilities;

namespace TelsaNo.Topics.System
{
    public class SystemDeviceUuidResponse : INorleRioResponseTopic
    {
        /// <summary>
        /// Topic: norlerio/sys/device/uuids/rsp
        /// </summary>
        public const string Topic = "norlerio/sys/device/uuids/rsp";
        public Guid DeviceClassUuid { get; set; }
        public Guid DeviceSpecificUuid { get; set; }
        public bool Updated { get; set; }

        public MqttApplicationMessage Message { get; set; }


        public void ParseMessagePayload()
        {
            var payload = Message.Payload;

            // SubArray copies through Array.Copy, so a payload shorter than 32 bytes throws
            // ArgumentException before either GUID is set.
            byte[] classTuid = ArrayUtilities.SubArray<byte>(payload, 0, 16);
            byte[] deviceTuid = ArrayUtilities.SubArray<byte>(payload, 16, 16);
            // The Guid(byte[]) constructor reads the first three GUID fields little-endian, so the
            // string form shows payload bytes 0 to 7 in swapped order within each field.
            DeviceClassUuid = new Guid(classTuid);
            DeviceSpecificUuid = new Guid(deviceTuid);

            Updated = true;
        }

        /// <summary>
        /// This constructor only stores the message; Updated keeps its default false until
        /// ParseMessagePayload runs.
        /// </summary>
        public SystemDeviceUuidResponse(MqttApplicationMessage msg)
        {
            Message = msg;
        }

        public SystemDeviceUuidResponse()
        {
            Updated = false;
        }
    }
}
