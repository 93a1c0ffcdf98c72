using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.Hardware;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using Xamarin.Forms;
using Xunit;
using AHost = Android.Host;

namespace welmeVo.Tests
{
    /// <summary>Issue 10: progress, About, session recording and the background data collection with its uploads.</summary>
    public class CollectionTests : AppTest
    {
        readonly DateTime begun = DateTime.UtcNow;
        public CollectionTests(ServerFixture server) : base(server) { }

        /// <summary>A returning user: signs in (sign-in screen, terms), the app's process ends and the app starts again on the main page.</summary>
        void SignedIn(string login, string group)
        {
            SignInToTerms(group, login);
            if (Phone.WaitFor("android.permission", 5)) Phone.Answer("allow");
            foreach (var box in Phone.Items.Where(i => i.Kind == "button" && i.Label == "").ToList()) Phone.Tap(box.N.ToString());
            Phone.Tap("Agree");
            Kill();
            Open();
        }

        /// <summary>The location consent on the main page: Allow (and the permission dialog) or Deny.</summary>
        void Consent(bool allow)
        {
            See("This study records your location");
            Phone.Tap(allow ? "Allow" : "Deny");
            if (allow) Phone.Answer("allow");
        }

        static void Kill() => global::AndroidHost.Phone.EndProcess();

        DateTime started;
        /// <summary>The user starts the app; <see cref="Loaded"/> then waits for what the main page starts 6 s later.</summary>
        void Open() { started = DateTime.UtcNow; Start(); }

        /// <summary>The main page's start is done: the push registration reached the server (and the service was started).</summary>
        void Loaded()
        {
            DateTime Installed() { try { return JArray.Parse(File.ReadAllText(Path.Combine(Server.DataDir, "Installations.json"))).Max(i => (DateTime)i["ReceivedUtc"]); } catch (Exception e) when (e is IOException || e is JsonException) { return DateTime.MinValue; } }
            Assert.True(Until(() => Installed() >= started), "the main page's start never finished");
        }

        bool Until(Func<bool> condition, int seconds = 30) => AHost.RunUntil(condition, TimeSpan.FromSeconds(seconds));

        bool ServiceRunning => AHost.ForegroundNotifications.Values.Any(n => n.ToString().Contains("Service is running"));

        /// <summary>The rows the server received on Save{stream}Data for the login since the test began.</summary>
        List<JObject> Received(string stream, string login)
        {
            var file = Path.Combine(Server.DataDir, $"Save{stream}Data.json");
            JArray all;
            try { all = JArray.Parse(File.ReadAllText(file)); } catch (Exception e) when (e is IOException || e is JsonException) { return new List<JObject>(); }
            return all.Where(b => (string)b["UserLogin"] == login && (DateTime)b["ReceivedUtc"] >= begun).SelectMany(b => b["Rows"]).Cast<JObject>().ToList();
        }

        int LocalRows(string table)
        {
            using (var db = new SQLite.SQLiteConnection(Path.Combine(DataDir, "AppSQLite.db3")))
                return db.ExecuteScalar<int>($"select count(*) from {table}");
        }

        static Dictionary<string, object> Row(params (string, object)[] cells) => cells.ToDictionary(c => c.Item1, c => c.Item2);
        static long Millis(DateTime utc) => new DateTimeOffset(utc).ToUnixTimeMilliseconds();

