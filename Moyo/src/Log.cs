/*
 * Records a named event, with optional string properties, through App Center Analytics and passes
 * the event name on to Debug.
 */
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace Moyo
{
    public class Log
    {
        public static void Info(string eventId, Dictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(eventId, properties);
            Debug(eventId);
        }

        public static void Debug(string msg)
        {
        }
    }
}
