// Stands in for Xam.Plugins.Settings (Plugin.Settings): typed values kept in settings.json in the
// app's data folder, so they outlive a restart. A DateTime is kept as UTC ticks and read back as UTC.
using System;
using System.Globalization;
using Plugin.Settings.Abstractions;
using StandIns;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }

    /// <summary>
    /// fileName is ignored by every member and all keys share settings.json, unlike the plugin,
    /// which keeps a separate store for each file name.
    /// </summary>
    class SettingsImplementation : ISettings
    {
        readonly DataStore store = new DataStore("settings.json");
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => store.TryGet(key, out var v) ? v : defaultValue;
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => store.TryGet(key, out var v) && bool.TryParse(v, out var b) ? b : defaultValue;
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => store.TryGet(key, out var v) && int.TryParse(v, NumberStyles.Integer, Inv, out var i) ? i : defaultValue;
        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) =>
            store.TryGet(key, out var v) && long.TryParse(v, NumberStyles.Integer, Inv, out var t) ? new DateTime(t, DateTimeKind.Utc) : defaultValue;

        public bool AddOrUpdateValue(string key, string value, string fileName = null) { store.Set(key, value); return true; }
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => AddOrUpdateValue(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => AddOrUpdateValue(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => AddOrUpdateValue(key, value.ToUniversalTime().Ticks.ToString(Inv));
        public bool Contains(string key, string fileName = null) => store.Contains(key);
    }
}
