// Stands in for the App Center SDK (Microsoft.AppCenter, Microsoft.AppCenter.Analytics and
// Microsoft.AppCenter.Crashes), an analytics service that is not reached from here: each event and
// each error is written as one line to standard error, with its properties.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) =>
            Report("start", string.Join(", ", (services ?? new Type[0]).Select(s => s.Name)), null);

        /// <summary>One line on standard error: line breaks inside the text are written as \n.</summary>
        internal static void Report(string kind, string text, IDictionary<string, string> properties)
        {
            var line = "[AppCenter] " + kind + ": " + text;
            if (properties != null && properties.Count > 0)
                line += " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            Console.Error.WriteLine(line.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n"));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Report("event", name, properties);
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Report("error", exception == null ? "(null)" : exception.GetType().FullName + ": " + exception.Message, properties);
    }
}
