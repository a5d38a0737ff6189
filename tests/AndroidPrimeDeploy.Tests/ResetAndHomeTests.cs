/*
 * Tests the password reset screen and the home screen. The reset screen is opened from the login
 * screen without logging in. A successful reset logs in as the named technician, and its checks
 * refuse the boxes in order. The home tests cover the menu buttons, the about screen, logout, and
 * a remembered login that survives a restart until the technician logs out.
 */
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class ResetAndHomeTests
    {
        private static TestPhone AtResetScreen()
        {
            var t = TestPhone.Start();
            t.Phone.Click("ResetPasswordBtn");
            return t;
        }

        [Fact]
        public void EachEyeButtonOfTheResetScreenShowsItsPassword()
        {
            using var t = AtResetScreen();
            // The pairs tie eyeButton to the old password, eye3Button to the new one and
            // eye2Button to the confirmation.
            foreach (var (eye, box) in new[] { ("eyeButton", "OldpasswordEdit"), ("eye3Button", "NewpasswordEdit"), ("eye2Button", "ConfirmpasswordEdit") })
            {
                t.Phone.Type(box, "pw");
                t.Phone.Click(eye);
                Assert.Contains($"{box} EditText \"pw\"", t.Screen);
                t.Phone.Click(eye);
                Assert.Contains($"{box} EditText \"••\" (hidden)", t.Screen);
            }
        }

        [Fact]
        public void ResettingThePasswordLogsInAsThatTechnician()
        {
            using var t = AtResetScreen();
            t.Phone.Type("technamecontrol", "bob");
            t.Phone.Type("OldpasswordEdit", "bob123");
            t.Phone.Type("NewpasswordEdit", "secret");
            t.Phone.Type("ConfirmpasswordEdit", "secret");
            // A correct old password and a matching new pair save the new password on the server
            // and log bob in.
            t.Phone.Click("sumbitBtn");
            Assert.Contains("bob is currently logged in", t.Screen);

            // the technician's ids were handed on: the DMA list is bob's
            t.Phone.Click("dmaButton");
            Assert.Contains("\"Bob's DMA\"", t.Screen);
            Assert.Equal("secret", t.Server.State.Technicians.Find(x => x.Name == "bob").Password);
        }

        [Fact]
        public void TheResetScreenRefusesEmptyBoxesMismatchesAndAWrongOldPassword()
        {
            using var t = AtResetScreen();
            (string box, string text, string alert)[] steps =
            {
                ("technamecontrol", "bob", "Enter Technician Name"),
                ("OldpasswordEdit", "wrong", "Enter your old password"),
                ("NewpasswordEdit", "secret", "Enter your new password"),
                ("ConfirmpasswordEdit", "other", "Confirm your new password"),
            };
            // Each round submits while the next box is still empty, expects that box's alert, then
            // fills it, so the alerts must come in box order. The confirmation gets "other" so
            // that the next submit reaches the mismatch check.
            foreach (var (box, text, alert) in steps)
            {
                t.Phone.Click("sumbitBtn");
                Assert.Contains($"\"{alert}\"", t.Screen);
                t.Phone.Press("Ok");
                t.Phone.Type(box, text);
            }
            t.Phone.Click("sumbitBtn");
            Assert.Contains("\"Passwords do not match\"", t.Screen);
            t.Phone.Press("Ok");
            // Once the new passwords match, the wrong old password is the last check left, and it
            // is refused as invalid login details.
            t.Phone.Type("ConfirmpasswordEdit", "secret");
            t.Phone.Click("sumbitBtn");
            Assert.Contains("\"Invalid login details\"", t.Screen);
        }

        [Fact]
        public void HomeButtonsOpenTheirScreensAndAboutShowsTheVersion()
        {
            using var t = TestPhone.Start();
            t.LogIn();
            (string button, string screen)[] buttons =
            {
                ("dmaButton", "== DMAListActvity \"DMAs\""), ("surveyButton", "== DMAListActvity \"Surveys\""),
                ("bluetoothButton", "== BluetoothSelectActivity"), ("aboutButton", "== AboutActivity"),
            };
            foreach (var (button, screen) in buttons)
            {
                t.Phone.Click(button);
                Assert.Contains(screen, t.Screen);
                t.Phone.Back();
            }
            t.Phone.Click("aboutButton");
            Assert.Contains("versionLabel TextView \"Version:  2.0\"", t.Screen);
            Assert.Contains("publishDateLabel TextView \"Date Published:  07 January 2020\"", t.Screen);
            t.Phone.Click("backBtn_about");
            Assert.Contains("== StartActivity", t.Screen);
        }

        [Fact]
        public void LoggingOutFromHomeClearsTheLoginAndTheTopics()
        {
            using var t = TestPhone.Start();
            t.LogIn();
            t.Phone.Click("logoutButton");

            Assert.Contains("== MainActivity", t.Screen);
            Assert.Empty(t.Phone.Topics);
            // Because the default is true, only a stored false passes.
            Assert.False(t.Phone.TopActivity.GetSharedPreferences("PrimeDeploy", 0).GetBoolean("LoggedIn", true));
        }

        [Fact]
        public void ARememberedLoginSkipsTheLoginScreenUntilTheTechnicianLogsOut()
        {
            using var t = TestPhone.Start();
            t.LogIn();
            // Restart relaunches the app, and the stored login opens the home screen directly.
            t.Phone.Restart();
            Assert.Contains("alice is currently logged in", t.Screen);

            // logged out from the logger details, then back to the map
            t.Phone.Click("dmaButton");
            t.Phone.Item("dmaListView", 0);
            t.Phone.Click("goToMapBtn");
            t.Phone.Marker("A1B2C3");
            t.Phone.Click("ViewLoggerButton");
            t.Phone.Click("logoutBtn");
            Assert.Contains("in the background", t.Screen);
            // After Open, a single Back reaches the login screen, so the logout in the details
            // screen cleared the remembered login.
            t.Phone.Open();
            t.Phone.Back();
            Assert.Contains("== MainActivity", t.Screen);
        }
    }
}
