/*
 * Runs as a sticky Android foreground service that collects device data in the background: it
 * starts location tracking, listens to whichever motion, step, light and temperature sensors the
 * device has, requests activity recognition updates through Google Play services, and watches
 * screen on and off broadcasts. The constructor resolves services and opens the SQLite database,
 * and OnCreate wires everything up and starts the syncer last, after the Init methods have set its
 * Has* flags. Sensor readings are written to the database as they arrive. Each non-step sensor is
 * throttled to one row per 15 seconds, and step readings are turned into a running daily total
 * kept in settings.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Util;
using CommonServiceLocator;
using welmeVo.Droid.Services;
using welmeVo.Events;
using welmeVo.Resources;
using welmeVo.Utils;
using welmeVo.Utils.LocalDatabase;
using welmeVo.Utils.Services;
using Java.Lang;
using Newtonsoft.Json;
using Plugin.Settings;
using System;

namespace welmeVo.Droid.Utils
{
    /// <summary>
    /// Exposes no binding interface, so OnBind returns null; it is meant to be started and promoted
    /// to a foreground service in OnStartCommand.
    /// </summary>
    [Service]
    public class BackgroundDataCollectionService : Service, ISensorEventListener, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
    {
        /// <summary>
        /// Guards OnStartCommand, which the system calls again for every start request, so that the
        /// notification is built and StartForeground is called only once per instance.
        /// </summary>
        bool isStarted;
        GoogleApiClient mGoogleApiClient;
        DroidLocationTrackingService droidLocationTrackingService;
        SensorManager mSensorManager;
        Database db;
        DesertaionDataSyncronizer desertaionSyncer;

        string TAG => "BackgroundDataCollectionService".ToUpper();

        /// <summary>
        /// Minimum gap between stored rows for each throttled sensor. With readings at 0 s, 5 s and
        /// 16 s, only the rows from 0 s and 16 s are stored.
        /// </summary>
        TimeSpan limit = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Each sensor has its own last-stored time, so throttling one sensor never suppresses
        /// another. MinValue lets the first reading of each sensor through.
        /// </summary>
        DateTime lastAccelerDate = DateTime.MinValue;
        DateTime lastLinAccelerDate = DateTime.MinValue;
        DateTime lastGyroDate = DateTime.MinValue;
        DateTime lastStepDate = DateTime.MinValue;
        DateTime lastLightDate = DateTime.MinValue;
        DateTime lastTempDate = DateTime.MinValue;

        public BackgroundDataCollectionService()
        {
            // Called first, before the ServiceLocator lookups below.
            Autofac.Initialize();
            // The cast with as gives null if the registered location service is some other
            // implementation.
            droidLocationTrackingService = ServiceLocator.Current.GetInstance<ILocationTrackingService>() as DroidLocationTrackingService;
            ISqliteFilePathService sqliteService = ServiceLocator.Current.GetInstance<ISqliteFilePathService>();
            db = new Database(sqliteService.GetFilePath("AppSQLite.db3"));
            desertaionSyncer = new DesertaionDataSyncronizer(db);
        }

        public override void OnCreate()
        {
            base.OnCreate();
            mSensorManager = (SensorManager)GetSystemService(SensorService);

            // The Init calls must come before desertaionSyncer.Start, because each of them sets
            // the syncer's Has* flags for what this device provides.
            InitLocationTracking();
            InitSensorTracking();

            InitGoogleApiClient();

            var screenFilter = new IntentFilter(ScreenOnOffReceiver.ScreenOnAction);
            screenFilter.AddAction(ScreenOnOffReceiver.ScreenOffAction);
            // The receiver shares this service's Database instance.
            RegisterReceiver(new ScreenOnOffReceiver(db), screenFilter);

            desertaionSyncer.Start();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (!isStarted)
            {
                RegisterForegroundService();
                isStarted = true;
            }
            // Sticky asks the system to recreate the service after killing it. The isStarted guard
            // then lets the new instance register its notification once more.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        void RegisterForegroundService()
        {
            Intent notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            // Current milliseconds cast to int, which truncates, so each call gets a different
            // request code for the PendingIntent.
            int pendingIntentId = (int)JavaSystem.CurrentTimeMillis();

            // Immutable is needed because Android 12 and later reject PendingIntents that set
            // neither Mutable nor Immutable.
            PendingIntent contentIntent = PendingIntent.GetActivity(this, (int)pendingIntentId, notificationIntent, PendingIntentFlags.Immutable);

            NotificationManager manager = (NotificationManager)GetSystemService(NotificationService);
            Notification.Builder notificationBuilder = new Notification.Builder(this)
                .SetContentTitle($"welmeVo {AppResources.DataCollection}")
                .SetContentText(AppResources.ServiceRunning)
                .SetSmallIcon(2131165365)
                .SetContentIntent(contentIntent)
                .SetOngoing(true)
                .SetWhen(JavaSystem.CurrentTimeMillis());

            // Oreo notification channels
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                string NOTIFICATION_CHANNEL_ID = "channel_012";
                string channelName = "welmeVo Data Collection Notification";

                NotificationChannel chan = new NotificationChannel(NOTIFICATION_CHANNEL_ID, channelName, NotificationImportance.Default);
                // Creating a channel whose ID already exists does not make a second one, so
                // repeating this is harmless.
                manager.CreateNotificationChannel(chan);
                notificationBuilder.SetChannelId(NOTIFICATION_CHANNEL_ID);
            }

            Notification notification = notificationBuilder.Build();
            // Promotes the service to the foreground with the ongoing notification, which lets it
            // keep running in the background.
            StartForeground(10001, notification);
        }

        private void InitLocationTracking()
        {
            droidLocationTrackingService.Run();
            // Set unconditionally, since location tracking is started on every device.
            desertaionSyncer.HasLocation = true;
        }
        private void InitSensorTracking()
        {
            // Only sensors the device reports are registered, and the syncer's matching flag is
            // set only for those. Missing sensors are skipped silently.
            if (mSensorManager.GetDefaultSensor(SensorType.StepCounter) != null)
            {
                Sensor mStepCount = mSensorManager.GetDefaultSensor(SensorType.StepCounter);
                mSensorManager.RegisterListener(this, mStepCount, SensorDelay.Normal);
                desertaionSyncer.HasStepSensor = true;

            }
            if (mSensorManager.GetDefaultSensor(SensorType.Accelerometer) != null)
            {
                Sensor mAccelerometer = mSensorManager.GetDefaultSensor(SensorType.Accelerometer);
                mSensorManager.RegisterListener(this, mAccelerometer, SensorDelay.Normal);
                desertaionSyncer.HasAccelSensor = true;
            }
            if (mSensorManager.GetDefaultSensor(SensorType.LinearAcceleration) != null)
            {
                Sensor mLinearAccelerometer = mSensorManager.GetDefaultSensor(SensorType.LinearAcceleration);
                mSensorManager.RegisterListener(this, mLinearAccelerometer, SensorDelay.Normal);
                desertaionSyncer.HasLinearAccelSensor = true;
            }
            if (mSensorManager.GetDefaultSensor(SensorType.Gyroscope) != null)
            {
                Sensor mGyroscope = mSensorManager.GetDefaultSensor(SensorType.Gyroscope);
                mSensorManager.RegisterListener(this, mGyroscope, SensorDelay.Normal);
                desertaionSyncer.HasGyroSensor = true;
            }
            if (mSensorManager.GetDefaultSensor(SensorType.Light) != null)
            {
                Sensor mLight = mSensorManager.GetDefaultSensor(SensorType.Light);
                mSensorManager.RegisterListener(this, mLight, SensorDelay.Normal);
                desertaionSyncer.HasLightSensor = true;
            }
            if (mSensorManager.GetDefaultSensor(SensorType.AmbientTemperature) != null)
            {
                Sensor mTemperature = mSensorManager.GetDefaultSensor(SensorType.AmbientTemperature);
                mSensorManager.RegisterListener(this, mTemperature, SensorDelay.Normal);
                desertaionSyncer.HasTempSensor = true;
            }
        }

        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy) { }
        /// <summary>
        /// Declared async void because the listener interface returns void. Each event matches at
        /// most one sensor type, so the early returns below end only the current event. A failed
        /// database insert is caught and the reading is dropped.
        /// </summary>
        public async void OnSensorChanged(SensorEvent e)
        {
            if (e.Sensor.Type == SensorType.StepCounter)
            {
                // When nothing has been stored yet, deserializing the default yields null and a
                // fresh model is used instead.
                DbStepModel todaySteps = JsonConvert.DeserializeObject<DbStepModel>(CrossSettings.Current.GetValueOrDefault("steps_count_for_today", ""));
                if (todaySteps == null)
                {
                    todaySteps = new DbStepModel();
                }

                DbStepModel model = new DbStepModel();
                // The total resets when the UTC date changes, not at local midnight. For example,
                // with 3 new steps a stored total of 41 from an earlier UTC day gives 3, and from
                // the same day gives 44.
                if (DateTime.UtcNow.Date > todaySteps.DateUtc.Date)
                {
                    model.Steps = 0;
                }
                else
                {
                    model.Steps = todaySteps.Steps;
                }
                // The sensor reports the steps since boot, several at a time when batched, and once
                // more when the listener registers; so the rise since the last reading is added.
                // The first reading adds nothing, and a lower one (after a reboot) adds itself.
                int stepCounter = (int)e.Values[0];
                int lastStepCounter = CrossSettings.Current.GetValueOrDefault("steps_counter_last_reading", -1);
                // Example: the last reading was 1200 and the new one is 1205, so 5 steps are
                // added. If the new one is 40 after a reboot, 40 is added. If no reading is stored
                // yet (-1), 0 is added.
                model.Steps += lastStepCounter < 0 ? 0 : stepCounter < lastStepCounter ? stepCounter : stepCounter - lastStepCounter;
                // Saved before the insert, so the next event measures its rise from this reading
                // even if the insert fails.
                CrossSettings.Current.AddOrUpdateValue("steps_counter_last_reading", stepCounter);
                model.DateUtc = DateTime.UtcNow;

                todaySteps.DateUtc = DateTime.UtcNow;
                todaySteps.Steps = model.Steps;

                // The settings copy carries the running total between events, while each event
                // also inserts its own row with the total so far. Step events are not throttled.
                CrossSettings.Current.AddOrUpdateValue("steps_count_for_today", JsonConvert.SerializeObject(todaySteps));

                try
                {
                    await db.InsertItemAsync(model);
                }
                catch (System.Exception)
                {
                }
            }

            if (e.Sensor.Type == SensorType.Accelerometer)
            {
                // DateTime.Now is used for throttling, while the stored timestamps use UtcNow.
                if (DateTime.Now - lastAccelerDate < limit)
                    return;
                // Set before awaiting the insert, so events that arrive while the insert is still
                // running are throttled too.
                lastAccelerDate = DateTime.Now;

                DbAccelometerModel model = new DbAccelometerModel();
                model.X = e.Values[0];
                model.Y = e.Values[1];
                model.Z = e.Values[2];
                model.DateUtc = DateTime.UtcNow;

                try
                {
                    await db.InsertItemAsync(model);
                }
                catch (System.Exception)
                {
                }
            }

            if (e.Sensor.Type == SensorType.LinearAcceleration)
            {
                if (DateTime.Now - lastLinAccelerDate < limit)
                    return;
                lastLinAccelerDate = DateTime.Now;

                DbLinearAccelometerModel model = new DbLinearAccelometerModel();
                model.X = e.Values[0];
                model.Y = e.Values[1];
                model.Z = e.Values[2];
                model.DateUtc = DateTime.UtcNow;

                try
                {
                    await db.InsertItemAsync(model);
                }
                catch (System.Exception)
                {
                }
            }

            if (e.Sensor.Type == SensorType.Gyroscope)
            {
                if (DateTime.Now - lastGyroDate < limit)
                    return;
                lastGyroDate = DateTime.Now;

                DbGyroModel model = new DbGyroModel();
                model.X = e.Values[0];
                model.Y = e.Values[1];
                model.Z = e.Values[2];
                model.DateUtc = DateTime.UtcNow;

                try
                {
                    await db.InsertItemAsync(model);
                }
                catch (System.Exception)
                {
                }
            }

            if (e.Sensor.Type == SensorType.Light)
            {
                if (DateTime.Now - lastLightDate < limit)
                    return;
                lastLightDate = DateTime.Now;

                DbLightModel model = new DbLightModel();
                model.Value = e.Values[0];
                model.DateUtc = DateTime.UtcNow;

                try
                {
                    await db.InsertItemAsync(model);
                }
                catch (System.Exception)
                {
                }
            }

            if (e.Sensor.Type == SensorType.AmbientTemperature)
            {
                if (DateTime.Now - lastTempDate < limit)
                    return;
                lastTempDate = DateTime.Now;

                DbTemperatureModel model = new DbTemperatureModel();
                model.Value = e.Values[0];
                model.DateUtc = DateTime.UtcNow;

                try
                {
                    await db.InsertItemAsync(model);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public async void OnConnected(Bundle p0)
        {
            try
            {
                // Asks for activity updates about every 60000 ms, delivered through the cached
                // PendingIntent to DetectedActivitiesIntentService. Any failure is swallowed, so
                // recognition simply does not run.
                await ActivityRecognition.ActivityRecognitionApi.RequestActivityUpdatesAsync(mGoogleApiClient, 60000, ActivityDetectionPendingIntent);
            }
            catch (System.Exception)
            {
            }
        }

        private void InitGoogleApiClient()
        {

            // Without Play services the client stays null. Activity recognition is then never
            // requested, and OnConnectionSuspended does nothing.
            if (IsGooglePlayServicesIsInstalled() == true)
            {
                mGoogleApiClient = new GoogleApiClient.Builder(this)
                .AddConnectionCallbacks(this)
                .AddOnConnectionFailedListener(this)
                .AddApi(ActivityRecognition.API)
                .Build();

                if (mGoogleApiClient != null)
                {
                    // Connecting is asynchronous. The activity request is made later, in
                    // OnConnected.
                    mGoogleApiClient.Connect();
                }
            }
        }

        public void OnConnectionSuspended(int p0)
        {
            // Reconnects after a suspension, and OnConnected requests the updates again.
            if (mGoogleApiClient != null)
            {
                mGoogleApiClient.Connect();
            }
        }

        private bool IsGooglePlayServicesIsInstalled()
        {
            // Any result other than Success, including a service that is present but needs an
            // update, counts as not installed.
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);

            if (resultCode == ConnectionResult.Success)
            {
                Log.Info("GooglePlayServices:", "Google Play Services is installed on this device.");

                return true;
            }

            return false;
        }

        /// <summary>
        /// A failed connection is ignored and never retried here, so activity updates are not
        /// requested.
        /// </summary>
        public void OnConnectionFailed(ConnectionResult p0)
        {
        }

        /// <summary>
        /// Backing field for ActivityDetectionPendingIntent. It stays null until the property is
        /// first read.
        /// </summary>
        PendingIntent mActivityDetectionPendingIntent;
        /// <summary>
        /// Created once and cached, so every request uses the same PendingIntent. Mutable, so Play
        /// services can add the detected activities to it (Android 12+).
        /// </summary>
        private PendingIntent ActivityDetectionPendingIntent
        {
            get
            {
                if (mActivityDetectionPendingIntent == null)
                {
                    Intent tIntent = new Intent(this, typeof(DetectedActivitiesIntentService));
                    mActivityDetectionPendingIntent = PendingIntent.GetService(this, 0, tIntent, PendingIntentFlags.Mutable);
                }
                return mActivityDetectionPendingIntent;
            }
        }
    }
}
