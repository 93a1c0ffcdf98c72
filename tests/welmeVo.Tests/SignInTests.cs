using System.Linq;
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
            Assert.Contains("(disabled)", Shown("button", "Agree").Text);
            // The user is kept only once the terms are agreed.
            Assert.Equal("", CrossSettings.Current.GetValueOrDefault("UserData", ""));
        }
    }
}
