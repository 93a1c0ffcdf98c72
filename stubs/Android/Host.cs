// Stands in for the Android OS itself (Looper/main thread, clock, AlarmManager, NotificationManager,
// broadcasts, permission dialogs, sensors, the phone's data): the one place where the host program
// (stubs/AndroidHost) and the tests see and drive what the OS would do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.App.Usage;
using Android.Content;
using Android.Hardware;
using Android.Locations;

namespace Android
{
    public static class Host
    {
        // ---- main thread (Looper) ----
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<(DateTime due, TimeSpan every, Func<bool> tick)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        public static int MainThreadId { get; private set; }
        /// <summary>The main thread's context; a new one for each process (Reset), so work an ended process left behind (awaited delays) is dropped.</summary>
        public static SynchronizationContext MainContext { get; private set; } = new LooperContext();
        public static bool IsMainThread => MainThreadId == 0 || Thread.CurrentThread.ManagedThreadId == MainThreadId;
        /// <summary>Any unhandled exception of a posted action lands here (and in the log).</summary>
        public static Action<Exception> OnError = e => Console.Error.WriteLine(e);

        /// <summary>The calling thread becomes the main thread (with a SynchronizationContext that posts to the queue).</summary>
        /// <summary>Run after each work item (the Forms platform updates the screen's pages).</summary>
        internal static Action AfterWork;

        public static void BecomeMainThread()
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(MainContext);
        }

        /// <summary>OS bookkeeping called from any thread happens on the main thread (at once if already there).</summary>
        internal static void OnMain(Action action) { if (IsMainThread) action(); else Post(action); }

        public static void Post(Action action)
        {
            lock (gate) { queue.Enqueue(action); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs the main thread: queued work, due timers and due alarms, until nothing is left. Returns how many ran.</summary>
        public static int RunPending()
        {
            if (MainThreadId == 0) BecomeMainThread();
            AfterWork?.Invoke();
            int n = 0;
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    if (queue.Count > 0) next = queue.Dequeue();
                    else
                    {
                        var now = UtcNow;
                        int i = timers.FindIndex(t => t.due <= now);
                        if (i >= 0) { var t = timers[i]; timers.RemoveAt(i); next = () => { if (t.tick()) AddTimer(t.every, t.tick); }; }
                        else
                        {
                            var alarm = Alarms.FirstOrDefault(a => a.TriggerAtUtc <= now);
                            if (alarm != null) { Alarms.Remove(alarm); next = () => alarm.Operation.Send(); }
                        }
                    }
                }
                if (next == null) return n;
                n++;
                try { next(); AfterWork?.Invoke(); } catch (Exception e) { OnError(e); }
            }
        }

