namespace Zalrevel.Moyo.Domain
{
    /// <summary>
    /// Summary of one episode built from the text event log; the Sum fields are counts accumulated
    /// across lines.
    /// </summary>
    public class EventData
    {
        /// <summary>
        /// Holds seconds since the local-time epoch, taken from the DateTime event.
        /// </summary>
        public long EpisodeUnixTimeStamp { get; set; }

        /// <summary>
        /// Version of Moyo Software when Event occurred. 
        /// </summary>
        public string SoftwareVersion { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// Episode length in milliseconds.  
        /// </summary>
        public int DurationMilliSeconds { get; set; }

        /// <summary>
        /// The six FHR alarm values and the lost signal time all come from a single FhrAlarm line.
        /// </summary>
        public short Fhr1AlarmTime { get; set; }
        public short Fhr1AlarmLowerLimit { get; set; }
        public short Fhr1AlarmHigherLimit { get; set; }

        public short Fhr2AlarmTime { get; set; }
        public short Fhr2AlarmLowerLimit { get; set; }
        public short Fhr2AlarmHigherLimit { get; set; }
        public short LostSignalAlarmTime { get; set; }

        /// <summary>
        /// Different HW version has different FHR2 output
        /// </summary>
        public string UltrasoundModuleHwVersion { get; set; }

        /// <summary>
        /// Different HW version has different FHR2 output
        /// </summary>
        public string UltrasoundModuleSwVersion { get; set; }

        /// <summary>
        /// Count of operator pressed info button in machine. This can help us to analyze if 
        /// the operator operated the device correctly. 
        /// </summary>
        public byte SumAlarmAcknowledged { get; set; }

        /// <summary>
        /// 0x0000 : Pass
        /// 0x0001 : LCD error
        /// 0x0002 : LED error
        /// 0x0004 : US status error
        /// 0x0008 : Battery error
        /// 0x0010 : System flash error
        /// 0x0020 : DMP initialization error
        /// 0x0040 : Error check
        /// </summary>
        public short PostResult { get; internal set; }

        /// <summary>
        /// 0: normal, 1: lowvoltage, 2: shutdown, 3: charge, 4: charge end, FFFF(65535): no detect
        /// </summary>
        public byte PowerOnBatteryState { get; internal set; }

        public byte PowerOffBatteryState { get; internal set; }

        /// <summary>
        /// These sums are single bytes, so a count above 255 wraps around.
        /// </summary>
        public byte SumLowBatteryAlarm { get; internal set; }

        public byte SumLostSignalAlarm { get; internal set; }

        public byte SumCriticalErrorAlarm { get; internal set; }

        public byte SumAbnormalFHRAlarm { get; internal set; }

        public byte SumMaternalQRS { get; internal set; }

        /// <summary>
        /// Set only when the display mode line reports 2.
        /// </summary>
        public bool HistoryScreenUse { get; internal set; }

    }
}
