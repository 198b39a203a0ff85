/*
 * Finds BLE devices with a Windows DeviceWatcher, opens the one the caller selects, and moves
 * MQTT-SN bytes between a GATT service of that device and the bridge. ScanStart fills
 * DiscoveredDevices under dlMutex from the watcher's Added events. A caller then sets
 * SelectedDevice, and Start opens the configured service, gets its RX and TX characteristics and
 * turns on RX notifications. Notified bytes go into packetParser, which was built with the
 * bridge's StaticSocketSend, and Send writes packet bytes to TX. While shouldRun is true,
 * SelectedDevice cannot change.
 */
using MqttSnUdpBridge.Packet;
using MqttSnUdpBridge.Utilities;
using TelsaNo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace MqttSnUdpBridge.Device
{
    public class MqttsnBleUartServiceDevice : IDisposable
    {
        /// <summary>
        /// True from the start of Start until Stop, or until the open fails; while it is true, the
        /// SelectedDevice setter throws.
        /// </summary>
        bool shouldRun;
        NorleRioInterfaceConfig config;
        GatewayUdpBridge parent;
        GattCharacteristic uartTxCharacteristic;
        GattCharacteristic uartRxCharacteristic;
        MqttsnBytes2Packet packetParser;
        Task bleTask;

        /// <summary>
        /// Filled from watcher callbacks under dlMutex; DiscoveredDevices_nth reads it under the
        /// same lock.
        /// </summary>
        public readonly List<BleUartDisplayDevice> DiscoveredDevices;
        readonly Mutex dlMutex;
        BleUartDisplayDevice selectedDevice;
        DeviceWatcher bleWatcher;
        bool scanning;
        /// <summary>
        /// The next DiscoveryOrder to hand out; ScanStart resets it, so each scan numbers its kept
        /// devices 0, 1, 2 in the order they are added.
        /// </summary>
        int foundCount;

        /// <summary>
        /// AQS filter for association endpoints with the given protocol id, used with
        /// DeviceInformationKind.AssociationEndpoint in ScanStart.
        /// </summary>
        static readonly string AqsAllBleDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";
        static readonly string[] RequestedBleProperties = new string[]
        {
            "System.Devices.Aep.DeviceAddress",
            "System.Devices.Aep.Bluetooth.Le.IsConnectable",
            "System.Devices.Aep.IsConnected"
        };

        public BleUartDisplayDevice SelectedDevice
        {
            get => selectedDevice;
            set
            {
                if (shouldRun)
                {
                    throw new InvalidOperationException("busy");
                }
                selectedDevice = value;
            }
        }
        public bool ScanIsActive
        {
            get => scanning;
        }
        /// <summary>
        /// Needs SelectedDevice to be set; with no device selected this throws
        /// NullReferenceException.
        /// </summary>
        public BluetoothLEDevice BleDevice
        {
            get => SelectedDevice.BleDevice;
        }


        public MqttsnBleUartServiceDevice(GatewayUdpBridge parent,
                                             NorleRioInterfaceConfig interfaceConfiguration)
        {
            this.parent = parent;
            this.config = interfaceConfiguration;
            this.selectedDevice = null;
            this.bleTask = null;

            // The parser receives the bridge's static send method and the parent, and every byte
            // that RX notifications bring is fed to it.
            this.packetParser = new MqttsnBytes2Packet("ble",
                                                          "udp",
                                                          GatewayUdpBridge.StaticSocketSend,
                                                          parent);
            DiscoveredDevices = new List<BleUartDisplayDevice>();
            dlMutex = new Mutex();
            scanning = false;
            shouldRun = false;
            bleWatcher = null;
        }
        /// <summary>
        /// Call Stop first: setting SelectedDevice to null throws InvalidOperationException while
        /// shouldRun is true.
        /// </summary>
        public void Dispose()
        {
            DiscoveredDevices_Clear();
            uartTxCharacteristic = null;
            SelectedDevice = null;
            packetParser?.Dispose();
            bleTask?.Dispose();
            dlMutex?.Dispose();
        }
        public void Disconnect()
        {
            Stop();
        }
        public bool Connect()
        {
            return true;
        }
        /// <summary>
        /// Feeds the notified bytes to the parser, then keeps reading the characteristic while the
        /// parser holds a partial frame. For example, if a 30-byte frame arrives as 20 notified
        /// bytes, the parser holds 20 and a read returns the other 10; once feeding them leaves
        /// BytesPresent at 0, the loop ends.
        /// </summary>
        async void UartRxCharacteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            var reader = DataReader.FromBuffer(args.CharacteristicValue);
            var data = new byte[args.CharacteristicValue.Length];
            reader.ReadBytes(data);
            do
            {
                packetParser.ProcessBytes(data, 0, data.Length);
                // An idle parser holds no part of a frame, so no more bytes are needed.
                if (packetParser.BytesPresent == 0)
                {
                    break;
                }
                GattReadResult r = await sender.ReadValueAsync(bluetoothCacheMode: BluetoothCacheMode.Uncached);
                // An empty read means no further bytes came in time; the rest of the frame may
                // come with the next notification, unless the partial frame has timed out.
                if (r.Value.Length == 0)
                {
                    packetParser.TimeoutCheck();
                    break;
                }
                data = new byte[r.Value.Length];
                DataReader.FromBuffer(r.Value).ReadBytes(data);
            } while (true);
        }
        /// <summary>
        /// Opens the selected device's UART service: notifications of its RX characteristic come to
        /// UartRxCharacteristic_ValueChanged, and Send writes its TX characteristic.
        /// </summary>
        public bool Start()
        {
            shouldRun = true;
            Task<bool> opening = OpenUartAsync();
            bleTask = opening;
            // Result blocks the caller until OpenUartAsync finishes. shouldRun then keeps its
            // result, so a failed open leaves the object not running and SelectedDevice free to
            // change. A fault in the task surfaces here as an AggregateException.
            shouldRun = opening.Result;
            return shouldRun;
        }
        /// <summary>
        /// Takes the first service matching config.ServiceGuid and the first RX and TX
        /// characteristics matching their guids, and returns false if any of them is missing. The
        /// handler is attached before notifications are switched on, so no notification is missed.
        /// The result is true only when the descriptor write reports Success.
        /// </summary>
        async Task<bool> OpenUartAsync()
        {
            var services = await BleDevice.GetGattServicesForUuidAsync(config.ServiceGuid);
            var service = services.Services.FirstOrDefault();
            if (service == null)
            {
                return false;
            }
            uartRxCharacteristic = (await service.GetCharacteristicsForUuidAsync(config.RxCharGuid)).Characteristics.FirstOrDefault();
            uartTxCharacteristic = (await service.GetCharacteristicsForUuidAsync(config.TxCharGuid)).Characteristics.FirstOrDefault();
            if (uartRxCharacteristic == null || uartTxCharacteristic == null)
            {
                return false;
            }
            uartRxCharacteristic.ValueChanged += UartRxCharacteristic_ValueChanged;
            var status = await uartRxCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                GattClientCharacteristicConfigurationDescriptorValue.Notify);
            return status == GattCommunicationStatus.Success;
        }
        public void Stop()
        {
            shouldRun = false;
            // Waits for the BLE task to end, then the notifications stop.
            if (bleTask != null)
            {
                Task.WaitAll(new Task[] { bleTask });
            }
            // If Start was never called, bleTask and this field are both null, and Stop only
            // clears the flag.
            if (uartRxCharacteristic != null)
            {
                // Detached before notifications are turned off, so no more bytes reach the parser;
                // Wait blocks until the descriptor write ends.
                uartRxCharacteristic.ValueChanged -= UartRxCharacteristic_ValueChanged;
                uartRxCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.None).Wait();
            }
        }
        /// <summary>
        /// Needs a successful Start, because uartTxCharacteristic is null before it. The bytes are
        /// copied into a new array, wrapped as a buffer and written. The write is started but not
        /// awaited, so Send returns without its status.
        /// </summary>
        public void Send(MqttsnRawPacket packet)
        {
            byte[] arr = new byte[packet.DataBytes.Length];
            Array.Copy(packet.DataBytes, arr, packet.DataBytes.Length);
            try
            {
                uartTxCharacteristic.WriteValueAsync(arr.AsBuffer());
            }
            catch (OperationCanceledException e)
            {
                var s = "BLE Write error: " + packet.Title + " " + e.ToString();
                Logger.GlobalLogger.WriteLine(LogLevel.Error, s);
            }
        }
        void DiscoveredDevices_Clear()
        {
            dlMutex.WaitOne();
            DiscoveredDevices.Clear();
            dlMutex.ReleaseMutex();
        }

        
        /// <summary>
        /// Returns the entry at nth under the lock, or null when nth is past the end; for example,
        /// nth 3 with three devices gives null.
        /// </summary>
        public BleUartDisplayDevice DiscoveredDevices_nth(int nth)
        {
            dlMutex.WaitOne();
            BleUartDisplayDevice answer = null;
            if (nth < DiscoveredDevices.Count)
            {
                answer = DiscoveredDevices[nth];
            }
            dlMutex.ReleaseMutex();
            return answer;
        }

        /// <summary>
        /// Stops any earlier watcher, resets the count and the list, and starts a new watcher over
        /// matching association endpoints. Only devices found during the first enumeration are
        /// added, because EnumerationCompleted stops the watcher.
        /// </summary>
        public void ScanStart()
        {
            ScanStop();
            scanning = true;
            foundCount = 0;
            DiscoveredDevices_Clear();

            bleWatcher =
                DeviceInformation.CreateWatcher(AqsAllBleDevices,
                                                    RequestedBleProperties,
                                                    DeviceInformationKind.AssociationEndpoint);

            // Runs for each endpoint found. A device whose name is null or empty is skipped. A
            // named device is opened and its address read, and it is added only when no entry has
            // the same id or the same name; for example, of two endpoints named Sensor with
            // different ids, only the first is kept.
            bleWatcher.Added += async (DeviceWatcher sender, DeviceInformation devInfo) =>
            {
                {
                    try
                    {
                        var x = new BleDevInfo();
                        x.name = devInfo.Name;
                        x.hasname = true;
                        if (!String.IsNullOrEmpty(x.name))
                        {
                            x.id = devInfo.Id;
                            // Each named device is opened before the duplicate check, so a
                            // duplicate's opened device is disposed, not kept in the list.
                            BluetoothLEDevice bleDevice = await BluetoothLEDevice.FromIdAsync(devInfo.Id);
                            string address = devInfo.Properties["System.Devices.Aep.DeviceAddress"].ToString();
                            BleUartDisplayDevice k = null;
                            {
                                dlMutex.WaitOne();

                                // The check and the add happen under one lock, so two callbacks
                                // cannot both add the same device.
                                BleUartDisplayDevice ldev = DiscoveredDevices.FirstOrDefault(x.Matches);
                                if (ldev == null)
                                {
                                    // new!
                                    k = new BleUartDisplayDevice(foundCount, x.id, x.name, address, bleDevice);
                                    ++foundCount;
                                    DiscoveredDevices.Add(k);

                                }
                                dlMutex.ReleaseMutex();
                            }
                            if (k != null)
                            {
                                Console.WriteLine(k.ToString());
                            }
                            else
                            {
                                bleDevice?.Dispose();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = $"ERROR showing Ble PAIR name: exception{e.ToString()}";
                        Debug.Write(msg);
                    }
                }
            };

            bleWatcher.Updated += (DeviceWatcher _, DeviceInformationUpdate __) =>
            {
            };

            bleWatcher.EnumerationCompleted += (DeviceWatcher sender, object arg) =>
            {
                sender.Stop();
            };

            bleWatcher.Stopped += (DeviceWatcher sender, object arg) =>
            {
                // ScanIsActive turns false only when the current watcher reports it has stopped.
                if (sender == bleWatcher)
                {
                    scanning = false;
                }
            };

            scanning = true;
            bleWatcher.Start();
        }
        /// <summary>
        /// Only asks the watcher to stop; ScanIsActive turns false later, in the Stopped handler.
        /// </summary>
        public void ScanStop()
        {
            if (bleWatcher != null)
            {
                bleWatcher.Stop();
            }
        }

        sealed class BleDevInfo
        {
            public string id;
            public bool hasname;
            public string name;

            /// <summary>
            /// True when the ids are equal or, since hasname is always set, when the names are
            /// equal; &amp;&amp; binds before ||. Stored names are never empty, so d.Name is not
            /// null.
            /// </summary>
            internal bool Matches(BleUartDisplayDevice d) => id == d.DevinfoId || hasname && d.Name.Equals(name);
        }
    }
}
