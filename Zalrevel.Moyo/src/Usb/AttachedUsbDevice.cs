namespace Zalrevel.Moyo.Usb
{
    /// <summary>
    /// Describes a USB device and classifies it as the monitor by its vendor and product IDs.
    /// </summary>
    public class AttachedUsbDevice
    {
        /// <summary>
        /// Moyo USB Vendor ID: 0x0483
        /// </summary>
        private static int MoyoVendorId = 0x0483; // 1155

        /// <summary>
        /// Moyo USB Product ID: 0x5720 - Mass Storage Mode
        /// </summary>
        private static int MoyoMassStorageModeProductId = 0x5720; // 22304

        /// <summary>
        /// Moyo USB Product ID: 0x5740 - Configuration Mode
        /// </summary>
        private static int MoyoConfigModeProductId = 0x5740; // 22336

        /// <summary>
        /// These are settable so a platform USB manager can fill them in after enumerating devices.
        /// </summary>
        public string DeviceName { get; set; }
        public int ProductId { get; set; }
        public int VendorId { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets a value indicating whether Moyo is in config, or mass storage mode.
        /// </summary>
        public bool IsMoyo => IsMoyoInConfigMode || IsMoyoInMassStorageMode;

        /// <summary>
        /// Gets a value indicating whether Moyo is in config mode.
        /// </summary>
        public bool IsMoyoInConfigMode => VendorId == MoyoVendorId && ProductId == MoyoConfigModeProductId;

        /// <summary>
        /// Gets a value indicating whether Moyo is in mass storage mode.
        /// To transfer files, Moyo must be in Mass Storage Mode.
        /// </summary>
        public bool IsMoyoInMassStorageMode => VendorId == MoyoVendorId && ProductId == MoyoMassStorageModeProductId;
    }
}
