/*
 * Reads the 60-byte text header of a Moyo data file into a MoyoBinaryHeader by slicing fixed
 * character positions of its UTF-8 text: the serial number from 8, the firmware version from 24,
 * the two-digit file type at 40 and the yyyyMMddHHmmss time at 46. Any parse failure is rethrown
 * with the header text attached.
 */
using System;
using System.Text;
using Zalrevel.Moyo.Files;

namespace Zalrevel.Moyo.Parsers
{
    public static class BinaryHeaderParser
    {
        public static MoyoBinaryHeader Parse(byte[] bytes)
        {
            // Bytes after the first 60 are ignored, and input shorter than 60 bytes throws here,
            // outside the try, so that error does not carry the header text.
            var headerStr = Encoding.UTF8.GetString(bytes, 0, 60);

            try
            {
                var firmwareVersion = Version.Parse(headerStr.Substring(24, 12).Trim());
                var fileTypeInt = int.Parse(headerStr.Substring(40, 2));
                var fileType = (FileType)fileTypeInt;
                // Parsing uses the invariant culture, so the year is Gregorian on any phone.
                var dateTime = DateTime.ParseExact(headerStr.Substring(46, 14),
                    "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                var serialNumber = headerStr.Substring(8, 13).Trim();

                return new MoyoBinaryHeader(serialNumber, firmwareVersion, fileType, dateTime);
            }
            catch(Exception ex)
            {
                throw new Exception($"Failed to parse header: {headerStr}", ex);
            }
        }
    }
}
