using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MediaManager;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using welmeVo.Pages;
using welmeVo.ViewModel;
using Xunit;
using AHost = Android.Host;

namespace welmeVo.Tests
{
    /// <summary>Jobs "Terms", "Tutorial", "Practice survey", "Main page" and "Language" (issue 7.2-7.6): a new user's first run and the starts after it.</summary>
    public class OnboardingTests : AppTest
    {
        public OnboardingTests(ServerFixture server) : base(server) { }

        /// <summary>Starts the app and signs in with the first pack of lab 1 (in Spanish if asked), up to the terms.</summary>
        void SignIn(string login, bool spanish = false)
        {
            // Every sign-in starts a new process, so these pickers always begin at their defaults.
            Start();
            See("Lab 1 - Sleep and mood");
            // The language is picked first so the fields below already carry their Spanish labels.
            if (spanish) Phone.Pick("Language", "Spanish");
            Phone.Pick(spanish ? "Grupo" : "Group", "Lab 1 - Sleep and mood");
            // "0" is the pack's position in the picker, so this picks the first pack.
            Phone.Pick(spanish ? "Paquete" : "Packs", "0");
            Phone.Type(spanish ? "Usuario" : "Login", login);
            // The test users' passwords are their login followed by "123", for example "bob123".
            Phone.Type(spanish ? "Contraseña" : "Password", login + "123");
            Phone.Tap(spanish ? "Registrarse" : "SIGN IN");
            See(spanish ? "Acepto" : "Agree");
        }

        /// <summary>The main page opens the usage-access settings (back returns) and asks for the location consent once (denied).</summary>
        void Home(string shows, bool spanish = false)
        {
            // The main page opens the usage-access settings first; Back is what returns to the
            // app.
            See("USAGE_ACCESS_SETTINGS");
            Phone.Back();
            // The location popup comes only at its first ask, so this is a short wait that may
            // find nothing; See would fail when the popup does not come.
            if (Phone.WaitFor("LocationTrackingPopup", 3)) Phone.Tap(spanish ? "Denegar" : "Deny");
            See(shows);
        }

        /// <summary>The tick rows of the terms (buttons without text), by their number on the screen.</summary>
        string[] TermRows() { Phone.Screen(); return Phone.Items.Where(i => i.Kind == "button" && i.Label == "").Select(i => i.N.ToString()).ToArray(); }

        /// <summary>Signs in, allows the permissions, ticks every term and agrees; bob then sees the slides, which it runs through to the practice survey.</summary>
        void ToPracticeSurvey(bool spanish = false)
        {
            SignIn("bob", spanish);
            See("[allow]");
            Phone.Answer("allow");
            foreach (var row in TermRows()) Phone.Tap(row);
            Phone.Tap(spanish ? "Acepto" : "Agree");
            See("slide 1/6");
            // Five swipes go from slide 1 to slide 6; tapping that slide's image, whose file
            // differs by language, ends the tutorial.
            for (int i = 0; i < 5; i++) Phone.Swipe("left");
            Phone.Tap(spanish ? "screen06es.png" : "screen06.png");
            See("This is a practice question");
        }

        /// <summary>The pages of the app's navigation stack, bottom first.</summary>
        static Type[] Stack() => Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Select(p => p.GetType()).ToArray();

        /// <summary>
        /// Counted before and after a restart, so the two counts show whether the restart uploaded
        /// anything.
        /// </summary>
        int BobsSurveys() => Received("UserSurveys").Count(s => (int)s["UserID"] == 12);

        /// <summary>
        /// A kind the server never received has no file, so it counts as empty rather than failing.
        /// </summary>
        JArray Received(string kind) { var f = Path.Combine(Server.DataDir, kind + ".json"); return File.Exists(f) ? JArray.Parse(File.ReadAllText(f)) : new JArray(); }

