using System;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using CommonServiceLocator;
using welmeVo.Utils.LocalDatabase;
using welmeVo.Utils.Services;

namespace welmeVo.Droid.Utils
{
    /// <summary>
    /// Receives Play services' activity-recognition results and stores the most probable activity
    /// as a DbUserActivityModel row for the upload.
    /// </summary>
    [Service(Exported = false)]
    public class DetectedActivitiesIntentService : IntentService
    {
        public DetectedActivitiesIntentService() : base("DetectedActivitiesIntentService")
        {
        }

        protected override void OnHandleIntent(Intent intent)
        {
            // Other intents reaching the service are ignored.
            if (!ActivityRecognitionResult.HasResult(intent))
                return;

            // Only the most probable activity is kept; Confidence is its 0-100 score.
            var activity = ActivityRecognitionResult.ExtractResult(intent).MostProbableActivity;
            // Must run before ServiceLocator.Current is read below.
            Autofac.Initialize();
            var db = new Database(ServiceLocator.Current.GetInstance<ISqliteFilePathService>().GetFilePath("AppSQLite.db3"));
            // Wait blocks this worker thread until the row is written; the IntentService stops
            // once OnHandleIntent returns.
            db.InsertItemAsync(new DbUserActivityModel
            {
                DateUtc = DateTime.UtcNow,
                Activity = ActivityName(activity.Type),
                Confidence = activity.Confidence
            }).Wait();
        }

        private static string ActivityName(int type)
        {
            switch (type)
            {
                case DetectedActivity.InVehicle: return "InVehicle";
                case DetectedActivity.OnBicycle: return "OnBicycle";
                case DetectedActivity.OnFoot: return "OnFoot";
                case DetectedActivity.Running: return "Running";
                case DetectedActivity.Still: return "Still";
                case DetectedActivity.Tilting: return "Tilting";
                case DetectedActivity.Walking: return "Walking";
                // Any other type is stored as Unknown.
                default: return "Unknown";
            }
        }
    }
}
