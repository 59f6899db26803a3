/*
 * The Android entry activity. It initializes Xamarin.Essentials and Xamarin.Forms, maps
 * IMoyoUsbManager to the Android MoyoUsbManager, and then loads the shared App.
 */
using Android.App;
using Android.OS;
using Moyo;
using Xamarin.Forms;
using Zalrevel.Moyo.Usb;

namespace Zalrevel.Moyo.Droid
{
    [Activity(Label = "Moyo", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // The mapping is registered before LoadApplication, so it is in place while App is
            // being constructed.
            DependencyService.Register<IMoyoUsbManager, MoyoUsbManager>();
            LoadApplication(new App());
        }
    }
}