        [Fact]
        public void Terms_need_every_tick_cancel_goes_back_and_permissions_are_asked_once()
        {
            SignIn("bob");
            See("[allow]");
            // The first permission dialog shown, whatever its text.
            var asked = Shown("permission", "");
            Assert.NotNull(asked);
            Assert.Contains("POST_NOTIFICATIONS", asked.Text);
            Phone.Answer("allow");
            Assert.Contains(Android.Manifest.Permission.PostNotifications, AHost.Granted);

            var rows = TermRows();
            Assert.Equal(3, rows.Length);
            // Agree stays disabled until the last of the three rows is ticked.
            foreach (var row in rows) { Assert.Contains("(disabled)", Shown("button", "Agree").Text); Phone.Tap(row); }
            Assert.DoesNotContain("(disabled)", Shown("button", "Agree").Text);
            // Unticking any row disables Agree again.
            Phone.Tap(rows[1]);
            Assert.Contains("(disabled)", Shown("button", "Agree").Text);

            Phone.Tap("Cancel");
            See("SIGN IN");
            // Cancel leaves no user stored.
            Assert.Equal("", CrossSettings.Current.GetValueOrDefault("UserData", ""));
            Phone.Type("Login", "bob");
            Phone.Type("Password", "bob123");
            Phone.Tap("SIGN IN");
            See("Agree");
            // After signing in again, two seconds pass with no permission dialog, because the
            // permissions were granted the first time.
            AHost.RunFor(TimeSpan.FromSeconds(2));
            Assert.Null(Shown("permission", ""));
        }

        /// <summary>alice signs in and agrees; the screen is read often while the tutorial video loads.</summary>
        void AgreeAsAlice()
        {
            SignIn("alice");
            See("[allow]");
            Phone.Answer("allow");
            foreach (var row in TermRows()) Phone.Tap(row);
            // A short settle limit means the screen is read often enough to catch passing texts
            // such as "Loading...". Callers put 20 seconds back in their finally.
            Phone.SettleLimit = TimeSpan.FromMilliseconds(200);
            Phone.Tap("Agree");
            See("Loading...");
        }

        [Fact]
        public void Tutorial_video_shows_its_loading_texts_and_closing_it_leads_to_the_slides()
        {
            // StepDelay is static and shared by every test, so the old value is kept and restored
            // in finally.
            var step = MediaManagerImplementation.StepDelay;
            // One second for each player step keeps each loading text on screen long enough to be
            // seen.
            MediaManagerImplementation.StepDelay = TimeSpan.FromSeconds(1);
            try
            {
                AgreeAsAlice();
                See("Buffering...");
                See("tutorial.mp4 Playing");
                // The long settle limit comes back so that the tap waits for the slides.
                Phone.SettleLimit = TimeSpan.FromSeconds(20);
                Phone.Tap("cross.svg");
                See("slide 1/6");
                Assert.Equal("screen01.png", Shown("image", "screen").Label);
                Assert.DoesNotContain(typeof(welmeVo.Pages.TutorialPages.VideoPage), Stack());
                Assert.Contains("alice", CrossSettings.Current.GetValueOrDefault("UserData", ""));
            }
            finally { MediaManagerImplementation.StepDelay = step; Phone.SettleLimit = TimeSpan.FromSeconds(20); }
        }

        [Fact]
        public void Tutorial_video_closed_while_it_loads_leaves_no_busy_flag_and_no_hold_on_the_next_video()
        {
            var step = MediaManagerImplementation.StepDelay;
            // Five seconds for each step means the cross is tapped while the video is still
            // loading.
            MediaManagerImplementation.StepDelay = TimeSpan.FromSeconds(5);
            try
            {
                AgreeAsAlice();
                Phone.Tap("cross.svg");
                Assert.NotEqual(MediaManager.Player.MediaPlayerState.Playing, CrossMediaManager.Current.State);
                Phone.SettleLimit = TimeSpan.FromSeconds(20);
                See("slide 1/6");
                // Closing the video mid-load must not leave the sign-in view model busy.
                Assert.False(VMLocator.LoginVM.IsBusy);
                for (int i = 0; i < 5; i++) Phone.Swipe("left");
                Phone.Tap("screen06.png");
                See("This is a practice question");
                Phone.Tap("backImg.png");
                Home("Questionnaires");

                // The video tutorial from About plays to its end and closes by itself.
                Phone.Tap("About");
                Phone.Tap("Video tutorial");
                // Forty seconds lets the video play to its end and close itself without a tap.
                See("Last data update:", 40);
                Assert.DoesNotContain(typeof(welmeVo.Pages.TutorialPages.VideoPage), Stack());
            }
            finally { MediaManagerImplementation.StepDelay = step; Phone.SettleLimit = TimeSpan.FromSeconds(20); }
        }

