// Stand-in for Microsoft.AppCenter.Analytics (not served by the registry, and App Center is a
// service): TrackEvent writes the event and its properties to standard output.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine("[Analytics] " + name + details);
        }
    }
}
