// Stand-in for Mono.Android's Android.Bluetooth and Android.Bluetooth.LE: the adapter, scanning, and GATT connections to the stand-in IR-comms modules.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Java.Util;
using StandIn;

namespace Android.Bluetooth
{
    public enum BluetoothDeviceType
    {
        Unknown = 0,
        Classic = 1,
        Le = 2,
        Dual = 3
    }

    public enum GattStatus
    {
        Success = 0,
        Failure = 257
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter => new BluetoothAdapter();

        public bool IsEnabled => Device.Current.BluetoothOn;

        // as on Android, Bluetooth is turned on after Enable returns
        public bool Enable()
        {
            Device device = Device.Current;
            device.Looper.Post(() => device.BluetoothOn = true);
            return true;
        }

        public LE.BluetoothLeScanner BluetoothLeScanner => IsEnabled ? new LE.BluetoothLeScanner() : null;

        /// <summary>
        /// The address is not checked here, whereas Android throws IllegalArgumentException for an
        /// invalid address.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            return new BluetoothDevice(address);
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        private IrModule Module => Device.Current.Modules.FirstOrDefault(m => m.Address == Address);

        public string Address { get; }

        public string Name => Module?.Name;

        public BluetoothDeviceType Type => Module == null ? BluetoothDeviceType.Unknown : BluetoothDeviceType.Le;

        /// <summary>
        /// The context and autoConnect are ignored. The stub connects at once if Bluetooth is on
        /// and a module has the address, and otherwise reports a failed connection. On Android,
        /// autoConnect set to true waits until the device is available.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            return new BluetoothGatt(Device.Current.BluetoothOn ? Module : null, callback);
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnPhyRead(BluetoothGatt gatt, LE.ScanSettingsPhy txPhy, LE.ScanSettingsPhy rxPhy, GattStatus status) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status) { }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static IList<byte> EnableNotificationValue => new List<byte> { 1, 0 };
        public static IList<byte> EnableIndicationValue => new List<byte> { 2, 0 };
        private byte[] m_value = new byte[0];

        public bool SetValue(byte[] value)
        {
            m_value = value;
            return true;
        }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private readonly BluetoothGattDescriptor m_config = new BluetoothGattDescriptor();
        private byte[] m_value = new byte[0];

