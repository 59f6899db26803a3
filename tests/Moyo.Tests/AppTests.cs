/*
 * Starts the app the way Android does, by starting MainActivity on the stubbed tablet, then drives
 * it by plugging and unplugging a simulated Moyo, answering the USB permission prompt and tapping
 * view-model commands. Every test reaches the app through shared static state (the application
 * context, the USB manager, Application.Current and DeviceDisplay), so the assembly turns off
 * parallel test runs. Work the app does off the test thread is awaited by polling with WaitFor,
 * and taps go through the main looper.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Moyo;
using Stubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Zalrevel.Moyo.Droid;
using Zalrevel.Moyo.Usb;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Moyo.Tests
{
    /// <summary>
    /// The app started as Android starts it, through MainActivity, on a freshly powered-on tablet.
    /// </summary>
    public class AppTests
    {
        private static Context Tablet => Android.App.Application.Context;
        private static UsbManager Usb => (UsbManager)Tablet.GetSystemService(Context.UsbService);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a powered-on tablet
        /// with the screen-on flag cleared; the first test can then show that starting the app sets
        /// it.
        /// </summary>
        public AppTests()
        {
            Context.PowerOn();
            DeviceDisplay.KeepScreenOn = false;
        }

        private static MainPageViewModel Start()
        {
            Tablet.StartActivity(typeof(MainActivity));
            // The view model is read from the page's BindingContext as soon as StartActivity
            // returns, so the app must have set its main page by then.
            return (MainPageViewModel)Xamarin.Forms.Application.Current.MainPage.BindingContext;
        }

        /// <summary>
        /// Polls every 100 ms and fails the test with "timed out" once 20 seconds have passed
        /// without the condition holding.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(100);
            }
        }

        private static void Tap(Command command)
        {
            // Runs the command through the main looper, as a real tap would, with a null
            // parameter.
            Looper.MainLooper.Run(() => command.Execute(null));
        }

        [Fact]
        public void Start_OpensTheConfigurationPageWaitingForAMoyo()
        {
            var viewModel = Start();

            Assert.IsType<MainPage>(Xamarin.Forms.Application.Current.MainPage);
            Assert.True(viewModel.IsWaitingForUsbDevice);
            Assert.True(DeviceDisplay.KeepScreenOn);
        }

        [Fact]
        public void AllowedMoyo_GetsItsClockSetAndSavesANewVolume()
        {
            var viewModel = Start();
            // The monitor's clock starts two hours off the tablet's; the app is expected to
            // correct it to within a minute of now.
            var monitor = new MoyoMonitor(true, "1234567", 3, TimeSpan.FromHours(-2));
            Usb.Plug(monitor);
            // The app is still setting the time while the permission prompt is unanswered.
            Assert.True(viewModel.IsSettingTime);

            Usb.AnswerPermission(true);
            WaitFor(() => viewModel.IsAdjustingVolume);

            Assert.True(Math.Abs((monitor.Clock - DateTime.Now).TotalMinutes) < 1);
            Assert.Contains("Moyo 1234567", viewModel.TimeAdjustedMessage);
            Assert.Equal("Existing doppler volume: 3", viewModel.ExistingDopplerVolumeLabel);
            Assert.False(viewModel.DopplerValueChanged);

            Tap(viewModel.IncreaseDoppleVolumeCommand);
            Tap(viewModel.SaveDopplerVolumeCommand);
            WaitFor(() => viewModel.IsWaitingForUsbDeviceDetach);
            // 4 is the starting volume of 3 plus the one increase.
            Assert.Equal(4, monitor.DopplerVolume);
            Assert.Equal(1, monitor.DopplerGain);

            Usb.Unplug(monitor);
            Assert.True(viewModel.IsWaitingForUsbDevice);
            // Unplugging returns to waiting and clears the serial number to an empty string, not
            // null.
            Assert.Equal("", viewModel.SerialNumber);
        }

        [Fact]
        public void ThaiCalendarPhone_ReadsAndSetsTheMoyoClockInGregorianYears()
        {
            // The culture and console writer are saved so the finally block can restore them for
            // the tests that run after this one.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            var output = Console.Out;
            var analytics = new StringWriter();
            // th-TH uses the Thai Buddhist calendar by default, so a year formatted or parsed with
            // this culture is 543 above the Gregorian one.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("th-TH");
            Console.SetOut(analytics);
            try
            {
                var monitor = new MoyoMonitor(true, "1234567", 3, TimeSpan.FromHours(-2));
                Usb.Plug(monitor);
                var viewModel = Start();
                Usb.AnswerPermission(true);
                WaitFor(() => viewModel.IsAdjustingVolume);

                Assert.True(Math.Abs((monitor.Clock - DateTime.Now).TotalMinutes) < 1);
                // The drift is read from the analytics text written to the console; 7200 to 7260
                // is the two-hour offset plus up to a minute of slack.
                var drift = Regex.Match(analytics.ToString(), @"DriftSeconds=(-?\d+)").Groups[1].Value;
                Assert.InRange(int.Parse(drift, CultureInfo.InvariantCulture), 7200, 7260);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
                Console.SetOut(output);
            }
        }

        [Fact]
        public void MoyoWithSmallPackets_ReadsEachReplyWhole()
        {
            // Packets of at most 8 bytes make the monitor split its replies, so the seven-digit
            // serial and the volume arrive over several reads.
            var monitor = new MoyoMonitor(true, "1234567", 3, TimeSpan.Zero, maxPacketSize: 8);
            Usb.Plug(monitor);
            var viewModel = Start();
            Usb.AnswerPermission(true);
            WaitFor(() => viewModel.IsAdjustingVolume);

            Assert.Equal("1234567", viewModel.SerialNumber);
            Assert.Equal("Existing doppler volume: 3", viewModel.ExistingDopplerVolumeLabel);
        }

        [Fact]
        public void VolumeAboveFour_ShowsTwoAndStepsStayWithinOneToFour()
        {
            var monitor = new MoyoMonitor(true, "7654321", 7, TimeSpan.Zero);
            Usb.Plug(monitor);
            var viewModel = Start();
            Usb.AnswerPermission(true);
            WaitFor(() => viewModel.IsAdjustingVolume);
            // Goes through the main looper once more before reading values the app may update
            // there.
            Looper.MainLooper.Run(() => { });

            Assert.Equal(2, viewModel.DopplerVolumeInt);
            Assert.True(viewModel.DopplerValueChanged);
            // Three decreases from 2 stop at 1, and five increases from 1 stop at 4.
            for (var i = 0; i < 3; i++)
                Tap(viewModel.DecreaseDoppleVolumeCommand);
            Assert.Equal(1, viewModel.DopplerVolumeInt);
            for (var i = 0; i < 5; i++)
                Tap(viewModel.IncreaseDoppleVolumeCommand);
            Assert.Equal(4, viewModel.DopplerVolumeInt);
        }

        [Fact]
        public void DeniedMoyo_ShowsNoAccessAndCommandsFail()
        {
            var monitor = new MoyoMonitor(true, "1234567", 3, TimeSpan.Zero);
            Usb.Plug(monitor);
            var viewModel = Start();
            Usb.AnswerPermission(false);

            Assert.True(viewModel.NoAccessMessageVisible);
            Assert.True(viewModel.DisconnectTextVisible);
            Assert.True(viewModel.IsWaitingForUsbDeviceDetach);
            // A fresh command manager on the denied device: reading the serial fails with "No
            // access", and a volume of 5 is rejected as invalid.
            var commands = new MoyoCommandManager(UsbDefinitions.GetAttachedUsbDevice(monitor));
            Assert.Equal("No access", Assert.Throws<Exception>(() => commands.GetSerialNumber()).Message);
            Assert.StartsWith("Invalid doppler volume 5", Assert.Throws<Exception>(() => commands.SetDopplerVolume(5)).Message);
        }

        [Fact]
        public void MassStorageMoyo_WarnsOfTheWrongModeWithoutAskingPermission()
        {
            var viewModel = Start();
            // Plugged after the app starts; the false flag gives a monitor in mass-storage mode,
            // and no permission dialog may open.
            Usb.Plug(new MoyoMonitor(false, null, 0, TimeSpan.Zero));

            Assert.True(viewModel.IsWrongMode);
            Assert.True(viewModel.IsWaitingForUsbDeviceDetach);
            Assert.Null(Usb.PermissionDialog);
        }

        [Fact]
        public void MediaMountedBroadcast_RaisesMediaMountedWithThePath()
        {
            Start();
            string mounted = null;
            // Start must run first so the app's IMoyoUsbManager is registered with the
            // DependencyService.
            DependencyService.Get<IMoyoUsbManager>().MediaMounted += (sender, path) => mounted = path;

            Tablet.SendBroadcast(new Intent(Intent.ActionMediaMounted, Android.Net.Uri.Parse("file:///mnt/media")));

            // Only the path of the file URI reaches the handler.
            Assert.Equal("/mnt/media", mounted);
        }
    }
}
