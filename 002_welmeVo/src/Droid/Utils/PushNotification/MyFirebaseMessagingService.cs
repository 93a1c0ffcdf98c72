/*
 * Handles Firebase Cloud Messaging for the app. It stores each new device push token in settings
 * and turns every incoming message into a local notification that opens MainActivity. When a
 * message's data has action "announcement" together with an "id", the intent carries that id as
 * the "annoncId" extra.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using Plugin.Settings;
using System;

namespace welmeVo.Droid.Utils.PushNotification
{
    [Service(Exported = true)]
    [IntentFilter(new string[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnNewToken(string p0)
        {
            base.OnNewToken(p0);
            var deviceToken = p0;
            // Each token refresh overwrites the stored value, so readers of "PushToken" always get
            // the latest token.
            CrossSettings.Current.AddOrUpdateValue("PushToken", deviceToken);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            CreateNotification(message);
        }

        private void CreateNotification(RemoteMessage message)
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            // The intent is replaced only when both keys are present. Otherwise the plain intent
            // without extra flags is used.
            if (message.Data.TryGetValue("action", out string action) && action == "announcement")
            {
                if (message.Data.TryGetValue("id", out string id))
                {
                    intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                    intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                    intent.PutExtra("annoncId", id);
                }
            }
            var packageName = "global.valtatix.welmevo.droid";
            var soundUri = Android.Net.Uri.Parse("android.resource://" + packageName + "/" + 2131558401);
            // Null for data-only messages, which then show a notification with no body text.
            var messageBody = message.GetNotification()?.Body;
            // The same truncated millisecond value serves as the PendingIntent request code and as
            // the notification ID, so each message gets its own notification instead of replacing
            // the last one.
            int pendingIntentId = (int)Java.Lang.JavaSystem.CurrentTimeMillis();
            var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, pendingIntentId, intent, PendingIntentFlags.Immutable);

            var notificationBuilder = new Notification.Builder(this)
            .SetContentIntent(pendingIntent)
            .SetContentTitle("welmeVo")
            .SetContentText(messageBody)
            .SetSmallIcon(2131165365)
            .SetTicker("ticker")
            .SetSound(soundUri)
            .SetAutoCancel(true)
            .SetShowWhen(true);

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // On API 26 and later the notification is posted to this channel ID, which must
                // already exist for it to be shown.
                notificationBuilder.SetChannelId("welmevo_ns_channel_03");
            }

            var notificationManager = GetSystemService(Android.App.Application.NotificationService) as NotificationManager;
            notificationManager.Notify(pendingIntentId, notificationBuilder.Build());
        }
    }
}
