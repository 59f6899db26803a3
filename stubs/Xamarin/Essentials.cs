// Stand-in for Xamarin.Essentials: the served package's DeviceDisplay throws off-device. Platform.Init
// keeps the activity that Essentials works for, and DeviceDisplay keeps the screen-on setting.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
