/*
 * Converts between DateTime and whole seconds counted from the LocalTimeEpoch constant, whose kind
 * is Local; converting to seconds drops any fraction.
 */
using System;

namespace Zalrevel.Moyo
{
	public static class TimestampParser
	{
		private static readonly DateTime LocalTimeEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);

		public static DateTime GetLocalDateFromTimeStamp(uint timeStamp)
		{
			return LocalTimeEpoch.AddSeconds(timeStamp);
		}

		public static uint GetTimestampFromDateTime(DateTime date)
		{
			return (uint) date.Subtract(LocalTimeEpoch).TotalSeconds;
		}
	}
}
