/*
 * Splits the bytes after a 60-byte header into 8-byte fetal heart rate rows, and
 * FetalHeartRateData decodes each one. A header-only file returns null, not an empty list, and a
 * body that is not a whole number of rows throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Zalrevel.Moyo.Domain;

namespace Zalrevel.Moyo.Parsers
{
    public static class FetalHeartRateDataParser
    {
        public static List<FetalHeartRateData> Parse(byte[] data)
        {
            // Skip header
            // <= 60 is without header
            if (data.Length == 60)
                return null;

            var useableData = data.Length - 60;
            var list = new List<FetalHeartRateData>();
            const int rowLength = 8;
            if (useableData % rowLength == 0)
            {
                var numberOfRows = useableData / rowLength;
                for (var row = 0; row < numberOfRows; row++)
                {
                    // Row 3, for example, starts at 60 + 3 × 8 = 84.
                    var offset = 60 + row * rowLength;
                    list.Add(new FetalHeartRateData(data, offset));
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
