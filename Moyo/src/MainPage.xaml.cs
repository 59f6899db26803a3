/*
 * Keeps the device screen awake and gives the main page a new MainPageViewModel as its binding
 * context.
 */
using Zalrevel.Moyo;
using Xamarin.Essentials;
using Xamarin.Forms;

#nullable enable
namespace Moyo
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            DeviceDisplay.KeepScreenOn = true;
            // The binding context is set before InitializeComponent, so the XAML bindings already
            // find the view model when they load.
            this.BindingContext = new MainPageViewModel();
            InitializeComponent();
        }
    }
}
