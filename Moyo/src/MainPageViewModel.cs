/*
 * View model for a page that walks a USB-connected device through reading and writing its
 * configuration. Attach events, or a matching device already present at startup, are checked for
 * mode; a device in config mode gets a permission request. When permission is granted, a
 * background task reads the serial number and Doppler volume, sets the device clock and logs the
 * drift, then lets the user adjust the volume. The current stage lives in one enum field exposed
 * as boolean properties. Every change is raised through PropertyChanged, and saving uses the
 * command manager that the background read created.
 */
using AsyncAwaitBestPractices;
using Zalrevel.Moyo.Usb;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Moyo
{
    public sealed class MainPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each Is* state property compares against this one value, so at most one of them reads
        /// true at a time.
        /// </summary>
        private UIState _currentUiState;
        private string _serialNumber;
        private bool _isWrongMode;
        private bool _disconnectTextVisible;
        private bool _noAccessMessageVisible;
        private readonly IMoyoUsbManager _moyoUsbManager;
        private MoyoCommandManager _moyoCommandManager;
        /// <summary>
        /// Volume the device reported at connect; saving and DopplerValueChanged both compare the
        /// truncated current volume against it.
        /// </summary>
        private int _oldDopplerVolume;

        /// <summary>
        /// Shown before a device reports its own volume, and reused as the fallback when the
        /// reported value is above the maximum.
        /// </summary>
        private double _dopplerVolume = 2;

        public MainPageViewModel()
        {
            _moyoUsbManager = DependencyService.Get<IMoyoUsbManager>();
            _moyoUsbManager.UsbDeviceAttached += _moyoUsbManager_UsbDeviceAttached;
            _moyoUsbManager.UsbDeviceDetached += _moyoUsbManager_UsbDeviceDetached;
            _moyoUsbManager.UsbPermissionResult += _moyoUsbManager_UsbPermissionResult;

            SaveDopplerVolumeCommand = new Command(SaveDopplerVolume);
            DecreaseDoppleVolumeCommand = new Command(DecreaseDoppleVolume);
            IncreaseDoppleVolumeCommand = new Command(IncreaseDoppleVolume);

            // Device enumeration is skipped in the designer, where no USB manager work should run.
            if (!DesignMode.IsDesignModeEnabled)
            {
                var devices = _moyoUsbManager.GetDevices();
                var moyo = devices.FirstOrDefault(d => d.IsMoyo);
                if (moyo != null)
                {
                    // A device that is already plugged in goes through the same path as a later
                    // attach event, so it need not be reconnected.
                    _moyoUsbManager_UsbDeviceAttached(this, moyo);
                }
            }
        }

        /// <summary>
        /// The guard uses the truncated value, so 2.7 with a minimum of 2 cannot step down, because
        /// (int)2.7 equals 2.
        /// </summary>
        private void DecreaseDoppleVolume()
        {
            if (DopplerVolumeInt > DopplerVolumeMin)
            {
                DopplerVolume -= 1;
            }
        }

        private void IncreaseDoppleVolume()
        {
            if (DopplerVolumeInt < DopplerVolumeMax)
            {
                DopplerVolume += 1;
            }
        }

        /// <summary>
        /// The saving state is set on the calling thread before the USB writes run on the thread
        /// pool. Writes happen only when the truncated volume differs, so reading 3 and saving 3.6
        /// skips them and goes straight to waiting for detach. The gain call is made before the
        /// volume is written.
        /// </summary>
        private void SaveDopplerVolume()
        {
            UpdateUiState(UIState.IsSavingVolume);
            Task.Run(() =>
            {
                if (_oldDopplerVolume != (int)DopplerVolume)
                {
                    _moyoCommandManager.SetDopplerLuckcomeGain(false);
                    _moyoCommandManager.SetDopplerVolume((int)DopplerVolume);
                }
                UpdateUiState(UIState.IsWaitingForUsbDeviceDetach);
            }).SafeFireAndForget();
        }

        private void _moyoUsbManager_UsbPermissionResult(object sender, AttachedUsbDevicePermissionResult attachedUsbDevicePermissionResult)
        {
            if (attachedUsbDevicePermissionResult.PermissionGranted)
            {
                // The read runs on the thread pool, and SafeFireAndForget receives its exceptions
                // instead of an awaiting caller.
                Task.Run(() => ReadConfigAndUpdateTime(attachedUsbDevicePermissionResult.AttachedUsbDevice).SafeFireAndForget()).SafeFireAndForget();
            }
            else
            {
                // When access is denied, both messages are shown and the page waits for the device
                // to be unplugged.
                DisconnectTextVisible = true;
                NoAccessMessageVisible = true;
                UpdateUiState(UIState.IsWaitingForUsbDeviceDetach);
            }
        }

        /// <summary>
        /// Waits 8000 ms before building the command manager, then reads the serial number and
        /// volume, rewrites the device clock, logs it, and finally switches the page to volume
        /// adjustment.
        /// </summary>
        private async Task ReadConfigAndUpdateTime(AttachedUsbDevice attachedUsbDevice)
        {
            await Task.Delay(8000);
            _moyoCommandManager = new MoyoCommandManager(attachedUsbDevice);
            SerialNumber = _moyoCommandManager.GetSerialNumber();

            _oldDopplerVolume = _moyoCommandManager.GetDopplerVolume();
            ExistingDopplerVolumeLabel = $"Existing doppler volume: {_oldDopplerVolume}";
            NotifyPropertyChanged(nameof(ExistingDopplerVolumeLabel));

            DopplerVolume = _oldDopplerVolume;
            // Only the upper bound is checked. A reported value above the maximum resets the
            // slider to 2, while _oldDopplerVolume keeps the device value.
            if (DopplerVolume > DopplerVolumeMax)
            {
                DopplerVolume = 2;
            }
            NotifyPropertyChanged(nameof(DopplerVolume));

            // The old time must be read before SetDateAndTime, which returns the time it wrote.
            var beforeTime = _moyoCommandManager.GetDateAndTime();
            var currentTime = _moyoCommandManager.SetDateAndTime();

            Log.Info("Moyo_SetDateTime", new Dictionary<string, string> {
                    { "SN",          SerialNumber },
                    { "NewDateTime", App.FormatDate(currentTime) },
                    { "OldDateTime", App.FormatDate(beforeTime) }
                });
            // Drift is new minus old time, truncated toward zero. For example, old 10:00:00 and
            // new 10:00:45.9 log 45.
            Log.Info("Moyo_Drift", new Dictionary<string, string> {
                    { "SN",           SerialNumber },
                    { "DriftSeconds", ((int)currentTime.Subtract(beforeTime).TotalSeconds).ToString(CultureInfo.InvariantCulture) } // Difference between Now(Moyo in windows/Linux) and Moyo time, in seconds
                });

            UpdateUiState(UIState.IsAdjustingVolume);
            DisconnectTextVisible = false;
            NoAccessMessageVisible = false;
            TimeAdjustedMessage = $"Set time and date for Moyo {SerialNumber}.\n\nOld value: {beforeTime}\n\nNew value: {currentTime}.";
            NotifyPropertyChanged(nameof(TimeAdjustedMessage));
        }

        public string TimeAdjustedMessage { get; private set; }

        public double DopplerVolume
        {
            get => _dopplerVolume;
            set
            {
                _dopplerVolume = value;
                NotifyPropertyChanged(nameof(DopplerVolume));
                NotifyPropertyChanged(nameof(DopplerVolumeInt));
                NotifyPropertyChanged(nameof(DopplerValueChanged));
            }
        }

        /// <summary>
        /// Casting truncates, so a slider value of 4.9 shows and compares as 4.
        /// </summary>
        public int DopplerVolumeInt => (int)DopplerVolume;

        public double DopplerVolumeMin => MoyoCommandManager.MinimumDopplerVolume;

        public double DopplerVolumeMax => MoyoCommandManager.MaximumDopplerVolume;

        /// <summary>
        /// This is true only while the truncated volume differs from the value read at connect.
        /// </summary>
        public bool DopplerValueChanged => _oldDopplerVolume != DopplerVolumeInt;

        /// <summary>
        /// Every state flag is raised because any of them may flip when the single state value
        /// changes.
        /// </summary>
        private void UpdateUiState(UIState uiState)
        {
            _currentUiState = uiState;
            NotifyPropertyChanged(nameof(IsAdjustingVolume));
            NotifyPropertyChanged(nameof(IsSavingVolume));
            NotifyPropertyChanged(nameof(IsSettingTime));
            NotifyPropertyChanged(nameof(IsWaitingForUsbDevice));
            NotifyPropertyChanged(nameof(IsWaitingForUsbDeviceDetach));
            NotifyPropertyChanged(nameof(IsAdjustingVolume));
        }

        /// <summary>
        /// The empty serial makes UpdatingText fall back to its preparing text, and all error flags
        /// are cleared for the next device.
        /// </summary>
        private void _moyoUsbManager_UsbDeviceDetached(object sender, EventArgs e)
        {
            SerialNumber = "";
            UpdateUiState(UIState.IsWaitingForUsbDevice);
            DisconnectTextVisible = false;
            IsWrongMode = false;
            NoAccessMessageVisible = false;
        }

        /// <summary>
        /// A device in mass storage mode gets no permission request. A device in config mode gets
        /// one, and its answer arrives in _moyoUsbManager_UsbPermissionResult. A device in neither
        /// mode leaves the state unchanged.
        /// </summary>
        private void _moyoUsbManager_UsbDeviceAttached(object sender, AttachedUsbDevice moyo)
        {
            if (moyo.IsMoyoInMassStorageMode)
            {
                UpdateUiState(UIState.IsWaitingForUsbDeviceDetach);
                IsWrongMode = true;
                Log.Info($"Device NOT in config mode.", null);
            
            }
            else if (moyo.IsMoyoInConfigMode)
            {
                UpdateUiState(UIState.IsSettingTime);
                IsWrongMode = false;
                // Ask for access
                _moyoUsbManager.AskForPermissionToDevice(moyo);
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Defaults to the calling member's name. The setters here pass names explicitly so that
        /// they can also raise dependent properties.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsSettingTime => _currentUiState == UIState.IsSettingTime;
        public bool IsAdjustingVolume => _currentUiState == UIState.IsAdjustingVolume;

        public bool IsWaitingForUsbDevice => _currentUiState == UIState.IsWaitingForUsbDevice;

        public bool IsWaitingForUsbDeviceDetach => _currentUiState == UIState.IsWaitingForUsbDeviceDetach;
        public bool IsSavingVolume => _currentUiState == UIState.IsSavingVolume;

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                NotifyPropertyChanged(nameof(SerialNumber));
                NotifyPropertyChanged(nameof(UpdatingText));
            }
        }

        /// <summary>
        /// For example, serial "A1" gives "Updating time and date on Moyo S/N A1.", and null or
        /// empty gives the preparing text.
        /// </summary>
        public string UpdatingText => string.IsNullOrEmpty(SerialNumber) ? "Preparing to update configuration" : "Updating time and date on Moyo S/N " + SerialNumber + ".";

        public bool IsWrongMode
        {
            get => _isWrongMode;
            set
            {
                _isWrongMode = value;
                NotifyPropertyChanged(nameof(IsWrongMode));
            }
        }

        public bool DisconnectTextVisible
        {
            get => _disconnectTextVisible;
            set
            {
                _disconnectTextVisible = value;
                NotifyPropertyChanged(nameof(DisconnectTextVisible));
            }
        }

        public bool NoAccessMessageVisible
        {
            get => _noAccessMessageVisible;
            set
            {
                _noAccessMessageVisible = value;
                NotifyPropertyChanged(nameof(NoAccessMessageVisible));
            }
        }

        /// <summary>
        /// Command for the save action, bound from the page; it runs SaveDopplerVolume.
        /// </summary>
        public Command SaveDopplerVolumeCommand { get; }
        public Command DecreaseDoppleVolumeCommand { get; }
        public Command IncreaseDoppleVolumeCommand { get; }

        /// <summary>
        /// Has no notifying setter, so ReadConfigAndUpdateTime raises its change by hand after
        /// assigning it.
        /// </summary>
        public string ExistingDopplerVolumeLabel { get; private set; }
    }
}
