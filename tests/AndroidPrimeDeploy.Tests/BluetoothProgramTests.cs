/*
 * Drives the app through a scripted phone and a server to check choosing a Bluetooth module, the
 * program page, programming a logger once a GPS fix arrives, and the configure screen. Each test
 * starts a fresh TestPhone and logs in, either directly or through WithModule and AtProgramPage;
 * AtProgramPage builds on WithModule, so the module is already chosen before the program page
 * opens. Each test checks what the app shows by searching the Screen text dump, and checks server
 * effects in the lists of ServerState. The order of clicks, presses, GPS fixes and Bluetooth
 * changes in a test is the order in which the app sees those events.
 */
using System.Linq;
using PrimeDeployServer;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class BluetoothProgramTests
    {
        /// <summary>
        /// Adds one module to the scan, opens the chooser, picks row 0 and confirms with Yes, so
        /// the phone ends on the home screen with that module chosen. The default product 2 is the
        /// one the programming tests expect to be read as Enigma 3m FM. The caller owns the
        /// returned phone and disposes it.
        /// </summary>
        private static TestPhone WithModule(string serial = "C0FFEE", int product = 2)
        {
            var t = TestPhone.Start();
            t.LogIn();
            t.Phone.Ble("IR1", "00:11:22:33:44:55", serial, product);
            t.Phone.Click("bluetoothButton");
            t.Phone.Item("ScannedDevicesListView", 0);
            t.Phone.Click("ChooseDeviceCloseBtn");
            t.Phone.Press("Yes");
            return t;
        }

        /// <summary>
        /// Opens the first DMA of the list and then its program page, so every test that uses this
        /// helper programs into that DMA. The map test shows that this DMA is North Zone.
        /// </summary>
        private static TestPhone AtProgramPage(string serial = "C0FFEE", int product = 2)
        {
            TestPhone t = WithModule(serial, product);
            t.Phone.Click("dmaButton");
            t.Phone.Item("dmaListView", 0);
            t.Phone.Click("programbtn");
            return t;
        }

        /// <summary>
        /// Single throws when no logger or more than one logger has this name. A serial the server
        /// lacks therefore fails the test here, not in a later assertion.
        /// </summary>
        private static Logger Logger(TestPhone t, string serial) => t.Server.State.Loggers.Single(l => l.Name == serial);

        [Fact]
        public void AChosenModuleIsRememberedAndTheHomeScreenOpens()
        {
            using var t = TestPhone.Start();
            t.LogIn();
            // Two modules are added, and the scan is expected to list them in the order they were
            // added, with IR1 in row 0.
            t.Phone.Ble("IR1", "00:11:22:33:44:55", "C0FFEE", 2);
            t.Phone.Ble("IR2", "00:11:22:33:44:66", "BEEF01", 1);
            t.Phone.Click("bluetoothButton");
            Assert.Contains("ScanMessageTextView TextView \"Ready\"", t.Screen);
            Assert.Contains("ScannedDevicesListView ListView: 2 rows\n      [0]\n        text1 TextView \"IR1\"", t.Screen);

            // Closing the chooser before any row is picked gives the Device not selected dialog.
            // After Ok, row 1 (IR2) is picked.
            t.Phone.Click("ChooseDeviceCloseBtn");
            Assert.Contains("-- dialog \"Device not selected\"", t.Screen);
            t.Phone.Press("Ok");
            t.Phone.Item("ScannedDevicesListView", 1);
            t.Phone.Click("ChooseDeviceCloseBtn");
            Assert.Contains("You have chosen IR2. Continue?", t.Screen);
            t.Phone.Press("Yes");

            Assert.Contains("== StartActivity", t.Screen);
            // The choice is checked where the app keeps it: the PrimeDeploy shared preferences
            // hold the address and the name of IR2.
            var prefs = t.Phone.TopActivity.GetSharedPreferences("PrimeDeploy", 0);
            Assert.Equal("00:11:22:33:44:66", prefs.GetString("BluetoothDeviceAddress", ""));
            Assert.Equal("IR2", prefs.GetString("BluetoothName", ""));
        }

        [Fact]
        public void TheScanSaysWhenNothingIsInRangeAndTurnsBluetoothOnWhenAsked()
        {
            using var t = TestPhone.Start();
            t.LogIn();
            // With Bluetooth off, the chooser first asks to turn it on. After Yes no module has
            // been added yet, so the scan shows the location message.
            t.Phone.Bluetooth(false);
            t.Phone.Click("bluetoothButton");
            Assert.Contains("-- dialog \"Bluetooth is not enabled\"", t.Screen);
            t.Phone.Press("Yes");
            Assert.Contains("\"Unable to discover BLE devices. Check to see if location is enabled on this device\"", t.Screen);

            // A module added after the first scan is picked up by Refresh.
            t.Phone.Ble("IR1", "00:11:22:33:44:55", "C0FFEE", 2);
            t.Phone.Click("RefreshBtn");
            Assert.Contains("ScannedDevicesListView ListView: 1 rows", t.Screen);
            t.Phone.Click("BackBtn_scan");
            Assert.Contains("== StartActivity", t.Screen);
            t.Phone.Click("bluetoothButton");
            // ExitBtn puts the app in the background with the chooser still the top activity.
            t.Phone.Click("ExitBtn");
            Assert.Contains("in the background (BluetoothSelectActivity)", t.Screen);
        }

        [Fact]
        public void TheProgramPageShowsTheModuleAndTheSavedConfiguration()
        {
            using var t = AtProgramPage();
            Assert.Contains("ResultTextView TextView \"Current selected device: IR1\"", t.Screen);
            // The page shows 02:00 and 2 min from the saved configuration. These differ from the
            // 01:00 and 3 that the configure screen shows, so the two screens do not share one
            // source here.
            Assert.Contains("ConfigStartTime TextView \"Start Time: 02:00 hrs\"", t.Screen);
            Assert.Contains("ConfigCommisionDelay TextView \"Commission delay: 2 min\"", t.Screen);

            // ProgSetupBtn reopens the chooser. Choosing again returns to the program page, not to
            // the home screen as in WithModule.
            t.Phone.Click("ProgSetupBtn");
            t.Phone.Item("ScannedDevicesListView", 0);
            t.Phone.Click("ChooseDeviceCloseBtn");
            t.Phone.Press("Yes");
            Assert.Contains("== ProgramActivity", t.Screen);
        }

        [Fact]
        public void ProgrammingALoggerOfTheAccountAddsItToTheDMAAtTheFix()
        {
            using var t = AtProgramPage();
            t.Phone.Click("ProgramBtn");
            // Programming waits for a GPS fix, and the fix sent next lets it finish. For that
            // reason the result and the server changes are checked only after the fix.
            Assert.Contains("GPSMessageTextView TextView \"Waiting for GPS Location..\"", t.Screen);
            t.Phone.Gps(51.51, -0.13);

            string screen = t.Screen;
            Assert.Contains("ResultTextView TextView \"Logger is programmed and ready\"", screen);
            Assert.Contains("Product: Enigma 3m FM", screen);
            Assert.Contains("Serial number: C0FFEE", screen);
            Assert.Contains("-- dialog \"Logger added\"", screen);
            // The logger is already in DMA 1 while the Logger added dialog is showing, before any
            // choice is made about its position.
            Assert.Equal(1, Logger(t, "C0FFEE").DMA);
            t.Phone.Press("Ok");
            // Just update position stores the fix on the logger itself, so its latitude becomes
            // 51.51.
            t.Phone.Press("Just update position");
            Assert.Contains("-- dialog \"Logger Programmed\"", t.Screen);
            Assert.Equal(51.51, Logger(t, "C0FFEE").Latitude);
        }

        [Fact]
        public void ProgrammingALoggerOfAnotherDMAMovesItHere()
        {
            // Serial BEEF01 with product 1 is read as Phocus 3m. Because the fix is sent before
            // ProgramBtn, the result is already on screen right after the click.
            using var t = AtProgramPage("BEEF01", 1);
            t.Phone.Gps(51.52, -0.14);
            t.Phone.Click("ProgramBtn");
            Assert.Contains("Product: Phocus 3m", t.Screen);
            t.Phone.Press("Ok");
            // Create deployment adds a deployment at the fix and points the logger's DeploymentId
            // at it, and the logger now belongs to DMA 1.
            t.Phone.Press("Create deployment");

            Assert.Contains("-- dialog \"Logger Programmed\"", t.Screen);
            Logger logger = Logger(t, "BEEF01");
            Assert.Equal(1, logger.DMA);
            Assert.Contains(t.Server.State.Deployments, d => d.Id == logger.DeploymentId && d.Latitude == 51.52);
        }

        [Fact]
        public void ProgrammingALoggerTheAccountDoesNotHaveSaysItWasNotFound()
        {
            // Serial 777777 is expected to match no logger of this account, so programming ends in
            // the Logger not found dialog.
            using var t = AtProgramPage("777777");
            t.Phone.Gps(51.52, -0.14);
            t.Phone.Click("ProgramBtn");
            Assert.Contains("-- dialog \"Logger not found\"", t.Screen);
        }

        [Fact]
        public void ProgrammingFailsForAnUnknownProductADroppedConnectionOrTwice()
        {
            // Product 0 is not a known logger type, so the user config write fails once the fix
            // arrives.
            using var t = AtProgramPage("C0FFEE", 0);
            t.Phone.Click("ProgramBtn");
            // A second ProgramBtn while the first run still waits for GPS is refused with Already
            // programming.
            t.Phone.Click("ProgramBtn");
            Assert.Contains("-- dialog \"Already programming\"", t.Screen);
            t.Phone.Press("Ok");
            t.Phone.Gps(51.52, -0.14);
            Assert.Contains("ResultTextView TextView \"Failed to send User config write to the IR Comms. Logger type was not found\"", t.Screen);

            // With Bluetooth off, the next run fails at connecting, and no GPS fix is needed to
            // get that result.
            t.Phone.Bluetooth(false);
            t.Phone.Click("ProgramBtn");
            Assert.Contains("ResultTextView TextView \"Failed to connect to the IR device, please try again\"", t.Screen);
        }

        [Fact]
        public void WhileWaitingToProgramTheResultsAndTheDeviceStay()
        {
            using var t = AtProgramPage();
            t.Phone.Click("ProgramBtn");
            // While a run waits for GPS, both clearing the results and clearing the device are
            // refused.
            t.Phone.Click("ProgClearResultBtn");
            Assert.Contains("-- dialog \"Unable to clear results\"", t.Screen);
            t.Phone.Press("Ok");
            t.Phone.Click("ProgClearDeviceBtn");
            Assert.Contains("-- dialog \"Unable to clear device\"", t.Screen);
            t.Phone.Press("Ok");

            // ProgStopBtn ends the wait and removes the GPS message, after which clearing the
            // device succeeds. The default x passed to GetString shows that the stored address is
            // set to empty, not removed.
            t.Phone.Click("ProgStopBtn");
            Assert.DoesNotContain("GPSMessageTextView", t.Screen);
            t.Phone.Click("ProgClearDeviceBtn");
            Assert.Contains("-- dialog \"Device cleared\"", t.Screen);
            Assert.Equal("", t.Phone.TopActivity.GetSharedPreferences("PrimeDeploy", 0).GetString("BluetoothDeviceAddress", "x"));
        }

        [Fact]
        public void TheProgramPagesButtonsGoWhereTheySay()
        {
            using var t = AtProgramPage();
            t.Phone.Gps(51.52, -0.14);
            t.Phone.Click("ProgramBtn");
            // Ok dismisses the Logger added dialog and Cancel declines the position choice. The
            // logger info then stays up until CloseLoggerInfoBtn hides the command output.
            t.Phone.Press("Ok");
            t.Phone.Press("Cancel");
            t.Phone.Click("CloseLoggerInfoBtn");
            Assert.DoesNotContain("CommandOutput", t.Screen);
            // Clearing the results brings back the selected device line.
            t.Phone.Click("ProgClearResultBtn");
            Assert.Contains("ResultTextView TextView \"Current selected device: IR1\"", t.Screen);

            // The map opens the page's own DMA, North Zone, whose title counts 7 loggers.
            t.Phone.Click("ProgMapBtn");
            Assert.Contains("== DeployActivity \"North Zone\" / \"Total loggers : 7\"", t.Screen);
            t.Phone.Back();
            // Dashboard and ProgBackBtn both lead to the DMA list, and each Back returns to the
            // program page before the next button is tried.
            t.Phone.Click("ProgDashboardBtn");
            Assert.Contains("== DMAListActvity \"DMAs\"", t.Screen);
            t.Phone.Back();
            t.Phone.Click("ProgBackBtn");
            Assert.Contains("== DMAListActvity \"DMAs\"", t.Screen);
            t.Phone.Back();
            t.Phone.Click("ProgExitBtn");
            Assert.Contains("in the background (ProgramActivity)", t.Screen);
        }

        [Fact]
        public void ConfigureNeedsAModuleShowsTheDefaultsAndKeepsTheDelayInRange()
        {
            using (var t = AtProgramPage())
            {
                t.Phone.Click("ConfigureBtn");
                Assert.Contains("startTimeEdit_configactivity EditText \"01:00\"", t.Screen);
                Assert.Contains("commsdelayEdit_configactivity EditText \"3\"", t.Screen);
                // The delay box drops the keystroke that would make 45 and keeps 4, while 25 is
                // taken whole.
                t.Phone.Type("commsdelayEdit_configactivity", "45");
                Assert.Contains("commsdelayEdit_configactivity EditText \"4\"", t.Screen);
                t.Phone.Type("commsdelayEdit_configactivity", "25");
                Assert.Contains("commsdelayEdit_configactivity EditText \"25\"", t.Screen);
                // an empty delay reads as 0
                t.Phone.Type("commsdelayEdit_configactivity", "");
                t.Phone.Click("saveConfigBtn_configactivity");
                Assert.Contains("ConfigCommisionDelay TextView \"Commission delay: 0 min\"", t.Screen);
            }
            // SelectedBluetoothDevice is static, so it outlives the first phone. It is cleared
            // before logging in so that Configure finds no module and asks for one.
            using (var t = TestPhone.Start())
            {
                AndroidPrimeDeploy.Services.Common.SelectedBluetoothDevice = null;
                t.LogIn();
                t.Phone.Click("dmaButton");
                t.Phone.Item("dmaListView", 0);
                t.Phone.Click("programbtn");
                t.Phone.Click("ConfigureBtn");
                Assert.Contains("-- dialog \"Select a device\"", t.Screen);
            }
        }

        [Fact]
        public void ASavedConfigurationOpensTheProgramPageOfTheSameDMA()
        {
            using var t = AtProgramPage();
            t.Phone.Click("ConfigureBtn");
            // Tapping the start time opens a time picker, and SetTime 4:30 fills the box with
            // 04:30.
            t.Phone.Click("startTimeEdit_configactivity");
            t.Phone.SetTime(4, 30);
            Assert.Contains("startTimeEdit_configactivity EditText \"04:30\"", t.Screen);
            t.Phone.Type("commsdelayEdit_configactivity", "10");
            // Checking time sync shows the frequency box, starting at 0.
            t.Phone.Click("timesyncCheckBox");
            Assert.Contains("frequencyEdit_configactivity EditText \"0\"", t.Screen);
            t.Phone.Type("frequencyEdit_configactivity", "2.5");
            t.Phone.Click("saveConfigBtn_configactivity");

            // Saving returns to the program page with the new values, and its map still opens
            // North Zone, the same DMA as before.
            Assert.Contains("ConfigStartTime TextView \"Start Time: 04:30 hrs\"", t.Screen);
            Assert.Contains("ConfigCommisionDelay TextView \"Commission delay: 10 min\"", t.Screen);
            Assert.Contains("ConfigFrequency TextView \"Time sync Frequency:2.5MHz\"", t.Screen);
            t.Phone.Click("ProgMapBtn");
            Assert.Contains("== DeployActivity \"North Zone\"", t.Screen);
        }

        [Fact]
        public void ProgrammingFromConfigureShowsTheResultThere()
        {
            using var t = AtProgramPage();
            t.Phone.Gps(51.52, -0.14);
            t.Phone.Click("ConfigureBtn");
            // The fix is already in, so programming from the configure screen finishes at once and
            // its result is shown in the configure screen's own result text.
            t.Phone.Click("programBtn_configactivity");
            Assert.Contains("rsltTxt_configactivity TextView \"Module is ready\"", t.Screen);
            Assert.Contains("Serial number: C0FFEE", t.Screen);
        }
    }
}
