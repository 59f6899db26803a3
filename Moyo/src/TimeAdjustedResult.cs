/*
 * Holds a serial number with old and new date-time values.
 */
using System;

namespace Moyo
{
	public class TimeAdjustedResult
	{
		public string SerialNumber { get; set; }
		public DateTime OldDateTime { get; set; }
		public DateTime NewDateTime { get; set; }
	}
}
