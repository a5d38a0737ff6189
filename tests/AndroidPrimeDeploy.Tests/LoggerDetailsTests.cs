/*
 * Tests the logger details and notes screens, both reached from the map through
 * DeployMapTests.AtMap with a marker selected. The details tests check the fields drawn from the
 * seeded A1B2C3 to A1B2C6 and the views left out when data is missing. They also cover archive,
 * remove, picture and logout, each checked against the server's records. The notes tests cover
 * ordering, empty and refused states, adding, deleting and the screen's buttons. Notes belong to a
 * logger through ParentId, and 1001 is the id of A1B2C3.
 */
using System.Linq;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class LoggerDetailsTests
    {
        /// <summary>
        /// Selects the serial's marker and opens its details; the map stays beneath, so Back
        /// returns to it.
        /// </summary>
        private static TestPhone AtDetails(string serial)
        {
            TestPhone t = DeployMapTests.AtMap(serial);
            t.Phone.Click("ViewLoggerButton");
            return t;
        }

        [Fact]
        public void TheDetailsShowTheLoggersData()
        {
            using var t = AtDetails("A1B2C3");
            string screen = t.Screen;
            Assert.Contains("loggerIdTxt TextView \"Serial number A1B2C3\"", screen);
            Assert.Contains("signalText TextView \"Signal Strength:  40\"", screen);
            Assert.Contains("gpsText TextView \"GPS: 51.501, -0.141\"", screen);
            Assert.Contains("battText TextView \"Battery: 87.5%\"", screen);
            Assert.Contains("tempText TextView \"Temperature:  18C\"", screen);
            Assert.Contains("deploydDateText TextView \"Deployed on: 01/11/2026 10:00:00\"", screen);
            // Two frequencies are listed, the first 433.1 MHz. noDataSentText is absent for
            // A1B2C3, while A1B2C6 below shows it.
            Assert.Contains("frequenciesList ListView: 2 rows\n    [0]\n      frequencieslayout TextView \"433.1 MHz\"", screen);
            Assert.DoesNotContain("noDataSentText", screen);
        }

        [Fact]
        public void TheDetailsHideWhatTheLoggerDoesNotHave()
        {
            using var t = AtDetails("A1B2C4");
            // A1B2C4 has no temperature or frequencies, so those views are left out entirely
            // rather than shown empty.
            Assert.DoesNotContain("tempText", t.Screen);
            Assert.DoesNotContain("frequenciesSubHeader", t.Screen);
            // Back returns to the map, where tapping A1B2C6 selects it in place of A1B2C4.
            t.Phone.Back();
            t.Phone.Marker("A1B2C6");
            t.Phone.Click("ViewLoggerButton");
            // A1B2C6 sent nothing today and is decommissioned, so its battery line is hidden and
            // its Archive button is disabled.
            Assert.Contains("noDataSentText TextView \"No data was sent today\"", t.Screen);
            Assert.DoesNotContain("battText", t.Screen);
            Assert.Contains("decomText TextView \"This logger is decommissioned\"", t.Screen);
            Assert.Contains("decomissionBtn Button \"Archive\" disabled", t.Screen);
        }

        [Fact]
        public void ALoggerInADMANoLongerAssignedCannotBeAccessed()
        {
            using var t = DeployMapTests.AtMap("A1B2C3");
            // Clearing the DMA's technician after the map loaded makes the details request fail.
            // The app ends on the map with a dialog, and the details activity left behind has
            // raised its own alert.
            t.Server.State.DMAs.Single(d => d.Id == 1).TechnicianID = default;
            t.Phone.Click("ViewLoggerButton");

            Assert.Contains("== DeployActivity", t.Screen);
            Assert.Contains("-- dialog \"Cannot access logger\"", t.Screen);
            Assert.Contains("(behind, over LoggerDetailsActivity) alert \"Can't access logger\"", t.Screen);
        }

        [Fact]
        public void ArchivingTheLoggerReturnsToTheMap()
        {
            using var t = AtDetails("A1B2C5");
            // Archiving needs the dialog's Archive press. The app then returns to the map, where
            // A1B2C5 keeps its position but shows the x icon, and the server marks it
            // Decommissioned.
            t.Phone.Click("decomissionBtn");
            t.Phone.Press("Archive");

            Assert.Contains("alert \"Archived\": A1B2C5 is now archived", t.Screen);
            Assert.Contains("marker \"A1B2C5\" (51.503, -0.14) x_small", t.Screen);
            Assert.True(t.Server.State.Loggers.Single(l => l.Name == "A1B2C5").Decommissioned);
        }

        [Fact]
        public void RemovingTheLoggerFromItsDMAReturnsToTheMap()
        {
            using var t = AtDetails("A1B2C4");
            // Removing the logger from its DMA drops the map's total from 6 to 5 and sets the
            // logger's DMA to 0 on the server.
            t.Phone.Click("removeBtn_logdet");
            t.Phone.Press("Remove");

            Assert.Contains("alert \"Logger removed\": A1B2C4 was removed from North Zone", t.Screen);
            Assert.Contains("\"Total loggers : 5\"", t.Screen);
            Assert.Equal(0, t.Server.State.Loggers.Single(l => l.Name == "A1B2C4").DMA);
        }

        [Fact]
        public void TheLoggersPictureIsShownIfItHasOne()
        {
            using var t = AtDetails("A1B2C3");
            t.Phone.Click("viewImageBtn");
            Assert.Contains("loggerImageView ImageView image 4x3", t.Screen);
            // The first Back closes the image view and the second leaves the details for the map.
            t.Phone.Back();
            t.Phone.Back();
            t.Phone.Marker("A1B2C4");
            t.Phone.Click("ViewLoggerButton");
            t.Phone.Click("viewImageBtn");
            Assert.Contains("-- dialog \"No picture available\"", t.Screen);
        }

        [Fact]
        public void LoggingOutFromTheDetailsSendsTheAppToTheBackground()
        {
            using var t = AtDetails("A1B2C3");
            // GetBoolean is given a default of true, so the assert passes only if logout stored an
            // explicit false. Every topic must be dropped as well.
            t.Phone.Click("logoutBtn");
            Assert.Contains("in the background (LoggerDetailsActivity)", t.Screen);
            Assert.Empty(t.Phone.Topics);
            Assert.False(t.Phone.TopActivity.GetSharedPreferences("PrimeDeploy", 0).GetBoolean("LoggedIn", true));
        }
    }

    /// <summary>
    /// Notes tests start from the map with a marker selected, A1B2C3 unless another serial is
    /// given, and then open its notes.
    /// </summary>
    public class LoggerNotesTests
    {
        private static TestPhone AtNotes(string serial = "A1B2C3")
        {
            TestPhone t = DeployMapTests.AtMap(serial);
            t.Phone.Click("LoggerNoteButton");
            return t;
        }

        [Fact]
        public void TheNotesAreListedNewestFirst()
        {
            using var t = AtNotes();
            Assert.Contains("noteContentText TextView \"Lid needs replacing\"\n    noteAuthorText TextView \"bob\"\n    noteDateText TextView \"20 Nov 26 14:30\"", t.Screen);
            // Each row shows content, author and date. Comparing IndexOf positions checks that the
            // newer note is drawn above the older one.
            Assert.True(t.Screen.IndexOf("Lid needs replacing") < t.Screen.IndexOf("Fitted to the valve chamber"));
        }

        [Fact]
        public void ALoggerWithoutNotesShowsTheNoNotesText()
        {
            using var t = AtNotes("A1B2C4");
            Assert.Contains("noNotesText TextView \"There are no notes for this logger\"", t.Screen);
        }

        [Fact]
        public void ALoggerIdOfZeroIsRefused()
        {
            using var t = DeployMapTests.AtMap();
            // After A1B2C4's id is set to 0 on the server and the map is refreshed, the notes
            // screen refuses that logger with its own alert.
            t.Server.State.Loggers.Single(l => l.Name == "A1B2C4").Id = 0;
            t.Phone.Click("RefreshLoggersBtn");
            t.Phone.Marker("A1B2C4");
            t.Phone.Click("LoggerNoteButton");
            Assert.Contains("-- dialog \"Something is wrong with this page\"", t.Screen);
        }

        [Fact]
        public void ANoteIsAddedUnlessItIsEmpty()
        {
            using var t = AtNotes();
            // An empty box is refused. Accented text must then arrive unchanged, both on screen
            // under the logged-in alice and in the server's notes for logger 1001.
            t.Phone.Click("AddNoteBtn");
            Assert.Contains("-- dialog \"Cannot add empty notes\"", t.Screen);
            t.Phone.Press("Ok");

            t.Phone.Type("AddNotesEdit", "Vanne remplacée");
            t.Phone.Click("AddNoteBtn");
            Assert.Contains("noteslist RecyclerView\n    noteContentText TextView \"Vanne remplacée\"\n    noteAuthorText TextView \"alice\"", t.Screen);
            Assert.Contains(t.Server.State.Notes, n => n.ParentId == 1001 && n.Content == "Vanne remplacée");

            // notes that could not be loaded: a note is still added
            t.Phone.Click("BackBtn_notes");
            var logger = t.Server.State.Loggers.Single(l => l.Id == 1001);
            var user = logger.UserID;
            // Clearing the logger's UserID makes loading the notes fail. Restoring it before
            // typing shows that a note can still be added from a screen whose list never loaded.
            logger.UserID = default;
            t.Phone.Click("LoggerNoteButton");
            Assert.Contains("-- dialog \"Could not get notes for this logger\"", t.Screen);
            t.Phone.Press("Ok");
            logger.UserID = user;
            t.Phone.Type("AddNotesEdit", "Lid refitted");
            t.Phone.Click("AddNoteBtn");
            Assert.Contains("== LoggerNotesActvity", t.Screen);
            Assert.Contains(t.Server.State.Notes, n => n.ParentId == 1001 && n.Content == "Lid refitted");
        }

        [Fact]
        public void ANoteIsDeletedAfterConfirming()
        {
            using var t = AtNotes();
            // The index picks deleteNoteBtn in the second row, which is the older note, Id 1.
            t.Phone.Click("deleteNoteBtn", 1);
            t.Phone.Press("Yes");
            Assert.DoesNotContain("Fitted to the valve chamber", t.Screen);
            Assert.DoesNotContain(t.Server.State.Notes, n => n.Id == 1);
        }

        [Fact]
        public void TheNotesButtonsRefreshGoBackAndLogOut()
        {
            using var t = AtNotes();
            // Notes cleared on the server show up only after RefreshBtn3. LogOutBtn3 later returns
            // to the login screen and drops every topic.
            t.Server.State.Notes.Clear();
            t.Phone.Click("RefreshBtn3");
            Assert.Contains("noNotesText", t.Screen);
            t.Phone.Click("BackBtn_notes");
            Assert.Contains("== DeployActivity", t.Screen);
            t.Phone.Click("LoggerNoteButton");
            t.Phone.Click("LogOutBtn3");
            Assert.Contains("== MainActivity", t.Screen);
            Assert.Empty(t.Phone.Topics);
        }
    }
}
