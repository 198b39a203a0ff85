/*
 * Carries every run setting, filled either by CommandLineParser from the option attributes or by
 * Newtonsoft.Json from the JsonProperty keys. When a JSON file is given, RunProgram takes all
 * values from it and ignores the other command-line options. The Option Default values do not
 * apply to the JSON path, so a key missing from the file leaves the property at its type default
 * (0, null or false).
 */
using System.IO.Ports;
using CommandLine;
using MqttSnUdpBridge;
using Newtonsoft.Json;

namespace MqttConsoleApp
{
  class ProgramOptions
  {

    /// <summary>
    /// A JSON file must use these JsonProperty keys, which differ in spelling and case from the
    /// long option names; for example, the log level is the key log_level in the file but
    /// BrokerPort is a capitalized key.
    /// </summary>
    [JsonProperty("log_level")]
    [Option('l', "log_level", Required = false, HelpText = "log level 0-off, max = 99", Default = LogLevel.Info)]
    public LogLevel LogLevel { get; set; }

    [JsonProperty("log_filename")]
    [Option('f', "log_filename", Required = false, HelpText = "Log filename, default: logfile.txt", Default = "logfile.txt")]
    public string LogFilename { get; set; }

    [JsonProperty("BrokerPort")]
    [Option('p', "brokerport", HelpText = "Set Port for broker to run on", Required = false, Default = 1883)]
    public int BrokerPort { get; set; }

    /// <summary>
    /// RunProgram parses this with IPAddress.Parse, and text that fails to parse is logged as fatal
    /// before anything starts.
    /// </summary>
    [JsonProperty("GatewayIP")]
    [Option('g', "gatewayip", HelpText = "Set Port for gateway to run on", Required = false, Default = "127.0.0.1")]
    public string GatewayIp { get; set; }

    [JsonProperty("GatewayPort")]
    [Option('G', "gatewayport", HelpText = "Set Port for gateway to run on", Required = false, Default = 10000)]
    public int GatewayPort { get; set; }

    /// <summary>
    /// This and the two characteristic values are turned into Guid objects by RunProgram, so each
    /// must be in a GUID text format.
    /// </summary>
    [JsonProperty("BLEServiceUUID")]
    [Option('s', "serviceuuid", HelpText = "BLE Service UUID", Required = false, Default = "6E400001-B5A3-F393-E0A9-E50E24DCCA9E")]
    public string ServiceUuid { get; set; }

    [JsonProperty("BLEReceiveUUID")]
    [Option('r', "rxuuid", HelpText = "Chacteristic PC will receive on. THIS SHOULD MATCH DEVICE TX Characteristic", Required = false, Default = "6E400003-B5A3-F393-E0A9-E50E24DCCA9E")]
    public string RxCharUuid { get; set; }

    [JsonProperty("BLETransmitUUID")]
    [Option('t', "txuuid", HelpText = "Chacteristic PC will transmit on. THIS SHOULD MATCH DEVICE RX Characteristic", Required = false, Default = "6E400002-B5A3-F393-E0A9-E50E24DCCA9E")]
    public string TxCharUuid { get; set; }

    [JsonProperty("SerialPortNum")]
    [Option('c', "comport", HelpText = "COM Port to communicate with instead of BLE", Required = false, Default = -1)]
    public int ComPort { get; set; }

    [JsonProperty("BaudRate")]
    [Option('b', "baudrate", HelpText = "UART Baudrate, default 115200", Required = false, Default = 115200)]
    public int BaudRate { get; set; }

    [JsonProperty("MqttsnDecodePackets")]
    [Option('d', "decode", HelpText = "Decode MqttSN Packets", Required = false, Default = false)]
    public bool DecodeMqttSnPackets { get; set; }

    [JsonProperty("BrokerOnly")]
    [Option('o', "brokeronly", HelpText = "Only launch MQTT Broker, no serial/ble comms.", Required = false, Default = false)]
    public bool BrokerOnly { get; set; }

    /// <summary>
    /// BrokerOnly skips the device and the bridge. NoBroker skips the broker and runs only the
    /// bridge. RunProgram checks NoBroker first, so setting both runs only the bridge.
    /// </summary>
    [JsonProperty("NoBroker")]
    [Option('n', "nobroker", HelpText = "Do NOT launch MQTT Broker, only serial/ble comms.", Required = false, Default = false)]
    public bool NoBroker { get; set; }

    /// <summary>
    /// JsonIgnore keeps the path out of both the file read and the indented settings dump logged
    /// under "Options in effect".
    /// </summary>
    [JsonIgnore]
    [Option('j', "jsonfile", HelpText = "JSON File with configuration options", Required = false, Default = "")]
    public string JsonConfigPath { get; set; }
  }
}
