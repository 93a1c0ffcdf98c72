// Stands in for Mono.Android (the Android API as bound for .NET): the members the head calls, each doing
// plainly what the OS does, with the OS's state kept in Android.Host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;

namespace Java.Lang
{
    public class Object : IDisposable { public void Dispose() { } }
    public static class JavaSystem { public static long CurrentTimeMillis() => Android.Host.CurrentTimeMillis; }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ActivityRecognition = "android.permission.ACTIVITY_RECOGNITION";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string ReadCallLog = "android.permission.READ_CALL_LOG";
            public const string ReadSms = "android.permission.READ_SMS";
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public class GeneratedEnumAttribute : Attribute { }
    public static class ResourceIdManager { public static void UpdateIdValues() { } }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
    public interface IBinder { }
    public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }
    public static class Build { public static class VERSION { public static BuildVersionCodes SdkInt => (BuildVersionCodes)Host.SdkInt; } }
    /// <summary>
    /// Always 10123 in this stub; Android gives the calling process's uid.
    /// </summary>
    public static class Process { public static int MyUid() => 10123; }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string s) { text = s; }
        public static Uri Parse(string s) => new Uri(s);
        public override string ToString() => text;
        public override bool Equals(object o) => o is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    [Flags] public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
    public class PackageInfo : Java.Lang.Object { public string VersionName; public string PackageName; public long LongVersionCode; }
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { PackageName = packageName, VersionName = Host.VersionName, LongVersionCode = long.Parse(Host.VersionCode) };
    }
}

