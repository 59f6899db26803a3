/*
 * Turns Android USB and media broadcasts into calls on the IMoyoUsbManager that the Xamarin.Forms
 * DependencyService returns, and that manager raises the matching events. Attach, detach and
 * media-mounted broadcasts arrive through the manifest filters declared by the attributes below.
 * The permission broadcast arrives through the instance that MoyoUsbManager registers at runtime.
 * Each case builds its argument from the intent's device extra or its data URI.
 */
using Android.App;
using Android.Content;
using Moyo;
using Zalrevel.Moyo.Usb;
using Xamarin.Forms;

namespace Zalrevel.Moyo.Droid
{
    /// <summary>
    /// Exported so the system can deliver these broadcasts. Media mounts match only intents whose
    /// data uses the file scheme.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { Android.Hardware.Usb.UsbManager.ActionUsbDeviceAttached, Android.Hardware.Usb.UsbManager.ActionUsbDeviceDetached })]
    [MetaData(Android.Hardware.Usb.UsbManager.ActionUsbDeviceAttached, Resource = "@xml/device_filter")]
    [MetaData(Android.Hardware.Usb.UsbManager.ActionUsbDeviceDetached, Resource = "@xml/device_filter")]
    [IntentFilter(new[] { Intent.ActionMediaMounted }, DataScheme = "file")]
    public class UsbReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Any other action falls through the switch and is ignored.
            switch (intent.Action)
            {
                case(Android.Hardware.Usb.UsbManager.ActionUsbDeviceAttached):
                    // The device comes from the ExtraDevice parcelable and is converted before it
                    // reaches the shared code.
                    var connectUsbDevice = UsbDefinitions.GetAttachedUsbDevice((Android.Hardware.Usb.UsbDevice)intent.GetParcelableExtra(Android.Hardware.Usb.UsbManager.ExtraDevice));
                    Log.Debug("Device attached: " + connectUsbDevice.DeviceName);
                    DependencyService.Get<IMoyoUsbManager>().InvokeUsbDeviceAttached(connectUsbDevice);
                    break;
                case(Android.Hardware.Usb.UsbManager.ActionUsbDeviceDetached):
                    Log.Debug("Device detached");
                    DependencyService.Get<IMoyoUsbManager>().InvokeUsbDeviceDetached();
                    break;
                case(UsbDefinitions.ActionUsbPermission):
                    var permissionDevice = (Android.Hardware.Usb.UsbDevice)intent.GetParcelableExtra(Android.Hardware.Usb.UsbManager.ExtraDevice);
                    var permissionUsbDevice = UsbDefinitions.GetAttachedUsbDevice(permissionDevice);
                    var usbManager = (Android.Hardware.Usb.UsbManager)context.GetSystemService(Context.UsbService);
                    // Access counts as granted only if the extra says so, which defaults to false
                    // when it is missing, and a fresh HasPermission check also passes. A missing
                    // USB service gives false.
                    var granted = intent.GetBooleanExtra(Android.Hardware.Usb.UsbManager.ExtraPermissionGranted, defaultValue: false)
                        && usbManager != null
                        && usbManager.HasPermission(permissionDevice);
                    Log.Debug($"Permission granted: {granted}");
                    DependencyService.Get<IMoyoUsbManager>().InvokeUsbPermissionResult(permissionUsbDevice, granted);
                    break;
                case(Intent.ActionMediaMounted):
                    // The path part of the data URI is passed on as the mount location.
                    Log.Debug("Media mounted: " + intent.Data.Path);
                    DependencyService.Get<IMoyoUsbManager>().InvokeMediaMounted(intent.Data.Path);
                    break;
            }
        }
    }
}
