/*
 * Splits the bytes after a 60-byte header into 12-byte accelerometer rows, and UtilityData decodes
 * each one. A header-only file returns null, and a body that is not a multiple of 12 bytes throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Zalrevel.Moyo.Domain;

namespace Zalrevel.Moyo.Parsers
{
    public static class UtilityDataParser
    {
        public static List<UtilityData> Parse(byte[] data)
        {
            // Skip header
            // <= 60 is without header
            if (data.Length == 60)
                return null;

            var useableData = data.Length - 60;
            var list = new List<UtilityData>();
            const int rowLength = 12;
            if (useableData % rowLength == 0)
            {
                var numberOfRows = useableData / rowLength;
                for (var row = 0; row < numberOfRows; row++)
                {
                    // A 96-byte file has 36 body bytes, so it yields three rows at offsets 60, 72
                    // and 84.
                    var offset = 60 + row * rowLength;
                    list.Add(new UtilityData(data, offset));
                }
            }
            else
            {
                throw new InvalidOperationException();
            }

            return list;
        }
    }
}
