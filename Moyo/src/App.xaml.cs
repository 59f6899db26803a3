/*
 * Builds the Xamarin.Forms app with MainPage as its first screen, and formats timestamps the same
 * way whatever the device culture.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace Moyo
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();
        }

        public static string FormatDate(DateTime dateTime)
        {
            // InvariantCulture keeps the digits and separators fixed, and HH gives a 24-hour
            // clock.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
