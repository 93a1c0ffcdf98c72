using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using AHost = Android.Host;

namespace welmeVo.Tests
{
    /// <summary>A server of their own for these tests, so the study's reminders and announcements count from the class's
    /// start; and a phone signed in (carol, lab 2, Standard pack) after its first load, copied for each test.</summary>
    public sealed class StudyFromNow : IDisposable
    {
        /// <summary>
        /// This server is separate from the shared one, so its clock starts with this class.
        /// </summary>
        public readonly ServerFixture Server = new ServerFixture();
        public string SignedInPhone, MadeIn;
        /// <summary>The unread announcements the main page showed after the first load.</summary>
        public int FirstLoadUnread = -1;
        /// <summary>
        /// A failure to delete the copied folder does not fail the class.
        /// </summary>
        public void Dispose() { Server.Dispose(); try { if (SignedInPhone != null) Directory.Delete(SignedInPhone, true); } catch (IOException) { } }
    }

    /// <summary>Issue 9: reminders, a survey opened from a reminder, announcements, push.</summary>
    public class RemindersAndAnnouncementsTests : AppTest, IClassFixture<StudyFromNow>
    {
        readonly StudyFromNow study;

        public RemindersAndAnnouncementsTests(ServerFixture server, StudyFromNow study) : base(server)
        {
            this.study = study;
            // Set in every constructor, before any Start, so the app reads its config from this
            // class's server.
            Environment.SetEnvironmentVariable("WELMEVO_APPCONFIG_ENDPOINT", study.Server.Url);
        }

        /// <summary>Copies a phone's data folder; the paths of its files that the settings hold (e.g. downloaded videos) follow.</summary>
        static void Copy(string from, string to, string madeIn = null)
        {
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var dest = Path.Combine(to, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                // JSON files have the old folder path replaced with the new one, so the stored
                // file paths point into the copy. Other files are copied as they are.
                if (madeIn != null && f.EndsWith(".json")) File.WriteAllText(dest, File.ReadAllText(f).Replace(madeIn, to));
                else File.Copy(f, dest, true);
            }
        }

        /// <summary>
        /// Ticking a term can raise further dialogs, so this answers until none is left.
        /// </summary>
        void AllowDialogs() { while (Shown("permission", "") != null) Phone.Answer("allow"); }

        /// <summary>Carol's phone after sign-in, terms and the first load, started (usage access given, location denied once).</summary>
        void StartSignedIn(IDictionary<string, string> extras = null)
        {
            // Only the first test of the class builds the phone; every other test copies the saved
            // folder.
            if (study.SignedInPhone == null)
            {
                AHost.UsageAccessGranted = true;
                SignInToTerms("Lab 2 - Daily life", "carol");
                See("[allow]");
                AllowDialogs();
                while (Shown("image", "uncheckedState") is AndroidHost.Phone.Item box) { Phone.Tap(box.N.ToString()); AllowDialogs(); }
                Phone.Tap("Agree");
                AllowDialogs();
                // A new start after agreeing makes the first load happen there, with the location
                // popup denied.
                AndroidHost.Phone.EndProcess(newDevice: true);
                AHost.UsageAccessGranted = true;
                Start();
                See("Deny");
                Phone.Tap("Deny");
                See("About");
                // Kept for the announcements test, which checks what the first load showed.
                study.FirstLoadUnread = Unread();
                AndroidHost.Phone.EndProcess(newDevice: true);
                // The saved copy keeps the paths of MadeIn; they are rewritten only when the copy
                // is restored.
                Copy(study.MadeIn = DataDir, study.SignedInPhone = DataDir + "-carol");
            }
            // Every test, the first included, starts from the saved copy, with paths rewritten to
            // this test's DataDir.
            Copy(study.SignedInPhone, DataDir, study.MadeIn);
            AHost.UsageAccessGranted = true;
            Start(extras);
        }

        /// <summary>The rows the server stand-in keeps of that kind, once one matches (the phone runs meanwhile).</summary>
        JObject Received(string kind, Func<JObject, bool> match)
        {
            JObject row = null;
            var file = Path.Combine(study.Server.DataDir, kind + ".json");
            // The file may be missing or half written while the server writes it, so any parse
            // error counts as no match and the next poll tries again.
            JObject Find() { try { return JArray.Parse(File.ReadAllText(file)).OfType<JObject>().FirstOrDefault(match); } catch (Exception) { return null; } }
            AHost.RunUntil(() => (row = Find()) != null, TimeSpan.FromSeconds(20));
            // RunUntil's result is not checked; this assert gives the message instead.
            Assert.True(row != null, $"The server received no matching {kind}");
            return row;
        }