namespace Android.Content.Res
{
    public class AssetFileDescriptor : Java.Lang.Object { public string Path { get; internal set; } public long Length { get; internal set; } }
    /// <summary>The APK's assets: the files in Host.AssetsDir.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = System.IO.Path.Combine(Host.AssetsDir, fileName);
            if (!System.IO.File.Exists(path)) throw new System.IO.FileNotFoundException(fileName);
            return new AssetFileDescriptor { Path = path, Length = new System.IO.FileInfo(path).Length };
        }
    }
    public class Resources : Java.Lang.Object { public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics(); }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification", SensorService = "sensor", AlarmService = "alarm",
            UsageStatsService = "usagestats", AppOpsService = "appops", LocationService = "location";
        static readonly Dictionary<string, Java.Lang.Object> managers = new Dictionary<string, Java.Lang.Object>
        {
            [NotificationService] = new NotificationManager(), [SensorService] = new Android.Hardware.SensorManager(),
            [AlarmService] = new AlarmManager(), [UsageStatsService] = new Android.App.Usage.UsageStatsManager(),
            [AppOpsService] = new AppOpsManager(), [LocationService] = new Android.Locations.LocationManager(),
        };
        public Java.Lang.Object GetSystemService(string name) => managers.TryGetValue(name, out var m) ? m : null;
        public string PackageName => Host.PackageName;
        public Context ApplicationContext => Application.Context;
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Resources Resources { get; } = new Resources();
        public PackageManager PackageManager { get; } = new PackageManager();
        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();
        public Java.IO.File FilesDir { get { System.IO.Directory.CreateDirectory(Host.DataDir); return new Java.IO.File(Host.DataDir); } }
        /// <summary>
        /// Always returns null in this stub; Android returns a matching sticky broadcast if there
        /// is one.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Host.Receivers.Add((receiver, filter)); return null; }
        public void UnregisterReceiver(BroadcastReceiver receiver) => Host.Receivers.RemoveAll(r => r.receiver == receiver);
        /// <summary>The OS creates the service (once) and runs OnCreate and OnStartCommand on the main thread.</summary>
        public void StartService(Intent intent) => Host.Post(() => Host.StartService(intent));
        public void StartForegroundService(Intent intent) => StartService(intent);
        public void StartActivity(Intent intent) => Host.Post(() => Host.StartActivity(intent));
        public void SendBroadcast(Intent intent) => Host.Post(() => Host.SendBroadcast(intent));
        /// <summary>
        /// A permission not listed in Host.RuntimePermissions counts as granted in this stub, even
        /// one the app never declared; Android denies undeclared permissions.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => !Host.RuntimePermissions.Contains(permission) || Host.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    [Flags] public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000, SingleTop = 0x20000000 }

    public class Intent : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        public Intent() { }
        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri data) { Action = action; Data = data; }
        /// <summary>The class the intent names (activity, service or receiver).</summary>
        public Type Component { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public bool HasExtra(string name) => extras.ContainsKey(name);
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public IEnumerable<string> ExtraKeys => extras.Keys;
        internal bool FilterEquals(Intent o) => o != null && o.Component == Component && o.Action == Action && Equals(o.Data, Data);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Actions.Add(action); }
        public void AddAction(string action) => Actions.Add(action);
        public List<string> Actions { get; } = new List<string>();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeAndroidResource = "android.resource";

        /// <summary>Rows the host holds for the URI; selection takes "column op ?" terms joined by AND (op: &gt;, &gt;=, &lt;, &lt;=, =).</summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // Projection is ignored: the cursor gets every column of the stored rows. A URI with
            // no rows gives an empty cursor, never null, unlike Android, where query may return
            // null.
            IEnumerable<Dictionary<string, object>> rows = Host.Content.TryGetValue(uri.ToString(), out var r) ? r.ToList() : new List<Dictionary<string, object>>();
            if (!string.IsNullOrEmpty(selection))
            {
                // Only "column op ?" terms joined by AND are read in this stub; Android hands
                // selection to SQLite as a full WHERE clause.
                var terms = selection.Split(new[] { " AND ", " and " }, StringSplitOptions.None);
                for (int i = 0; i < terms.Length; i++)
                {
                    var parts = terms[i].Trim().Split(' ');
                    string col = parts[0], op = parts[1], arg = selectionArgs[i];
                    rows = rows.Where(row => row.TryGetValue(col, out var v) && Compare(v, arg, op));
                }
            }
            if (!string.IsNullOrEmpty(sortOrder))
            {
                var parts = sortOrder.Split(' ');
                rows = parts.Length > 1 && parts[1].ToUpperInvariant() == "DESC" ? rows.OrderByDescending(x => x[parts[0]]) : rows.OrderBy(x => x[parts[0]]);
            }
            return new Cursor(rows.ToList());
        }

        static bool Compare(object v, string arg, string op)
        {
            int c = v is string s ? string.CompareOrdinal(s, arg) : Convert.ToDouble(v).CompareTo(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
            return op == ">" ? c > 0 : op == ">=" ? c >= 0 : op == "<" ? c < 0 : op == "<=" ? c <= 0 : c == 0;
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToNext();
        int GetColumnIndex(string column);
        string GetString(int index);
        long GetLong(int index);
        int GetInt(int index);
        void Close();
    }

    class Cursor : Java.Lang.Object, ICursor
    {
        readonly List<Dictionary<string, object>> rows; readonly List<string> columns; int pos = -1;
        public Cursor(List<Dictionary<string, object>> rows) { this.rows = rows; columns = rows.SelectMany(r => r.Keys).Distinct().ToList(); }
        public int Count => rows.Count;
        public bool MoveToNext() => ++pos < rows.Count;
        public int GetColumnIndex(string column) => columns.IndexOf(column);
        /// <summary>
        /// Column index -1 gives null in this stub (0 from GetLong and GetInt); Android throws for
        /// it.
        /// </summary>
        object Get(int i) => i >= 0 && rows[pos].TryGetValue(columns[i], out var v) ? v : null;
        public string GetString(int i) => Get(i)?.ToString();
        public long GetLong(int i) => Convert.ToInt64(Get(i) ?? 0);
        public int GetInt(int i) => Convert.ToInt32(Get(i) ?? 0);
        public void Close() { }
    }
}

namespace Android.Provider
{
    public static class CallLog
    {
        public static class Calls
        {
            public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://call_log/calls");
            public const string Number = "number", Type = "type", Date = "date", Duration = "duration", CachedName = "name";
            public const int IncomingType = 1, OutgoingType = 2, MissedType = 3, RejectedType = 5;
        }
    }

