using AsyncAwaitBestPractices;
using Zalrevel.Moyo.Usb;
using Xamarin.Forms;

namespace Moyo
{
	/// <summary>
	/// Screen states, from device connection through volume saving.
	/// </summary>
	public enum UIState
	{
		IsWaitingForUsbDevice,
		IsSettingTime,
		IsWaitingForUsbDeviceDetach,
		IsAdjustingVolume,
		IsSavingVolume
	}
}
