// Stand-in for Android and the person holding the tablet: reads one command a line from standard
// input, carries it out through the Android stand-in, and prints the screen after each.
//   plug config SERIAL VOLUME OFFSET | plug storage | start | allow | deny | tap TEXT | wait SECONDS | unplug
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Stubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Zalrevel.Moyo.Droid;

namespace AndroidHost
{
    public static class Program
    {
        private static readonly Context Tablet = Android.App.Application.Context;
        private static UsbDevice _plugged;

        private static UsbManager Usb => (UsbManager)Tablet.GetSystemService(Context.UsbService);

        public static void Main()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    Run(words);
                    Looper.MainLooper.Run(PrintScreen);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
        }

        private static void Run(string[] words)
        {
            switch (words[0])
            {
                case "plug" when words.Length == 5 && words[1] == "config":
                    Plug(new MoyoMonitor(true, words[2], int.Parse(words[3], CultureInfo.InvariantCulture),
                        TimeSpan.FromSeconds(double.Parse(words[4], CultureInfo.InvariantCulture))));
                    break;
                case "plug" when words.Length == 2 && words[1] == "storage":
                    Plug(new MoyoMonitor(false, null, 0, TimeSpan.Zero));
                    break;
                case "start" when words.Length == 1:
                    Tablet.StartActivity(typeof(MainActivity));
                    break;
                case "allow" when words.Length == 1:
                case "deny" when words.Length == 1:
                    Usb.AnswerPermission(words[0] == "allow");
                    break;
                case "tap" when words.Length > 1:
                    var text = string.Join(" ", words.Skip(1));
                    var button = OnScreen().OfType<Button>().FirstOrDefault(b => b.Text.Trim() == text)
                        ?? throw new InvalidOperationException($"no button showing \"{text}\" on screen");
                    Looper.MainLooper.Run(((IButtonController)button).SendClicked);
                    break;
                case "wait" when words.Length == 2:
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    break;
                case "unplug" when words.Length == 1:
                    Usb.Unplug(_plugged ?? throw new InvalidOperationException("nothing is plugged in"));
                    _plugged = null;
                    break;
                default:
                    throw new InvalidOperationException("unknown command: " + string.Join(" ", words));
            }
        }

        private static void Plug(UsbDevice device)
        {
            if (_plugged != null)
                throw new InvalidOperationException("a device is plugged in already");
            _plugged = device;
            Usb.Plug(device);
        }

        private static IEnumerable<Element> OnScreen()
        {
            var page = Xamarin.Forms.Application.Current?.MainPage;
            return page == null ? Enumerable.Empty<Element>() : Visible(page);
        }

        private static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in Visible(child))
                    yield return descendant;
        }

        private static void PrintScreen()
        {
            foreach (var element in OnScreen())
            {
                switch (element)
                {
                    case Label label:
                        Console.WriteLine("  " + label.Text?.Replace("\n", "\n  "));
                        break;
                    case Button button:
                        Console.WriteLine($"  [{button.Text.Trim()}]" + (button.IsEnabled ? "" : " (disabled)"));
                        break;
                    case Image image:
                        Console.WriteLine("  image: " + ((FileImageSource)image.Source).File);
                        break;
                    case Slider slider:
                        Console.WriteLine("  slider: " + slider.Value);
                        break;
                    case ActivityIndicator spinner when spinner.IsRunning:
                        Console.WriteLine("  (spinner running)");
                        break;
                }
            }
            if (Usb.PermissionDialog != null)
                Console.WriteLine($"  dialog: Allow Moyo to access {Usb.PermissionDialog.DeviceName}? (allow | deny)");
            Console.WriteLine("  screen kept on: " + (DeviceDisplay.KeepScreenOn ? "yes" : "no"));
        }
    }
}
