/*
 * Accepts only a serial number of exactly seven ASCII digits; null, blank, other lengths or any
 * other character fail.
 */
using System.Linq;

namespace Zalrevel.Moyo
{
    public class MoyoSerialNumberValidator
    {
        public static bool IsValid(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
                return false;

            if (serialNumber.Length != 7)
                return false;

            return serialNumber.All(c => c >= '0' && c <= '9');
        }
    }
}
