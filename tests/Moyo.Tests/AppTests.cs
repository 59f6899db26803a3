using System;
using System.Diagnostics;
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

        public AppTests()
        {
            Context.PowerOn();
            DeviceDisplay.KeepScreenOn = false;
        }

        private static MainPageViewModel Start()
        {
            Tablet.StartActivity(typeof(MainActivity));
            return (MainPageViewModel)Xamarin.Forms.Application.Current.MainPage.BindingContext;
        }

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
        public void DeniedMoyo_ShowsNoAccessAndCommandsFail()
        {
            var monitor = new MoyoMonitor(true, "1234567", 3, TimeSpan.Zero);
            Usb.Plug(monitor);
            var viewModel = Start();
            Usb.AnswerPermission(false);

            Assert.True(viewModel.NoAccessMessageVisible);
            Assert.True(viewModel.DisconnectTextVisible);
            Assert.True(viewModel.IsWaitingForUsbDeviceDetach);
            var commands = new MoyoCommandManager(UsbDefinitions.GetAttachedUsbDevice(monitor));
            Assert.Equal("No access", Assert.Throws<Exception>(() => commands.GetSerialNumber()).Message);
            Assert.StartsWith("Invalid doppler volume 5", Assert.Throws<Exception>(() => commands.SetDopplerVolume(5)).Message);
        }

        [Fact]
        public void MediaMountedBroadcast_RaisesMediaMountedWithThePath()
        {
            Start();
            string mounted = null;
            DependencyService.Get<IMoyoUsbManager>().MediaMounted += (sender, path) => mounted = path;

            Tablet.SendBroadcast(new Intent(Intent.ActionMediaMounted, Android.Net.Uri.Parse("file:///mnt/media")));

            Assert.Equal("/mnt/media", mounted);
        }
    }
}
