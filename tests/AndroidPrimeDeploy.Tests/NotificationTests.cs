/*
 * Delivers push notifications to a logged-in phone and checks where the app opens. A deploy page
 * with its DMA and logger opens the map, a signal test page with its group and test opens the
 * signal test, and the home screen opens when extras are missing or the page is unknown.
 */
using System.Collections.Generic;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// The extras must be an even number of strings, read as name and value pairs; a repeated
        /// name keeps its last value.
        /// </summary>
        private static TestPhone Notified(params string[] extras)
        {
            var t = TestPhone.Start();
            t.LogIn();
            var map = new Dictionary<string, string>();
            for (int i = 0; i < extras.Length; i += 2)
            {
                map[extras[i]] = extras[i + 1];
            }
            t.Phone.Notify(map);
            return t;
        }

        [Fact]
        public void ADeploymentNotificationOpensTheMapAtTheLogger()
        {
            using var t = Notified("page", "deploy", "dmaid", "1", "loggername", "A1B2C3", "loggerid", "1001");
            Assert.Contains("== DeployActivity \"A1B2C3\"", t.Screen);
            Assert.Contains("marker \"A1B2C3\" (51.501, -0.141) green_marker draggable", t.Screen);
            // The camera centres on the notified logger at zoom 16, rather than on all of the
            // DMA's markers.
            Assert.Contains("camera (51.501, -0.141) zoom 16", t.Screen);
            Assert.Contains("ViewLoggerButton", t.Screen);
        }

        [Fact]
        public void ASignalTestNotificationOpensTheGroupAtTheTest()
        {
            using var t = Notified("page", "signaltest", "dmaid", "10", "group", "GroupA", "testid", "103");
            Assert.Contains("== SignalTestActivity \"Signal test for GroupA\"", t.Screen);
            Assert.Contains("marker \"103\" (51.522, -0.102) greenhilightsignal", t.Screen);
        }

        [Fact]
        public void ANotificationWithoutItsExtrasStartsTheAppAsUsual()
        {
            // A deploy page lacking dmaid and loggerid, and an unknown page such as "news", both
            // fall back to the home screen.
            using (var t = Notified("page", "deploy", "loggername", "A1B2C3"))
            {
                Assert.Contains("== StartActivity", t.Screen);
            }
            using (var t = Notified("page", "news"))
            {
                Assert.Contains("== StartActivity", t.Screen);
            }
        }
    }
}
