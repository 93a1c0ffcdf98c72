// Not from a library: the stand-ins' common part. The app's data folder (WELMEVO_DATA_DIR, else
// "welmeVo" under the user's local app data), a key/value JSON file in it that outlives a restart
// (Plugin.Settings, Essentials Preferences/SecureStorage), the WAV helper of the microphone and
// player stand-ins, and the log they write to.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace StandIns
{
    internal class DataStore
    {
        public static string DataDir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("WELMEVO_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "welmeVo");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        readonly string fileName;
        string loadedFrom;
        Dictionary<string, string> values;

        public DataStore(string fileName) { this.fileName = fileName; }

        // Read again whenever the data folder has changed (e.g. a test points it elsewhere).
        Dictionary<string, string> Values
        {
            get
            {
                var path = Path.Combine(DataDir, fileName);
                if (path != loadedFrom)
                {
                    values = (File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null) ?? new Dictionary<string, string>();
                    loadedFrom = path;
                }
                return values;
            }
        }

        public bool TryGet(string key, out string value) { lock (this) return Values.TryGetValue(key, out value); }
        public bool Contains(string key) { lock (this) return Values.ContainsKey(key); }
        public void Set(string key, string value) { lock (this) { Values[key] = value; Save(); } }
        public bool Remove(string key) { lock (this) { var removed = Values.Remove(key); if (removed) Save(); return removed; } }
        void Save() => File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));

        public static void Log(string text)
        {
            Console.Error.WriteLine(text);
            System.Diagnostics.Debug.WriteLine(text);
        }
    }

    /// <summary>16-bit PCM WAV files: silence of a given length, and the length of a file.</summary>
    internal static class Wav
    {
        const int Rate = 16000;

        public static void WriteSilence(string path, TimeSpan length)
        {
            int dataBytes = (int)(length.TotalSeconds * Rate) * 2;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(0x46464952); w.Write(36 + dataBytes); w.Write(0x45564157);          // "RIFF" size "WAVE"
                w.Write(0x20746D66); w.Write(16); w.Write((short)1); w.Write((short)1);     // "fmt " PCM mono
                w.Write(Rate); w.Write(Rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write(0x61746164); w.Write(dataBytes); w.Write(new byte[dataBytes]);     // "data"
            }
        }

        /// <summary>Null when the file is not a WAV file.</summary>
        public static TimeSpan? Duration(string path)
        {
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                if (r.BaseStream.Length < 44 || r.ReadInt32() != 0x46464952) return null;
                r.BaseStream.Position = 28;
                int byteRate = r.ReadInt32();
                r.BaseStream.Position = 12;
                while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                {
                    int id = r.ReadInt32(), size = r.ReadInt32();
                    if (id == 0x61746164) return byteRate > 0 ? TimeSpan.FromSeconds((double)size / byteRate) : (TimeSpan?)null;
                    r.BaseStream.Position += size;
                }
                return null;
            }
        }
    }
}
