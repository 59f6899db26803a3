using System;

namespace Zalrevel.Moyo.Domain
{
    public class UtilityData
    {
        /// <summary>
        /// 0-3(4Byte) Time stamp in seconds since power-on
        /// </summary>
        public uint TimeStamp { get; set; }

        /// <summary>
        /// 4-5(2Byte) 3-axis Square Root of the Sum of the Squares (AU)
        /// </summary>
        public short AccelerationEnergy { get; set; }

        /// <summary>
        /// 6-7(2Byte)    X axis acceleration (AU)
        /// </summary>
        public short AccelerationX { get; set; }

        /// <summary>
        /// 8-9(2Byte)    Y axis acceleration (AU)
        /// </summary>
        public short AccelerationY { get; set; }

        /// <summary>
        /// 10-11(2Byte)    Z axis acceleration (AU)
        /// </summary>
        public short AccelerationZ { get; set; }

        /// <summary>
        /// Reads one 12-byte row, consisting of a 4-byte timestamp followed by four signed 16-bit
        /// values.
        /// </summary>
        public UtilityData(byte[] data, int offset)
        {
            TimeStamp = BitConverter.ToUInt32(data, offset);
            AccelerationEnergy = BitConverter.ToInt16(data, offset + 4);
            AccelerationX = BitConverter.ToInt16(data, offset + 6);
            AccelerationY = BitConverter.ToInt16(data, offset + 8);
            AccelerationZ = BitConverter.ToInt16(data, offset + 10);
        }
    }
}
