using System;

namespace Zalrevel.Moyo.Domain
{
    /// <summary>
    /// Fetal Heart Rate Data (.fhr)
    /// </summary>
    public class FetalHeartRateData
    {
        /// <summary>
        /// 0-3 (4 Byte) Time stamp
        /// </summary>
        public uint TimeStamp { get; set; }

        /// <summary>
        /// 4 (1 Byte) Fetal Heart Rate (Bpm)
        /// 1bit/5sec,    VALUE: 16~244+17[Empty space], Hex(10~F4+11) (10 -~ FE + 11)
        /// </summary>
        public uint FetalHeartRate { get; set; }

        /// <summary>
        /// 5 (1 Byte) Fetal Heart Rate Signal Quality (AU)
        /// VALUE : 0~240(Hex 00~F0)    ((A) (00 -~ F0))	
        /// </summary>
        public uint FetalHeartRateSignalQuality { get; set; }

        /// <summary>
        /// 6 (1Byte) Maternal Heart Rate (Bpm)
        /// VALUE : 50~244(Hex 32~F4)	((50~~ FF))
        /// </summary>
        public uint MaternalHeartRate { get; set; }

        /// <summary>
        /// 7 (1Byte) Probe Temperature (C)
        /// VALUE : 36~244(Hex 24~F4)	((36~~ FE))
        /// </summary>
        public uint ProbeTemp { get; set; }

        /// <summary>
        /// Each single byte widens to uint with no scaling; interpreting the value ranges is left
        /// to the caller.
        /// </summary>
        public FetalHeartRateData(byte[] data, int offset)
        {
            TimeStamp = BitConverter.ToUInt32(data, offset);
            // The timestamp takes bytes 0 to 3 and the four one-byte readings follow in order.
            FetalHeartRate = data[offset + 4];
            FetalHeartRateSignalQuality = data[offset + 5];
            MaternalHeartRate = data[offset + 6];
            ProbeTemp = data[offset + 7];
        }
    }
}
