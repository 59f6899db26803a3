/*
 * UI phases: awaiting a USB device, setting time, awaiting detach, adjusting and saving volume.
 */
namespace Moyo
{
	public enum UIState
	{
		IsWaitingForUsbDevice,
		IsSettingTime,
		IsWaitingForUsbDeviceDetach,
		IsAdjustingVolume,
		IsSavingVolume
	}
}
