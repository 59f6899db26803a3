/*
 * Builds recorded files in memory (an ASCII header with space-padded fixed-width fields followed
 * by binary rows) and checks that the header, ECG, fetal heart rate and utility parsers read them.
 * It also checks the event-log summary, file and folder names, episode IDs, serial-number
 * validation and timestamp conversion. Row values are written with BitConverter, so the byte-level
 * expectations assume a little-endian machine.
 */
using System;
using System.Linq;
using System.Text;
using Zalrevel.Moyo;
using Zalrevel.Moyo.Files;
using Zalrevel.Moyo.Parsers;
using Xunit;

namespace Moyo.Tests
{
    /// <summary>
    /// The Zalrevel.Moyo library's public calls on recorded files, their names and event logs.
    /// </summary>
    public class LibraryTests
    {
        private static byte[] File(string date, params byte[][] rows)
        {
            // The "14" field is read as FetalHeartRate; the 14-character date is in yyyyMMddHHmmss
            // form.
            var header = "MOYOHDR 1234567         1.2.3           14    " + date;
            // Appends each row's bytes after the header, in order.
            return rows.Aggregate(Encoding.ASCII.GetBytes(header), (data, row) => data.Concat(row).ToArray());
        }

        private static byte[] Row(uint timeStamp, params short[] values)
        {
            // A 4-byte timestamp followed by 2 bytes for each short; Row(10, -5, 300) is 8 bytes.
            return BitConverter.GetBytes(timeStamp).Concat(values.SelectMany(BitConverter.GetBytes)).ToArray();
        }

