/*
 * Tests the map screen of a DMA: markers for deployed loggers, the list of loggers not yet placed,
 * selection, dragging, GPS moves, deployment records, pictures and navigation. AtMap is public
 * because the logger details and notes tests start from the same place. It opens "North Zone" and
 * can tap a marker to select it. Wherever the app writes, each test checks the matching Logger or
 * Deployment in the server's state as well as the screen, so a correct-looking screen cannot hide
 * a lost update.
 */
using System.Linq;
using PrimeDeployServer;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class DeployMapTests
    {
        /// <summary>
        /// Opens the first DMA's map. Given a serial, it taps that marker once, which selects it; a
        /// second tap on the same marker unselects it.
        /// </summary>
        public static TestPhone AtMap(string marker = null)
        {
            var t = TestPhone.Start();
            t.LogIn();
            t.Phone.Click("dmaButton");
            t.Phone.Item("dmaListView", 0);
            t.Phone.Click("goToMapBtn");
            if (marker != null)
            {
                t.Phone.Marker(marker);
            }
            return t;
        }

        /// <summary>
        /// Reads the server's record by serial; Single fails the test when the serial is missing or
        /// repeated.
        /// </summary>
        private static Logger Logger(TestPhone t, string serial) => t.Server.State.Loggers.Single(l => l.Name == serial);

        [Fact]
        public void TheMapShowsTheDeployedLoggersByTheirSignalAndListsTheOthers()
        {
            using var t = AtMap();
            string screen = t.Screen;
            Assert.Contains("== DeployActivity \"North Zone\" / \"Total loggers : 6\"", screen);
            // Each deployed logger gets a marker at its stored position, with an icon that follows
            // its signal. A1B2C6 is decommissioned, as the details tests show, and gets the x icon
            // instead.
            Assert.Contains("marker \"A1B2C3\" (51.501, -0.141) green_marker_small draggable", screen);
            Assert.Contains("marker \"A1B2C4\" (51.502, -0.142) orange_marker_small", screen);
            Assert.Contains("marker \"A1B2C5\" (51.503, -0.14) blue_marker_small", screen);
            Assert.Contains("marker \"A1B2C6\" (51.5, -0.143) x_small", screen);
            // A1B2C7 is not deployed, so it is listed beside the map with an icon rather than
            // drawn on it.
            Assert.Contains("TextView \"A1B2C7\" icon blue_marker_small", screen);
            // The markers span latitudes 51.5 to 51.503 and longitudes -0.143 to -0.14. Both the
            // mean of the four positions and the midpoint of those ranges give 51.5015, -0.1415,
            // so either centring rule passes.
            Assert.Contains("camera (51.5015, -0.1415)", screen);
        }

        [Fact]
        public void ADMANoLongerAssignedGivesFailedToLoadLoggers()
        {
            using var t = TestPhone.Start();
            t.LogIn();
            t.Phone.Click("dmaButton");
            t.Phone.Item("dmaListView", 0);
            // Clearing the DMA's technician after it was opened makes the map's request for
            // loggers fail.
            t.Server.State.DMAs.Single(d => d.Id == 1).TechnicianID = default;
            t.Phone.Click("goToMapBtn");
            Assert.Contains("-- dialog \"Failed to load loggers\"", t.Screen);
        }

        [Fact]
        public void FindingASerialSelectsItsMarker()
        {
            using var t = AtMap();
            // An unknown serial gets a not-found alert that names it; Ok dismisses the alert
            // before the next search.
            t.Phone.Type("SerialNum", "NOPE");
            t.Phone.Click("FindSerialButton");
            Assert.Contains("-- dialog \"Logger not found\"\n  NOPE was not found on the map", t.Screen);
            t.Phone.Press("Ok");

            t.Phone.Type("SerialNum", "A1B2C4");
            t.Phone.Click("FindSerialButton");
            Assert.Contains("\"Logger selected: A1B2C4\"", t.Screen);
        }

        [Fact]
        public void TappingAMarkerSelectsItAndTappingAgainUnselectsIt()
        {
            // Selecting enlarges the marker (orange_marker instead of orange_marker_small) and
            // makes it draggable. It also swaps the search box for the logger buttons; a second
            // tap reverses all three.
            using var t = AtMap("A1B2C4");
            Assert.Contains("marker \"A1B2C4\" (51.502, -0.142) orange_marker draggable", t.Screen);
            Assert.Contains("ViewLoggerButton", t.Screen);
            Assert.DoesNotContain("SerialNum", t.Screen);

            t.Phone.Marker("A1B2C4");
            Assert.Contains("marker \"A1B2C4\" (51.502, -0.142) orange_marker_small", t.Screen);
            Assert.Contains("SerialNum", t.Screen);
        }

        [Fact]
        public void DraggingAListedLoggerOntoTheMapDeploysIt()
        {
            using var t = AtMap();
            // Dropping the listed logger at 51.5012, -0.1418 deploys it. The alert rounds the
            // position to [51.501, -0.142], and the server's values are compared after rounding to
            // three places. A new Deployment must exist whose id matches the logger's
            // DeploymentId.
            t.Phone.Drag("A1B2C7", 51.5012, -0.1418);

            Assert.Contains("-- dialog \"Logger is now deployed\"\n  Logger deployed to [51.501, -0.142]", t.Screen);
            Assert.DoesNotContain("TextView \"A1B2C7\"", t.Screen);
            Assert.Contains("marker \"A1B2C7\"", t.Screen);
            Logger logger = Logger(t, "A1B2C7");
            Assert.Equal(51.5012, logger.Latitude, 3);
            Assert.Equal(-0.1418, logger.Longitude, 3);
            Assert.Contains(t.Server.State.Deployments, d => d.LoggerID == logger.Id && d.Id == logger.DeploymentId);
        }

        [Fact]
        public void DraggingAMarkerMovesTheLoggerOnlyWhenConfirmed()
        {
            using var t = AtMap();
            // Answering No leaves both the marker and the server at 51.503; the same drag
            // confirmed with Yes moves both to 51.504, -0.139.
            t.Phone.DragMarker("A1B2C5", 51.504, -0.139);
            t.Phone.Press("No");
            Assert.Contains("marker \"A1B2C5\" (51.503, -0.14)", t.Screen);
            Assert.Equal(51.503, Logger(t, "A1B2C5").Latitude);

            t.Phone.DragMarker("A1B2C5", 51.504, -0.139);
            t.Phone.Press("Yes");
            Assert.Contains("marker \"A1B2C5\" (51.504, -0.139)", t.Screen);
            Assert.Equal(51.504, Logger(t, "A1B2C5").Latitude);
        }

        [Fact]
        public void SetGPSMovesTheSelectedLoggerToTheFixWhenConfirmed()
        {
            using var t = AtMap("A1B2C3");
            // Gps supplies the fix of 51.6, -0.2, and the app asks before moving the logger. The
            // second press is confirmed with no further Gps call.
            t.Phone.Click("SetGPSBtn");
            t.Phone.Gps(51.6, -0.2);
            Assert.Contains("-- dialog \"Location found\"", t.Screen);
            t.Phone.Press("No");
            Assert.Equal(51.501, Logger(t, "A1B2C3").Latitude);

            t.Phone.Click("SetGPSBtn");
            t.Phone.Press("Yes");
            Assert.Contains("marker \"A1B2C3\" (51.6, -0.2) green_marker draggable", t.Screen);
            Assert.Equal(51.6, Logger(t, "A1B2C3").Latitude);
        }

        [Fact]
        public void ANewDeploymentRecordIsCreatedForTheSelectedLogger()
        {
            using var t = AtMap("A1B2C3");
            // The seeded DeploymentId of A1B2C3 is 9001. Creating a record for today must give it
            // a new id that exists on the server, while the map still shows its marker only once.
            t.Phone.Click("CreateDeploymentButton");
            t.Phone.Press("Create deployment");

            Assert.Contains("Successfully created a deployment record for this logger for today", t.Screen);
            Assert.Single(t.Screen.Split('\n'), l => l.Contains("marker \"A1B2C3\""));
            Assert.NotEqual(9001, Logger(t, "A1B2C3").DeploymentId);
            Assert.Contains(t.Server.State.Deployments, d => d.Id == Logger(t, "A1B2C3").DeploymentId);
        }

        [Fact]
        public void APictureFromTheGalleryOrTheCameraIsUploaded()
        {
            using var t = AtMap("A1B2C4");
            // Byte 19 of the stored image is checked against the first Picture argument. This
            // tells the gallery upload (64) from the later camera upload (32) and shows that the
            // second replaced the first.
            t.Phone.Image(TestPhone.Picture(64, 48));
            t.Phone.Click("UpLoadImageBtn");
            t.Phone.Press("Yes");
            Assert.Contains("-- dialog \"Image uploaded for A1B2C4\"", t.Screen);
            Assert.Equal(64, Logger(t, "A1B2C4").Image[19]);
            t.Phone.Press("Ok");

            t.Phone.Image(TestPhone.Picture(32, 24));
            t.Phone.Click("CameraBtn");
            t.Phone.Press("Yes");
            Assert.Contains("-- dialog \"Image uploaded for A1B2C4\"", t.Screen);
            Assert.Equal(32, Logger(t, "A1B2C4").Image[19]);
        }

        [Fact]
        public void TheSelectedLoggersPictureIsShownIfItHasOne()
        {
            using var t = AtMap("A1B2C3");
            // A1B2C3 has a 4x3 picture in the seed and A1B2C4 has none. With the server stopped,
            // the request for A1B2C3's picture gives the network alert.
            t.Phone.Click("ViewImageBtn");
            Assert.Contains("loggerImageView ImageView image 4x3", t.Screen);
            t.Phone.Click("CloseBtn");
            Assert.Contains("== DeployActivity", t.Screen);

            t.Phone.Marker("A1B2C4");
            t.Phone.Click("ViewImageBtn");
            Assert.Contains("-- dialog \"No picture available\"", t.Screen);
            t.Phone.Press("Ok");

            t.Phone.Marker("A1B2C3");
            t.StopServer();
            t.Phone.Click("ViewImageBtn");
            Assert.Contains("-- dialog \"No network connection\"", t.Screen);
        }

        [Fact]
        public void TheMapsButtonsGoWhereTheySay()
        {
            using var t = AtMap("A1B2C3");
            (string button, string screen)[] buttons =
            {
                ("ViewLoggerButton", "loggerIdTxt TextView \"Serial number A1B2C3\""), ("LoggerNoteButton", "== LoggerNotesActvity \"Notes recorded for A1B2C3\""),
                ("ProgramBtn", "== ProgramActivity"), ("DashboardBtn", "== DMAListActvity \"DMAs\""),
            };
            // Each button opens its screen for the selected A1B2C3, and Back must return to the
            // map before the next button.
            foreach (var (button, screen) in buttons)
            {
                t.Phone.Click(button);
                Assert.Contains(screen, t.Screen);
                t.Phone.Back();
            }
            // Refresh keeps the total at 6. ExitBtn backgrounds the app, Open brings the map back,
            // and BackBtn returns to the DMA screen.
            t.Phone.Click("RefreshLoggersBtn");
            Assert.Contains("\"Total loggers : 6\"", t.Screen);
            t.Phone.Click("ExitBtn");
            Assert.Contains("in the background (DeployActivity)", t.Screen);
            t.Phone.Open();
            t.Phone.Click("BackBtn");
            Assert.Contains("== DMAActivity", t.Screen);
        }
    }
}
