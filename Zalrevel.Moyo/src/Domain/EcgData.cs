using System;

namespace Zalrevel.Moyo.Domain
{
    public class EcgData
    {
        /// <summary>
        /// 0-3 (4Byte) Time stamp in seconds since power-on
        /// </summary>
        public uint TimeStamp { get; set; }

        /// <summary>
        /// 4-5(2 Byte)    Differential ECG (AC-coupled)    [AU]
        /// </summary>
        public short EcgDifferential { get; set; }

        /// <summary>
        /// 6-7(2 Byte)   EMG filtered (DC-coupled)            [uV]
        /// </summary>
        public short EcgMainsFiltered { get; set; }

        /// <summary>
        /// Reads one 8-byte row at offset, using the machine's byte order through BitConverter.
        /// </summary>
        public EcgData(byte[] data, int offset)
        {
            TimeStamp = BitConverter.ToUInt32(data, offset);
            EcgDifferential = BitConverter.ToInt16(data, offset + 4);
            // This field sits at bytes 6 to 7 of the row.
            EcgMainsFiltered = BitConverter.ToInt16(data, offset + 6);
        }
    }
}
