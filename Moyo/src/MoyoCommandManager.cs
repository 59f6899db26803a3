/*
 * Sends numbered text commands through a platform USB service resolved from Xamarin.Forms
 * DependencyService, always to the device given at construction. Setters send fixed-width text
 * parameters. Getters cut fixed character ranges from the reply and parse them, so those offsets
 * must match the device's reply layout.
 */
using Zalrevel.Moyo.Usb;
using System;
using Xamarin.Forms;

namespace Moyo
{
	public class MoyoCommandManager
	{
		private IMoyoUsbManager _moyoUsbManager;
		private AttachedUsbDevice _attachedUsbDevice;
		private const int SetDateCommandId = 4;
		private const int SetTimeCommandId = 5;
		private const int GetDateCommandId = 3;
		private const int GetTimeCommandId = 2;
		private const int GetSerialNumberCommandId = 27;

		private const int SetDopplerVolumeSpeakerCommandId = 41;
		private const int GetDopplerVolumeSpeakerCommandId = 42;
		private const int SetDopplerVolumeLuckcomeGainCommandId = 44;

		public const int MinimumDopplerVolume = 1;
		public const int MaximumDopplerVolume = 4;

		public MoyoCommandManager(AttachedUsbDevice attachedUsbDevice)
		{
			_attachedUsbDevice = attachedUsbDevice;
			// Resolved once here and reused by every method below.
			_moyoUsbManager = DependencyService.Get<IMoyoUsbManager>();
		}

		public DateTime SetDateAndTime()
		{
			// One captured instant feeds both commands, so the time and date sent come from the
			// same moment, and that value is returned.
			DateTime now = DateTime.Now;
			_moyoUsbManager.ExecuteCommand(_attachedUsbDevice, commandId: SetTimeCommandId, parameter: now.ToString("HH mm ss", System.Globalization.CultureInfo.InvariantCulture));
			_moyoUsbManager.ExecuteCommand(_attachedUsbDevice, commandId: SetDateCommandId, parameter: now.ToString("dd MM yyyy", System.Globalization.CultureInfo.InvariantCulture));
			return now;
		}

		public string GetSerialNumber()
		{
			var serialNumber = _moyoUsbManager.ExecuteCommand(_attachedUsbDevice, commandId: GetSerialNumberCommandId);
			// Keeps seven characters from index 5; a reply shorter than 12 characters makes
			// Substring throw.
			return serialNumber.Substring(startIndex: 5, length: 7);
		}

		public DateTime GetDateAndTime()
		{
			var rawTimeResult = _moyoUsbManager.ExecuteCommand(_attachedUsbDevice, commandId: GetTimeCommandId);
			var rawDateResult = _moyoUsbManager.ExecuteCommand(_attachedUsbDevice, commandId: GetDateCommandId);
			// Characters 5–14 of the date reply and 5–9 of the time reply (e.g. "14:05") must fit
			// the pattern below; seconds are never read.
			var timeInString = rawDateResult.Substring(startIndex: 5, length: 10) + " " +
							   rawTimeResult.Substring(startIndex: 5, length: 5);
			return DateTime.ParseExact(s: timeInString,
									   format: "dd.MM.yyyy HH:mm",
									   provider: System.Globalization.CultureInfo.InvariantCulture);
		}

		public void SetDopplerVolume(int volume)
		{
			// Inclusive range, 1 to 4.
			if (volume > MaximumDopplerVolume || volume < MinimumDopplerVolume)
			{
				throw new Exception(string.Format("Invalid doppler volume {0}. Max: {1}, Min: {2}",
				volume, MaximumDopplerVolume, MinimumDopplerVolume));
			}

			// Sent as two digits, e.g. 3 becomes "03".
			_moyoUsbManager
				.ExecuteCommand(_attachedUsbDevice, commandId: SetDopplerVolumeSpeakerCommandId, parameter: volume.ToString("00"));
		}

		public void SetDopplerLuckcomeGain(bool gainEnabled)
		{
			// Inverted mapping: true sends "00", false sends "01".
			_moyoUsbManager
				.ExecuteCommand(_attachedUsbDevice, commandId: SetDopplerVolumeLuckcomeGainCommandId,
				parameter: (gainEnabled ? 0 : 1).ToString("00"));
		}

		public int GetDopplerVolume()
		{
			var rawGetVolumeResult = _moyoUsbManager
				.ExecuteCommand(_attachedUsbDevice, commandId: GetDopplerVolumeSpeakerCommandId);
			// Two characters from index 4, trimmed, so "03" or " 3" both give 3.
			return int.Parse(rawGetVolumeResult.Substring(4, 2).Trim());
		}
	}
}
