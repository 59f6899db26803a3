using System;
using System.Collections.Generic;

namespace Zalrevel.Moyo.Usb
{
    public interface IMoyoUsbManager
    {
        /// <summary>
        /// Get all attached Moyo devices.
        /// </summary>
        /// <returns></returns>
        List<AttachedUsbDevice> GetDevices();

        /// <summary>
        /// Send command to Moyo.
        /// </summary>
        /// <param name="device">The attached Moyo device to send the command.</param>
        /// <param name="commandId">The CommandId (0x01-0xFF)</param>
        /// <param name="parameter">The parameter can be empty.</param>
        string ExecuteCommand(AttachedUsbDevice device, int commandId, string parameter = null);

        /// <summary>
        /// After calling this method, you must wait for UsbPermissionResult Result.
        /// </summary>
        /// <param name="device"></param>
        void AskForPermissionToDevice(AttachedUsbDevice device);

        /// <summary>
        /// Invoked when the user interacts with the permission dialog.
        /// You must call AskForPermissionToDevice to trigger a UsbPermissionResult dialog.
        /// </summary>
        event EventHandler<AttachedUsbDevicePermissionResult> UsbPermissionResult;

        /// <summary>
        /// A platform layer calls this to raise UsbPermissionResult.
        /// </summary>
        void InvokeUsbPermissionResult(AttachedUsbDevice attachedUsbDevice, bool permissionGranted);

        /// <summary>
        /// Invoked when an AttachedUsbDevice has been attached to the Android device
        /// </summary>
        event EventHandler<AttachedUsbDevice> UsbDeviceAttached;

        /// <summary>
        /// Raises UsbDeviceAttached for subscribers.
        /// </summary>
        void InvokeUsbDeviceAttached(AttachedUsbDevice attachedUsbDevice);

        /// <summary>
        /// Invoked when an AttachedUsbDevice has been removed from the Android device
        /// </summary>
        event EventHandler UsbDeviceDetached;

        /// <summary>
        /// Raises UsbDeviceDetached; it carries no device information.
        /// </summary>
        void InvokeUsbDeviceDetached();

        /// <summary>
        /// Play ball ! After sending 0xBA, Android device can mount Moyo directory (/sdcard/Android/data/...)
        /// </summary>
        event EventHandler<string> MediaMounted;

        /// <summary>
        /// Raises MediaMounted with the path where the device directory became available.
        /// </summary>
        void InvokeMediaMounted(string path);
    }
}
