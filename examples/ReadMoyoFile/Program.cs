// Reads one file recorded by the Moyo monitor and prints what the Zalrevel.Moyo library finds in it:
// the header and rows of an .ecg, .fhr or .utl file, or the summary of an .evn event log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalrevel.Moyo;
using Zalrevel.Moyo.Files;
using Zalrevel.Moyo.Parsers;

namespace ReadMoyoFile
{
    public static class Program
    {
        /// <summary>
        /// Exit codes are 2 for a wrong argument count, 1 for an unknown file type or any
        /// exception, and 0 after a successful print.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ReadMoyoFile FILE");
                return 2;
            }
            try
            {
                var data = File.ReadAllBytes(args[0]);
                // The type comes from the file name alone, and the header's own FileType is
                // printed but never compared with it.
                switch (FileNameParser.GetFileType(args[0]))
                {
                    case FileType.ECG:
                        PrintHeader(data);
                        PrintRows(EcgDataParser.Parse(data), row => row.TimeStamp);
                        break;
                    case FileType.FetalHeartRate:
                        PrintHeader(data);
                        PrintRows(FetalHeartRateDataParser.Parse(data), row => row.TimeStamp);
                        break;
                    case FileType.Utility:
                        PrintHeader(data);
                        PrintRows(UtilityDataParser.Parse(data), row => row.TimeStamp);
                        break;
                    case FileType.Event:
                        // Event logs get no binary header print, and each property of the parsed
                        // summary goes on its own line.
                        Console.WriteLine(Fields(EventDataParser.Parse(data), "\n"));
                        break;
                    default:
                        Console.WriteLine("unknown file type: " + args[0]);
                        return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Line breaks in the message become spaces, so each error stays on one output
                // line.
                Console.WriteLine("error: " + ex.Message.Replace('\n', ' ').Replace('\r', ' '));
                return 1;
            }
        }

        private static void PrintHeader(byte[] data)
        {
            var header = BinaryHeaderParser.Parse(data);
            // Validity is only reported: a serial number that fails the check is still printed and
            // still used to form the episode id.
            var valid = MoyoSerialNumberValidator.IsValid(header.SerialNumber) ? "valid" : "not valid";
            Console.WriteLine($"serial number: {header.SerialNumber} ({valid})");
            Console.WriteLine($"firmware: {header.FirmwareVersion}");
            Console.WriteLine($"file type: {header.FileType}");
            Console.WriteLine($"date: {header.DateTime:yyyy-MM-dd HH:mm:ss}");
            Console.WriteLine($"episode id: {MoyoIdFormatter.GetMoyoEpisodeId(header.DateTime, header.SerialNumber)}");
        }

        private static void PrintRows<T>(List<T> rows, Func<T, uint> timeStamp)
        {
            // A null list means the file holds only a header; the loop then runs over an empty
            // list instead of throwing.
            Console.WriteLine(rows == null ? "rows: none (header only)" : $"rows: {rows.Count}");
            foreach (var row in rows ?? new List<T>())
                Console.WriteLine($"{Fields(row, ", ")} ({TimestampParser.GetLocalDateFromTimeStamp(timeStamp(row)):yyyy-MM-dd HH:mm:ss})");
        }

        private static string Fields(object value, string separator)
        {
            // Reflects over the runtime type's public properties, so an object with properties A =
            // 1 and B = 2 and the separator ", " prints "A: 1, B: 2".
            return string.Join(separator, value.GetType().GetProperties().Select(p => $"{p.Name}: {p.GetValue(value)}"));
        }
    }
}
