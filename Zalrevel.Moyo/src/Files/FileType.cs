/*
 * Numeric values match the two-digit file type field that BinaryHeaderParser casts directly to
 * this enum.
 */
namespace Zalrevel.Moyo.Files
{
    public enum FileType
    {
        ECG = 11,
        Utility = 1,
        FetalHeartRate = 14,
        Event = 4,
        Unknown = 999,
    }
}
