using System.Linq;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class LoginScreenTests
    {
        [Fact]
        public void EyeButtonShowsThePasswordAndHidesItAgain()
        {
            using var t = TestPhone.Start(withServer: false);
            t.Phone.Type("password_edit", "abc");

            t.Phone.Click("ShowPasswordBtn");
            Assert.Contains("password_edit EditText \"abc\"", t.Screen);

            t.Phone.Click("ShowPasswordBtn");
            Assert.Contains("password_edit EditText \"•••\" (hidden)", t.Screen);
        }

        [Fact]
        public void LoggingInOpensTheHomeScreenAndSubscribesTheTechniciansTopics()
        {
            using var t = TestPhone.Start();
            t.LogIn();

            string screen = t.Screen;
            Assert.Contains("== StartActivity", screen);
            Assert.Contains("alice is currently logged in", screen);
            Assert.Contains("topics: 11111111-1111-1111-1111-111111111111-deploy, 11111111-1111-1111-1111-111111111111-signaltest", screen);
            var prefs = t.Phone.TopActivity.GetSharedPreferences("PrimeDeploy", 0);
            Assert.True(prefs.GetBoolean("LoggedIn", false));
            Assert.Equal("11111111-1111-1111-1111-111111111111", prefs.GetString("TechnicianID", ""));
            Assert.Equal("aaaaaaaa-0000-0000-0000-000000000001", prefs.GetString("UserID", ""));
            Assert.Equal("alice", prefs.GetString("UserName", ""));
        }
    }
}