        internal BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
        }

        internal UUID Uuid { get; }

        public GattWriteType WriteType { get; set; }

        public bool SetValue(byte[] value)
        {
            m_value = (byte[])value.Clone();
            return true;
        }

        public byte[] GetValue() => m_value;

        public BluetoothGattDescriptor GetDescriptor(UUID uuid)
        {
            return uuid.Equals(IrModule.ClientConfig) ? m_config : null;
        }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        private readonly List<BluetoothGattCharacteristic> m_characteristics;

        internal BluetoothGattService(IEnumerable<UUID> characteristics)
        {
            m_characteristics = characteristics.Select(u => new BluetoothGattCharacteristic(u)).ToList();
        }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid)
        {
            return m_characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
        }
    }

    // a connection to a module: its callbacks come on a thread of their own, one at a time, until Close
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        private readonly IrModule m_module;
        private readonly BluetoothGattCallback m_callback;
        private readonly BluetoothGattService m_service;
        private readonly BlockingCollection<Action> m_callbacks = new BlockingCollection<Action>();
        private readonly Action m_end;
        private readonly Looper m_looper;
        private volatile bool m_closed;

        internal BluetoothGatt(IrModule module, BluetoothGattCallback callback)
        {
            m_module = module;
            m_callback = callback;
            m_service = new BluetoothGattService(IrModule.Characteristics);
            m_looper = Device.Current.Looper;
            m_end = m_looper.BeginWork();
            new Thread(Run) { IsBackground = true }.Start();
            if (module == null)
            {
                Enqueue(() => m_callback.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected), true);
            }
            else
            {
                Enqueue(() => m_callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected));
            }
        }

        private void Enqueue(Action callback, bool last = false)
        {
            m_callbacks.Add(() =>
            {
                callback();
                if (last)
                {
                    m_end();
                }
            });
        }

        private void Run()
        {
            // connecting takes a moment, as on a phone
            Thread.Sleep(100);
            foreach (Action callback in m_callbacks.GetConsumingEnumerable())
            {
                if (m_closed)
                {
                    break;
                }
                lock (m_looper.UiLock)
                {
                    callback();
                }
            }
        }

        public bool DiscoverServices()
        {
            Enqueue(() => m_callback.OnServicesDiscovered(this, GattStatus.Success));
            return true;
        }

        public BluetoothGattService GetService(UUID uuid)
        {
            return uuid.Equals(IrModule.Service) ? m_service : null;
        }

        /// <summary>
        /// This only checks for null and records nothing. Replies to Data writes are notified
        /// whether or not this call or the descriptor write happened, whereas on Android
        /// notifications arrive only after they are enabled.
        /// </summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            return characteristic != null;
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            Enqueue(() => m_callback.OnDescriptorWrite(this, descriptor, GattStatus.Success));
            return true;
        }

        /// <summary>
        /// The write is always queued and true is returned, and WriteType is ignored. Android
        /// returns false while another GATT operation on the connection is still pending.
        /// </summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            byte[] written = characteristic.GetValue();
            Enqueue(() => m_callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success));
            if (characteristic.Uuid.Equals(IrModule.Data))
            {
                BluetoothGattCharacteristic notified = m_service.GetCharacteristic(IrModule.UartTx);
                byte[] reply = m_module.Answer(written);
                Enqueue(() =>
                {
                    notified.SetValue(reply);
                    m_callback.OnCharacteristicChanged(this, notified);
                });
            }
            return true;
        }

        public void Disconnect()
        {
            Enqueue(() => m_callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected), true);
        }

        public void Close()
        {
            m_closed = true;
            m_callbacks.CompleteAdding();
            m_end();
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public enum ScanFailure
    {
        InternalError = 3
    }

    public enum ScanMode
    {
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2
    }

    public enum ScanSettingsPhy
    {
        Le1m = 1
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
        public virtual void OnScanFailed(ScanFailure errorCode) { }
    }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device)
        {
            Device = device;
        }

        public BluetoothDevice Device { get; }
    }

    public class ScanFilter : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The UUID is ignored, so the filter matches everything, unlike Android, where the
            /// scanner reports only devices advertising that service.
            /// </summary>
            public Builder SetServiceUuid(Android.OS.ParcelUuid serviceUuid) => this;
            public ScanFilter Build() => new ScanFilter();
        }
    }

    public class ScanSettings : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The scan mode is ignored; Android uses it to choose how often to scan.
            /// </summary>
            public Builder SetScanMode(ScanMode scanMode) => this;
            public ScanSettings Build() => new ScanSettings();
        }
    }

    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        internal BluetoothLeScanner()
        {
        }

        /// <summary>
        /// Filters and settings are ignored, and each module is reported once per StartScan. With
        /// AllMatches, Android keeps reporting each advertisement it sees.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            StandIn.Device device = StandIn.Device.Current;
            device.Scans.Remove(callback);
            device.Scans.Add(callback);
            foreach (IrModule module in device.Modules)
            {
                Report(callback, module);
            }
        }

        public void StopScan(ScanCallback callback)
        {
            StandIn.Device.Current.Scans.Remove(callback);
        }

        internal static void Report(ScanCallback callback, IrModule module)
        {
            StandIn.Device device = StandIn.Device.Current;
            device.Looper.Post(() =>
            {
                if (device.Scans.Contains(callback))
                {
                    callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(new BluetoothDevice(module.Address)));
                }
            });
        }
    }
}

namespace StandIn
{
    // the stand-in IR-comms module: answers each command frame with the reply its logger gives
    internal sealed class IrModule
    {
        internal static readonly UUID Service = UUID.FromString("0000FEFB-0000-1000-8000-00805F9B34FB");
        internal static readonly UUID Data = UUID.FromString("00000001-0000-1000-8000-008025000000");
        internal static readonly UUID UartTx = UUID.FromString("00000002-0000-1000-8000-008025000000");
        internal static readonly UUID ClientConfig = UUID.FromString("00002902-0000-1000-8000-00805F9B34FB");
        internal static readonly UUID[] Characteristics =
        {
            Data, UartTx, UUID.FromString("00000003-0000-1000-8000-008025000000"), UUID.FromString("00000004-0000-1000-8000-008025000000")
        };

        private readonly int m_serial;
        private readonly int m_product;

        internal IrModule(string name, string address, string serial, int product)
        {
            Name = name;
            Address = address;
            m_serial = Convert.ToInt32(serial, 16);
            m_product = product;
        }

        internal string Name { get; }

        internal string Address { get; }

        // frame: AA 55, command, payload length, payload, 33 CC
        internal byte[] Answer(byte[] frame)
        {
            int n = frame.Length;
            if (n < 6 || frame[0] != 0xAA || frame[1] != 0x55 || frame[3] != n - 6 || frame[n - 2] != 0x33 || frame[n - 1] != 0xCC)
            {
                return new byte[] { 0xFF };
            }
            byte command = frame[2];
            byte reply = (byte)(command | 0x80);
            switch (command)
            {
                case 0x01:
                    var info = new byte[16];
                    info[0] = reply;
                    info[1] = 1;
                    info[2] = 4;
                    info[3] = (byte)m_product;
                    info[4] = 2;
                    for (int i = 5; i < 16; i++)
                    {
                        info[i] = (byte)((m_serial >> (i % 3 * 8)) & 0x0F);
                    }
                    return info;
                case 0x09:
                    return new byte[] { reply, (byte)m_serial, (byte)(m_serial >> 8), (byte)(m_serial >> 16) };
                default:
                    return new byte[] { reply };
            }
        }
    }
}
