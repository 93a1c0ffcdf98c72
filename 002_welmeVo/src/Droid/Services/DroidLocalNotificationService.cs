using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using welmeVo.Models.JsonModels;
using welmeVo.Utils.Services;

namespace welmeVo.Droid.Services
{
    /// <summary>
    /// Schedules survey reminders with AlarmManager. At the fire time SurveyReminderReceiver posts
    /// the notification on channel welmevo_ns_channel_03; its tap opens MainActivity with the extras
    /// notificationIdentifier and notificationDate (the fire time, en-US) that MainActivity reads.
    /// One reminder keeps one request code, so its alarm and its shown notification can be found
    /// again to cancel them.
    /// </summary>
    public class DroidLocalNotificationService : ILocalNotificationScheduler
    {
        public const string ReminderAction = "global.valtatix.welmevo.SURVEY_REMINDER";

        public void RescheduleNotifications(List<NotificationModel> oldNotifications, List<NotificationModel> newNotifications)
        {
            foreach (var notification in oldNotifications ?? new List<NotificationModel>())
                CancelAlarm(notification);

            var alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            // Only reminders still to come are scheduled; fired ones were shown already.
            foreach (var notification in (newNotifications ?? new List<NotificationModel>()).Where(n => !n.IsHandled))
            {
                long fireAtMillis = new DateTimeOffset(notification.LocalFireTime.ToUniversalTime()).ToUnixTimeMilliseconds();
                if (fireAtMillis > Java.Lang.JavaSystem.CurrentTimeMillis())
                    alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, fireAtMillis, AlarmIntent(notification));
            }
        }

        /// <summary>
        /// Cancels the reminder's alarm and takes its notification off the status bar. Null (no
        /// stored reminder with that identifier) does nothing.
        /// </summary>
        public void Remove(NotificationModel notification)
        {
            if (notification == null)
                return;

            CancelAlarm(notification);
            var manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            manager.Cancel(RequestCode(notification.Identifier));
        }

        private static void CancelAlarm(NotificationModel notification)
        {
            var alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(AlarmIntent(notification));
        }

        private static PendingIntent AlarmIntent(NotificationModel notification)
        {
            var intent = new Intent(Application.Context, typeof(SurveyReminderReceiver));
            intent.SetAction(ReminderAction);
            intent.PutExtra("notificationIdentifier", notification.Identifier);
            intent.PutExtra("notificationDate", notification.FireTimeUtc.ToString(new CultureInfo("en-US")));
            intent.PutExtra("title", string.IsNullOrEmpty(notification.Name) ? "welmeVo" : notification.Name);
            intent.PutExtra("message", notification.Message);
            return PendingIntent.GetBroadcast(Application.Context, RequestCode(notification.Identifier), intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }

        /// <summary>
        /// A stable number for an identifier (string.GetHashCode differs between runs).
        /// </summary>
        internal static int RequestCode(string identifier)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in identifier ?? string.Empty)
                    hash = (hash ^ c) * 16777619;
                return hash;
            }
        }
    }

    /// <summary>
    /// Fired by the reminder's alarm: shows the reminder notification.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class SurveyReminderReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string identifier = intent.GetStringExtra("notificationIdentifier");
            int requestCode = DroidLocalNotificationService.RequestCode(identifier);

            var tapIntent = new Intent(context, typeof(MainActivity));
            tapIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            tapIntent.PutExtra("notificationIdentifier", identifier);
            tapIntent.PutExtra("notificationDate", intent.GetStringExtra("notificationDate"));
            var contentIntent = PendingIntent.GetActivity(context, requestCode, tapIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var notification = new Notification.Builder(context, "welmevo_ns_channel_03")
                .SetContentTitle(intent.GetStringExtra("title"))
                .SetContentText(intent.GetStringExtra("message"))
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentIntent(contentIntent)
                .SetSound(Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{context.PackageName}/{Resource.Raw.notification_tone}"))
                .SetAutoCancel(true)
                .SetShowWhen(true)
                .Build();

            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            manager.Notify(requestCode, notification);
        }
    }
}