        [Fact]
        public void Practice_survey_comes_after_the_slides_over_the_main_page_and_keeps_no_answers()
        {
            ToPracticeSurvey();
            // The practice survey is pushed over the main page, not in place of it.
            Assert.Equal(new[] { typeof(MainPage), typeof(SurveySessionPage) }, Stack());
            Assert.Equal(1, CrossSettings.Current.GetValueOrDefault("firstSurveyId", 0));

            Phone.Tap("Sunny");
            Phone.Tap("forwardImg.png");
            See("Practice slider");
            Phone.Back();
            // Back inside a survey returns to the previous question instead of leaving the survey.
            Assert.True(Phone.Shows("This is a practice question"), Phone.ScreenText);
            Phone.Tap("forwardImg.png");
            // The slider has no label, so it is found by its number on the screen.
            Phone.Slide(Shown("slider", "").N.ToString(), 5);
            Phone.Tap("forwardImg.png");
            Phone.Type(Shown("entry", "").N.ToString(), "hello");
            Phone.Tap("forwardImg.png");
            Home("Questionnaires");

            var data = VMLocator.SurveyViewModel.LocalDataManager;
            var kept = data.USurRep.GetUsSurveyRequestModels();
            // The read completes only while the phone runs, so Result is taken after RunUntil.
            Assert.True(AHost.RunUntil(() => kept.IsCompleted, TimeSpan.FromSeconds(10)));
            Assert.Empty(kept.Result);
            Assert.Empty(data.UserProgresses);
        }

        [Fact]
        public void Main_page_loads_the_study_starts_the_phone_services_and_opens_again_at_every_start()
        {
            int bobsSurveys = BobsSurveys();
            ToPracticeSurvey();
            Phone.Back(); // leaves the practice survey at its first question
            Home("Questionnaires");
            // All four first-load flags must be set.
            Assert.True(new[] { "hasProgressLoaded", "hasSurveysLoaded", "hasSetupDataLoaded", "hasAnnounceLoaded" }.All(k => CrossSettings.Current.GetValueOrDefault(k, false)));
            Assert.NotEmpty(VMLocator.SurveyViewModel.LocalDataManager.Notifications);
            var names = VMLocator.SurveyViewModel.Surveys.Select(s => s.Name).ToList();
            Assert.Contains("Daily check-in", names);
            Assert.DoesNotContain("Practice survey", names);
            // Waits until the background service runs and the server holds an installation with
            // this phone's push token.
            Assert.True(AHost.RunUntil(() => AHost.Services.Keys.Any(t => t.Name == "BackgroundDataCollectionService") && Received("Installations").Any(i => (string)i["PushChannel"] == AHost.PushToken), TimeSpan.FromSeconds(20)));

            AndroidHost.Phone.EndProcess();
            Start();
            // A new process with a stored user opens straight on the main page, with nothing over
            // it.
            Assert.Equal(new[] { typeof(MainPage) }, Stack());
            Home("Questionnaires");
            // The start's sync uploaded nothing of the practice survey.
            Assert.Equal(bobsSurveys, BobsSurveys());
            // Each tile opens its page, and Back returns to the main page.
            foreach (var (tile, title) in new[] { ("Surveys", "Daily check-in"), ("Questionnaires", "Weekly questionnaire 1"), ("Progress", "Points collected"), ("Announcements", "Welcome to the study"), ("About", "Last data update") })
            {
                Phone.Tap(tile);
                See(title);
                Phone.Back();
                See("Questionnaires");
            }
        }

        [Fact]
        public void Spanish_is_kept_with_the_user_and_set_again_at_the_next_start()
        {
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                ToPracticeSurvey(spanish: true);
                Phone.Back();
                Home("Encuestas", spanish: true);
                // A new process starts with the phone's own language (English here).
                AndroidHost.Phone.EndProcess();
                // Spanish after this start can come only from the stored user.
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                Start();
                Home("Cuestionarios", spanish: true);
                Assert.True(Phone.Shows("Acerca de"));
            }
            finally { CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture; }
        }
    }
}
