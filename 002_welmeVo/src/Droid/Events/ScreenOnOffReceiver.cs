using System;
using Android.Content;
using welmeVo.Utils.LocalDatabase;

namespace welmeVo.Events
{
    /// <summary>
    /// Stores each screen on/off broadcast as a DbDisplayStatus row for the upload. Android
    /// delivers these two actions only to receivers registered at run time, so the
    /// data-collection service registers it while it runs.
    /// </summary>
    public class ScreenOnOffReceiver : BroadcastReceiver
    {
        public const string ScreenOnAction = "android.intent.action.SCREEN_ON";
        public const string ScreenOffAction = "android.intent.action.SCREEN_OFF";
        readonly Database db;

        public ScreenOnOffReceiver(Database db)
        {
            this.db = db;
        }

        public override async void OnReceive(Context context, Intent intent)
        {
            try
            {
                await db.InsertItemAsync(new DbDisplayStatus { IsDisplayOn = intent.Action == ScreenOnAction, DateUtc = DateTime.UtcNow });
            }
            catch (Exception)
            {
            }
        }
    }
}
