/*
 * Implements IMoyoUsbManager on Android: it lists attached USB devices, asks for access to them
 * and sends one text command over a device's bulk endpoints, returning the last line of the reply.
 * The constructor gets the system UsbManager and registers a UsbReceiver for the permission
 * broadcast. UsbReceiver then calls the Invoke methods here, and those raise the public events.
 * ExecuteCommand throws unless access was granted beforehand, either already held or obtained
 * through AskForPermissionToDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Moyo;
using Zalrevel.Moyo.Usb;

namespace Zalrevel.Moyo.Droid
{
    public class MoyoUsbManager : IMoyoUsbManager
    {
        public event EventHandler<AttachedUsbDevicePermissionResult> UsbPermissionResult;

        public event EventHandler<AttachedUsbDevice> UsbDeviceAttached;

        public event EventHandler UsbDeviceDetached;

        public event EventHandler<string> MediaMounted;

        /// <summary>
        /// System USB service, fetched once and used for every device lookup, permission check and
        /// connection.
        /// </summary>
        private readonly UsbManager _usbManager;
        
        public MoyoUsbManager()
        {
            _usbManager = (UsbManager)Application.Context.GetSystemService(Context.UsbService);

            // Registered at runtime only for the custom permission action; the attach, detach and
            // media-mounted actions come from the filters declared on UsbReceiver itself.
            var receiver = new UsbReceiver();

            var filter = new IntentFilter(UsbDefinitions.ActionUsbPermission);
            Application.Context.RegisterReceiver(receiver, filter);
        }
        
        public string ExecuteCommand(AttachedUsbDevice device, int commandId, string parameter = null)
        {
            var usbDevice = UsbDefinitions.GetUsbDevice(device, _usbManager);

            if (!_usbManager.HasPermission(usbDevice))
            {
                throw new System.Exception("No access");
            }

            // If several bulk endpoints exist, the last IN and last OUT found across all
            // interfaces are the ones kept.
            UsbEndpoint epBulkOut = null;
            UsbEndpoint epBulkIn = null;
            UsbInterface intf = null;
            // Disposing the connection at the end of the block releases it after the reply has
            // been read.
            using (var connection = _usbManager.OpenDevice(usbDevice))
            {
                var intfCount = usbDevice.InterfaceCount;
                for (int i = 0; i < intfCount; i++)
                {
                    var usbInterface = usbDevice.GetInterface(i);
                    for (int j = 0; j < usbInterface.EndpointCount; j++)
                    {
                        var ep = usbInterface.GetEndpoint(j);
                        if (ep.Type != UsbAddressing.XferBulk)
                            continue;
                        if (ep.Direction == UsbAddressing.In)
                        {
                            epBulkIn = ep;
                            connection.ClaimInterface(usbInterface, true);
                        }
                        else if (ep.Direction == UsbAddressing.Out)
                        {
                            epBulkOut = ep;
                            intf = usbInterface;
                            connection.ClaimInterface(usbInterface, true);
                        }
                    }
                }
                if (epBulkIn == null || epBulkOut == null)
                {
                    throw new System.Exception("Didnt find output and input USB endpoints...");
                }

                // intf is the interface that owns the chosen OUT endpoint, and it becomes the
                // active interface for the transfers below.
                connection.ClaimInterface(intf, true);
                connection.SetInterface(intf);
                Log.Debug("Sending 3 line feeds to comm port");
                // Three bare carriage returns are written and whatever the device sends back is
                // read and discarded, so the read after the command sees only that command's
                // reply.
                var lineFeed = System.Text.Encoding.ASCII.GetBytes("\r");
                connection.BulkTransfer(epBulkOut, lineFeed, lineFeed.Length, 0);
                connection.BulkTransfer(epBulkOut, lineFeed, lineFeed.Length, 0);
                connection.BulkTransfer(epBulkOut, lineFeed, lineFeed.Length, 0);
                ReadInputLines(connection, epBulkIn);

                // A null or whitespace parameter adds nothing, so no trailing space is sent.
                var parametersWithSpace = String.IsNullOrWhiteSpace(parameter)
                    ? ""
                    : " " + parameter;
                // Command id 7 with parameter "abc" gives "cfg -c007 abc\r"; with no parameter it
                // gives "cfg -c007\r".
                var commandString = String.Format("cfg -c{0:000}{1}\r", commandId, parametersWithSpace);
                var commandBuffer = System.Text.Encoding.ASCII.GetBytes(commandString);
                
                Log.Debug("Sending actual command to comm port");
                int bytesInCommandSent = connection.BulkTransfer(epBulkOut, commandBuffer, commandBuffer.Length, 0);
                // BulkTransfer returns a negative value when the write fails.
                if (bytesInCommandSent < 0)
                {
                    throw new Exception("Command failed: " + commandString);
                }

                // LastOrDefault yields null when the device sent nothing before the read timeout.
                var lastLine = ReadInputLines(connection, epBulkIn).LastOrDefault();
                if (String.IsNullOrEmpty(lastLine))
                {
                    return null;
                }

                return lastLine.Trim();
            }
        }

        /// <summary>
        /// Reads packets of up to MaxPacketSize bytes until a transfer returns zero or less, which
        /// happens when 1000 ms pass with no data or the transfer fails. Chunks are joined before
        /// splitting on CR and LF, so a line spread over packets comes back whole: packets "AB" and
        /// "C\r\nOK\r\n" give ["ABC", "OK"]. Empty entries are dropped.
        /// </summary>
        private List<string> ReadInputLines(UsbDeviceConnection connection, UsbEndpoint endpoint)
        {
            Log.Debug("starting to read from comm port");
            var readBuffer = new byte[endpoint.MaxPacketSize];
            var inputStrings = new List<string>();
            int bytesRead;
            while ((bytesRead = connection.BulkTransfer(endpoint, readBuffer, readBuffer.Length, 1000)) > 0)
            {
                var bufferString = System.Text.Encoding.UTF8.GetString(readBuffer, 0, bytesRead);
                Log.Debug("read buffer from comm port: " + bufferString);
                inputStrings.Add(bufferString);
            }

            Log.Debug("finished reading from comm port");
            return String.Concat(inputStrings).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Returns an empty list when nothing is attached.
        /// </summary>
        public List<AttachedUsbDevice> GetDevices()
        {
            var result = new List<AttachedUsbDevice>();

            foreach (var usbDevice in _usbManager.DeviceList.Values)
            {
                result.Add(UsbDefinitions.GetAttachedUsbDevice(usbDevice));
            }

            return result;
        }

        /// <summary>
        /// Called by UsbReceiver and by AskForPermissionToDevice; nothing happens when no handler
        /// is subscribed.
        /// </summary>
        public void InvokeUsbPermissionResult(AttachedUsbDevice attachedUsbDevice, bool permissionGranted)
        {
            UsbPermissionResult?.Invoke(this, new AttachedUsbDevicePermissionResult
            {
                AttachedUsbDevice = attachedUsbDevice,
                PermissionGranted = permissionGranted,
            });
        }

        public void InvokeUsbDeviceAttached(AttachedUsbDevice attachedUsbDevice)
        {
            UsbDeviceAttached?.Invoke(this, attachedUsbDevice);
        }

        public void InvokeUsbDeviceDetached()
        {
            // No device details are passed, because the detach case in UsbReceiver sends none.
            UsbDeviceDetached?.Invoke(this, null);
        }

        /// <summary>
        /// When access is already held, the result is raised at once with true. Otherwise Android
        /// shows its permission prompt and answers with an ActionUsbPermission broadcast, which
        /// UsbReceiver turns into InvokeUsbPermissionResult.
        /// </summary>
        public void AskForPermissionToDevice(AttachedUsbDevice attachedUsbDevice)
        {
            var foundDevice = UsbDefinitions.GetUsbDevice(attachedUsbDevice, _usbManager);

            if (_usbManager.HasPermission(foundDevice))
            {
                // The result is rebuilt from the device that was found, so it carries that
                // device's current name and serial number.
                InvokeUsbPermissionResult(UsbDefinitions.GetAttachedUsbDevice(foundDevice), true);
                return;
            }

            var pendingIntent = PendingIntent.GetBroadcast(Application.Context, 0, new Intent(UsbDefinitions.ActionUsbPermission), 0);
            _usbManager.RequestPermission(foundDevice, pendingIntent);
        }

        public void InvokeMediaMounted(string path)
        {
            MediaMounted?.Invoke(this, path);
        }
    }
}
