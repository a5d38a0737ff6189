/*
 * Checks the DMA list screen against the server: what it shows for the logged-in technician,
 * opening a DMA or a survey group, and the create, rename, status, delete and email actions. Each
 * action is checked both on screen and in ServerState. Row indexes passed to Click and Item follow
 * the list's order, with North Zone, South Zone and Empty DMA in rows 0 to 2. Two tests stop the
 * server to get the no network alert.
 */
using System.Linq;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class DMAListTests
    {
        /// <summary>
        /// Returns a logged-in phone on the list opened by button, which is dmaButton for DMAs or
        /// surveyButton for survey groups. The caller owns the phone and disposes it.
        /// </summary>
        private static TestPhone AtDMAList(string button = "dmaButton")
        {
            var t = TestPhone.Start();
            t.LogIn();
            t.Phone.Click(button);
            return t;
        }

        [Fact]
        public void TheDMAListShowsTheTechniciansDMAsAndMarksTheEmptyOne()
        {
            using var t = AtDMAList();
            string screen = t.Screen;
            // Three rows are expected for this technician, and Bob's DMA must be left out. South
            // Zone's status is followed by its rename button, while Empty DMA's status is followed
            // by the No loggers label.
            Assert.Contains("dmaListView ListView: 3 rows", screen);
            Assert.Contains("dmaNameText TextView \"South Zone\"\n      dmaStatusText TextView \"Recovery\"\n      renameDmaBtn", screen);
            Assert.Contains("dmaNameText TextView \"Empty DMA\"\n      dmaStatusText TextView \"Active\"\n      dmaEmptyText TextView \"No loggers\"", screen);
            Assert.DoesNotContain("Bob's DMA", screen);
        }

        [Fact]
        public void WithTheServerDownTheListShowsTheNoNetworkAlert()
        {
            using var t = TestPhone.Start();
            t.LogIn();
            // The server stops after login, so loading the list fails and the no network dialog is
            // shown instead.
            t.StopServer();
            t.Phone.Click("dmaButton");
            Assert.Contains("-- dialog \"No network connection\"", t.Screen);
        }

        [Fact]
        public void TappingASurveyGroupOpensItsSignalTests()
        {
            using var t = AtDMAList("surveyButton");
            // The survey button lists two groups, and a tap opens the group's signal tests, not a
            // DMA screen.
            Assert.Contains("dmaListView ListView: 2 rows", t.Screen);
            t.Phone.Item("dmaListView", 0);
            Assert.Contains("== SignalTestActivity \"Signal test for Survey Group A\"", t.Screen);
        }

        [Fact]
        public void TappingADMAOpensItsScreen()
        {
            using var t = AtDMAList();
            t.Phone.Item("dmaListView", 1);
            Assert.Contains("== DMAActivity \"South Zone\"", t.Screen);
        }

        [Fact]
        public void ACreatedDMAJoinsTheListTheManagerAndTheServer()
        {
            using var t = AtDMAList();
            t.Phone.Type("newDmaName", "West Zone");
            t.Phone.Click("createDmaBtn");

            // The new DMA must appear in three places: the list, DMAManger's list for the current
            // technician, and the server under the manager's TechnicianID.
            Assert.Contains("dmaNameText TextView \"West Zone\"", t.Screen);
            Assert.Contains(DMAManger.GetInstance().DMAsForCurrentTechnician, d => d.Name == "West Zone");
            Assert.Contains(t.Server.State.DMAs, d => d.Name == "West Zone" && d.TechnicianID == DMAManger.GetInstance().TechnicianID);
        }

        [Fact]
        public void RenamingADMAAfterTheDashboardRoundTripShowsAndStoresTheNewName()
        {
            using var t = AtDMAList();
            // the DMA screen's Dashboard opens a second list, whose load gives the manager a new list
            t.Phone.Item("dmaListView", 0);
            t.Phone.Click("gotodash");
            t.Phone.Back();
            t.Phone.Back();
            // The rename uses row 1, South Zone, whose server Id is 2. The check is that the list
            // shown after the round trip still updates.
            t.Phone.Click("renameDmaBtn", 1);
            t.Phone.Type("InputText", "South Side");
            t.Phone.Click("BtnOk");

            Assert.Contains("dmaNameText TextView \"South Side\"", t.Screen);
            Assert.Equal("South Side", t.Server.State.DMAs.Single(d => d.Id == 2).Name);
        }

        [Fact]
        public void CompletingADMAShowsItsNewStatus()
        {
            using var t = AtDMAList();
            // Completing North Zone moves its shown status from Active to Recovery and sets its
            // server Status to 2.
            t.Phone.Click("statusDmaBtn", 0);

            Assert.Contains("dmaNameText TextView \"North Zone\"\n      dmaStatusText TextView \"Recovery\"", t.Screen);
            Assert.Equal(2, t.Server.State.DMAs.Single(d => d.Id == 1).Status);
        }

        [Fact]
        public void ADMAIsDeletedOnlyAfterConfirming()
        {
            using var t = AtDMAList();
            // No leaves the DMA in place. Only Yes removes it from the list and removes Id 3 from
            // the server.
            t.Phone.Click("deleteDmaBtn", 2);
            t.Phone.Press("No");
            Assert.Contains("\"Empty DMA\"", t.Screen);

            t.Phone.Click("deleteDmaBtn", 2);
            t.Phone.Press("Yes");
            Assert.DoesNotContain("\"Empty DMA\"", t.Screen);
            Assert.DoesNotContain(t.Server.State.DMAs, d => d.Id == 3);
        }

        [Fact]
        public void EmailingADMAReportsTheResult()
        {
            using var t = AtDMAList();
            // The dialog names the DMA that was emailed. The free text no address is expected to
            // fail.
            t.Phone.Click("emailDmaBtn", 0);
            t.Phone.Type("InputText", "client@example.com");
            t.Phone.Click("BtnOk");
            Assert.Contains("-- dialog \"Email sent\"\n  North Zone was emailed", t.Screen);

            t.Phone.Press("Ok");
            t.Phone.Click("emailDmaBtn", 0);
            t.Phone.Type("InputText", "no address");
            t.Phone.Click("BtnOk");
            Assert.Contains("-- dialog \"Failed to send email\"", t.Screen);
        }

        [Fact]
        public void TheListsTasksShowTheirFailureAndNoNetworkAlerts()
        {
            using var t = AtDMAList();
            // Creating with nothing typed in the name box is refused with Failed to create DMA.
            t.Phone.Click("createDmaBtn");
            Assert.Contains("-- dialog \"Failed to create DMA\"", t.Screen);
            t.Phone.Press("Ok");

            // With the server stopped, the status change gives the no network alert and the list
            // keeps North Zone at Active.
            t.StopServer();
            t.Phone.Click("statusDmaBtn", 0);
            Assert.Contains("-- dialog \"No network connection\"", t.Screen);
            Assert.Contains("dmaNameText TextView \"North Zone\"\n      dmaStatusText TextView \"Active\"", t.Screen);
        }
    }
}