    public static class Telephony
    {
        public static class Sms { public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://sms"); }
        public static class TextBasedSmsColumns
        {
            public const string Address = "address", Date = "date", Type = "type", Body = "body";
            public const int MessageTypeInbox = 1, MessageTypeSent = 2;
        }
    }

    public static class Settings
    {
        public const string ActionUsageAccessSettings = "android.settings.USAGE_ACCESS_SETTINGS";
        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Host.DeviceId : null;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label, Icon, Theme; public bool MainLauncher, Exported;
        public LaunchMode LaunchMode; public ScreenOrientation ScreenOrientation; public ConfigChanges ConfigurationChanges;
    }
    [AttributeUsage(AttributeTargets.Class)] public class ServiceAttribute : Attribute { public bool Exported, Enabled; public string Name; }
    [AttributeUsage(AttributeTargets.Class)] public class BroadcastReceiverAttribute : Attribute { public bool Exported, Enabled; public string Name; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute { public IntentFilterAttribute(string[] actions) { Actions = actions; } public string[] Actions; public string[] Categories; public int Priority; }

    public class Application : Context
    {
        static Application context;
        public static Context Context => context ?? (context = new Application());
    }

    public class Activity : Context
    {
        bool created, started;
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsResumed { get; private set; }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        /// <summary>Default back: the activity finishes (the app leaves the screen).</summary>
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            DoPause();
            OnDestroy();
            if (Host.CurrentActivity == this) Host.CurrentActivity = null;
        }
        public void RunOnUiThread(Action action) { if (Host.IsMainThread) action(); else Host.Post(action); }
        /// <summary>Shows the permission dialog; the host answers it (Host.AnswerPermissions).</summary>
        public void RequestPermissions(string[] permissions, int requestCode) => Host.PermissionRequests.Add(new Host.PermissionRequest { Activity = this, Permissions = permissions, RequestCode = requestCode });
        internal void DoCreate(Bundle b) { created = true; OnCreate(b); }
        internal void DoResume() { if (!started) { started = true; OnStart(); } if (!IsResumed) { IsResumed = true; OnResume(); } }
        internal void DoPause() { if (IsResumed) { IsResumed = false; OnPause(); } if (started) { started = false; OnStop(); } }
        internal void DeliverNewIntent(Intent i) { Intent = i; OnNewIntent(i); }
    }

    public enum StartCommandResult { Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
        public void StartForeground(int id, Notification notification) => Host.OnMain(() => Host.ForegroundNotifications[id] = notification);
        public void StopSelf()
        {
            foreach (var k in Host.ForegroundNotifications.Where(n => n.Value.Owner == this).Select(n => n.Key).ToList()) Host.ForegroundNotifications.Remove(k);
            if (Host.Services.TryGetValue(GetType(), out var s) && s == this) Host.Services.Remove(GetType());
            OnDestroy();
        }
    }

