// Stand-in for the Windows Bluetooth LE API (Windows.Devices.*), which does not exist here, with
// only the members that MqttSnUdpBridge calls. The radio sees the boards named in the environment
// variable BLE_UART_DEVICES ("name=path;name2=path2"), each path a serial line such as a pty. A
// board offers the service and characteristics that are asked for: bytes written to a
// characteristic go out on its line, and with notifications on, bytes arriving on the line come
// as ValueChanged notifications; ReadValueAsync gives the next bytes.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint
    }

    public class DeviceInformationUpdate
    {
    }

    public class DeviceInformation
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// The watcher finds every board in BLE_UART_DEVICES, whatever the filter asks for.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            // Each board's Id and its DeviceAddress property are its serial path, not a Windows
            // endpoint id and Bluetooth address.
            var boards = (Environment.GetEnvironmentVariable("BLE_UART_DEVICES") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split('=', 2))
                .Select(pair => new DeviceInformation
                {
                    Id = pair[1],
                    Name = pair[0],
                    Properties = new Dictionary<string, object> { ["System.Devices.Aep.DeviceAddress"] = pair[1] }
                });
            return new DeviceWatcher(boards.ToList());
        }
    }

    public class DeviceWatcher
    {
        private readonly List<DeviceInformation> boards;
        private int running;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        internal DeviceWatcher(List<DeviceInformation> boards)
        {
            this.boards = boards;
        }

        /// <summary>
        /// Boards are announced once on a pool thread, followed by EnumerationCompleted, and
        /// Updated is never raised. A Windows watcher, unlike this one, goes on reporting changes
        /// after enumeration.
        /// </summary>
        public void Start()
        {
            running = 1;
            Task.Run(() =>
            {
                foreach (var board in boards)
                {
                    Added?.Invoke(this, board);
                }
                EnumerationCompleted?.Invoke(this, null);
            });
        }

        public void Stop()
        {
            if (Interlocked.Exchange(ref running, 0) == 1)
            {
                Task.Run(() => Stopped?.Invoke(this, null));
            }
        }
    }
}

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode
    {
        Uncached
    }

    public class BluetoothLEDevice : IDisposable
    {
        internal readonly SerialPort Line;

        private BluetoothLEDevice(string path)
        {
            Line = new SerialPort(path) { ReadTimeout = 1000 };
        }

        /// <summary>
        /// This always gives a device, where Windows gives null for an unknown id. A board that
        /// cannot be reached shows up only later, as an empty service list.
        /// </summary>
        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            return Task.FromResult(new BluetoothLEDevice(deviceId));
        }

        /// <summary>
        /// Connects to the board, that is opens its line; a board that cannot be reached offers
        /// no service.
        /// </summary>
        public Task<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid)
        {
            try
            {
                if (!Line.IsOpen)
                    Line.Open();
                return Task.FromResult(new GattDeviceServicesResult(new GattDeviceService(this)));
            }
            catch (Exception)
            {
                return Task.FromResult(new GattDeviceServicesResult());
            }
        }

        public void Dispose()
        {
            Line.Dispose();
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None,
        Notify
    }

    public class GattDeviceServicesResult
    {
        public IReadOnlyList<GattDeviceService> Services { get; }

        internal GattDeviceServicesResult(params GattDeviceService[] services)
        {
            Services = services;
        }
    }

    public class GattCharacteristicsResult
    {
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }

        internal GattCharacteristicsResult(params GattCharacteristic[] characteristics)
        {
            Characteristics = characteristics;
        }
    }

    public class GattDeviceService
    {
        private readonly Bluetooth.BluetoothLEDevice device;

        internal GattDeviceService(Bluetooth.BluetoothLEDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Any uuid gives a new characteristic on the board's one serial line, so all of a board's
        /// characteristics share the same bytes.
        /// </summary>
        public Task<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid)
        {
            return Task.FromResult(new GattCharacteristicsResult(new GattCharacteristic(device.Line)));
        }
    }

    public class GattValueChangedEventArgs
    {
        public IBuffer CharacteristicValue { get; }

        internal GattValueChangedEventArgs(IBuffer value)
        {
            CharacteristicValue = value;
        }
    }

    public class GattReadResult
    {
        public IBuffer Value { get; }

        internal GattReadResult(IBuffer value)
        {
            Value = value;
        }
    }

    public class GattCharacteristic
    {
        /// <summary>
        /// A notification carries at most 20 bytes, as over BLE with its default MTU.
        /// </summary>
        private const int NotificationSize = 20;

        private readonly SerialPort line;
        private volatile bool notifying;
        private Task notifier;

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        internal GattCharacteristic(SerialPort line)
        {
            this.line = line;
        }

        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            var bytes = ((ByteBuffer)value).Bytes;
            line.Write(bytes, 0, bytes.Length);
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        /// <summary>
        /// Gives the next bytes from the line, or none when nothing comes within its read timeout.
        /// </summary>
        public Task<GattReadResult> ReadValueAsync(Bluetooth.BluetoothCacheMode bluetoothCacheMode)
        {
            // This blocks for up to the line's 1000 ms read timeout and takes the bytes it reads
            // off the line, so it competes with a running notification loop. Windows instead reads
            // the characteristic's current value. The cache mode is ignored.
            return Task.FromResult(new GattReadResult(ReadLine()));
        }

        /// <summary>
        /// Notify starts the notifications; None stops them and returns when the last one is done.
        /// </summary>
        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value)
        {
            // Each Notify starts another reading loop. None waits only for the last loop started,
            // which can take up to one read timeout.
            notifying = value == GattClientCharacteristicConfigurationDescriptorValue.Notify;
            if (notifying)
                notifier = Task.Run(NotifyLoop);
            else
                notifier?.Wait();
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        private void NotifyLoop()
        {
            while (notifying)
            {
                var value = ReadLine();
                if (value.Length > 0)
                    ValueChanged?.Invoke(this, new GattValueChangedEventArgs(value));
            }
        }

        private IBuffer ReadLine()
        {
            var bytes = new byte[NotificationSize];
            try
            {
                int count = line.Read(bytes, 0, bytes.Length);
                return new ByteBuffer(bytes.Take(count).ToArray());
            }
            catch (TimeoutException)
            {
                return new ByteBuffer(new byte[0]);
            }
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    class ByteBuffer : IBuffer
    {
        internal readonly byte[] Bytes;

        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        public uint Length => (uint)Bytes.Length;
    }

    public class DataReader
    {
        private readonly byte[] bytes;
        private int position;

        private DataReader(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            return new DataReader(((ByteBuffer)buffer).Bytes);
        }

        public void ReadBytes(byte[] value)
        {
            Array.Copy(bytes, position, value, 0, value.Length);
            position += value.Length;
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new ByteBuffer(source);
        }
    }
}
