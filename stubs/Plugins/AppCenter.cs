// Stands in for Microsoft.AppCenter, Microsoft.AppCenter.Crashes and Microsoft.AppCenter.Analytics:
// what the app reports is written to the log (stderr and the debug output).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// appSecret is ignored; the real AppCenter uses it to identify the app.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) => DataStore.Log("[AppCenter] Start " + string.Join(", ", services.Select(s => s.Name)));
        public static void SetUserId(string userId) => DataStore.Log("[AppCenter] UserId " + userId);
        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            DataStore.Log("[AppCenter] Error " + exception + AppCenter.Format(properties));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            DataStore.Log("[AppCenter] Event " + name + AppCenter.Format(properties));
    }
}