        [Fact]
        public void Progress_shows_points_overall_and_puzzle_and_announces_a_new_piece_once()
        {
            // Dave's saved progress on the server: a questionnaire (20 points) and a survey (10 points).
            using (var http = new HttpClient())
                Assert.True(http.PostAsync(Server.Url + "/lab2/api/DataSynchronizations/Sync", new StringContent(
                    "{\"UserId\":22,\"PackId\":3,\"AssociatedProgressObject\":{\"UserID\":22,\"SurveysIDsString\":\"[4,2]\"}}", Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
            AHost.UsageAccessGranted = true;
            SignedIn("dave", "Lab 2 - Daily life");
            Consent(false);

            Phone.Tap("Progress");
            See("30pt.");
            See("Well done! You earned a new puzzle piece.");
            Assert.Contains(AHost.PlayedSounds, s => s.Contains("WindupTada.wav"));
            Phone.Tap(Phone.Items.Last(i => i.Kind == "button" && i.Label == "").N.ToString());
            Assert.False(Phone.Shows("Well done! You earned"), Phone.ScreenText);
            var ring = Phone.Page.FindByName<welmeVo.Controls.CircleProgress2>("progress").FindByName<welmeVo.Controls.ShapeView2>("circleProgress");
            Assert.IsType<welmeVo.Droid.CircleShapeRenderer2>(Xamarin.Forms.Platform.Android.Renderers.Get(ring));
            var segments = Shown("choice", "Puzzle").N.ToString();
            Phone.Pick(segments, "Overall");
            See("10%");
            Phone.Pick(segments, "Puzzle");
            Assert.Equal("puzzle1.png", ((FileImageSource)Phone.Page.FindByName<Image>("imgPuzzle").Source).File);

            // The piece was announced: the returning user sees the same progress, with the sound but no message.
            Loaded();
            Kill();
            Open();
            Phone.Tap("Progress");
            See("30pt.");
            Phone.Settle();
            Assert.False(Phone.Shows("Well done! You earned"), Phone.ScreenText);
            Assert.NotEmpty(AHost.PlayedSounds);
            Loaded();
        }

        [Fact]
        public void About_shows_the_study_info_after_its_sync_and_the_boot_markers()
        {
            AHost.UsageAccessGranted = true;
            SignedIn("alice", "Lab 1 - Sleep and mood");
            Consent(false);

            var opened = DateTime.Now.AddSeconds(-1);
            Phone.Tap("About");
            See("Last data update:");
            See($"Version {AHost.VersionName} ({AHost.VersionCode})");
            See("Server: Lab 1 - Sleep and mood");
            See("Pack: Morning pack");
            See("About the study A few short surveys");
            See("I know I can leave the study at any time.");
            var update = Phone.Screen().Single(l => l.Contains("Last data update:"));
            Assert.True(DateTime.Parse(update.Substring(update.IndexOf(':') + 1), new System.Globalization.CultureInfo("en-US")) >= opened, update);

            Phone.Tap("logo.png");
            See("BootOnReceived: NotFound");
            Phone.Answer("accept");
            Phone.Tap("Video tutorial");
            Assert.Equal("VideoPage", Phone.Page.GetType().Name);
            Loaded();
        }

        [Fact]
        public void Session_recording_keeps_its_messages_and_uploads_start_and_stop()
        {
            AHost.UsageAccessGranted = true;
            SignedIn("alice", "Lab 1 - Sleep and mood");
            Consent(false);

            void Expect(string button, string message) { Phone.Tap(button); See(message); Phone.Answer("accept"); }
            Expect("Start session", "Please enter a name.");
            Expect("Stop session", "Session not started yet");
            Phone.Type("Session name", "walk");
            Phone.Tap("Start session");
            See("● walk");
            Expect("Start session", "Session already started.");
            Phone.Tap("Stop session");
            Assert.False(Phone.Shows("● walk"));
            // Denied location consent: a fix is not recorded.
            AHost.FeedLocation(52.1, 4.3);
            Assert.Equal(0, LocalRows("LocationTracking"));

            // The rows go up when the collection service starts again.
            Loaded();
            Kill();
            Open();
            Assert.True(Until(() => Received("UserDeviceSessions", "alice").Count == 2), "session rows never arrived");
            Assert.Equal(new[] { "1 walk", "0 walk" }, Received("UserDeviceSessions", "alice").Select(r => $"{r["Status"]} {r["Name"]}"));
            Assert.True(Until(() => LocalRows("UserDeviceSessions") == 0), "sent rows were kept");
            Loaded();
        }

        [Fact]
        public void Collection_service_records_the_device_and_uploads_every_stream_since_its_last_report()
        {
            AHost.Sensors.Add(SensorType.AmbientTemperature);
            AHost.Content[Android.Provider.CallLog.Calls.ContentUri.ToString()] = new List<Dictionary<string, object>> {
                Row(("number", "+100"), ("name", "Dana"), ("type", 1), ("date", Millis(DateTime.UtcNow.AddHours(-2))), ("duration", 65L)) };
            AHost.Content[Android.Provider.Telephony.Sms.ContentUri.ToString()] = new List<Dictionary<string, object>> {
                Row(("address", "+200"), ("type", 2), ("date", Millis(DateTime.UtcNow.AddHours(-1)))) };
            AHost.UsageStats.Add(new Android.App.Usage.UsageStats { PackageName = "org.example.maps", FirstTimeStamp = Millis(DateTime.UtcNow.AddHours(-3)),
                LastTimeStamp = Millis(DateTime.UtcNow.AddMinutes(-5)), TotalTimeInForeground = 120000 });
            SignedIn("bob", "Lab 1 - Sleep and mood");
            // The usage-access settings open until the user gives the app usage access.
            Assert.True(Phone.WaitFor("USAGE_ACCESS_SETTINGS"), Phone.ScreenText);
            AHost.UsageAccessGranted = true;
            Phone.Back();
            Consent(true);
            Assert.True(Until(() => ServiceRunning), "no foreground service");

            // The phone's data is sent once the service runs.
            Assert.True(Until(() => Received("AppUsages", "bob").Count == 1 && Received("Smses", "bob").Count == 1 && Received("Calls", "bob").Count == 1), "phone data never arrived");
            Assert.Equal("Dana", (string)Received("Calls", "bob")[0]["Contact"]);

            CrossSettings.Current.AddOrUpdateValue("steps_count_for_today", JsonConvert.SerializeObject(new { Steps = 41, DateUtc = DateTime.UtcNow.AddDays(-1) }));
            Phone.Sensor(SensorType.Accelerometer, 1, 2, 3);
            Phone.Sensor(SensorType.Accelerometer, 4, 5, 6);
            Phone.Sensor(SensorType.AmbientTemperature, 21.5f);
            // The step counter gives the steps since boot: its first reading starts the day from 0, a batch of 3 adds 3.
            Phone.Sensor(SensorType.StepCounter, 100);
            Phone.Sensor(SensorType.StepCounter, 101);
            Phone.Sensor(SensorType.StepCounter, 104);
            AHost.FeedLocation(52.1, 4.3);
            AHost.FeedActivity(Android.Gms.Location.DetectedActivity.Walking, 80);
            AHost.SendBroadcast(new Android.Content.Intent("android.intent.action.SCREEN_OFF"));
            AHost.SendBroadcast(new Android.Content.Intent("android.intent.action.SCREEN_ON"));
            Assert.True(Until(() => LocalRows("Activity") == 1), "no activity row");
            AHost.Content[Android.Provider.CallLog.Calls.ContentUri.ToString()].Add(
                Row(("number", "+300"), ("name", "Eli"), ("type", 2), ("date", Millis(DateTime.UtcNow)), ("duration", 5L)));

            Kill();
            Open();
            Assert.True(Until(() => Received("DisplayStatus", "bob").Count == 2 && Received("Activity", "bob").Count == 1 && Received("Steps", "bob").Count == 3
                && Received("Accelometers", "bob").Count == 1 && Received("Temps", "bob").Count == 1 && Received("LocationTracking", "bob").Count == 1
                && Received("Calls", "bob").Count == 2, 40), "rows never arrived");
            Assert.Equal(new[] { 0, 1, 4 }, Received("Steps", "bob").Select(r => (int)r["Steps"]));
            Assert.Equal(1.0, (double)Received("Accelometers", "bob")[0]["X"]);
            Assert.Equal("Walking", (string)Received("Activity", "bob")[0]["Activity"]);
            Assert.Equal(new[] { false, true }, Received("DisplayStatus", "bob").Select(r => (bool)r["IsDisplayOn"]));
            Assert.Equal(52.1, (double)Received("LocationTracking", "bob")[0]["Latitude"], 3);
            Assert.Equal("Eli", (string)Received("Calls", "bob")[1]["Contact"]);
            Assert.Single(Received("Smses", "bob"));
            Assert.True(Until(() => LocalRows("Accelometers") + LocalRows("Steps") + LocalRows("DisplayStatus") + LocalRows("Activity") == 0), "sent rows were kept");
            Loaded();
        }

        [Fact]
        public void A_stopped_upload_timer_ticks_again_once_started_again()
        {
            var timer = new welmeVo.Utils.MyTimer { IntervalMilSecond = 50 };
            int ticks = 0;
            timer.Tick += (s, e) => ticks++;
            timer.Start();
            timer.Stop();
            timer.Start();
            Assert.True(Until(() => ticks > 0, 5), "the timer never ticked again");
            timer.Stop();
        }

        [Fact]
        public void A_synchronizer_that_keeps_its_rows_sends_them_once_a_pass()
        {
            // A row of a table the service does not send (no temperature sensor), kept after each upload.
            AHost.UsageAccessGranted = true;
            SignedIn("alice", "Lab 1 - Sleep and mood");
            Consent(false);
            Loaded();
            var db = welmeVo.ViewModel.VMLocator.SurveyViewModel.LocalDataManager.LocalDb;
            db.Connection.GetConnection().Insert(new welmeVo.Utils.LocalDatabase.DbTemperatureModel { DateUtc = DateTime.UtcNow, Value = 19.5f });
            var sync = new welmeVo.Utils.TableSyncronizer<welmeVo.Utils.LocalDatabase.DbTemperatureModel, welmeVo.Models.JsonModels.TemperatureModel>(db, preserveLocalData: true);
            sync.Start();
            AHost.RunFor(TimeSpan.FromSeconds(25));
            sync.Stop();
            Assert.Single(Received("Temps", "alice"));
            Assert.Equal(1, LocalRows("Temps"));
        }

        [Fact]
        public void Shutdown_and_boot_are_recorded_and_restart_the_service_and_reminders()
        {
            AHost.UsageAccessGranted = true;
            SignedIn("bob", "Lab 1 - Sleep and mood");
            Consent(false);
            Assert.True(Until(() => ServiceRunning), "no foreground service");
            var alarms = AHost.Alarms.Select(a => a.TriggerAtUtc).OrderBy(t => t).ToList();

            AHost.Shutdown();
            Kill();
            Assert.Empty(AHost.Alarms);
            AHost.Boot();
            Assert.True(ServiceRunning);
            Assert.Equal(alarms, AHost.Alarms.Select(a => a.TriggerAtUtc).OrderBy(t => t));
            Assert.Equal(new[] { "Shutdown", "Boot" }, JArray.Parse(CrossSettings.Current.GetValueOrDefault("BootDetails", "")).Select(d => (string)d["Action"]));

            Open();
            Phone.Tap("About");
            Phone.Tap("logo.png");
            See("BootOnNotificationsCompleted:");
            Assert.DoesNotContain("NotFound", Shown("alert", "Debug").Text);
            Loaded();
        }

        [Fact]
        public void Uploads_stop_when_the_server_no_longer_knows_the_login()
        {
            AHost.UsageAccessGranted = true;
            SignedIn("bob", "Lab 1 - Sleep and mood");
            Consent(false);
            Assert.True(Until(() => ServiceRunning), "no foreground service");
            Phone.Sensor(SensorType.Light, 300);
            Assert.Equal(1, LocalRows("Lights"));

            // The study removed the login.
            var user = JObject.Parse(CrossSettings.Current.GetValueOrDefault("UserData", ""));
            user["Login"] = "gone";
            CrossSettings.Current.AddOrUpdateValue("UserData", user.ToString());
            Kill();
            Open();
            Assert.True(Until(() => !CrossSettings.Current.GetValueOrDefault("UserExist", true)), "the login was never refused");
            Assert.Equal(1, LocalRows("Lights"));
            Assert.Empty(Received("Lights", "bob"));
            Loaded();
        }
    }
}