    /// <summary>Handles each start intent on a worker thread, then stops.</summary>
    public abstract class IntentService : Service
    {
        protected IntentService() { }
        /// <summary>
        /// The name is ignored in this stub; Android uses it for the worker thread.
        /// </summary>
        protected IntentService(string name) { }
        protected abstract void OnHandleIntent(Intent intent);
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Each intent runs on its own task and the service stops after each one. Android's
            // IntentService handles intents one at a time on a single worker thread and stops when
            // its queue is empty.
            Task.Run(() => { try { OnHandleIntent(intent); } catch (Exception e) { Host.OnError(e); } finally { Host.Post(StopSelf); } });
            return StartCommandResult.NotSticky;
        }
        public override IBinder OnBind(Intent intent) => null;
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; } public string Name { get; } public NotificationImportance Importance { get; }
        public Android.Net.Uri Sound { get; private set; }
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes attributes) => Sound = sound;
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Host.OnMain(() => { if (!Host.Channels.ContainsKey(channel.Id)) Host.Channels[channel.Id] = channel; });
        public void Notify(int id, Notification notification) => Host.OnMain(() => Host.Notifications[id] = notification);
        public void Cancel(int id) => Host.OnMain(() => Host.Notifications.Remove(id));
        public void CancelAll() => Host.OnMain(Host.Notifications.Clear);
    }

    public class Notification : Java.Lang.Object
    {
        public string Title, Text, ChannelId, Ticker; public int SmallIcon; public PendingIntent ContentIntent;
        public bool Ongoing, AutoCancel, ShowWhen; public long When; public Android.Net.Uri Sound; internal Context Owner;
        public override string ToString() => $"{Title}: {Text}";

        public class Builder
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { n.Owner = context; }
            public Builder(Context context, string channelId) : this(context) { n.ChannelId = channelId; }
            public Builder SetContentTitle(string t) { n.Title = t; return this; }
            public Builder SetContentText(string t) { n.Text = t; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent p) { n.ContentIntent = p; return this; }
            public Builder SetOngoing(bool b) { n.Ongoing = b; return this; }
            public Builder SetWhen(long w) { n.When = w; return this; }
            public Builder SetChannelId(string id) { n.ChannelId = id; return this; }
            public Builder SetTicker(string t) { n.Ticker = t; return this; }
            public Builder SetSound(Android.Net.Uri s) { n.Sound = s; return this; }
            public Builder SetAutoCancel(bool b) { n.AutoCancel = b; return this; }
            public Builder SetShowWhen(bool b) { n.ShowWhen = b; return this; }
            public Notification Build() => n;
        }
    }

    [Flags] public enum PendingIntentFlags { Mutable = 0x02000000, Immutable = 0x04000000, UpdateCurrent = 0x08000000, CancelCurrent = 0x10000000, OneShot = 0x40000000 }

    public class PendingIntent : Java.Lang.Object
    {
        enum Kind { Activity, Service, Broadcast }
        readonly Kind kind; public int RequestCode { get; } public Intent Intent { get; } public PendingIntentFlags Flags { get; }
        PendingIntent(Kind k, int code, Intent i, PendingIntentFlags f) { kind = k; RequestCode = code; Intent = i; Flags = f; }
        public static PendingIntent GetActivity(Context c, int code, Intent i, PendingIntentFlags f) => new PendingIntent(Kind.Activity, code, i, f);
        public static PendingIntent GetService(Context c, int code, Intent i, PendingIntentFlags f) => new PendingIntent(Kind.Service, code, i, f);
        public static PendingIntent GetBroadcast(Context c, int code, Intent i, PendingIntentFlags f) => new PendingIntent(Kind.Broadcast, code, i, f);
        /// <summary>Same target as Android matches it: kind, request code and the intent's component, action and data.</summary>
        public bool Matches(PendingIntent o) => o != null && o.kind == kind && o.RequestCode == RequestCode && o.Intent.FilterEquals(Intent);
        public void Send() => Send(null);
        /// <summary>Sends the intent (with what the sender fills in, if it is mutable) to its activity, service or receiver.</summary>
        public void Send(Action<Intent> fillIn)
        {
            var i = Intent;
            if (fillIn != null && !Flags.HasFlag(PendingIntentFlags.Immutable))
            {
                i = new Intent { Component = Intent.Component, Action = Intent.Action, Data = Intent.Data, Flags = Intent.Flags };
                foreach (var e in Intent.extras) i.extras[e.Key] = e.Value;
                fillIn(i);
            }
            if (kind == Kind.Activity) Host.StartActivity(i);
            else if (kind == Kind.Service) Host.StartService(i);
            else Host.SendBroadcast(i);
        }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    /// <summary>Alarms are kept in Host.Alarms and fire when the host's clock reaches them (RTC types: ms since 1970 UTC).</summary>
    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>
        /// Set fires at the exact time in this stub; on Android Set may be delayed, unlike
        /// SetExact.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Host.OnMain(() =>
        {
            Host.Alarms.RemoveAll(a => a.Operation.Matches(operation));
            Host.Alarms.Add(new Host.Alarm { Type = (int)type, TriggerAtUtc = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).UtcDateTime, Operation = operation });
        });
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
        public void Cancel(PendingIntent operation) => Host.OnMain(() => Host.Alarms.RemoveAll(a => a.Operation.Matches(operation)));
    }

    public enum AppOpsManagerMode { Allowed = 0, Ignored = 1, Errored = 2, Default = 3 }
    public class AppOpsManager : Java.Lang.Object
    {
        public const string OpstrGetUsageStats = "android:get_usage_stats";
        /// <summary>
        /// The uid and package are ignored and every other op is Allowed in this stub; Android
        /// checks the op for that uid and package.
        /// </summary>
        public AppOpsManagerMode CheckOpNoThrow(string op, int uid, string packageName) =>
            op == OpstrGetUsageStats && !Host.UsageAccessGranted ? AppOpsManagerMode.Default : AppOpsManagerMode.Allowed;
    }
}