        /// <summary>The unread count beside the Announcements button (0 when it is not shown).</summary>
        int Unread()
        {
            var lines = Phone.Screen();
            var i = lines.FindIndex(l => l.EndsWith("[button] Announcements"));
            // The count is the last word of the line after the button, for example "  3" gives 3.
            // A next line holding "[" is another item, so the count is 0.
            return i >= 0 && i + 1 < lines.Count && int.TryParse(lines[i + 1].Trim().Split(' ').Last(), out var n) && !lines[i + 1].Contains("[") ? n : 0;
        }

        Android.App.Notification Note(string title) => Phone.Notifications.Select(n => n.Value).FirstOrDefault(n => n.Title == title);

        [Fact]
        public void A_reminder_fires_on_its_channel_its_tap_in_the_background_opens_the_survey_and_the_answers_go_with_the_reminder()
        {
            StartSignedIn();
            See("About");
            // The phone's clock runs on until the "Video diary" reminder has fired.
            Phone.Wait(TimeSpan.FromMinutes(241));
            var note = Note("Video diary");
            Assert.NotNull(note);
            Assert.Equal("welmevo_ns_channel_03", note.ChannelId);
            var tap = note.ContentIntent.Intent;
            // Parsed in en-US, as the saved value is parsed below, so both dates are compared in
            // the same format.
            var fired = DateTime.Parse(tap.GetStringExtra("notificationDate"), new CultureInfo("en-US"));

            // The app is paused first, so the tap arrives while it is in the background.
            Phone.Pause();
            Phone.TapNotification("Video diary");
            See("Watch this short clip");
            // Gives the clip time to play before the recording step.
            Phone.Wait(TimeSpan.FromSeconds(10));
            See("Record a short selfie");
            Phone.Tap("Record");
            Phone.Tap("Stop");
            Phone.Tap("forwardImg.png");
            See("Did the clip make you feel calm?");
            Phone.Tap("Yes");
            Phone.Tap("forwardImg.png");
            See("About");

            var saved = Received("UserSurveys", r => (string)r["NotificationName"] == "Video diary");
            Assert.Equal(3, (int)saved["SurveyID"]);
            Assert.True((bool)saved["IsInitiatedByNotification"]);
            Assert.Equal(fired, DateTime.Parse((string)saved["NotificationReceivedUtcTimeString"], new CultureInfo("en-US")));

            // Handled now: the same reminder tapped again only tells that the survey expired.
            Phone.Launch(new Dictionary<string, string> { ["notificationIdentifier"] = tap.GetStringExtra("notificationIdentifier"), ["notificationDate"] = tap.GetStringExtra("notificationDate") });
            See("Survey expired");
            Assert.DoesNotContain("Watch this short clip", Phone.ScreenText);
        }

        [Fact]
        public void A_reminder_tapped_with_the_app_closed_opens_its_survey_over_the_main_page()
        {
            StartSignedIn();
            See("About");
            Phone.Wait(TimeSpan.FromMinutes(21));
            Assert.NotNull(Note("Check-in"));
            // The app is closed before the tap, so the survey opens from a cold start.
            AndroidHost.Phone.EndProcess();

            Phone.TapNotification("Check-in");
            See("How are you feeling right now?");
            Phone.Tap("backImg.png");
            See("About");
        }

        [Fact]
        public void A_reminder_that_is_not_on_the_phone_opens_the_main_page_with_the_expired_popup_once_and_is_logged()
        {
            var log = new StringWriter();
            var stderr = Console.Error;
            // Synchronized, so log writes from any thread are safe; the old writer comes back in
            // finally, before the restart.
            Console.SetError(TextWriter.Synchronized(log));
            try
            {
                // An identifier that no reminder on the phone has.
                StartSignedIn(new Dictionary<string, string> { ["notificationIdentifier"] = "r9-000000000000", ["notificationDate"] = "12/13/2026 10:00:00" });
                See("Survey expired");
                Assert.Contains("Notification not found", log.ToString());
            }
            finally { Console.SetError(stderr); }

            AndroidHost.Phone.EndProcess();
            // A start without those extras must not show the popup again.
            Start();
            See("About");
            Assert.False(Phone.Shows("Survey expired"));
        }

