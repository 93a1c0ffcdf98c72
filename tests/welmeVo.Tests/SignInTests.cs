using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using Xunit;

namespace welmeVo.Tests
{
    /// <summary>Job "Sign in" (issue 7.1): the sign-in screen with the groups of every lab server, and the sign-in itself.</summary>
    public class SignInTests : AppTest
    {
        public SignInTests(ServerFixture server) : base(server) { }

        [Fact]
        public void New_user_starts_on_sign_in_with_the_groups_of_both_labs()
        {
            Start();
            See("Lab 2 - Daily life");

            var group = Shown("picker", "Group");
            Assert.NotNull(group);
            // Sorted, so the order in which the lab servers answer does not matter.
            Assert.Equal(new[] { "Lab 1 - Sleep and mood", "Lab 2 - Daily life" }, group.Options.OrderBy(o => o));
            Assert.NotNull(Shown("button", "SIGN IN"));
        }

        [Fact]
        public void Wrong_password_signs_nobody_in_and_the_right_one_leads_to_the_terms()
        {
            Start();
            See("Lab 1 - Sleep and mood");
            Phone.Pick("Group", "Lab 1 - Sleep and mood");
            var pack = Shown("picker", "Packs");
            Assert.NotNull(pack);
            Phone.Pick(pack.N.ToString(), "0");
            Phone.Type("Login", "alice");
            Phone.Type("Password", "wrong");
            Phone.Tap("SIGN IN");
            while (Shown("alert", "") != null) Phone.Answer("cancel");

            Assert.Null(Shown("button", "Agree"));
            Assert.NotNull(Shown("button", "SIGN IN"));
            Assert.Equal("", CrossSettings.Current.GetValueOrDefault("UserData", ""));

            Phone.Type("Password", "alice123");
            Phone.Tap("SIGN IN");
            See("Agree");
            // Agree is disabled until every term is ticked.
            Assert.Contains("(disabled)", Shown("button", "Agree").Text);
            // The user is kept only once the terms are agreed.
            Assert.Equal("", CrossSettings.Current.GetValueOrDefault("UserData", ""));
        }

        [Fact]
        public void Terms_from_a_server_answering_an_error_with_no_body_leave_the_user_on_sign_in()
        {
            Start();
            See("Lab 1 - Sleep and mood");
            // A lab address the server has no API at: it answers 404 with an empty body.
            welmeVo.Constants.ApiUrl = Server.Url + "/moved/";
            bool shown = false;
            // The callback records whether the terms would have been shown.
            var terms = welmeVo.ViewModel.VMLocator.LoginVM.GetTerms(() => { shown = true; return System.Threading.Tasks.Task.CompletedTask; });
            Assert.True(Android.Host.RunUntil(() => terms.IsCompleted, System.TimeSpan.FromSeconds(10)));
            // A 404 with no body must not make GetTerms throw.
            Assert.False(terms.IsFaulted, terms.Exception?.ToString());
            Assert.False(shown);
            Assert.NotNull(Shown("button", "SIGN IN"));
        }

        [Fact]
        public void Each_missing_entry_gets_its_alert_and_Spanish_relabels_the_fields()
        {
            var logins = Path.Combine(Server.DataDir, "Logins.json");
            // Counts the logins the server received; no alert case below may post one.
            int Posted() => File.Exists(logins) ? JArray.Parse(File.ReadAllText(logins)).Count : 0;
            int before = Posted();
            Start();
            See("Lab 2 - Daily life");
            void Alert(string text)
            {
                Phone.Tap("SIGN IN");
                Assert.NotNull(Shown("alert", text));
                Phone.Answer("cancel");
            }
            Alert("Please select group.");

            Phone.Pick("Language", "Spanish");
            foreach (var label in new[] { "Grupo", "Usuario", "Contraseña", "Registrarse" }) Assert.True(Phone.Shows(label), label);
            Phone.Pick("Language", "English");
            foreach (var label in new[] { "Group", "Login", "Password", "SIGN IN" }) Assert.True(Phone.Shows(label), label);

            Phone.Pick("Group", "Lab 2 - Daily life");
            // Picking a group points ApiUrl at that lab's API.
            Assert.EndsWith("/lab2/api/", welmeVo.Constants.ApiUrl);
            Assert.Equal(new[] { "Standard pack", "Intensive pack" }, Shown("picker", "Packs").Options);
            Alert("Please select pack.");
            Phone.Pick("Packs", "1");
            Alert("Login or Password cannot be empty");
            Phone.Type("Login", "carol");
            // A login without a password still fails; both are needed.
            Alert("Login or Password cannot be empty");
            Assert.Equal(before, Posted());
        }

        [Fact]
        public void On_a_Spanish_phone_keeping_English_signs_in_in_English()
        {
            var culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("es-ES");
            try
            {
                SignInToTerms("Lab 1 - Sleep and mood", "bob");
                Assert.NotNull(Shown("button", "Agree"));
                // A Spanish phone culture does not change the language, which stays English unless
                // it is picked.
                Assert.Equal(welmeVo.Models.Enums.LangEnum.En, welmeVo.ViewModel.VMLocator.LoginVM.CurrentUser.SelectedLanguage);
            }
            finally { CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture; }
        }

        [Fact]
        public void In_summer_time_the_sign_in_sends_the_phones_offset_of_the_day()
        {
            // The phone is in a zone whose daylight saving time is in effect now (in one hemisphere or the other).
            var zone = new[] { "Europe/Madrid", "Australia/Sydney" }.Select(TimeZoneInfo.FindSystemTimeZoneById).First(z => z.IsDaylightSavingTime(DateTime.UtcNow));
            var tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", zone.Id);
            // Clears the cache so that the local zone is read again from TZ.
            TimeZoneInfo.ClearCachedData();
            try
            {
                SignInToTerms("Lab 2 - Daily life", "carol");
                var login = JArray.Parse(File.ReadAllText(Path.Combine(Server.DataDir, "Logins.json"))).Last(l => (string)l["Login"] == "carol");
                // The offset is sent as TimeSpan text, for example "02:00:00" for Madrid in summer
                // or "11:00:00" for Sydney.
                Assert.Equal(zone.GetUtcOffset(DateTime.UtcNow).ToString(), (string)login["TimeZoneUtcOffsetString"]);
            }
            finally { Environment.SetEnvironmentVariable("TZ", tz); TimeZoneInfo.ClearCachedData(); }
        }
    }
}
