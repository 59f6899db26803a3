namespace Zalrevel.Moyo.Usb
{
    /// <summary>
    /// Event payload pairing a device with the user's answer to the USB permission request.
    /// </summary>
    public class AttachedUsbDevicePermissionResult
    {
        /// <summary>
        /// The attached USB device.
        /// </summary>
        public AttachedUsbDevice AttachedUsbDevice { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the permission was granted for the USB device.
        /// </summary>
        public bool PermissionGranted { get; set; }
    }
}