        [Fact]
        public void Reload_notifications_reschedules_the_stored_reminders_or_fetches_them_and_needs_the_internet_for_that()
        {
            StartSignedIn();
            Phone.Tap("About");
            See("Reload notifications");
            // Cleared so that only alarms set by the reload count.
            AHost.Alarms.Clear();
            Phone.Tap("Reload notifications");
            Assert.NotNull(Shown("alert", "Notifications Reloaded"));
            Phone.Answer("accept");
            Assert.NotEmpty(AHost.Alarms);

            // None stored: the server is asked, which needs the internet.
            Xamarin.Essentials.Preferences.Set("Notifications", null);
            AHost.Alarms.Clear();
            Phone.Execute("offline");
            Phone.Tap("Reload notifications");
            Assert.NotNull(Shown("alert", "An internet connection is required to check for notifications"));
            Phone.Answer("accept");
            Assert.Empty(AHost.Alarms);
            Phone.Execute("online");
            Phone.Tap("Reload notifications");
            Assert.NotNull(Shown("alert", "Notifications Reloaded"));
            Assert.NotEmpty(AHost.Alarms);
        }

        [Fact]
        public void New_announcements_count_as_unread_until_read_a_removed_one_disappears_and_links_open_outside()
        {
            StartSignedIn();
            See("About");
            // The first load found no unread announcements.
            Assert.Equal(0, study.FirstLoadUnread);

            // Fifteen minutes of the study later: "New survey available" came, "Temporary notice" was withdrawn.
            using (var http = new HttpClient()) http.PostAsync(study.Server.Url + "/clock?minutes=15", null).Result.EnsureSuccessStatusCode();
            AndroidHost.Phone.EndProcess();
            Start();
            Assert.True(AHost.RunUntil(() => Unread() == 1, TimeSpan.FromSeconds(20)), Phone.ScreenText);

            Phone.Tap("Announcements");
            See("New survey available");
            Assert.False(Phone.Shows("Temporary notice"));
            Phone.Tap("New survey available");
            See("An extra check-in has been added.");
            Phone.Tap("backImg.png");
            Phone.Tap("Weekly questionnaire");
            var web = (Xamarin.Forms.WebView)Shown("web", "the study page").Element;
            ((Xamarin.Forms.IWebViewController)web).SendNavigating(new Xamarin.Forms.WebNavigatingEventArgs(Xamarin.Forms.WebNavigationEvent.NewPage, null, "http://localhost/"));
            Assert.Contains(new Uri("http://localhost/"), AndroidHost.Phone.Opened);
            Phone.Tap("backImg.png");
            Phone.Tap("backImg.png");
            See("About");
            // Opening the announcement marks it read.
            Assert.Equal(0, Unread());
        }

        [Fact]
        public void The_device_registers_for_push_and_an_announcement_push_opens_it_in_the_background_and_from_closed()
        {
            // Only installations received after this point count, since earlier tests on this
            // server registered the same token.
            var since = DateTime.UtcNow;
            StartSignedIn();
            var device = Received("Installations", r => (string)r["PushChannel"] == AHost.PushToken && (DateTime)r["ReceivedUtc"] > since);
            Assert.Equal("fcm", (string)device["Platform"]);

            Phone.Pause();
            AHost.Push(new Dictionary<string, string> { ["action"] = "announcement", ["id"] = "2" }, "A new announcement");
            var note = Phone.Notifications.First(n => n.Value.Text == "A new announcement").Value;
            Assert.Equal("welmevo_ns_channel_03", note.ChannelId);
            Phone.TapNotification("A new announcement");
            See("A new weekly questionnaire unlocks");

            // This push has no text of its own, so its notification is tapped by the title
            // "welmeVo:".
            Phone.Push(new Dictionary<string, string> { ["action"] = "announcement", ["id"] = "1" });
            AndroidHost.Phone.EndProcess();
            Phone.TapNotification("welmeVo:");
            See("Thank you for taking part!");
            Phone.Tap("backImg.png");
            See("About");

            // An id that is not a number names no announcement: the page opens and closes, and the app goes on.
            Phone.Pause();
            AHost.Push(new Dictionary<string, string> { ["action"] = "announcement", ["id"] = "news" }, "More news");
            Phone.TapNotification("More news");
            Phone.Tap("backImg.png");
            See("About");
            // An announcement id that is not a number must log no error.
            Assert.Empty(Phone.Errors);

            // A new token is registered at the next start.
            AHost.NewPushToken("fcm-renewed");
            AndroidHost.Phone.EndProcess();
            Start();
            Received("Installations", r => (string)r["PushChannel"] == "fcm-renewed");
        }
    }
}
