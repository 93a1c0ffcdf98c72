// Stands in for Xamarin.Essentials (its served netstandard build throws for these members):
// Preferences (preferences.json) and SecureStorage (securestorage.json) kept in the app's data
// folder, Connectivity and DeviceInfo as the host sets them, Launcher (the opened URI is logged and
// handed to the host), and the Android-side Platform calls.
using System;
using System.Globalization;
using System.Threading.Tasks;
using StandIns;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly DataStore Store = new DataStore("preferences.json");

        public static string Get(string key, string defaultValue) => Store.TryGet(key, out var v) ? v : defaultValue;

        /// <summary>Kept as DateTime.ToBinary, so the kind (local or UTC) comes back too.</summary>
        public static DateTime Get(string key, DateTime defaultValue) =>
            Store.TryGet(key, out var v) && long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var b) ? DateTime.FromBinary(b) : defaultValue;

        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value)
        {
            if (value == null) Store.Remove(key);
            else Store.Set(key, value);
        }

        public static void Set(string key, DateTime value) => Store.Set(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        static readonly DataStore Store = new DataStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.TryGet(key, out var v) ? v : null);

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(key);
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>Set by the host to take the phone offline.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class DeviceInfo
    {
        public static string Model { get; set; } = "welmeVo stand-in phone";
    }

    public static class Launcher
    {
        /// <summary>The last URI handed to the phone's browser.</summary>
        public static Uri LastOpened { get; private set; }
        /// <summary>Raised for the host, which shows what the browser would open.</summary>
        public static event EventHandler<Uri> Opened;

        public static Task OpenAsync(Uri uri)
        {
            LastOpened = uri;
            DataStore.Log("[Launcher] open " + uri);
            Opened?.Invoke(null, uri);
            return Task.CompletedTask;
        }
    }

    /// <summary>The Android side of Essentials.</summary>
    public static class Platform
    {
        public static object CurrentActivity { get; private set; }

        public static void Init(object activity, object bundle) => CurrentActivity = activity;

        /// <summary>Essentials' own permission requests are never made by the app, so no request waits for this.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults) { }
    }
}
