/*
 * Drives the DMA screen through a simulated phone and an in-process server. Each test starts a
 * fresh TestPhone, logs in and opens a DMA from the list. It then acts on widgets by name and
 * checks both the rendered screen text and the server's state. AtDMA holds the shared path to the
 * screen, and DMAOf reads a logger's DMA straight from server state, so assertions see what the
 * app sent and not only what it shows. The tests rely on the seeded data: row 0 is "North Zone"
 * with six loggers, and row 2 holds none.
 */
using System.Linq;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class DMAScreenTests
    {
        /// <summary>
        /// Starts a phone, logs in and opens the DMA in the given row of dmaListView. The caller
        /// owns the returned phone and disposes of it through using.
        /// </summary>
        private static TestPhone AtDMA(int row = 0)
        {
            var t = TestPhone.Start();
            t.LogIn();
            t.Phone.Click("dmaButton");
            t.Phone.Item("dmaListView", row);
            return t;
        }

        /// <summary>
        /// Single throws when no logger has that name or more than one does, so a mistyped serial
        /// fails the test instead of reading the wrong record. A DMA of 0 is what the remove tests
        /// expect for a logger outside any DMA.
        /// </summary>
        private static int DMAOf(TestPhone t, string serial) => t.Server.State.Loggers.Single(l => l.Name == serial).DMA;

        [Fact]
        public void TheDMAsLoggersAreListedByName()
        {
            using var t = AtDMA();
            Assert.Contains("== DMAActivity \"North Zone\" / \"Number of loggers: 6\"", t.Screen);
            Assert.Contains("loggerlistname ListView: 6 rows\n    [0]\n      text1 TextView \"A1B2C3\"", t.Screen);
        }

        [Fact]
        public void AnEmptyDMAShowsItsNoSerialsText()
        {
            using var t = AtDMA(2);
            Assert.Contains("tvMessage TextView \"There are no serials in this DMA\"", t.Screen);
        }

        [Fact]
        public void ADMANoLongerAssignedOrNoServerGivesAnAlert()
        {
            using var t = TestPhone.Start();
            t.LogIn();
            t.Phone.Click("dmaButton");
            // Giving DMA 1 to bob after the list has loaded, but before the DMA is opened, makes
            // the server refuse alice's request for its loggers.
            t.Server.State.DMAs.Single(d => d.Id == 1).TechnicianID = t.Server.State.Technicians.Single(x => x.Name == "bob").TechnicianID;
            t.Phone.Item("dmaListView", 0);
            Assert.Contains("-- dialog \"Failed to load loggers\"", t.Screen);

            // With the server stopped, the same refresh gives the network alert instead, so the
            // two alerts tell a refused request from an unreachable server.
            t.StopServer();
            t.Phone.Click("RefreshBtn");
            Assert.Contains("-- dialog \"No network connection\"", t.Screen);
        }

        [Fact]
        public void TheUnassignedLoggersShowFilterAndHide()
        {
            using var t = AtDMA();
            // imageButton1 reveals the loggers that are in no DMA and swaps itself for
            // hideunnasignedloggers; the seed has four such loggers.
            t.Phone.Click("imageButton1");
            Assert.Contains("loggerlist ListView: 4 rows", t.Screen);
            Assert.Contains("hideunnasignedloggers ImageButton", t.Screen);
            Assert.DoesNotContain("imageButton1", t.Screen);

            // Typing filters the unassigned list by the text, ignoring case: "e5" leaves two rows,
            // the first being E50001.
            t.Phone.Type("logserialnum", "e5");
            Assert.Contains("loggerlist ListView: 2 rows\n    [0]\n      text1 TextView \"E50001\"", t.Screen);

            t.Phone.Click("hideunnasignedloggers");
            Assert.DoesNotContain("loggerlist ListView", t.Screen);
            Assert.Contains("imageButton1 ImageButton", t.Screen);
        }

        [Fact]
        public void TheCheckedUnassignedLoggersJoinTheDMA()
        {
            using var t = AtDMA();
            t.Phone.Click("imageButton1");
            // Rows 0 and 3 are checked; the later asserts show they are 123456 and E50002, which
            // leaves C0FFEE first of the two still unassigned.
            t.Phone.Item("loggerlist", 0);
            t.Phone.Item("loggerlist", 3);
            t.Phone.Click("addserialtodma");
            Assert.Contains("\"Selected serials will be added to North Zone\"", t.Screen);
            t.Phone.Press("Yes");

            Assert.Contains("loggerlist ListView: 2 rows\n    [0]\n      text1 TextView \"C0FFEE\"", t.Screen);
            // The 6 loggers from before plus the 2 added give 8, and the server now stores DMA 1
            // for both.
            Assert.Contains("\"Number of loggers: 8\"", t.Screen);
            Assert.Equal(1, DMAOf(t, "123456"));
            Assert.Equal(1, DMAOf(t, "E50002"));
        }

        [Fact]
        public void ATypedSerialIsAddedOnlyWhenTheAccountHasItInNoDMA()
        {
            using var t = AtDMA();
            (string serial, string alert)[] refused =
            {
                ("D40001", "Logger already assigned to another DMA in this account"), ("ZZZZZZ", "Logger not added"), ("", "Logger not added"),
            };
            // Each refused serial passes the confirm dialog before its alert appears: one already
            // in another DMA of this account, one the server does not know, and an empty box. Ok
            // closes the alert, so the next round starts from the bare screen.
            foreach (var (serial, alert) in refused)
            {
                t.Phone.Type("logserialnum", serial);
                t.Phone.Click("addserialtodma");
                t.Phone.Press("Yes");
                Assert.Contains($"-- dialog \"{alert}\"", t.Screen);
                t.Phone.Press("Ok");
            }

            // addserialtomultiplegroups, reached with the unassigned list open, adds 123456 to
            // this DMA. Filtering with "12" must then show it exactly once, so it has left the
            // unassigned list.
            t.Phone.Click("imageButton1");
            t.Phone.Type("logserialnum", "123456");
            t.Phone.Click("addserialtomultiplegroups");
            t.Phone.Press("Yes");
            t.Phone.Type("logserialnum", "12");
            Assert.Single(t.Screen.Split('\n'), l => l.Contains("text1 TextView \"123456\""));
            Assert.Equal(1, DMAOf(t, "123456"));
        }

        [Fact]
        public void TheCameraFillsTheSerialBoxWithANumberOverOneHundredThousand()
        {
            using var t = AtDMA();
            // A scanned "42" is not over 100000, so the scanner surface stays open and the box
            // stays empty; "123456" is over it, fills the box and closes the surface.
            t.Phone.Camera("42");
            t.Phone.Click("CameraBtn");
            Assert.Contains("surface_view SurfaceView", t.Screen);
            Assert.Contains("logserialnum EditText \"\"", t.Screen);

            t.Phone.Camera("123456");
            Assert.Contains("logserialnum EditText \"123456\"", t.Screen);
            Assert.DoesNotContain("surface_view", t.Screen);
        }

        [Fact]
        public void TheCheckedLoggerIsRemovedAfterConfirming()
        {
            using var t = AtDMA();
            // With nothing checked, removeserial only alerts. Row 1 of loggerlistname is A1B2C4,
            // which after Yes is gone from the list and has DMA 0 on the server.
            t.Phone.Click("removeserial");
            Assert.Contains("-- dialog \"Cannot remove Logger\"", t.Screen);
            t.Phone.Press("Ok");

            t.Phone.Item("loggerlistname", 1);
            t.Phone.Click("removeserial");
            t.Phone.Press("Yes");
            Assert.DoesNotContain("\"A1B2C4\"", t.Screen);
            Assert.Equal(0, DMAOf(t, "A1B2C4"));
        }

        [Fact]
        public void TheScreensButtonsGoWhereTheySay()
        {
            using var t = AtDMA();
            // A change made only on the server shows up after RefreshBtn, raising the count from 6
            // to 7.
            t.Server.State.Loggers.Single(l => l.Name == "123456").DMA = 1;
            t.Phone.Click("RefreshBtn");
            Assert.Contains("\"Number of loggers: 7\"", t.Screen);

            (string button, string screen)[] buttons =
            {
                ("goToMapBtn", "== DeployActivity \"North Zone\""), ("programbtn", "== ProgramActivity"), ("gotodash", "== DMAListActvity \"DMAs\""),
            };
            // Back must return to this DMA screen after each button, or the next button would not
            // be found.
            foreach (var (button, screen) in buttons)
            {
                t.Phone.Click(button);
                Assert.Contains(screen, t.Screen);
                t.Phone.Back();
            }
            // backbtn opens the DMA list; reopening row 0 and pressing exitBtn leaves DMAActivity
            // in the background.
            t.Phone.Click("backbtn");
            Assert.Contains("== DMAListActvity", t.Screen);
            t.Phone.Item("dmaListView", 0);
            t.Phone.Click("exitBtn");
            Assert.Contains("in the background (DMAActivity)", t.Screen);
        }
    }
}
