/*
 * Turns each MQTT message the client receives into a typed response object chosen by its topic,
 * parses that object's payload, and passes the topic and object to the ParsedMessageHandler
 * delegate given to the constructor. Every known topic follows the same three steps: build the
 * object from the raw message, call ParseMessagePayload, then await the delegate and return. A
 * message on any other topic reaches no handler and only produces a debug line.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using TelsaNo.Topics;
using TelsaNo.Topics.LiveSensors;
using TelsaNo.Topics.Sensor;
using TelsaNo.Topics.System;

namespace TelsaNo.EventHandlers
{
    internal class MqttApplicationMessageRxMessageHandler :
        MQTTnet.Client.Receiving.IMqttApplicationMessageReceivedHandler
    {
        /// <summary>
        /// Set once by the constructor and awaited for every recognised topic; the consumer must
        /// cast the object it receives according to the topic string.
        /// </summary>
        private ParsedMessageHandler ApplicationParsedMessageHandler;

        public async Task HandleApplicationMessageReceivedAsync(MQTTnet.MqttApplicationMessageReceivedEventArgs arg)
        {
            var topic = arg.ApplicationMessage.Topic;

            // A switch on a string compares with exact, case-sensitive equality, so a topic that
            // differs in case or carries a wildcard falls through to the unknown-topic line.
            switch (topic)
            {
                // The topic decides the concrete response type; adding a topic means adding a case
                // that follows the same build, parse and dispatch steps.
                case "norlerio/sensor/list/rsp":
                    var sensorListRsp = new SensorListResponse(arg.ApplicationMessage);
                    // The parse runs before the delegate, so the consumer always receives a parsed
                    // object; an exception thrown while parsing leaves this method before the
                    // delegate is called.
                    sensorListRsp.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, sensorListRsp);
                    // Each known case returns here, so only unmatched topics reach the debug line
                    // after the switch.
                    return;

                case "norlerio/sys/version/rsp":
                    var systemVersion = new SystemVersionResponse(arg.ApplicationMessage);
                    systemVersion.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, systemVersion);
                    return;

                case "norlerio/sys/device/uuids/rsp":
                    var systemDeviceUuid = new SystemDeviceUuidResponse(arg.ApplicationMessage);
                    systemDeviceUuid.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, systemDeviceUuid);
                    return;

                case "norlerio/sys/status/rsp":
                    var systemStatus = new SystemStatusResponse(arg.ApplicationMessage);
                    systemStatus.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, systemStatus);
                    return;

                case "norlerio/storage/space/rsp":
                    var systemStorageSpace = new Topics.Storage.StorageSpaceResponse(arg.ApplicationMessage);
                    systemStorageSpace.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, systemStorageSpace);
                    return;

                case "norlerio/sys/error":
                    var systemError = new SystemErrorMessage(arg.ApplicationMessage);
                    systemError.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, systemError);
                    return;

                case "norlerio/sys/compdatetime/rsp":
                    var compileTimeDate = new SystemCompileTimeResponse(arg.ApplicationMessage);
                    compileTimeDate.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, compileTimeDate);
                    return;

                // This topic, norlerio/sys/error and norlerio/result/class/data have no /rsp
                // suffix; they go through the same dispatch as the request responses.
                case "norlerio/live/raw/data":
                    var liveDataIn = new LiveSensorDataIn(arg.ApplicationMessage);
                    liveDataIn.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, liveDataIn);
                    return;

                case "norlerio/live/set/rate/rsp":
                    var liveSetSampleRateRsp = new LiveSensorSetRateResponse(arg.ApplicationMessage);
                    liveSetSampleRateRsp.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, liveSetSampleRateRsp);
                    return;

                case "norlerio/live/sensor/list/rsp":
                    var liveSensorListRsp = new LiveSensorListResponse(arg.ApplicationMessage);
                    liveSensorListRsp.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, liveSensorListRsp);
                    return;

                case "norlerio/recog/model/uuid/rsp":
                    var recogModelGuideRsp = new Topics.Recognition.RecognitionModelGuidResponse(arg.ApplicationMessage);
                    recogModelGuideRsp.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, recogModelGuideRsp);
                    return;

                case "norlerio/result/class/data":
                    var resultsData = new Topics.Results.ResultClassData(arg.ApplicationMessage);
                    resultsData.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, resultsData);
                    return;

                case "norlerio/storage/dir/rsp":
                    var dirResp = new Topics.Storage.StorageDirResponse(arg.ApplicationMessage);
                    dirResp.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, dirResp);
                    return;

                case "norlerio/storage/get/data/rsp":
                    var getDataResp = new Topics.Storage.StorageGetDataResponse(arg.ApplicationMessage);
                    getDataResp.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, getDataResp);
                    return;

                case "norlerio/snap/list/rsp":
                    var snapListResp = new Topics.Snapshot.SnapshotListResponse(arg.ApplicationMessage);
                    snapListResp.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, snapListResp);
                    return;
            }

            // Debug.WriteLine is compiled only when DEBUG is defined, so in release builds unknown
            // topics are dropped without any output.
            Debug.WriteLine($"Unknown Topic: {arg.ApplicationMessage.Topic}");
        }

        /// <summary>
        /// The delegate is stored as given and is invoked from the receive handler for each
        /// recognised message.
        /// </summary>
        public MqttApplicationMessageRxMessageHandler(ParsedMessageHandler applicationHandler)
        {
            ApplicationParsedMessageHandler = applicationHandler;
        }
    }
}
