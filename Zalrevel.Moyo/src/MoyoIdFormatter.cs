/*
 * Builds an episode ID from the yyyyMMddHHmmss start time, an underscore and the serial number.
 */
using System;
using Zalrevel.Moyo.Files;

namespace Zalrevel.Moyo
{
    public class MoyoIdFormatter
    {
        public static string GetMoyoEpisodeId(DateTime episodeStart, string serialNumber)
        {
            return $"{FileNameParser.GetFileNameFromDateTime(episodeStart)}_{serialNumber}";
        }
    }
}
