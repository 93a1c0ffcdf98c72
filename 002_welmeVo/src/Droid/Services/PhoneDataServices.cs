using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.App.Usage;
using Android.Content;
using Android.Provider;
using welmeVo.Models.JsonModels;
using welmeVo.Utils.Services;

namespace welmeVo.Droid.Services
{
    /// <summary>
    /// Android keeps times as milliseconds since 1970 UTC; `from` is turned into that (a local or
    /// unspecified time counts as local).
    /// </summary>
    static class AndroidTime
    {
        /// <summary>
        /// Unspecified and Local times are both converted as local; e.g. a UTC 1970-01-01 00:00:01
        /// gives 1000.
        /// </summary>
        public static long ToMillis(DateTime time) => new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeMilliseconds();
        /// <summary>
        /// The result has Kind Utc; 1000 gives 1970-01-01 00:00:01 UTC.
        /// </summary>
        public static DateTime FromMillis(long millis) => DateTimeOffset.FromUnixTimeMilliseconds(millis).UtcDateTime;
    }

    /// <summary>
    /// Calls from the phone's call log made after the given time, oldest first.
    /// </summary>
    public class DroidCallHistoryService : ICallHistory
    {
        public List<CallHistoryModel> GetCalls(DateTime from)
        {
            var calls = new List<CallHistoryModel>();
            string[] projection = { CallLog.Calls.Number, CallLog.Calls.CachedName, CallLog.Calls.Type, CallLog.Calls.Date, CallLog.Calls.Duration };
            // Strict ">" leaves out a call stamped exactly at from, so a later query from the last
            // row's DateUtc does not return that row again; ASC keeps the list oldest first.
            using (var cursor = Application.Context.ContentResolver.Query(CallLog.Calls.ContentUri, projection,
                CallLog.Calls.Date + " > ?", new[] { AndroidTime.ToMillis(from).ToString() }, CallLog.Calls.Date + " ASC"))
            {
                // On Android, Query can return null, and then the list comes back empty; using
                // accepts a null cursor.
                while (cursor != null && cursor.MoveToNext())
                {
                    // Contact is the cached contact name, or the number when the log has no name;
                    // Duration is stored in seconds.
                    calls.Add(new CallHistoryModel
                    {
                        Contact = cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.CachedName)) ?? cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.Number)),
                        CallType = CallTypeName(cursor.GetInt(cursor.GetColumnIndex(CallLog.Calls.Type))),
                        DateUtc = AndroidTime.FromMillis(cursor.GetLong(cursor.GetColumnIndex(CallLog.Calls.Date))),
                        Duration = TimeSpan.FromSeconds(cursor.GetLong(cursor.GetColumnIndex(CallLog.Calls.Duration)))
                    });
                }
            }
            return calls;
        }

        private static string CallTypeName(int type)
        {
            switch (type)
            {
                case CallLog.Calls.IncomingType: return "Incoming";
                case CallLog.Calls.OutgoingType: return "Outgoing";
                case CallLog.Calls.MissedType: return "Missed";
                case CallLog.Calls.RejectedType: return "Rejected";
                // Any type code other than the four above becomes Other.
                default: return "Other";
            }
        }
    }

    /// <summary>
    /// Text messages received or sent after the given time, oldest first (the text itself is not
    /// read).
    /// </summary>
    public class DroidSmsHistoryService : ISmsHistory
    {
        public List<SmsItemModel> GetSmses(DateTime from)
        {
            var smses = new List<SmsItemModel>();
            string[] projection = { Telephony.TextBasedSmsColumns.Address, Telephony.TextBasedSmsColumns.Type, Telephony.TextBasedSmsColumns.Date };
            // Same ">" and ASC rules as the call query; the message body is not in the projection.
            using (var cursor = Application.Context.ContentResolver.Query(Telephony.Sms.ContentUri, projection,
                Telephony.TextBasedSmsColumns.Date + " > ?", new[] { AndroidTime.ToMillis(from).ToString() }, Telephony.TextBasedSmsColumns.Date + " ASC"))
            {
                while (cursor != null && cursor.MoveToNext())
                {
                    // Only inbox and sent get names; every other code becomes Other.
                    int type = cursor.GetInt(cursor.GetColumnIndex(Telephony.TextBasedSmsColumns.Type));
                    smses.Add(new SmsItemModel
                    {
                        Contact = cursor.GetString(cursor.GetColumnIndex(Telephony.TextBasedSmsColumns.Address)),
                        SmsType = type == Telephony.TextBasedSmsColumns.MessageTypeInbox ? "Received" : type == Telephony.TextBasedSmsColumns.MessageTypeSent ? "Sent" : "Other",
                        DateUtc = AndroidTime.FromMillis(cursor.GetLong(cursor.GetColumnIndex(Telephony.TextBasedSmsColumns.Date)))
                    });
                }
            }
            return smses;
        }
    }

    /// <summary>
    /// Foreground use of apps since the given time, from UsageStatsManager, which answers only
    /// once the user has given the app usage access in the system settings.
    /// </summary>
    public class DroidAppUsagesService : IAppUsages
    {
        public List<AppUsageStatModel> GetStats(DateTime from)
        {
            var manager = (UsageStatsManager)Application.Context.GetSystemService(Context.UsageStatsService);
            // The range ends now. Without usage access Android returns an empty list, not an
            // error.
            var stats = manager.QueryUsageStats(UsageStatsInterval.Best, AndroidTime.ToMillis(from), Java.Lang.JavaSystem.CurrentTimeMillis());
            // Apps with no foreground time in the range are dropped.
            return stats.Where(s => s.TotalTimeInForeground > 0).Select(s => new AppUsageStatModel
            {
                PackageName = s.PackageName,
                FirstTimeStamp = AndroidTime.FromMillis(s.FirstTimeStamp),
                LastTimeStamp = AndroidTime.FromMillis(s.LastTimeStamp),
                TotalTimeInForeground = TimeSpan.FromMilliseconds(s.TotalTimeInForeground)
            }).ToList();
        }

        /// <summary>
        /// Without usage access, opens the system's usage-access settings so the user can grant it.
        /// </summary>
        public void NotifyEnableStats()
        {
            var appOps = (AppOpsManager)Application.Context.GetSystemService(Context.AppOpsService);
            // Only Allowed skips the settings screen; any other mode, Default included, opens it.
            var mode = appOps.CheckOpNoThrow(AppOpsManager.OpstrGetUsageStats, Android.OS.Process.MyUid(), Application.Context.PackageName);
            if (mode == AppOpsManagerMode.Allowed)
                return;

            var intent = new Intent(Settings.ActionUsageAccessSettings);
            // Android throws when an activity is started from a non-activity context without
            // NewTask.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
