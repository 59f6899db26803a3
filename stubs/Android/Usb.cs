// Stand-in for Android's USB host API (Android.Hardware.Usb; Mono.Android cannot be had off-device),
// with the system's part: the bus that devices are plugged into and unplugged from (DeviceList,
// attach and detach broadcasts), the permission dialog that RequestPermission opens and the
// person's answer closes, and connections whose bulk transfers reach the device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.Hardware.Usb
{
    public enum UsbAddressing
    {
        Out = 0,
        XferBulk = 2,
        In = 128,
    }

    public class UsbManager
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        private readonly Dictionary<string, UsbDevice> _devices = new Dictionary<string, UsbDevice>();
        private readonly HashSet<UsbDevice> _allowed = new HashSet<UsbDevice>();
        private int _lastAddress;
        private PendingIntent _permissionIntent;

        public IDictionary<string, UsbDevice> DeviceList
        {
            get
            {
                lock (_devices)
                    return new Dictionary<string, UsbDevice>(_devices);
            }
        }

        public bool HasPermission(UsbDevice device)
        {
            lock (_devices)
                return _allowed.Contains(device);
        }

        public UsbDeviceConnection OpenDevice(UsbDevice device)
        {
            return HasPermission(device) ? new UsbDeviceConnection(device) : null;
        }

        /// <summary>
        /// Opens the permission dialog for the device; AnswerPermission closes it.
        /// </summary>
        public void RequestPermission(UsbDevice device, PendingIntent pi)
        {
            lock (_devices)
            {
                PermissionDialog = device;
                _permissionIntent = pi;
            }
        }

        /// <summary>
        /// Host side: the device whose permission dialog is open, or null.
        /// </summary>
        public UsbDevice PermissionDialog { get; private set; }

        /// <summary>
        /// Host side: the person answers the open dialog; the app's pending intent is sent with the
        /// device and the answer.
        /// </summary>
        public void AnswerPermission(bool granted)
        {
            PendingIntent pi;
            lock (_devices)
            {
                if (PermissionDialog == null)
                    throw new InvalidOperationException("No permission dialog is open");
                if (granted)
                    _allowed.Add(PermissionDialog);
                pi = _permissionIntent;
                pi.Intent.PutExtra(ExtraDevice, PermissionDialog).PutExtra(ExtraPermissionGranted, granted);
                PermissionDialog = null;
            }
            pi.Send();
        }

        /// <summary>
        /// Host side: plugs the device into the tablet; it gets the next bus address as its name.
        /// </summary>
        public void Plug(UsbDevice device)
        {
            lock (_devices)
            {
                device.DeviceName = $"/dev/bus/usb/001/{++_lastAddress:000}";
                _devices[device.DeviceName] = device;
            }
            Application.Context.SendBroadcast(new Intent(ActionUsbDeviceAttached).PutExtra(ExtraDevice, device));
        }

        /// <summary>
        /// Host side: removes the device; its permission and any dialog for it go with it.
        /// </summary>
        public void Unplug(UsbDevice device)
        {
            lock (_devices)
            {
                _devices.Remove(device.DeviceName);
                _allowed.Remove(device);
                if (PermissionDialog == device)
                    PermissionDialog = null;
            }
            Application.Context.SendBroadcast(new Intent(ActionUsbDeviceDetached).PutExtra(ExtraDevice, device));
        }
    }

    /// <summary>
    /// A device on the bus; a subclass plays the device's side of the bulk transfers.
    /// </summary>
    public abstract class UsbDevice
    {
        private readonly UsbInterface[] _interfaces;

        protected UsbDevice(int vendorId, int productId, string serialNumber, params UsbInterface[] interfaces)
        {
            VendorId = vendorId;
            ProductId = productId;
            SerialNumber = serialNumber;
            _interfaces = interfaces;
        }

        public string DeviceName { get; internal set; }
        public int VendorId { get; }
        public int ProductId { get; }
        public string SerialNumber { get; }
        public int InterfaceCount => _interfaces.Length;

        public UsbInterface GetInterface(int index)
        {
            return _interfaces[index];
        }

        internal bool Has(UsbInterface intf)
        {
            return _interfaces.Contains(intf);
        }

        /// <summary>
        /// Takes the bytes that the tablet sends out; returns how many were taken.
        /// </summary>
        protected internal abstract int Receive(byte[] data, int length);

        /// <summary>
        /// Fills the buffer with the device's next packet; returns its length, or -1 when it has none.
        /// </summary>
        protected internal abstract int Send(byte[] buffer, int length);
    }

    public class UsbInterface
    {
        private readonly UsbEndpoint[] _endpoints;

        public UsbInterface(params UsbEndpoint[] endpoints)
        {
            _endpoints = endpoints;
        }

        public int EndpointCount => _endpoints.Length;

        public UsbEndpoint GetEndpoint(int index)
        {
            return _endpoints[index];
        }
    }

    public class UsbEndpoint
    {
        public UsbEndpoint(UsbAddressing direction, UsbAddressing type, int maxPacketSize)
        {
            Direction = direction;
            Type = type;
            MaxPacketSize = maxPacketSize;
        }

        public UsbAddressing Direction { get; }
        public UsbAddressing Type { get; }
        public int MaxPacketSize { get; }
    }

    public class UsbDeviceConnection : IDisposable
    {
        private readonly UsbDevice _device;
        private bool _closed;

        internal UsbDeviceConnection(UsbDevice device)
        {
            _device = device;
        }

        public bool ClaimInterface(UsbInterface intf, bool force)
        {
            return !_closed && _device.Has(intf);
        }

        public bool SetInterface(UsbInterface intf)
        {
            return !_closed && _device.Has(intf);
        }

        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
        {
            if (_closed)
                return -1;
            return endpoint.Direction == UsbAddressing.In
                ? _device.Send(buffer, length)
                : _device.Receive(buffer, length);
        }

        public void Dispose()
        {
            _closed = true;
        }
    }
}
