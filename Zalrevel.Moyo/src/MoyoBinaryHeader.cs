/*
 * Read-only holder for the serial number, firmware version, file type and start time that
 * BinaryHeaderParser reads from a file's 60-byte header; the constructor sets all four.
 */
using System;
using Zalrevel.Moyo.Files;

namespace Zalrevel.Moyo
{
    public class MoyoBinaryHeader
    {
        public MoyoBinaryHeader(string serialNumber, Version firmwareVersion, FileType fileType, DateTime dateTime)
        {
            SerialNumber = serialNumber;
            FirmwareVersion = firmwareVersion;
            FileType = fileType;
            DateTime = dateTime;
        }

        public string SerialNumber { get; }
        public Version FirmwareVersion { get; }
        public FileType FileType { get; }
        public DateTime DateTime { get; }
    }
}
