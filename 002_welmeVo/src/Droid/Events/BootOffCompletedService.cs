using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using CommonServiceLocator;
using Newtonsoft.Json;
using Plugin.Settings;
using welmeVo.Models.JsonModels;
using welmeVo.Utils.Services;
using welmeVo.Droid;
using Xamarin.Essentials;

namespace welmeVo.Events
{
    /// <summary>
    /// Keeps the device's shutdowns and boots in settings "BootDetails" (a DeviceBootModel list sent
    /// with the answered surveys). At boot it starts the data-collection service again and
    /// reschedules the stored reminders, since alarms do not outlive a reboot; each step leaves its
    /// BootOn* marker (UTC, en-US) for the About page's debug alert.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { BootCompletedAction, QuickBootAction })]
    public class BootOffCompletedService : BroadcastReceiver
    {
        public const string ShutdownAction = "android.intent.action.ACTION_SHUTDOWN";
        public const string BootCompletedAction = "android.intent.action.BOOT_COMPLETED";
        public const string QuickBootAction = "android.intent.action.QUICKBOOT_POWERON";

        public override void OnReceive(Context context, Intent intent)
        {
            AddBootDetail(intent.Action == ShutdownAction ? "Shutdown" : "Boot");
            if (intent.Action == ShutdownAction)
                return;

            Mark("BootOnReceived");
            CrossSettings.Current.AddOrUpdateValue("BootOnAction", intent.Action);

            // Nobody signed in yet: nothing to collect and no reminders.
            if (string.IsNullOrEmpty(CrossSettings.Current.GetValueOrDefault("UserData", string.Empty)))
                return;

            Mark("BootOnServiceStarted");
            MainActivity.StartDataCollectionService(context);
            Mark("BootOnServiceCompleted");

            Mark("BootOnNotificationsStarted");
            var stored = Preferences.Get("Notifications", string.Empty);
            if (!string.IsNullOrEmpty(stored))
            {
                var notifications = JsonConvert.DeserializeObject<List<NotificationModel>>(stored);
                Droid.Autofac.Initialize();
                ServiceLocator.Current.GetInstance<ILocalNotificationScheduler>().RescheduleNotifications(notifications, notifications);
            }
            Mark("BootOnNotificationsCompleted");
        }

        private static void Mark(string key)
        {
            CrossSettings.Current.AddOrUpdateValue(key, DateTime.UtcNow.ToString(new CultureInfo("en-US")));
        }

        private static void AddBootDetail(string action)
        {
            var details = JsonConvert.DeserializeObject<List<DeviceBootModel>>(CrossSettings.Current.GetValueOrDefault("BootDetails", string.Empty)) ?? new List<DeviceBootModel>();
            details.Add(new DeviceBootModel { Action = action, DateUtc = DateTime.UtcNow });
            CrossSettings.Current.AddOrUpdateValue("BootDetails", JsonConvert.SerializeObject(details));
        }
    }
}
