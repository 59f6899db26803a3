/*
 * Holds the custom permission broadcast action and converts between Android UsbDevice objects and
 * the AttachedUsbDevice records the shared code works with.
 */
using System.Linq;
using Android.Hardware.Usb;
using Zalrevel.Moyo.Usb;

namespace Zalrevel.Moyo.Droid
{
    public class UsbDefinitions
    {
        public const string ActionUsbPermission = "com.zalrevel.moyo.usb_access";

        public static AttachedUsbDevice GetAttachedUsbDevice(UsbDevice usbDevice)
        {
            return new AttachedUsbDevice
            {
                DeviceName = usbDevice.DeviceName,
                ProductId = usbDevice.ProductId,
                VendorId = usbDevice.VendorId,
                SerialNumber = usbDevice.SerialNumber,
            };
        }

        public static UsbDevice GetUsbDevice(AttachedUsbDevice attachedUsbDevice, UsbManager usbManager)
        {
            // The match uses vendor and product id only: with several matching devices, whichever
            // DeviceList yields first is returned, and null when none matches.
            return usbManager.DeviceList.Where(
                item => item.Value.VendorId == attachedUsbDevice.VendorId && item.Value.ProductId == attachedUsbDevice.ProductId)
                .Select(item => item.Value).FirstOrDefault();
        }
    }
}