        /// <summary>Runs the main thread for a span of real time (work posted from other threads, timers), then returns.</summary>
        public static void RunFor(TimeSpan span)
        {
            var end = DateTime.UtcNow + span;
            while (true)
            {
                RunPending();
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return;
                lock (gate) { if (queue.Count == 0) Monitor.Wait(gate, left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20)); }
            }
        }

        /// <summary>Runs the main thread until the condition holds (checked between work items) or the real-time limit passes.</summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan limit)
        {
            var end = DateTime.UtcNow + limit;
            while (true)
            {
                RunPending();
                if (condition()) return true;
                if (DateTime.UtcNow > end) return false;
                lock (gate) { if (queue.Count == 0) Monitor.Wait(gate, 20); }
            }
        }

        internal static void AddTimer(TimeSpan every, Func<bool> tick)
        {
            lock (gate) { timers.Add((UtcNow + every, every, tick)); Monitor.PulseAll(gate); }
        }

        sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { if (this == MainContext) Host.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state);
                else { var done = new ManualResetEventSlim(); Host.Post(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        // ---- clock: real time plus what the host has let pass ----
        public static TimeSpan Offset { get; private set; }
        public static DateTime UtcNow => DateTime.UtcNow + Offset;
        public static long CurrentTimeMillis => new DateTimeOffset(UtcNow).ToUnixTimeMilliseconds();
        /// <summary>Lets time pass: due timers and alarms (and so the notifications they post) fire.</summary>
        public static void AdvanceTime(TimeSpan span) { Offset += span; RunPending(); }

        // ---- the device ----
        public static string PackageName = "global.valtatix.welmevo.droid";
        public static string VersionName = "1.0", VersionCode = "1";
        public static int SdkInt = 33;
        public static string DeviceId = "host-device-0001";
        /// <summary>The app's private files folder (Context.FilesDir): WELMEVO_DATA_DIR, the folder the library stand-ins keep their files in too.</summary>
        public static string DataDir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("WELMEVO_DATA_DIR");
                return string.IsNullOrEmpty(dir) ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "welmeVo") : dir;
            }
            set => Environment.SetEnvironmentVariable("WELMEVO_DATA_DIR", value);
        }
        /// <summary>The APK's assets folder (the head's Assets, copied beside it).</summary>
        public static string AssetsDir = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");
        public static bool PlayServicesAvailable = true;
        /// <summary>Sensors the device has.</summary>
        public static HashSet<SensorType> Sensors = new HashSet<SensorType> { SensorType.Accelerometer, SensorType.Gyroscope, SensorType.Light, SensorType.StepCounter };
        /// <summary>The phone's call log and SMS store: rows of column name → value, by content URI (CallLog.Calls.ContentUri, Telephony.Sms.ContentUri).</summary>
        public static Dictionary<string, List<Dictionary<string, object>>> Content = new Dictionary<string, List<Dictionary<string, object>>>();
        public static List<UsageStats> UsageStats = new List<UsageStats>();
        /// <summary>Whether the user gave usage access in the settings (AppOpsManager).</summary>
        public static bool UsageAccessGranted;

        // ---- activities ----
        public static Activity CurrentActivity { get; internal set; }
        /// <summary>Screens of other apps the app opened (settings, viewers), top last; while one is shown the app's activity is paused.</summary>
        public static List<Intent> ExternalActivities = new List<Intent>();
        /// <summary>URIs the app opened outside (browser).</summary>
        public static List<Uri> OpenedUris = new List<Uri>();

        /// <summary>The launcher's part: a new activity with this Intent, or (SingleTop, already running) OnNewIntent.</summary>
        public static Activity StartActivity(Intent intent)
        {
            if (MainThreadId == 0) BecomeMainThread();
            if (intent.Component == null || !typeof(Activity).IsAssignableFrom(intent.Component))
            {
                ExternalActivities.Add(intent);
                CurrentActivity?.DoPause();
                return null;
            }
            ExternalActivities.Clear();
            if (CurrentActivity != null && CurrentActivity.GetType() == intent.Component && !CurrentActivity.IsFinishing)
            {
                CurrentActivity.DeliverNewIntent(intent);
                if (!CurrentActivity.IsResumed) CurrentActivity.DoResume();
                return CurrentActivity;
            }
            if (PushToken == null) Post(EnsurePushToken);
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            CurrentActivity = activity;
            activity.DoCreate(null);
            activity.DoResume();
            return activity;
        }

        /// <summary>The back button: closes the other app's screen on top (the app resumes), else goes to the app's activity.</summary>
        public static void Back()
        {
            if (ExternalActivities.Count > 0)
            {
                ExternalActivities.RemoveAt(ExternalActivities.Count - 1);
                if (ExternalActivities.Count == 0) CurrentActivity?.DoResume();
            }
            else CurrentActivity?.OnBackPressed();
            RunPending();
        }

        /// <summary>The user leaves the app (home button): OnPause, OnStop.</summary>
        public static void SendToBackground() => CurrentActivity?.DoPause();

        // ---- services and broadcasts ----
        public static Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        public static List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();

        internal static void StartService(Intent intent)
        {
            if (!Services.TryGetValue(intent.Component, out var service))
            {
                service = (Service)Activator.CreateInstance(intent.Component);
                Services[intent.Component] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++startIds);
        }
        static int startIds;

        /// <summary>Delivers a broadcast: to the receiver class it names, or to every registered receiver whose filter has its action.</summary>
        public static void SendBroadcast(Intent intent)
        {
            if (intent.Component != null && typeof(BroadcastReceiver).IsAssignableFrom(intent.Component))
                ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(Application.Context, intent);
            else
            {
                foreach (var r in Receivers.Where(r => r.filter.Actions.Contains(intent.Action)).ToList())
                    r.receiver.OnReceive(CurrentActivity ?? Application.Context, intent);
                foreach (var t in AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
                    ((BroadcastReceiver)Activator.CreateInstance(t)).OnReceive(Application.Context, intent);
            }
        }

        /// <summary>The device shuts down: ACTION_SHUTDOWN is broadcast, then services, alarms, listeners, notifications and the activity are gone.</summary>
        public static void Shutdown()
        {
            SendBroadcast(new Intent("android.intent.action.ACTION_SHUTDOWN"));
            ClearRunning();
        }

        static void ClearRunning()
        {
            CurrentActivity = null;
            Services.Clear(); ForegroundNotifications.Clear(); Notifications.Clear(); Alarms.Clear(); Receivers.Clear();
            SensorListeners.Clear(); LocationListeners.Clear(); ActivityUpdateRequests.Clear(); PermissionRequests.Clear();
            lock (gate) { queue.Clear(); timers.Clear(); }
        }

        /// <summary>A fresh device for the next test: all OS state above is emptied, the clock is real again, no main thread yet.</summary>
        public static void Reset()
        {
            ClearRunning();
            Offset = TimeSpan.Zero; MainThreadId = 0; PushToken = null; MainContext = new LooperContext();
            Channels.Clear(); Granted.Clear(); Content.Clear(); UsageStats.Clear(); UsageAccessGranted = false;
            ExternalActivities.Clear(); OpenedUris.Clear(); PlayedSounds.Clear(); Alerts.Clear(); ActionSheets.Clear(); lock (Log) Log.Clear();
            Sensors = new HashSet<SensorType> { SensorType.Accelerometer, SensorType.Gyroscope, SensorType.Light, SensorType.StepCounter };
        }

        /// <summary>The device has booted: BOOT_COMPLETED goes to the receivers that the app declares for it.</summary>
        public static void Boot() { SendBroadcast(new Intent("android.intent.action.BOOT_COMPLETED")); RunPending(); }

        static IEnumerable<Type> AppTypes() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });

        // ---- alarms and notifications ----
        public class Alarm { public int Type; public DateTime TriggerAtUtc; public PendingIntent Operation; }
        /// <summary>Alarms set through AlarmManager; each fires its PendingIntent when the clock reaches it.</summary>
        public static List<Alarm> Alarms = new List<Alarm>();
        public static Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        /// <summary>Notifications on the status bar, by id.</summary>
        public static Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();
        /// <summary>Foreground notifications of running services.</summary>
        public static Dictionary<int, Notification> ForegroundNotifications = new Dictionary<int, Notification>();

        /// <summary>The user taps a notification: its PendingIntent is sent (auto-cancel ones go away).</summary>
        public static void TapNotification(int id)
        {
            if (!Notifications.TryGetValue(id, out var n) && !ForegroundNotifications.TryGetValue(id, out n)) return;
            if (n.AutoCancel) Notifications.Remove(id);
            n.ContentIntent?.Send();
        }

        // ---- permissions ----
        /// <summary>Permissions that need the user's yes at run time; all others are granted at install.</summary>
        public static HashSet<string> RuntimePermissions = new HashSet<string> { Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.ActivityRecognition, Manifest.Permission.PostNotifications, Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessBackgroundLocation, Manifest.Permission.Camera, Manifest.Permission.RecordAudio };
        /// <summary>Runtime permissions granted so far.</summary>
        public static HashSet<string> Granted = new HashSet<string>();
        public class PermissionRequest { public Activity Activity; public string[] Permissions; public int RequestCode; }
        /// <summary>Permission dialogs waiting for the user's answer.</summary>
        public static List<PermissionRequest> PermissionRequests = new List<PermissionRequest>();

        /// <summary>The user answers the oldest permission dialog: grant or deny all its permissions.</summary>
        public static void AnswerPermissions(bool grant)
        {
            if (PermissionRequests.Count == 0) return;
            var r = PermissionRequests[0];
            PermissionRequests.RemoveAt(0);
            if (grant) Granted.UnionWith(r.Permissions);
            r.Activity.OnRequestPermissionsResult(r.RequestCode, r.Permissions,
                r.Permissions.Select(p => Granted.Contains(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray());
        }

        // ---- sensors, location, activity recognition, push ----
        public static List<(ISensorEventListener listener, Sensor sensor)> SensorListeners = new List<(ISensorEventListener, Sensor)>();

        /// <summary>A reading of a sensor: every listener registered for its type gets it.</summary>
        public static void FeedSensor(SensorType type, params float[] values)
        {
            foreach (var l in SensorListeners.Where(l => l.sensor.Type == type).ToList())
                l.listener.OnSensorChanged(new SensorEvent { Sensor = l.sensor, Values = values.ToList() });
        }

        public static List<(ILocationListener listener, string provider)> LocationListeners = new List<(ILocationListener, string)>();

        /// <summary>A location fix: every location listener gets it (if the app holds a location permission).</summary>
        public static void FeedLocation(double latitude, double longitude, float accuracy = 10)
        {
            if (!Granted.Contains(Manifest.Permission.AccessFineLocation) && !Granted.Contains(Manifest.Permission.AccessCoarseLocation)) return;
            foreach (var l in LocationListeners.ToList())
                l.listener.OnLocationChanged(new Location(l.provider) { Latitude = latitude, Longitude = longitude, Accuracy = accuracy, Time = CurrentTimeMillis });
        }

        /// <summary>Activity-recognition update requests (Play services): each PendingIntent gets the detected activities.</summary>
        public static List<PendingIntent> ActivityUpdateRequests = new List<PendingIntent>();

        /// <summary>Play services detected an activity (Android.Gms.Location.DetectedActivity type ids) with a confidence 0-100.</summary>
        public static void FeedActivity(int type, int confidence)
        {
            foreach (var p in ActivityUpdateRequests.ToList())
            {
                var result = new Gms.Location.ActivityRecognitionResult(new List<Gms.Location.DetectedActivity> { new Gms.Location.DetectedActivity(type, confidence) }, CurrentTimeMillis);
                p.Send(i => i.extras[Gms.Location.ActivityRecognitionResult.ExtraKey] = result);
            }
        }

        /// <summary>Firebase delivers a push message to the app's messaging service.</summary>
        public static void Push(IDictionary<string, string> data, string body = null)
        {
            var service = MessagingService();
            service?.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data, body));
        }

        /// <summary>Firebase gives the app a (new) registration token.</summary>
        public static void NewPushToken(string token) => MessagingService()?.OnNewToken(token);
        public static string PushToken;

        /// <summary>Firebase's start: the token of this install (kept in DataDir); a new install gets one and the app is told.</summary>
        static void EnsurePushToken()
        {
            var file = System.IO.Path.Combine(DataDir, "fcm_token");
            if (System.IO.File.Exists(file)) { PushToken = System.IO.File.ReadAllText(file); return; }
            System.IO.Directory.CreateDirectory(DataDir);
            System.IO.File.WriteAllText(file, PushToken = "fcm-" + Guid.NewGuid().ToString("N"));
            NewPushToken(PushToken);
        }

        static Firebase.Messaging.FirebaseMessagingService MessagingService()
        {
            var type = AppTypes().FirstOrDefault(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract);
            return type == null ? null : (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type);
        }

        /// <summary>Sounds the app played (MediaPlayer data sources).</summary>
        public static List<string> PlayedSounds = new List<string>();

        // ---- Xamarin.Forms alerts and action sheets (Page.DisplayAlert / DisplayActionSheet) waiting for the user ----
        public static List<Xamarin.Forms.Internals.AlertArguments> Alerts = new List<Xamarin.Forms.Internals.AlertArguments>();
        public static List<Xamarin.Forms.Internals.ActionSheetArguments> ActionSheets = new List<Xamarin.Forms.Internals.ActionSheetArguments>();
        /// <summary>The user answers the oldest alert: true = Accept button, false = Cancel button.</summary>
        public static void AnswerAlert(bool accept) { var a = Alerts[0]; Alerts.RemoveAt(0); a.SetResult(accept); RunPending(); }
        /// <summary>The user picks a button of the oldest action sheet (its text, or Cancel/Destruction text).</summary>
        public static void AnswerActionSheet(string button) { var a = ActionSheets[0]; ActionSheets.RemoveAt(0); a.SetResult(button); RunPending(); }

        // ---- log ----
        public static List<string> Log = new List<string>();
        public static bool EchoLog;
        internal static void WriteLog(string level, string tag, string msg)
        {
            lock (Log) Log.Add($"{level}/{tag}: {msg}");
            if (EchoLog) Console.Error.WriteLine($"{level}/{tag}: {msg}");
        }
    }
}