namespace Android.App.Usage
{
    public enum UsageStatsInterval { Daily = 0, Weekly = 1, Monthly = 2, Yearly = 3, Best = 4 }
    public class UsageStats : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public long FirstTimeStamp { get; set; }
        public long LastTimeStamp { get; set; }
        public long LastTimeUsed { get; set; }
        public long TotalTimeInForeground { get; set; }
    }
    public class UsageStatsManager : Java.Lang.Object
    {
        /// <summary>The host's usage records that overlap [begin, end] (empty without usage access, as on Android).</summary>
        public IList<UsageStats> QueryUsageStats(UsageStatsInterval interval, long beginTime, long endTime) =>
            Host.UsageAccessGranted ? Host.UsageStats.Where(s => s.LastTimeStamp >= beginTime && s.FirstTimeStamp <= endTime).ToList() : new List<UsageStats>();
    }
}

namespace Android.Media
{
    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2, Movie = 3, Sonification = 4 }
    public enum AudioUsageKind { Unknown = 0, Media = 1, Notification = 5 }
    public class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }
        public class Builder
        {
            readonly AudioAttributes a = new AudioAttributes();
            public Builder SetContentType(AudioContentType t) { a.ContentType = t; return this; }
            public Builder SetUsage(AudioUsageKind u) { a.Usage = u; return this; }
            public AudioAttributes Build() => a;
        }
    }

    /// <summary>Playing is the host's: each started sound is listed in Host.PlayedSounds, and it completes at once.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string source;
        public event EventHandler Completion;
        public void SetDataSource(string path) => source = path;
        public void SetDataSource(Android.Content.Res.AssetFileDescriptor afd) => source = afd.Path;
        public void Prepare() { if (source == null) throw new InvalidOperationException("no data source"); }
        public void Start() { Host.PlayedSounds.Add(source); Host.Post(() => Completion?.Invoke(this, EventArgs.Empty)); }
        public void Release() { }
    }
}

namespace Android.Media
{
    public enum AudioSource { Default = 0, Mic = 1, Camcorder = 5 }
    public enum VideoSource { Default = 0, Camera = 1 }
    public enum OutputFormat { Default = 0, Mpeg4 = 2 }
    public enum AudioEncoder { Default = 0, Aac = 3 }
    public enum VideoEncoder { Default = 0, H264 = 2 }

    /// <summary>The phone's camera and microphone: Stop writes the recording file, stamped with its length.</summary>
    public class MediaRecorder : Java.Lang.Object
    {
        string path; DateTime started;
        public void SetAudioSource(AudioSource s) { }
        public void SetVideoSource(VideoSource s) { }
        public void SetOutputFormat(OutputFormat f) { }
        public void SetAudioEncoder(AudioEncoder e) { }
        public void SetVideoEncoder(VideoEncoder e) { }
        public void SetOrientationHint(int degrees) { }
        public void SetOutputFile(string file) => path = file;
        public void Prepare() { if (path == null) throw new InvalidOperationException("no output file"); }
        public void Start() => started = Host.UtcNow;
        public void Stop()
        {
            if (started == default) throw new InvalidOperationException("stop called before start");
            System.IO.File.WriteAllText(path, $"host camera recording, {(Host.UtcNow - started).TotalSeconds:0.0} s");
            started = default;
        }
        public void Release() { }
    }
}