        [Fact]
        public void Header_IsReadFromItsFixedPositions()
        {
            var header = BinaryHeaderParser.Parse(File("20240102030405"));

            Assert.Equal("1234567", header.SerialNumber);
            Assert.Equal(new Version(1, 2, 3), header.FirmwareVersion);
            Assert.Equal(FileType.FetalHeartRate, header.FileType);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), header.DateTime);
        }

        [Fact]
        public void Header_WhoseDateIsNotADate_ThrowsWithTheHeaderText()
        {
            var error = Assert.Throws<Exception>(() => BinaryHeaderParser.Parse(File("2024XX02030405")));

            Assert.Equal("Failed to parse header: MOYOHDR 1234567         1.2.3           14    2024XX02030405", error.Message);
        }

        [Fact]
        public void Rows_AreReadWithTheirFieldsAtTheirOffsets()
        {
            var ecg = EcgDataParser.Parse(File("20240102030405", Row(10, -5, 300), Row(11, 7, -2)));
            Assert.Equal(new[] { "10 -5 300", "11 7 -2" }, ecg.Select(r => $"{r.TimeStamp} {r.EcgDifferential} {r.EcgMainsFiltered}"));

            // FHR rows split each short into bytes, low byte first: 0x3C8C gives heart rate 0x8C =
            // 140 and quality 0x3C = 60, and 0x2550 gives maternal rate 0x50 = 80 and probe
            // temperature 0x25 = 37.
            var fhr = FetalHeartRateDataParser.Parse(File("20240102030405", Row(20, 0x3C8C, 0x2550), Row(21, 0x0102, 0x0304)));
            Assert.Equal(new[] { "20 140 60 80 37", "21 2 1 4 3" },
                fhr.Select(r => $"{r.TimeStamp} {r.FetalHeartRate} {r.FetalHeartRateSignalQuality} {r.MaternalHeartRate} {r.ProbeTemp}"));

            var utl = UtilityDataParser.Parse(File("20240102030405", Row(30, 1, -2, 3, -4), Row(31, 5, 6, 7, 8)));
            Assert.Equal(new[] { "30 1 -2 3 -4", "31 5 6 7 8" },
                utl.Select(r => $"{r.TimeStamp} {r.AccelerationEnergy} {r.AccelerationX} {r.AccelerationY} {r.AccelerationZ}"));
        }

        [Fact]
        public void Rows_OfAHeaderOnlyFileAreNullAndAPartialRowThrows()
        {
            // A file with no rows gives null, not an empty sequence.
            Assert.Null(EcgDataParser.Parse(File("20240102030405")));
            Assert.Null(FetalHeartRateDataParser.Parse(File("20240102030405")));
            Assert.Null(UtilityDataParser.Parse(File("20240102030405")));

            // The well-formed rows above are 8 bytes for ECG and FHR and 12 for utility, so this
            // 10-byte row and the 8-byte utility row below are partial.
            var partial = File("20240102030405", Row(1, 2, 3, 4));
            Assert.Throws<InvalidOperationException>(() => EcgDataParser.Parse(partial));
            Assert.Throws<InvalidOperationException>(() => FetalHeartRateDataParser.Parse(partial));
            Assert.Throws<InvalidOperationException>(() => UtilityDataParser.Parse(File("20240102030405", Row(1, 2, 3))));
        }

        [Fact]
        public void EventLog_IsSummarised()
        {
            // Each line is time,E,code,D,data.
            var log = string.Join("\n",
                "0.0,E,1001,D,20240102030405",
                "0.1,E,1002,D,1234567",
                "0.2,E,1003,D,2.1.0",
                "0.3,E,1004,D,10,110,160,20,100,170,30",
                "0.4,E,1005,D,HW3,SW4",
                "0.5,E,1010,D,2",
                "0.6,E,1020,D,0018",
                "0.7,E,1021,D,3",
                "0.8,E,1022,D,1",
                "0.9,E,1013,D,2",
                "1.0,E,1013,D,3",
                "1.1,E,1040,D,1",
                "1.2,E,1041,D,4",
                "1.3,E,1042,D,5",
                "1.4,E,1043,D,6",
                "1.5,E,100,D,x",
                "12.25,E,100,D,y");

            // Code 1013 appears twice (2 and 3) and is summed to 5; code 100 appears twice and is
            // counted as 2.
            var events = EventDataParser.Parse(Encoding.ASCII.GetBytes(log));

            Assert.Equal(TimestampParser.GetTimestampFromDateTime(new DateTime(2024, 1, 2, 3, 4, 5)), events.EpisodeUnixTimeStamp);
            Assert.Equal("1234567", events.SerialNumber);
            Assert.Equal("2.1.0", events.SoftwareVersion);
            Assert.Equal(new short[] { 10, 110, 160, 20, 100, 170, 30 }, new[] { events.Fhr1AlarmTime, events.Fhr1AlarmLowerLimit,
                events.Fhr1AlarmHigherLimit, events.Fhr2AlarmTime, events.Fhr2AlarmLowerLimit, events.Fhr2AlarmHigherLimit, events.LostSignalAlarmTime });
            Assert.Equal("HW3 SW4", events.UltrasoundModuleHwVersion + " " + events.UltrasoundModuleSwVersion);
            Assert.True(events.HistoryScreenUse);
            // "0018" is read as hexadecimal, giving 0x18.
            Assert.Equal(0x18, events.PostResult);
            Assert.Equal(new byte[] { 3, 1, 5, 1, 4, 5, 6, 2 }, new[] { events.PowerOnBatteryState, events.PowerOffBatteryState,
                events.SumAlarmAcknowledged, events.SumLowBatteryAlarm, events.SumLostSignalAlarm, events.SumCriticalErrorAlarm,
                events.SumAbnormalFHRAlarm, events.SumMaternalQRS });
            // The duration comes from the last line's time: 12.25 seconds gives 12250 ms.
            Assert.Equal(12250, events.DurationMilliSeconds);
        }

        [Fact]
        public void FileNames_GiveTypesDatesAndEpisodeIds()
        {
            // Extensions match regardless of case, and an unrecognised one gives Unknown.
            Assert.Equal(new[] { FileType.ECG, FileType.FetalHeartRate, FileType.Utility, FileType.Event, FileType.Unknown },
                new[] { "a.ecg", "A.FHR", "a.Utl", "a.evn", "a.txt" }.Select(FileNameParser.GetFileType));

            var start = new DateTime(2024, 1, 2, 3, 4, 5);
            // Folder names are yyyyMMdd_HHmmss.
            Assert.Equal(start, FileNameParser.GetDateTimeFromFolderName("20240102_030405"));
            Assert.Equal(65, FileNameParser.GetSecondsDiff("20240102030405", start.AddSeconds(65)));
            // The difference is absolute: 65 seconds before or after gives 65.
            Assert.Equal(65, FileNameParser.GetSecondsDiff("20240102030405", start.AddSeconds(-65)));
            // The episode ID is the start in yyyyMMddHHmmss form, an underscore, then the serial
            // number.
            Assert.Equal("20240102030405_1234567", MoyoIdFormatter.GetMoyoEpisodeId(start, "1234567"));
        }

        [Fact]
        public void SerialNumbers_AreSevenAsciiDigits()
        {
            Assert.True(MoyoSerialNumberValidator.IsValid("1234567"));
            Assert.False(MoyoSerialNumberValidator.IsValid("123456"));
            Assert.False(MoyoSerialNumberValidator.IsValid("12345a7"));
            Assert.False(MoyoSerialNumberValidator.IsValid("123456\u0663"));
        }

        [Fact]
        public void Timestamps_CountSecondsFromTheLocalEpoch()
        {
            // 90000 seconds is one day and one hour, read as a local time rather than UTC, and it
            // converts back to the same count.
            var date = TimestampParser.GetLocalDateFromTimeStamp(86400 + 3600);

            Assert.Equal(new DateTime(1970, 1, 2, 1, 0, 0), date);
            Assert.Equal(86400u + 3600, TimestampParser.GetTimestampFromDateTime(date));
        }
    }
}
