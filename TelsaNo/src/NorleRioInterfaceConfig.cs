/*
 * Holds the interface settings together with three message callbacks for errors, info and
 * warnings. The constructor sets defaults: loopback addresses for gateway and broker, gateway port
 * 1885, broker port 1883 and 115200 baud, with the broker enabled and MQTT-SN decoding off.
 * SerialPortNum keeps SerialPortString in step with it.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace TelsaNo
{
    public class NorleRioInterfaceConfig
    {
        public delegate void ErrorCallbackDelegate(string msg);
        public delegate void InfoCallbackDelegate(string msg);
        public delegate void WarningCallbackDelegate(string msg);

        public ErrorCallbackDelegate ErrorMsg { get; set; }
        public InfoCallbackDelegate InfoMsg { get; set; }
        public WarningCallbackDelegate WarnMsg { get; set; }

        public int GatewayPort { get; set; }
        public int BrokerPort { get; set; }
        /// <summary>
        /// Starts at -1. Because the setter returns early on an unchanged value, SerialPortString
        /// stays null until a different number is assigned.
        /// </summary>
        private int serialPortNum = -1;
        public int SerialPortNum
        {
            get
            {
                return serialPortNum;
            }
            set
            {
                // Reassigning the current number does nothing, so a SerialPortString set directly
                // is not overwritten.
                if (serialPortNum == value)
                    return;
                serialPortNum = value;
                // Zero or a negative number clears the name to an empty string. A positive number
                // gives the COM name, for example 3 gives "COM3".
                if (value <= 0)
                {
                    SerialPortString = String.Empty;
                    return;
                }

                SerialPortString = string.Format("COM{0}", value);
            }
        }

        /// <summary>
        /// This setter is public and does not update SerialPortNum, so the two can differ.
        /// </summary>
        public string SerialPortString { get; set; }

        public int BaudRate { get; set; }
        public bool NoBroker { get; set; }
        public bool DecodeMqttSN_Packets { get; set; }

        public IPAddress GatewayIpAddress { get; set; }
        public IPAddress BrokerIpAddress { get; set; }

        public bool BrokerOnly { get; set; }
        public Guid ServiceGuid { get; set; }
        public Guid RxCharGuid { get; set; }
        public Guid TxCharGuid { get; set; }

        public NorleRioInterfaceConfig()
        {
            GatewayIpAddress = IPAddress.Loopback;
            BrokerIpAddress = IPAddress.Loopback;
            GatewayPort = 1885;
            BrokerPort = 1883;
            BaudRate = 115200;
            DecodeMqttSN_Packets = false;
            NoBroker = false;
            BrokerOnly = false;
        }
    }
}
