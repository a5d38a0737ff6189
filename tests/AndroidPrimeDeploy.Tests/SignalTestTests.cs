using System.Linq;
using AndroidPrimeDeploy.Services;
using PrimeDeployServer;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class SignalTestTests
    {
        /// <summary>
        /// The row picks the survey group; when a point is given, its marker is selected too.
        /// </summary>
        private static TestPhone AtGroup(int row = 0, string point = null)
        {
            var t = TestPhone.Start();
            t.LogIn();
            t.Phone.Click("surveyButton");
            t.Phone.Item("dmaListView", row);
            if (point != null)
            {
                t.Phone.Marker(point);
            }
            return t;
        }

        /// <summary>
        /// This returns null once the point has been deleted on the server.
        /// </summary>
        private static TestPoint Point(TestPhone t, int id) => t.Server.State.TestPoints.SingleOrDefault(p => p.Id == id);

        [Fact]
        public void TheGroupsPointsAreMarkedByKindAndStateWithTheTestLogger()
        {
            using var t = AtGroup();
            string screen = t.Screen;
            Assert.Contains("== SignalTestActivity \"Signal test for Survey Group A\" / \"Signal test logger 5A0001\"", screen);
            Assert.Contains("marker \"101\" (51.52, -0.1) blackunderlinecircle", screen);
            Assert.Contains("marker \"102\" (51.521, -0.101) greyunderlinecircle", screen);
            Assert.Contains("marker \"104\" (51.523, -0.103) squareblack", screen);
            Assert.Contains("marker \"106\" (51.525, -0.105) grayunderlinecircle", screen);
            Assert.Contains("line (51.525, -0.105) - (51.5255, -0.1055)", screen);
            // The camera starts on the group's first point at zoom 14.
            Assert.Contains("camera (51.52, -0.1) zoom 14", screen);
        }

        [Fact]
        public void AGroupWithoutPointsIsEmpty()
        {
            using var t = AtGroup(1);
            Assert.Contains("-- dialog \"Empty Group\"", t.Screen);
            // An empty group shows its dialog without leaving a download dialog open.
            Assert.DoesNotContain("-- dialog \"Downloading\"", t.Screen);
        }

        [Fact]
        public void SelectingAPointShowsTheButtonsForItsKindAndState()
        {
            using var t = AtGroup(0, "104");
            // Selecting point 104 gives it the squareblackwhite icon instead of squareblack.
            Assert.Contains("marker \"104\" (51.523, -0.103) squareblackwhite", t.Screen);
            Assert.Contains("runTestButton Button \"Run Survey test\"", t.Screen);
            Assert.Contains("makeUnavailableBtn", t.Screen);
            Assert.DoesNotContain("setNewPointBtn", t.Screen);

            t.Phone.Marker("106");
            Assert.Contains("runTestButton Button \"Run Signal Test\"", t.Screen);
            Assert.Contains("setNewPointBtn", t.Screen);
            Assert.DoesNotContain("makeUnavailableBtn", t.Screen);

            // Selecting the same marker again deselects it and hides its buttons.
            t.Phone.Marker("106");
            Assert.DoesNotContain("runTestButton", t.Screen);
        }

        [Fact]
        public void APointsDetailsShowItsTestOrItsState()
        {
            using var t = AtGroup(0, "103");
            t.Phone.Click("viewlastsignalbutton");
            Assert.Contains("AddressString TextView \"Address: 3 High Street\"", t.Screen);
            Assert.Contains("TestDetailsString TextView \"Tested on the 02/12/2026 09:30 by alice\"", t.Screen);
            Assert.Contains("SignalString TextView \"Signal Strength:  72%\"", t.Screen);
            t.Phone.Click("closeBtn");

            (string point, string text)[] untested =
            {
                ("104", "No address provided for this location"), ("102", "This test is in process, you will be notified when it is complete"),
                ("106", "This test point is inaccessible or unavailable"),
            };
            foreach (var (point, text) in untested)
            {
                t.Phone.Marker(point);
                t.Phone.Click("viewlastsignalbutton");
                Assert.Contains(text, t.Screen);
                Assert.DoesNotContain("SignalString", t.Screen);
                t.Phone.Click("closeBtn");
            }
        }

        [Fact]
        public void ChangingTheSerialNamesTheTestLoggerUnlessItIsEmpty()
        {
            using var t = AtGroup();
            t.Phone.Click("changeSerialBtn");
            // OK on an empty serial keeps the previous test logger.
            t.Phone.Click("ok");
            Assert.Contains("\"Signal test logger 5A0001\"", t.Screen);

            t.Phone.Click("changeSerialBtn");
            t.Phone.Type("serial", "B10001");
            t.Phone.Click("ok");
            // After a change the title shows a colon before the serial.
            Assert.Contains("\"Signal test logger: B10001\"", t.Screen);
        }

        [Fact]
        public void RunningATestPutsThePointInProgress()
        {
            using var t = AtGroup(0, "101");
            t.Phone.Click("runTestButton");
            Assert.Contains("-- dialog \"Test is now in process\"", t.Screen);
            Assert.Contains("marker \"101\" (51.52, -0.1) greyhilightsignal", t.Screen);
            // Running a test moves the point's IconColor to 4 on the server.
            Assert.Equal(4, Point(t, 101).IconColor);
        }

        [Fact]
        public void ATestNeedsATestLoggerOfTheUser()
        {
            using var t = AtGroup(0, "101");
            t.Phone.Click("changeSerialBtn");
            t.Phone.Type("serial", "FF0001");
            t.Phone.Click("ok");
            t.Phone.Click("runTestButton");
            Assert.Contains("-- dialog \"Test failed\"", t.Screen);
            // A serial that is not the user's leaves IconColor at 0.
            Assert.Equal(0, Point(t, 101).IconColor);
            t.Phone.Press("Ok");

            t.Phone.Click("changeSerialBtn");
            // The text "not set" counts as no serial at all.
            t.Phone.Type("serial", "not set");
            t.Phone.Click("ok");
            t.Phone.Click("runTestButton");
            Assert.Contains("-- dialog \"Can't proceed without setting the test logger serial\"", t.Screen);
        }

        [Fact]
        public void OnlyAnUntestedPointCanBeMadeUnavailable()
        {
            // Point 103 already has a test, so it is refused.
            using var t = AtGroup(0, "103");
            t.Phone.Click("makeUnavailableBtn");
            Assert.Contains("-- dialog \"Cannot make this point unavailable\"", t.Screen);
            t.Phone.Press("Ok");

            t.Phone.Marker("104");
            t.Phone.Click("makeUnavailableBtn");
            t.Phone.Press("Yes");
            Assert.Contains("marker \"104\" (51.523, -0.103) squaregrayblack", t.Screen);
            Assert.True(Point(t, 104).Unavailable);
            // After it is made unavailable, successive selections of 104 change its icon, and the
            // second one offers a new point.
            t.Phone.Marker("104");
            Assert.Contains("marker \"104\" (51.523, -0.103) squareblackline", t.Screen);
            t.Phone.Marker("104");
            Assert.Contains("setNewPointBtn", t.Screen);
        }

        [Fact]
        public void ANewPointReplacesAnUnavailableOne()
        {
            using var t = AtGroup(0, "106");
            t.Phone.Click("setNewPointBtn");
            // The steps are: Ok on the instructions, a tap on the map for the spot, Yes to
            // confirm, then the address.
            t.Phone.Press("Ok");
            t.Phone.MapClick(51.5262, -0.1049);
            t.Phone.Press("Yes");
            t.Phone.Type("addresssString", "9 New Road");
            t.Phone.Click("okBtn");

            Assert.Contains("marker \"109\" (51.5262, -0.1049) blackhilightsignal", t.Screen);
            Assert.Contains("line (51.525, -0.105) - (51.5262, -0.1049)", t.Screen);
            TestPoint added = Point(t, 109);
            // The new point keeps the id of the point it replaces, and the line is redrawn from
            // 106's position to the new spot.
            Assert.Equal(106, added.OriginalTestID);
            Assert.Equal("9 New Road", added.Address);
        }

        [Fact]
        public void ADeletedPointLeavesTheReloadedMap()
        {
            using var t = AtGroup(0, "105");
            t.Phone.Click("deletePointBtn");
            t.Phone.Press("Yes");
            Assert.Contains("toasts: Test point deleted", t.Screen);
            Assert.DoesNotContain("marker \"105\"", t.Screen);
            Assert.Null(Point(t, 105));
        }

        [Fact]
        public void APointsNotesAreUpdatedUpTo255Characters()
        {
            using var t = AtGroup(0, "102");
            t.Phone.Click("MakeNotesBtn");
            Assert.Contains("NotesString EditText \"Waiting for the logger\"", t.Screen);
            t.Phone.Type("NotesString", "Ring the bell");
            t.Phone.Click("okNoteBtn");
            Assert.Contains("-- dialog \"Updated\"", t.Screen);
            Assert.Equal("Ring the bell", Point(t, 102).Notes);
            t.Phone.Press("Ok");

            t.Phone.Click("MakeNotesBtn");
            // 256 characters is one over the limit. The server refuses them and keeps the previous
            // notes.
            t.Phone.Type("NotesString", new string('x', 256));
            t.Phone.Click("okNoteBtn");
            Assert.Contains("-- dialog \"Failed to update notes\"", t.Screen);
            Assert.Equal("Ring the bell", Point(t, 102).Notes);
        }

        [Fact]
        public void RefreshBackAndExit()
        {
            using var t = AtGroup(0, "101");
            t.Phone.Click("RefreshButton");
            // Refresh clears the selection, so the point's buttons disappear.
            Assert.DoesNotContain("runTestButton", t.Screen);
            t.Phone.Click("exitBtn");
            Assert.Contains("in the background (SignalTestActivity)", t.Screen);
            t.Phone.Open();
            t.Phone.Click("backBtn");
            Assert.Contains("== DMAListActvity \"Surveys\"", t.Screen);
        }

        [Fact]
        public void IsValidSerialAnswersForTheUsersLoggersOnly()
        {
            // Starting the phone runs the server and sets its address, which the static call uses.
            using var t = TestPhone.Start();
            // Serials are matched without regard to case, so 5a0001 finds 5A0001.
            Assert.True(APIService.IsValidSerial("5a0001", "aaaaaaaa-0000-0000-0000-000000000001"));
            Assert.False(APIService.IsValidSerial("FF0001", "aaaaaaaa-0000-0000-0000-000000000001"));
        }
    }
}
