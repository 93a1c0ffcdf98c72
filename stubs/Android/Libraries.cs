// Stands in for the Android libraries the head binds: AndroidX.Core (ContextCompat, ActivityCompat),
// Google Play services (Gms.Common, Gms.Common.Apis, Gms.Location activity recognition), Firebase Cloud
// Messaging (FirebaseMessagingService, RemoteMessage) and Syncfusion's native Android range slider.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
        /// <summary>
        /// Always starts a foreground service here, unlike AndroidX, which falls back to starting
        /// an ordinary service on versions before Android 8.0.
        /// </summary>
        public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object { public const int Success = 0, ServiceMissing = 1; }
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Gives only Success or ServiceMissing, unlike Google Play services, which also reports
        /// other states such as an outdated or disabled Play services app.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => Host.PlayServicesAvailable ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object { }

    public class GoogleApiClient : Java.Lang.Object
    {
        public interface IConnectionCallbacks { void OnConnected(Bundle connectionHint); void OnConnectionSuspended(int cause); }
        public interface IOnConnectionFailedListener { void OnConnectionFailed(Android.Gms.Common.ConnectionResult result); }
        readonly List<IConnectionCallbacks> callbacks = new List<IConnectionCallbacks>();
        readonly List<IOnConnectionFailedListener> failed = new List<IOnConnectionFailedListener>();
        public bool IsConnected { get; private set; }

        /// <summary>Connects on the main thread: OnConnected when Play services are there, else OnConnectionFailed.</summary>
        public void Connect() => Host.Post(() =>
        {
            IsConnected = Host.PlayServicesAvailable;
            if (IsConnected) callbacks.ForEach(c => c.OnConnected(null));
            else failed.ForEach(f => f.OnConnectionFailed(new Android.Gms.Common.ConnectionResult()));
        });

        public class Builder
        {
            readonly GoogleApiClient client = new GoogleApiClient();
            public Builder(Context context) { }
            public Builder AddConnectionCallbacks(IConnectionCallbacks c) { client.callbacks.Add(c); return this; }
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener l) { client.failed.Add(l); return this; }
            /// <summary>
            /// The Api is ignored in this stub, unlike Google Play services, where only the APIs
            /// added to the builder are available on the client.
            /// </summary>
            public Builder AddApi(Api api) => this;
            public GoogleApiClient Build() => client;
        }
    }
}

namespace Android.Gms.Location
{
    public static class ActivityRecognition
    {
        public static Android.Gms.Common.Apis.Api API { get; } = new Android.Gms.Common.Apis.Api();
        public static ActivityRecognitionApi ActivityRecognitionApi { get; } = new ActivityRecognitionApi();
    }

    public class ActivityRecognitionApi
    {
        /// <summary>Play services will send the detected activities to the PendingIntent (see Host.FeedActivity).</summary>
        public Task RequestActivityUpdatesAsync(Android.Gms.Common.Apis.GoogleApiClient client, long detectionIntervalMillis, PendingIntent callbackIntent)
        {
            if (!client.IsConnected) return Task.FromException(new InvalidOperationException("GoogleApiClient is not connected yet."));
            Host.ActivityUpdateRequests.RemoveAll(p => p.Matches(callbackIntent));
            Host.ActivityUpdateRequests.Add(callbackIntent);
            return Task.CompletedTask;
        }
    }

    public class DetectedActivity : Java.Lang.Object
    {
        public const int InVehicle = 0, OnBicycle = 1, OnFoot = 2, Still = 3, Unknown = 4, Tilting = 5, Walking = 7, Running = 8;
        public DetectedActivity(int type, int confidence) { Type = type; Confidence = confidence; }
        public int Type { get; }
        public int Confidence { get; }
    }

    public class ActivityRecognitionResult : Java.Lang.Object
    {
        internal const string ExtraKey = "com.google.android.location.internal.EXTRA_ACTIVITY_RESULT";
        public ActivityRecognitionResult(IList<DetectedActivity> probable, long time) { ProbableActivities = probable; Time = time; }
        public IList<DetectedActivity> ProbableActivities { get; }
        public DetectedActivity MostProbableActivity => ProbableActivities.OrderByDescending(a => a.Confidence).FirstOrDefault();
        public long Time { get; }
        public static bool HasResult(Intent intent) => intent != null && intent.extras.ContainsKey(ExtraKey);
        public static ActivityRecognitionResult ExtractResult(Intent intent) => HasResult(intent) ? (ActivityRecognitionResult)intent.extras[ExtraKey] : null;
    }
}

namespace Firebase.Messaging
{
    public abstract class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) => Host.PushToken = token;
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public override IBinder OnBind(Intent intent) => null;
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;
        public RemoteMessage(IDictionary<string, string> data, string body) { Data = data ?? new Dictionary<string, string>(); if (body != null) notification = new Notification { Body = body }; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => notification;
        public class Notification { public string Body { get; set; } }
    }
}

namespace Com.Syncfusion.Sfrangeslider
{
    public enum TickPlacement { TopLeft, BottomRight, Inline, Outside, NoTicks }
    public enum LabelPlacement { TopLeft, BottomRight }
    public enum Orientation { Horizontal, Vertical }
    public enum SnapsTo { NoSnap, StepValues, Ticks }
    public enum ValuePlacement { TopLeft, BottomRight }
    public enum ToolTipPlacement { TopLeft, BottomRight, NoToolTip }
    public class Items { public string Label { get; set; } public double Value { get; set; } }
    public class ValueChangedEventArgs : EventArgs { public double Value { get; set; } }

    public class SfRangeSlider : Android.Views.View
    {
        public SfRangeSlider(Context context) : base(context) { }
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public Android.Graphics.Color Labelcolor { get; set; }
        public Android.Graphics.Color TrackColor { get; set; }
        public Android.Graphics.Color TrackSelectionColor { get; set; }
        public Android.Graphics.Color KnobColor { get; set; }
        public Android.Graphics.Color ToolTipBackGroundColor { get; set; }
        public Android.Graphics.Color ToolTipTextColor { get; set; }
        public double TickFrequency { get; set; }
        public double StepFrequency { get; set; }
        public double Value { get; set; }
        public double Maximum { get; set; } = 100;
        public double Minimum { get; set; }
        public float RangeStart { get; set; }
        public float RangeEnd { get; set; }
        public bool ShowRange { get; set; }
        public bool ShowCustomLabel { get; set; }
        public bool ShowValueLabel { get; set; }
        public int ToolTipPrecision { get; set; }
        public TickPlacement TickPlacement { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
        public Orientation Orientation { get; set; }
        public SnapsTo SnapsTo { get; set; }
        public ValuePlacement ValuePlacement { get; set; }
        public ToolTipPlacement ToolTipPlacement { get; set; }
        public IList<Items> CustomLabels { get; set; } = new List<Items>();

        /// <summary>The user drags the thumb to a value: it is clamped, snapped as SnapsTo says, and ValueChanged is raised.</summary>
        public void Drag(double value)
        {
            value = Math.Max(Minimum, Math.Min(Maximum, value));
            double step = SnapsTo == SnapsTo.StepValues ? StepFrequency : SnapsTo == SnapsTo.Ticks ? TickFrequency : 0;
            if (step > 0) value = Minimum + Math.Round((value - Minimum) / step) * step;
            Value = value;
            ValueChanged?.Invoke(this, new ValueChangedEventArgs { Value = value });
        }
    }
}
