/*
 * Converts between episode start times and the fourteen-digit yyyyMMddHHmmss strings used as file
 * and folder names, sorts files into types by extension, and measures how far an episode folder's
 * time lies from a given time. Formatting and parsing use one format string and the invariant
 * culture, so a formatted name parses back to the same second.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Zalrevel.Moyo.Files
{
    public class FileNameParser
    {
        private static string DateTimeFormat = "yyyyMMddHHmmss";

        public static string GetFileNameFromDateTime(DateTime episodeStart)
        {
            return episodeStart.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime GetDateTimeFromFolderName(string folderName)
        {
            // Keeps only the digits, so a folder name with separators or a non-digit suffix still
            // parses, as long as exactly fourteen digits remain; otherwise ParseExact throws.
            return GetLocalDateFromTimeStamp(
                new string(folderName.Where(Char.IsDigit).ToArray()));
        }

        public static DateTime GetLocalDateFromTimeStamp(string timeStamp)
        {
            return DateTime.ParseExact(timeStamp, DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static FileType GetFileType(string moyoFileName)
        {
            if (moyoFileName.EndsWith(".utl", StringComparison.InvariantCultureIgnoreCase))
                return FileType.Utility;
            if (moyoFileName.EndsWith(".fhr", StringComparison.InvariantCultureIgnoreCase))
                return FileType.FetalHeartRate;
            if (moyoFileName.EndsWith(".evn", StringComparison.InvariantCultureIgnoreCase))
                return FileType.Event;
            if (moyoFileName.EndsWith(".ecg", StringComparison.InvariantCultureIgnoreCase))
                return FileType.ECG;

            return FileType.Unknown;
        }

        public static long GetSecondsDiff(string moyoEpisodeFolder, DateTime searchDate)
        {
            var episodeDate = GetDateTimeFromFolderName(moyoEpisodeFolder);
            // The distance is absolute, so an episode before or after searchDate gives the same
            // value; the cast drops fractional seconds.
            return (long)Math.Abs(episodeDate.Subtract(searchDate).TotalSeconds);
        }
    }
}
