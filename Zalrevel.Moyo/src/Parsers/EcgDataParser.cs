/*
 * Splits the bytes after a 60-byte header into 8-byte ECG rows, and EcgData decodes each row. A
 * file holding only the header returns null instead of an empty list. A body that is not a whole
 * number of rows throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Zalrevel.Moyo.Domain;

namespace Zalrevel.Moyo.Parsers
{
    public static class EcgDataParser
    {
        public static List<EcgData> Parse(byte[] data)
        {
            // Skip header
            // <= 60 is without header
            if (data.Length == 60)
                return null;

            var useableData = data.Length - 60;
            var list = new List<EcgData>();
            const int rowLength = 8;
            if (useableData % rowLength == 0)
            {
                var numberOfRows = useableData / rowLength;
                for (var row = 0; row < numberOfRows; row++)
                {
                    var offset = 60 + row * rowLength;
                    list.Add(new EcgData(data, offset));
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
