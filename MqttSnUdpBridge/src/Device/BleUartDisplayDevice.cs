/*
 * Holds one discovered BLE device: its watcher id, its name, its address, the opened
 * BluetoothLEDevice and the order in which it was found. Disposing it disposes that
 * BluetoothLEDevice, so the instance owns it.
 */
using System;
using Windows.Devices.Bluetooth;

namespace MqttSnUdpBridge.Device
{
    public class BleUartDisplayDevice : IDisposable
    {
        public readonly string Name;
        public readonly string DevinfoId;
        public readonly string Address;
        public readonly BluetoothLEDevice BleDevice;
        public readonly int DiscoveryOrder;

        public override string ToString()
        {
            // Joins order, name and address with single spaces; for example, order 0 named Sensor
            // gives "0 Sensor " followed by the address.
            return (DiscoveryOrder.ToString() + " " + Name + " " + Address);
        }

        public void Dispose()
        {
            BleDevice?.Dispose();
        }

        public BleUartDisplayDevice(int idx,
                                        string devinfoId,
                                        string name,
                                        string address,
                                        BluetoothLEDevice bleDevice)
        {
            DiscoveryOrder = idx;
            Name = name;
            DevinfoId = devinfoId;
            Address = address;
            BleDevice = bleDevice;
        }
    }
}