namespace Android.Hardware
{
    public enum SensorType { Accelerometer = 1, Gyroscope = 4, Light = 5, LinearAcceleration = 10, AmbientTemperature = 13, StepCounter = 19 }
    public enum SensorDelay { Fastest = 0, Game = 1, Ui = 2, Normal = 3 }
    public enum SensorStatus { Unreliable = 0, AccuracyLow = 1, AccuracyMedium = 2, AccuracyHigh = 3 }
    public class Sensor : Java.Lang.Object { public SensorType Type { get; internal set; } }
    public class SensorEvent : Java.Lang.Object { public Sensor Sensor { get; internal set; } public IList<float> Values { get; internal set; } }
    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }
    public class SensorManager : Java.Lang.Object
    {
        /// <summary>The sensor if the device has it (Host.Sensors), else null.</summary>
        public Sensor GetDefaultSensor(SensorType type) => Host.Sensors.Contains(type) ? new Sensor { Type = type } : null;
        /// <summary>
        /// The delay is ignored and true is returned even for a null sensor; Android returns false
        /// when the sensor is null.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay delay) { Host.SensorListeners.Add((listener, sensor)); return true; }
        public void UnregisterListener(ISensorEventListener listener) => Host.SensorListeners.RemoveAll(l => l.listener == listener);
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Speed { get; set; }
        public float Accuracy { get; set; }
        public float VerticalAccuracyMeters { get; set; }
        public float SpeedAccuracyMetersPerSecond { get; set; }
        public long Time { get; set; }
    }
    public interface ILocationListener { void OnLocationChanged(Location location); }
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network";
        /// <summary>
        /// Always true in this stub; Android reports whether the provider is switched on.
        /// </summary>
        public bool IsProviderEnabled(string provider) => true;
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener) => Host.LocationListeners.Add((listener, provider));
        public void RemoveUpdates(ILocationListener listener) => Host.LocationListeners.RemoveAll(l => l.listener == listener);
    }
}

namespace Android.Util
{
    /// <summary>
    /// A fixed density in this stub; on Android it is the device's.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object { public float Density { get; set; } = 2.625f; }
    public static class Log
    {
        public static int Info(string tag, string msg) { Host.WriteLog("I", tag, msg); return 0; }
        public static int Debug(string tag, string msg) { Host.WriteLog("D", tag, msg); return 0; }
        public static int Warn(string tag, string msg) { Host.WriteLog("W", tag, msg); return 0; }
        public static int Error(string tag, string msg) { Host.WriteLog("E", tag, msg); return 0; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte R, G, B, A;
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
    public enum PaintStyle { Fill, Stroke }
    public class Paint : Java.Lang.Object { public Color Color { get; set; } public float StrokeWidth { get; set; } public float TextSize { get; set; } public PaintStyle Style { get; set; } public bool AntiAlias { get; set; } }
    public class RectF : Java.Lang.Object { public RectF(float l, float t, float r, float b) { Left = l; Top = t; Right = r; Bottom = b; } public float Left, Top, Right, Bottom; }
    /// <summary>Draws nothing on a screen: it keeps what was drawn, as text, for the host to show.</summary>
    public class Canvas : Java.Lang.Object
    {
        public List<string> Drawn { get; } = new List<string>();
        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) => Drawn.Add($"arc {startAngle}+{sweepAngle} {paint.Color}");
        public void DrawText(string text, float x, float y, Paint paint) => Drawn.Add($"text \"{text}\" {paint.Color}");
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Application.Context.Resources;
        /// <summary>
        /// Views start at 100 by 100 in this stub; on Android they are 0 until laid out.
        /// </summary>
        public int Width { get; set; } = 100;
        public int Height { get; set; } = 100;
        /// <summary>Redraws at once into a fresh Canvas (LastDrawn).</summary>
        public void Invalidate() { var c = new Android.Graphics.Canvas(); OnDraw(c); LastDrawn = c; }
        protected virtual void OnDraw(Android.Graphics.Canvas canvas) { }
        public Android.Graphics.Canvas LastDrawn { get; private set; }
    }
}
