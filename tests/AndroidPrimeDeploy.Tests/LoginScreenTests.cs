/*
 * Tests the login screen and what a login leaves behind. The cases are the password eye, a
 * successful login with its preferences and notification topics, the failure alerts, the reset and
 * forgot-password paths, unsubscribing and closing. Tests that need no server start the phone with
 * withServer: false, which is also how the network alert is produced.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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

            // Each press of the eye toggles the box: the first shows the typed text, and the
            // second masks it again with one dot per character.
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
            // The topic names are the technician id with -deploy and -signaltest appended, in that
            // order.
            Assert.Contains("topics: 11111111-1111-1111-1111-111111111111-deploy, 11111111-1111-1111-1111-111111111111-signaltest", screen);
            // The defaults passed to the getters differ from the expected values, so a key that
            // was never written fails the test.
            var prefs = t.Phone.TopActivity.GetSharedPreferences("PrimeDeploy", 0);
            Assert.True(prefs.GetBoolean("LoggedIn", false));
            Assert.Equal("11111111-1111-1111-1111-111111111111", prefs.GetString("TechnicianID", ""));
            Assert.Equal("aaaaaaaa-0000-0000-0000-000000000001", prefs.GetString("UserID", ""));
            Assert.Equal("alice", prefs.GetString("UserName", ""));
        }

        [Fact]
        public void AWrongPasswordOrNoServerKeepsTheLoginScreenWithItsAlert()
        {
            using (var t = TestPhone.Start())
            {
                t.LogIn("alice", "wrong");
                Assert.Contains("-- dialog \"Invalid login details\"", t.Screen);
                Assert.Contains("== MainActivity", t.Screen);
            }
            using (var t = TestPhone.Start(withServer: false))
            {
                t.LogIn();
                Assert.Contains("-- dialog \"No network connection\"", t.Screen);
            }
            // a server that takes the connection and never answers: the login gives up as with no network
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using (var t = TestPhone.Start(withServer: false))
            {
                Environment.SetEnvironmentVariable("PRIMEDEPLOY_SERVER", $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}");
                t.LogIn();
                Assert.Contains("-- dialog \"No network connection\"", t.Screen);
            }
            silent.Stop();
        }

        [Fact]
        public void ATechnicianFlaggedForResetGoesToTheResetScreen()
        {
            using var t = TestPhone.Start();
            // bob's seeded record is flagged for reset, so his correct password leads to
            // ResetPasswordActivity instead of the home screen.
            t.LogIn("bob", "bob123");
            Assert.Contains("== ResetPasswordActivity", t.Screen);
        }

        [Fact]
        public void ForgotPasswordChecksItsBoxesAndSendsATemporaryPassword()
        {
            using var t = TestPhone.Start();
            t.Phone.Click("ForgotPasswordBtn");
            // The checks alert one at a time: a missing name, a missing email, a malformed email,
            // and finally an email that does not belong to bob (alice's address).
            t.Phone.Type("TechNameInput", "");
            t.Phone.Click("BtnOk");
            Assert.Contains("\"Technician not entered\"", t.Screen);
            t.Phone.Press("Ok");
            t.Phone.Type("TechNameInput", "bob");
            t.Phone.Click("BtnOk");
            Assert.Contains("\"Email address not entered\"", t.Screen);
            t.Phone.Press("Ok");
            t.Phone.Type("EmailInput", "bob-at-example");
            t.Phone.Click("BtnOk");
            Assert.Contains("\"Not a vaid email address\"", t.Screen);
            t.Phone.Press("Ok");
            t.Phone.Type("EmailInput", "alice@example.com");
            t.Phone.Click("BtnOk");
            Assert.Contains("\"Unable to send temporary password\"", t.Screen);
            t.Phone.Press("Ok");

            // A matching address sets a temporary password on the server, and the test reads it
            // back from server state.
            t.Phone.Type("EmailInput", "bob@example.com");
            t.Phone.Click("BtnOk");
            Assert.Contains("\"Password reset sent\"", t.Screen);
            t.Phone.Press("Ok");
            t.Phone.Click("BtnCancel");
            Assert.DoesNotContain("TechNameInput", t.Screen);

            // the temporary password from the e-mail logs in to the reset screen
            t.LogIn("bob", t.Server.State.Technicians.Single(x => x.Name == "bob").Password);
            Assert.Contains("== ResetPasswordActivity", t.Screen);
        }

        [Fact]
        public void StopNotificationsUnsubscribesTheTechniciansTopics()
        {
            using var t = TestPhone.Start();
            t.LogIn();
            // Back leaves the home screen, and UnsubscribeBtn then removes every topic the login
            // subscribed.
            t.Phone.Back();
            t.Phone.Click("UnsubscribeBtn");

            Assert.Contains("\"All notificiations stopped\"", t.Screen);
            Assert.Empty(t.Phone.Topics);
        }

        [Fact]
        public void CloseAndBackSendTheAppToTheBackground()
        {
            using var t = TestPhone.Start(withServer: false);
            // CloseBtn and Back on the login screen both background the app; Open brings it back
            // between the two checks.
            t.Phone.Click("CloseBtn");
            Assert.Contains("in the background (MainActivity)", t.Screen);
            t.Phone.Open();
            t.Phone.Back();
            Assert.Contains("in the background (MainActivity)", t.Screen);
        }
    }
}
