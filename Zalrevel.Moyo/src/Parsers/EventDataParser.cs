/*
 * Parses an event log, a text file of comma-separated lines, into one EventData summary. In each
 * line the first field is a time, the third an event code, and the fifth onward the data. A switch
 * on the code copies single values, where a later line overwrites an earlier one, adds to alarm
 * counters, or counts lines for one code. When every line has been read, the last line's time
 * becomes the episode duration.
 */
using System;
using System.Globalization;
using System.IO;
using Zalrevel.Moyo.Domain;

namespace Zalrevel.Moyo.Parsers
{
    public static class EventDataParser
    {
        /// <summary>
        /// These are field positions after splitting on commas; fields 1 and 3 are never read. Any
        /// line with fewer than five fields throws IndexOutOfRangeException.
        /// </summary>
        private const int IndexOfTime = 0;
        private const int IndexOfEventCode = 2;
        private const int IndexOfData = 4;

        /// <summary>
        /// Codes are matched as exact trimmed strings, not as numbers.
        /// </summary>
        public static class Codes
        {
            public const string DateTime = "1001";
            public const string SerialNumber = "1002";
            public const string SoftwareVersion = "1003";
            public const string FhrAlarm = "1004";
            public const string UltraSoundVersion = "1005";
            public const string AlarmAcknowledged = "1013";
            public const string DisplayMode = "1010";
            public const string PostResult = "1020";
            public const string PowerOnBattery = "1021";
            public const string PowerOffBattery = "1022";
            public const string LowBatteryAlarm = "1040";
            public const string LostSignalAlarm = "1041";
            public const string CriticalErrorAlarm = "1042";
            public const string AbnormalFhrAlarm = "1043";
            public const string MaternalQrs = "100";
        }

        /// <summary>
        /// Reads every line to the end of the data. The result starts with default values, so a
        /// field whose code never appears stays zero, null or false.
        /// </summary>
        public static EventData Parse(byte[] data)
        {
            var result = new EventData();
            using (var ms = new MemoryStream(data))
            {
                using (var reader = new StreamReader(ms))
                {
                    // Starts as "0" so that an empty log gives a duration of zero.
                    var eventTime = "0";
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var parts = line.Split(new[] { ',' });
                        // Overwritten on every line, so after the loop it holds the last line's
                        // time, not the largest one.
                        eventTime = parts[IndexOfTime].Trim();
                        var code = parts[IndexOfEventCode].Trim();
                        var data1 = parts[IndexOfData].Trim();

                        // Codes that are not in Codes pass through without any effect.
                        switch (code)
                        {
                            case EventDataParser.Codes.DateTime:
                                var dt = DateTime.ParseExact(data1.Trim(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                                // Stored as seconds since TimestampParser's local-time epoch and
                                // truncated to a uint.
                                result.EpisodeUnixTimeStamp = TimestampParser.GetTimestampFromDateTime(dt);
                                break;
                            case EventDataParser.Codes.SerialNumber:
                                result.SerialNumber = data1;
                                break;
                            case EventDataParser.Codes.SoftwareVersion:
                                result.SoftwareVersion = data1;
                                break;
                            // One line carries seven values in fields 4 to 10: the FHR1 alarm
                            // time, lower and higher limits, the FHR2 alarm time, lower and higher
                            // limits, and the lost-signal alarm time.
                            case EventDataParser.Codes.FhrAlarm:
                                result.Fhr1AlarmTime = Int16.Parse(data1);
                                result.Fhr1AlarmLowerLimit = Int16.Parse(parts[IndexOfData + 1].Trim());
                                result.Fhr1AlarmHigherLimit = Int16.Parse(parts[IndexOfData + 2].Trim());
                                result.Fhr2AlarmTime = Int16.Parse(parts[IndexOfData + 3].Trim());
                                result.Fhr2AlarmLowerLimit = Int16.Parse(parts[IndexOfData + 4].Trim());
                                result.Fhr2AlarmHigherLimit = Int16.Parse(parts[IndexOfData + 5].Trim());
                                result.LostSignalAlarmTime = Int16.Parse(parts[IndexOfData + 6].Trim());
                                break;
                            case EventDataParser.Codes.UltraSoundVersion:
                                result.UltrasoundModuleHwVersion = data1;
                                result.UltrasoundModuleSwVersion = parts[IndexOfData + 1].Trim();
                                break;
                            case EventDataParser.Codes.DisplayMode:
                                // Only the value 2 sets the flag; a later line with another value
                                // does not clear it.
                                var useHistoryScreen = Int32.Parse(data1);
                                if (useHistoryScreen == 2) // 1=Vital Screen ... 2=History Screen
                                    result.HistoryScreenUse = true;
                                break;
                            case EventDataParser.Codes.PostResult:
                                // Read as hexadecimal to match the bit flags on PostResult, so
                                // "0014" gives 0x14, which is the US status and system flash error
                                // bits.
                                result.PostResult = (short) Convert.ToUInt32(data1, 16);
                                break;
                            case EventDataParser.Codes.PowerOnBattery:
                                result.PowerOnBatteryState = Byte.Parse(data1);
                                break;
                            case EventDataParser.Codes.PowerOffBattery:
                                result.PowerOffBatteryState = Byte.Parse(data1);
                                break;
                            case EventDataParser.Codes.AlarmAcknowledged:
                                // Each counter adds every line's value, so repeated events are
                                // summed, and each sum is held in a byte.
                                result.SumAlarmAcknowledged += Byte.Parse(data1);
                                break;
                            case EventDataParser.Codes.LowBatteryAlarm:
                                result.SumLowBatteryAlarm += Byte.Parse(data1);
                                break;
                            case EventDataParser.Codes.LostSignalAlarm:
                                result.SumLostSignalAlarm += Byte.Parse(data1);
                                break;
                            case EventDataParser.Codes.CriticalErrorAlarm:
                                result.SumCriticalErrorAlarm += Byte.Parse(data1);
                                break;
                            case EventDataParser.Codes.AbnormalFhrAlarm:
                                result.SumAbnormalFHRAlarm += Byte.Parse(data1);
                                break;
                            case EventDataParser.Codes.MaternalQrs:
                                // Counts lines only; the data field must still exist but is
                                // ignored.
                                result.SumMaternalQRS += 1;
                                break;
                        }
                    }

                    // The time field is in seconds and may have a decimal point; it is parsed with
                    // the invariant culture, so "12.5" becomes 12500 ms.
                    var dblParse = Double.Parse(eventTime, CultureInfo.InvariantCulture);
                    result.DurationMilliSeconds = (int)(dblParse * 1000);
                }
            }

            return result;
        }
    }
}
