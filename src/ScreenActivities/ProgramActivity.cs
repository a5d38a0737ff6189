/*
 * Drives one screen that programs a Bluetooth logger with the current location and then registers
 * it against the DMA passed in by the launching intent. Pressing Program sets InProgrammingMode
 * and asks for a location fix. The first fix is stored in CommandBuilder.Location and starts a
 * background thread that opens a GATT connection, handing the callback the start time, delay and
 * frequency read from shared preferences. The internal methods report progress, errors and success
 * for other classes to call; each switches to the UI thread before touching views. Success then
 * chains API tasks that find the logger by serial, move or add it to this DMA and offer to record
 * a deployment.
 */
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Widget;
using AndroidPrimeDeploy.Adapters;
using AndroidPrimeDeploy.BackgroundAPITasks;
using AndroidPrimeDeploy.Callbacks;
using static AndroidPrimeDeploy.Callbacks.Gattcallback;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using Java.Util;
using Android.Graphics;
using AlertDialog = Android.App.AlertDialog;
using Android.Views;
using Result = AndroidPrimeDeploy.BackgroundAPITasks.Result;

namespace AndroidPrimeDeploy.ScreenActivities
{
    /// <summary>
    /// Locked to portrait; the activity receives location fixes through ILocationListener and
    /// permission answers through the compat callback interface.
    /// </summary>
    [Activity(Label = "Program logger", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProgramActivity : Activity, ILocationListener, ActivityCompat.IOnRequestPermissionsResultCallback
    {

        readonly UUID SERVICE_UUID = UUID.FromString("0000fefb-0000-1000-8000-00805f9b34fb");
        private List<ScanFilter> filters = new List<ScanFilter>();
        private BluetoothScanCallback m_scanCallback = new BluetoothScanCallback();

        //Layouts
        private LinearLayout TopLinearLayout;
        /// <summary>
        /// Only SetSelectedItemColour reads this list, recolouring its visible rows.
        /// </summary>
        private ListView ScannedDevicesListView;
        /// <summary>
        /// Shown or hidden together with the Program and Configure buttons by the two visibility
        /// helpers.
        /// </summary>
        private LinearLayout DefaultDataLayout;

        /// <summary>
        /// Static, so one adapter reference is shared by every instance of this activity and can be
        /// reached without an activity reference.
        /// </summary>
        public static ScannedDevicesAdapter m_listAdapter;

        //Our views
        private TextView InstructionLayout;
        /// <summary>
        /// Shows the waiting-for-GPS text and then the rounded coordinates of the fix; hidden again
        /// by Stop and ClearResults.
        /// </summary>
        private TextView gpsMessageTextView;
        /// <summary>
        /// Main status line for the selected device, progress and errors; the callback methods look
        /// it up again by the same id, so they write to this same view.
        /// </summary>
        private TextView ResultTextView;
        /// <summary>
        /// Visible only while a programming run is in progress; every finishing path (success,
        /// error, disconnect, stop) hides it.
        /// </summary>
        private ProgressBar progressBar;
        private TextView DeviceSelected;
        private Button ProgramBtn;
        private Button ConfigureBtn;
        private Button ProgClearBtn;

        //Thread where program runs on
        private Thread backgroundThread;

        //Will need this as threads cannot send results to UI
        private Handler m_handler;

        //Will need a gatt callback in this program
        protected Gattcallback _gattCallback = new Gattcallback();

        //Location things
        private LocationManager locationManager;
        /// <summary>
        /// Provider name chosen by GetBestProvider; overwritten on each attempt and null when no
        /// enabled provider matches the criteria.
        /// </summary>
        private String provider = "";

        //Stores DMA infomation
        private int m_DMAID;
        /// <summary>
        /// Taken from the DMA_NAME intent extra; GoToMapPage calls ToString on it, so it has to be
        /// non-null by then.
        /// </summary>
        private string m_DMAName;

        //Configure stuff
        private int StartHours = 2;
        /// <summary>
        /// These configuration values hold their defaults (start 02:00, 2 minute delay, frequency
        /// 0) until PopulateDefaults finds a saved configuration; ConnectGatt passes all four to
        /// the GATT callback on each run.
        /// </summary>
        private int CommsDelay = 2;
        private int StartMinutes;
        private float TimeSyncFrequency;

        //Stores the API serial ID once one has been found
        private long m_programmedLoggerID;

        //Flag that i want this program to not switch pages while programming a logger
        private bool InProgrammingMode;

        /// <summary>
        /// Filled in by SetSerialNumber; UpdateLoggerToDMA matches it against logger names, and the
        /// alert texts quote it.
        /// </summary>
        private string m_CurrentProgrammedSerial; //Current serial number
        private DisplayDMA m_newDMA; //New item to add to dmas

        /// <summary>
        /// Reads the DMA id and name from the launching intent, builds the views, restores the
        /// remembered Bluetooth device and starts the logger loader service.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Window features must be requested before SetContentView adds content, or Android
            // throws.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ProgramPage);
            //get the dma id thats been sent
            String loggerDMA = Intent.GetStringExtra("DMA_ID");
            // Convert.ToInt32 gives 0 for a missing (null) extra and throws FormatException for
            // non-numeric text; "42" becomes 42.
            m_DMAID = Convert.ToInt32(loggerDMA);
            m_DMAName = Intent.GetStringExtra("DMA_NAME");
            // Must run before GetStoredBluetoothDeviceFromPhone, which writes into ResultTextView
            // found here.
            SetUpEvents();
            m_handler = new Handler();
            GetStoredBluetoothDeviceFromPhone();
            RefreshUnassignedLoggers();


        }

        /// <summary>
        /// Finds the views kept in fields, attaches every button handler and then fills the
        /// configuration summary.
        /// </summary>
        private void SetUpEvents()
        {

            TopLinearLayout = FindViewById<LinearLayout>(Resource.Id.TopLayout);
            ProgramBtn = FindViewById<Button>(Resource.Id.ProgramBtn);
            ConfigureBtn = FindViewById<Button>(Resource.Id.ConfigureBtn);
            var BackBtn = FindViewById<Button>(Resource.Id.ProgBackBtn);
            var DashboardBtn = FindViewById<Button>(Resource.Id.ProgDashboardBtn);
            var SetupBtn = FindViewById<Button>(Resource.Id.ProgSetupBtn);
            var ProgStopBtn = FindViewById<Button>(Resource.Id.ProgStopBtn);
            var MapBtn = FindViewById<Button>(Resource.Id.ProgMapBtn);
            ProgClearBtn = FindViewById<Button>(Resource.Id.ProgClearResultBtn);

            ScannedDevicesListView = FindViewById<ListView>(Resource.Id.ScannedDevicesListView);

            DeviceSelected = FindViewById<TextView>(Resource.Id.DeviceSelectedTextView);
            DefaultDataLayout = FindViewById<LinearLayout>(Resource.Id.DefaultValuesLayout);

            ProgramBtn.Click += ProgramBtn_Click;
            BackBtn.Click += BackBtn_Click;
            DashboardBtn.Click += DashboardBtn_Click;
            SetupBtn.Click += SetupBtn_Click;
            ConfigureBtn.Click += ConfigureBtn_Click;
            ProgClearBtn.Click += ProgClearBtn_Click;
            ProgStopBtn.Click += ProgStopBtn_Click;
            MapBtn.Click += MapBtn_Click;
            FindViewById<Button>(Resource.Id.ProgClearDeviceBtn).Click += ClearDevice_Click;
            FindViewById<Button>(Resource.Id.CloseLoggerInfoBtn).Click += CloseLoggerInfo_Click;
            FindViewById<Button>(Resource.Id.ProgExitBtn).Click += ExitBtn_Click;

            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBarPrime);
            gpsMessageTextView = FindViewById<TextView>(Resource.Id.GPSMessageTextView);
            gpsMessageTextView.SetTextColor(Color.ParseColor("#00243b"));
            ResultTextView = FindViewById<TextView>(Resource.Id.ResultTextView);
            ResultTextView.SetTextColor(Color.ParseColor("#00243b"));

            // Called last so the three configuration TextViews are already inflated when
            // PopulateDefaults writes them.
            PopulateDefaults();
        }

        private void DashboardBtn_Click(object sender, EventArgs e)
        {
            Intent dmaListScreen = new Intent(this, typeof(DMAListActvity));
            // Opens the DMA list with the survey-only flag off, the same intent BackBtn_Click
            // sends.
            dmaListScreen.PutExtra("JustSurveyDMAs", false);
            StartActivity(dmaListScreen);
        }

        /// <summary>
        /// Shows the start time, commission delay and time sync frequency that the next programming
        /// run will send.
        /// </summary>
        private void PopulateDefaults()
        {
            var StartTime = FindViewById<TextView>(Resource.Id.ConfigStartTime);
            var CommisionDelay = FindViewById<TextView>(Resource.Id.ConfigCommisionDelay);
            var Frequency = FindViewById<TextView>(Resource.Id.ConfigFrequency);
            ISharedPreferences prefs = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            bool Saved = prefs.GetBoolean("ConfigSaved", false);
            // Saved values replace the field defaults only once ConfigSaved is true; until then
            // the defaults from the field initialisers are shown.
            if (Saved)
            {
                StartHours = prefs.GetInt("StartHours", 2);
                StartMinutes = prefs.GetInt("StartMinutes", 0);
                TimeSyncFrequency = prefs.GetFloat("TimeSyncFrequency", 00.00f);
                CommsDelay = prefs.GetInt("CommsDelay", 2);
            }

            string StartHourString = StartHours.ToString();
            string StartMinsString = StartMinutes.ToString();

            // Zero-pads each part to two digits, so 7 hours 5 minutes prints "07:05" while 14:30
            // stays "14:30".
            if (StartHours < 10)
            {
                StartHourString = "0" + StartHourString;
            }

            if (StartMinutes < 10)
            {
                StartMinsString = "0" + StartMinsString;
            }

            StartTime.Text = "Start Time: " + StartHourString + ":" + StartMinsString + " hrs";
            CommisionDelay.Text = "Commission delay: " + CommsDelay.ToString() + " min";
            Frequency.Text = "Time sync Frequency:" + TimeSyncFrequency.ToString() + "MHz";
        }

        /// <summary>
        /// Configuration is only allowed once a device is selected; the DMA id and name go along so
        /// ConfigureActivity can pass them back.
        /// </summary>
        private void ConfigureBtn_Click(object sender, EventArgs e)
        {
            //If they havent picked a device, dont let them continue
            if (Common.SelectedBluetoothDevice != null)
            {
                //Need to set things up and go to configuration page
                Intent configureScreen = new Intent(this, typeof(ConfigureActivity));
                configureScreen.PutExtra("DMA_ID", m_DMAID.ToString());
                configureScreen.PutExtra("DMA_NAME", m_DMAName);
                StartActivity(configureScreen);
            }
            else
            {
                Common.ShowAlert("Select a device", "Device needs to be selelctd and paired in order to configure the logger", this);
            }
        }

        /// <summary>
        /// Abandons a run that is still waiting for GPS: it hides the progress views, clears the
        /// command output and drops the programming flag.
        /// </summary>
        private void ProgStopBtn_Click(object sender, EventArgs e)
        {
            progressBar.Visibility = ViewStates.Gone;
            gpsMessageTextView.Visibility = ViewStates.Gone;

            TextView resultDisplay2;
            resultDisplay2 = FindViewById<TextView>(Resource.Id.CommandOutput);
            resultDisplay2.Text = "";
            // Re-reading the stored device also rewrites ResultTextView with the current device
            // line.
            GetStoredBluetoothDeviceFromPhone();

            //Stop connecting
            InProgrammingMode = false;

            // Removing the listener stops a pending fix from reaching OnLocationChanged, so
            // ProgramDevice is not started; locationManager is null until Program has been pressed
            // once.
            if (locationManager != null)
            {
                locationManager.RemoveUpdates(this);
            }
        }

        /// <summary>
        /// Unlike Stop, this leaves the progress bar and InProgrammingMode as they are.
        /// </summary>
        private void ClearResults()
        {
            gpsMessageTextView.Visibility = ViewStates.Gone;
            TextView resultDisplay2;
            resultDisplay2 = FindViewById<TextView>(Resource.Id.CommandOutput);
            resultDisplay2.Text = "";
            GetStoredBluetoothDeviceFromPhone();
        }

        private void ProgClearBtn_Click(object sender, EventArgs e)
        {

            // While a run is active the command output must stay visible, so clearing is refused.
            if (!InProgrammingMode)
            {
                ClearResults();
            }
            else
            {
                Common.ShowAlert("Unable to clear results", "The logger is now being programmed, you will be not able to clear the results until it has completed", this);
            }


        }

        /// <summary>
        /// Opens device selection with FromProgPage set and the DMA details attached, so the device
        /// page knows it was opened from here and has the DMA details.
        /// </summary>
        private void SetupBtn_Click(object sender, EventArgs e)
        {


            Intent devicesScreen = new Intent(this, typeof(BluetoothSelectActivity));
            devicesScreen.PutExtra("FromProgPage", true);
            //Turn on bluetooth and go to bluetooth stuff
            devicesScreen.PutExtra("DMA_ID", m_DMAID.ToString());
            devicesScreen.PutExtra("DMA_NAME", m_DMAName);
            StartActivity(devicesScreen);
        }

        /// <summary>
        /// Forgets the selected device both in memory and in preferences; an empty address is what
        /// GetStoredBluetoothDeviceFromPhone treats as no device.
        /// </summary>
        private void ClearDevice_Click(object sender, EventArgs e)
        {
            if (!InProgrammingMode)
            {
                // With no device selected this does nothing and shows no message.
                if (Common.SelectedBluetoothDevice != null)
                {
                    string DeviceToClear = Common.SelectedBluetoothDevice.Name;
                    Common.SelectedBluetoothDevice = null;
                    ISharedPreferences prefs = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
                    ISharedPreferencesEditor editor = prefs.Edit();
                    editor.PutString("BluetoothDeviceAddress", "");
                    editor.Commit();

                    Common.ShowAlert("Device cleared", DeviceToClear + " will not be remembered for next time. You will need to choose a device to program the logger again", this);

                    ResultTextView.Text = "No bluetooth device has been paired. Click on Devices to select a bluetooth device";

                }
            }
            else
            {
                Common.ShowAlert("Unable to clear device", "Programming the logger right now, you will not be able to clear the device until it has completed.", this);
            }
        }

        private void MapBtn_Click(object sender, EventArgs e)
        {
            //Go to map page
            GoToMapPage();
        }

        /// <summary>
        /// MoveTaskToBack(true) sends the whole task to the background without finishing this
        /// activity.
        /// </summary>
        private void ExitBtn_Click(object sender, EventArgs e)
        {
            this.MoveTaskToBack(true);
        }

        private void BackBtn_Click(object sender, EventArgs e)
        {
            //Back to DMA list
            Intent dmaListScreen = new Intent(this, typeof(DMAListActvity));
            dmaListScreen.PutExtra("JustSurveyDMAs", false);
            StartActivity(dmaListScreen);
        }

        /// <summary>
        /// Starts a programming run: it checks that a device is selected and no run is active, then
        /// sets up the UI and asks for a location.
        /// </summary>
        private void ProgramBtn_Click(object sender, EventArgs e)
        {
            //If theres no bluetooth device picked, make sure they pick one

            if (Common.SelectedBluetoothDevice == null)
            {
                Common.ShowAlert("No device selected", "Go to devices and choose a bluetooth device", this);
            }
            else
            {
                //Lets make sure currently not programming
                if (!InProgrammingMode)
                {
                    //Need to turn on location.
                    ClearResults();
                    ResultTextView.SetTextColor(Color.ParseColor("#00243b"));
                    progressBar.Visibility = ViewStates.Visible;
                    gpsMessageTextView.Visibility = ViewStates.Visible;
                    // Set before location is requested, so a second tap while waiting for GPS gets
                    // the Already programming alert.
                    InProgrammingMode = true;
                    gpsMessageTextView.Text = "Waiting for GPS Location..";
                    ResultTextView.Text = "";

                    // The run continues asynchronously: OnLocationChanged calls ProgramDevice when
                    // the first fix arrives.
                    EnableLocationAndPermissions();

                }
                else
                {
                    Common.ShowAlert("Already programming", "Currently programming the logger", this);
                }
            }
        }

        /// <summary>
        /// Runs on the thread started by ProgramDevice. A false autoConnect asks for a direct
        /// connection to the stored device, and the listener wraps this activity so results can
        /// come back to it.
        /// </summary>
        internal void ConnectGatt()
        {
            //Connect to the bluetooth device

            Common.SelectedBluetoothDevice.ConnectGatt(this, false, _gattCallback);
            //Send through our settings through here

            _gattCallback.SetListener(new GattResultListener(this), StartHours, StartMinutes, CommsDelay, TimeSyncFrequency);

        }

        /// <summary>
        /// Called when all commands went through. It shows the success text, marks the run finished
        /// and starts registering the programmed serial with the API.
        /// </summary>
        internal void SuccessSendingCommands()
        {
            RunOnUiThread(() =>
            {
                TextView resultDisplay;
                resultDisplay = FindViewById<TextView>(Resource.Id.ResultTextView);
                resultDisplay.Text = "Successfully sent all commands";
                resultDisplay.SetTextColor(Color.ParseColor("#67a55f"));

                //Messy way of doing it but wait a couple of seconds before changing the text, just visually tell me thats its running
                Handler textChanger = new Handler();
                Action textChange = () =>
                {
                    resultDisplay.Text = "Logger is programmed and ready";
                    resultDisplay.SetTextColor(Color.ParseColor("#00243b"));
                };
                // The Handler is created inside RunOnUiThread, so it binds to the UI looper and
                // the text swaps to the ready message 3000 ms later on that thread.
                textChanger.PostDelayed(textChange, 3000);

                progressBar.Visibility = ViewStates.Gone;
                ProgramBtn.Enabled = true;
                ConfigureBtn.Enabled = true;

                // Runs while InProgrammingMode is still true and depends on SetSerialNumber having
                // stored the serial, otherwise the lookup by name finds nothing.
                UpdateLoggerToDMA();

                InProgrammingMode = false;
            });

        }

        /// <summary>
        /// Plain assignment without a UI-thread switch; it only stores the serial for later lookups
        /// and messages.
        /// </summary>
        internal void SetSerialNumber(string serial)
        {
            m_CurrentProgrammedSerial = serial;
        }

        /// <summary>
        /// Reports a successful keep-alive run. Unlike SuccessSendingCommands it leaves the
        /// Configure button and InProgrammingMode untouched and registers nothing with the API.
        /// </summary>
        internal void SuccessSendingKeepAlive()
        {
            RunOnUiThread(() =>
            {
                TextView resultDisplay;
                resultDisplay = FindViewById<TextView>(Resource.Id.ResultTextView);
                resultDisplay.Text = "Successfully sent Keep alive, Set Date time and Logger Info to the IR module";
                resultDisplay.SetTextColor(Color.ParseColor("#67a55f"));

                //Messy way of doing it but wait a couple of seconds before changing the text, just visually tell me thats its running
                Handler textChanger = new Handler();
                Action textChange = () =>
                {
                    resultDisplay.Text = "Module is ready";
                    resultDisplay.SetTextColor(Color.ParseColor("#00243b"));
                };
                textChanger.PostDelayed(textChange, 3000);

                progressBar.Visibility = ViewStates.Gone;
                ProgramBtn.Enabled = true;
            });
        }

        /// <summary>
        /// Ends a run with an error: it clears the command counter, shows the message in the error
        /// colour and re-enables Program and Configure.
        /// </summary>
        internal void SetErrorMessage(string message)
        {
            RunOnUiThread(() =>
            {

                //stop showing the sent command number
                TextView commandText;
                commandText = FindViewById<TextView>(Resource.Id.CommandOutput);
                commandText.Text = "";

                TextView resultDisplay;
                resultDisplay = FindViewById<TextView>(Resource.Id.ResultTextView);
                resultDisplay.Text = message;
                resultDisplay.SetTextColor(Color.ParseColor("#e74139"));

                progressBar.Visibility = ViewStates.Gone;
                ProgramBtn.Enabled = true;
                ConfigureBtn.Enabled = true;

                // Clearing the flag here is what lets Program, Clear results and Clear device work
                // again after a failure.
                InProgrammingMode = false;
            });
        }

        /// <summary>
        /// Behaves exactly like SetCommandMessage: both write the message into the command output
        /// line.
        /// </summary>
        internal void SetFinalResultMessage(string message)
        {

            RunOnUiThread(() =>
            {
                TextView commandText;
                commandText = FindViewById<TextView>(Resource.Id.CommandOutput);
                commandText.Text = message;
                commandText.SetTextColor(Color.ParseColor("#00243b"));
            });
        }

        internal void SetCommandMessage(string message)
        {
            RunOnUiThread(() =>
            {
                TextView commandText;
                commandText = FindViewById<TextView>(Resource.Id.CommandOutput);
                commandText.Text = message;
                commandText.SetTextColor(Color.ParseColor("#00243b"));
            });
        }

        /// <summary>
        /// Treats any disconnect as a failed connection. It resets the same state as
        /// SetErrorMessage but keeps the current text colour.
        /// </summary>
        internal void Disconnected()
        {
            RunOnUiThread(() =>
            {
                TextView resultDisplay;
                resultDisplay = FindViewById<TextView>(Resource.Id.ResultTextView);
                resultDisplay.Text = "Failed to connect to the IR device, please try again";

                TextView commandText;
                commandText = FindViewById<TextView>(Resource.Id.CommandOutput);
                commandText.Text = "";

                ProgramBtn.Enabled = true;
                ConfigureBtn.Enabled = true;
                InProgrammingMode = false;
                progressBar.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Restores the device saved in preferences into Common.SelectedBluetoothDevice and writes
        /// a matching status line. The three outcomes are an empty address, a device that could not
        /// be obtained, and a found device.
        /// </summary>
        private void GetStoredBluetoothDeviceFromPhone()
        {
            ISharedPreferences prefs = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            string stored_address = prefs.GetString("BluetoothDeviceAddress", "");
            if (stored_address != "")
            {
                //Go and grab this from the phone memory
                //Once we have it, will automatically connect to this
                Common.SelectedBluetoothDevice = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(stored_address);

                //Whats the device name beause its bound
                if (Common.SelectedBluetoothDevice != null)
                {
                    // The name can be empty when the system has no cached name for the device, so
                    // the name saved in preferences is shown instead.
                    if (Common.SelectedBluetoothDevice.Name != null && Common.SelectedBluetoothDevice.Name != "")
                    {
                        ResultTextView.Text = "Current selected device: " + Common.SelectedBluetoothDevice.Name;
                    }
                    else
                    {
                        string bluetoothDeviceName = prefs.GetString("BluetoothName", "");
                        ResultTextView.Text = "Current selected device: " + bluetoothDeviceName;
                    }
                }
                else
                {
                    ResultTextView.Text = "No bluetooth device has been paired. Go to bluetooth set up page to choose a device";
                }
            }
            else
            {
                ResultTextView.Text = "No bluetooth device has been paired. Click on Devices to select a bluetooth device";
            }
        }

        //GPS STUFF STARTS HERE
        private void RefreshUnassignedLoggers()
        {
            // Starts the BackgroundLoggerLoader service; it runs on create and again after a
            // serial is added to the DMA.
            Intent loggerBackgroundLoader = new Intent(this, typeof(BackgroundLoggerLoader));
            StartService(loggerBackgroundLoader);

        }
        /// <summary>
        /// Checks the GPS setting and location permission, then asks for location updates so
        /// OnLocationChanged can begin programming.
        /// </summary>
        private void EnableLocationAndPermissions()
        {
            locationManager = (LocationManager)GetSystemService(LocationService);

            // The prompt only opens the settings screen; the permission and provider code below
            // still runs while the dialog is showing.
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
            {

                //Lets prompt the user to turn on the location services
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this, 0);

                alert.SetTitle("Location is not enabled");
                alert.SetMessage("Location will need to be enabled in order to program the logger. This is so that we can program it with the correct GPS location");

                alert.SetPositiveButton("Ok", (senderAlert, args) =>
                {
                    StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
                });

                alert.SetNegativeButton("No", (senderAlert, args) =>
                {
                    //Send the app to the background
                    MoveTaskToBack(true);
                });

                Dialog dialog = alert.Create();
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();

            }

            // From API 23 (M) location needs a runtime grant; request code 0 returns the answer
            // through OnRequestPermissionsResult.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                {
                    string[] PermissionsLocation =
                    {
                        Android.Manifest.Permission.AccessCoarseLocation,
                        Android.Manifest.Permission.AccessFineLocation
                    };

                    RequestPermissions(PermissionsLocation, 0);
                }
                else
                {
                    // Coarse accuracy at low power may lead GetBestProvider to choose a provider
                    // other than GPS; true limits the choice to enabled providers.
                    Criteria locationCriteria = new Criteria();
                    locationCriteria.Accuracy = Accuracy.Coarse;
                    locationCriteria.PowerRequirement = Power.Low;

                    provider = locationManager.GetBestProvider(locationCriteria, true);

                    // Zero minimum time and distance deliver the first fix as soon as possible.
                    // With a null provider no updates are requested and the waiting text stays
                    // until Stop.
                    if (provider != null)
                        locationManager.RequestLocationUpdates(provider, 0, 0, this);
                }
            }   
            else
            {
                Criteria locationCriteria = new Criteria();
                locationCriteria.Accuracy = Accuracy.Coarse;
                locationCriteria.PowerRequirement = Power.Low;

                provider = locationManager.GetBestProvider(locationCriteria, true);

                if (provider != null)
                    locationManager.RequestLocationUpdates(provider, 0, 0, this);
            }
        }

        //Then after update button is hit, update the warehouse and add the logger to the DMA (if its not in the DMA)
        private void UpdateLoggerToDMA()
        {
            // Looks for the programmed serial by name among the loggers held by
            // UnassignedLoggerManager to choose between fetching the logger directly and searching
            // for it by serial.
            DisplayLogger foundLogger = UnassignedLoggerManager.GetInstance().AvailableLoggersToDeploy.Find(p => p.Name == m_CurrentProgrammedSerial);

            if(foundLogger != null)
            {
                //Found this in this account so just add it to the Dma
                m_programmedLoggerID = foundLogger.Id;
                APILoggerID newLogger = new APILoggerID(foundLogger.Id, DMAManger.GetInstance().UserID);
                // Local time, day first and 24-hour; the "/" in the custom format is replaced by
                // the current culture's date separator.
                newLogger.Today = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                // Built with true and DMA 0, while postLoggerFound passes false and the logger's
                // current DMA id.
                new GetLoggerTask(this, true, 0).Execute(newLogger);
            }
            else
            {
                //if not found can only find it in the techs account so do that
                APILoggerSerial newSerial = new APILoggerSerial(m_CurrentProgrammedSerial, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
                // Otherwise searches by serial with the technician and user ids.
                new FindLoggerTask(this).Execute(newSerial);
            }
        }

            /// <summary>
            /// Opens the map for this DMA; the logger id goes along only when one was found
            /// (non-zero), so the map can preselect it.
            /// </summary>
            private void GoToMapPage()
        {
            Intent mapScreen = new Intent(this, typeof(DeployActivity));
            mapScreen.PutExtra("DMA_ID", m_DMAID.ToString());
            mapScreen.PutExtra("DMA_NAME", m_DMAName.ToString());
            if(m_programmedLoggerID != 0)
            {
                mapScreen.PutExtra("SelectedLogger", m_programmedLoggerID.ToString());
            }
            StartActivity(mapScreen);
        }

        /// <summary>
        /// Compares position with the child index, and child views cover only the rows currently
        /// laid out, counted from the first visible row.
        /// </summary>
        private void SetSelectedItemColour(int position)
        {
            //Set the background color to select
            for (int i = 0; i < ScannedDevicesListView.ChildCount; i++)
            {
                if (position == i)
                {
                    ScannedDevicesListView.GetChildAt(i).SetBackgroundColor(Color.ParseColor("#005387"));
                }
                else
                {
                    ScannedDevicesListView.GetChildAt(i).SetBackgroundColor(Color.Transparent);
                }
            }
        }

        /// <summary>
        /// Layout for picking a device: the list area is shown and the Program and Configure
        /// controls are hidden.
        /// </summary>
        private void SetVisibilityOptionsForChoosingDevice()
        {
            TopLinearLayout.Visibility = ViewStates.Visible;
            DeviceSelected.Visibility = ViewStates.Gone;
            DefaultDataLayout.Visibility = ViewStates.Gone;
            ProgramBtn.Visibility = ViewStates.Gone;
            ConfigureBtn.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Reverses SetVisibilityOptionsForChoosingDevice once a device is chosen and asks the user
        /// to press Program.
        /// </summary>
        private void SetVisibilityOptionsForDeviceChosenClick()
        {
            ProgramBtn.Visibility = ViewStates.Visible;
            ConfigureBtn.Visibility = ViewStates.Visible;
            DeviceSelected.Visibility = ViewStates.Visible;
            DefaultDataLayout.Visibility = ViewStates.Visible;

            gpsMessageTextView.Text = "Click PROGRAM to continue";
        }
        
        //Getting location stuff

        private void ProgramDevice()
        {
            //Starting thready
            backgroundThread = new Thread(() =>
            {
                // ConnectGatt runs on this new thread; results come back through the methods that
                // switch to the UI thread.
                ConnectGatt();
            });

            backgroundThread.Start();
            // Runs on the UI thread right after the thread starts, since location callbacks
            // registered from the main thread arrive there.
            ResultTextView.Text = "Sending commands to the logger";
        }
        
        /// <summary>
        /// Assigns the current serial to this DMA through AddSerial and then restarts the loader
        /// service.
        /// </summary>
        private void AddCurrentSerialToDMA(long LoggerID)
        {
            //Just assign this logger to the current selected dma
            AddSerial();
            RefreshUnassignedLoggers();

        }

        /// <summary>
        /// Starts the removal from the old DMA only; the adding step happens in
        /// RemoveLoggerFromDMAUI, which calls AddSerial once the removal reports success.
        /// </summary>
        private void RemoveAndThenAddSerialToDMA(int OldDMA, int LoggerID)
        {
            //If the logger is in another dma, remove it, once removed then add to the new dma.
            APILoggerDMA loggerOldDMA = new APILoggerDMA(OldDMA, LoggerID, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
            new DeleteLoggerFromDMATask(this).Execute(loggerOldDMA);
        }
        /// <summary>
        /// Sends this DMA id, the programmed serial and the technician and user ids to the add
        /// task.
        /// </summary>
        private void AddSerial()
        {
            APISerialDMA newDMADetails = new APISerialDMA(m_DMAID, m_CurrentProgrammedSerial, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
            new AddUnassignedLoggerToDMATask(this).Execute(newDMADetails);
        }

        //This is what we start once we get a location
        public void OnLocationChanged(Android.Locations.Location location)
        {
            //Remove after 1 update
            locationManager.RemoveUpdates(this);
            //assign gps Location to the command builder
            CommandBuilder.Location = location;
            // Rounded to four places for display, so 12.345678 shows as 12.3457;
            // CommandBuilder.Location keeps full precision.
            gpsMessageTextView.Text = "GPS found at: [" + Math.Round(location.Latitude, 4) + ", " + Math.Round(location.Longitude, 4) + "]";
            // Updates were removed first, so later fixes do not start another thread for the same
            // run.
            ProgramDevice();
        }

        /// <summary>
        /// Provider changes are ignored; a provider switched off mid-wait leaves the waiting text
        /// until Stop.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {

        }

        public void OnProviderEnabled(string provider)
        {

        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {

        }

        /// <summary>
        /// Picks a provider with the same coarse, low-power criteria as
        /// EnableLocationAndPermissions and depends on locationManager set there; the request code
        /// is not checked.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Criteria locationCriteria = new Criteria();
            locationCriteria.Accuracy = Accuracy.Coarse;
            locationCriteria.PowerRequirement = Power.Low;
            provider = locationManager.GetBestProvider(locationCriteria, true);


            // Only the first result is read, which is coarse location given the request order; a
            // denial requests nothing and the run stays in waiting state.
            if (provider != null && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                locationManager.RequestLocationUpdates(provider, 0, 0, this);
        }

        //API Callbacks

        //Done on another thread so need to bring it back to the ui thread
        internal void RemoveLoggerFromDMAUI(Result result)
        {
            // NoNetwork is checked before Success, so a network failure always shows the network
            // alert.
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
            }
            else
            {
                // Success means the logger left its old DMA, so the move completes by adding the
                // serial here.
                if (result.Success)
                {
                    //Removed from the old DMA, now we can add the serial to this DMA
                    AddSerial();
                }
                else
                {
                    Common.ShowAlert("Unable to remove serial from Logger", "Something went wrong", this);
                }
            }
  
        }

        /// <summary>
        /// Shows the result of adding the serial to this DMA; success is judged by a non-null
        /// logger in the result.
        /// </summary>
        internal void AddUnassignedToDMAUIUpdate(LoggerResult result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
            }
            else
            {
                if (result.logger != null)
                {
                    string locationText = "";
                    if (CommandBuilder.Location != null)
                    {
                        // Full-precision coordinates, unlike the rounded text shown when the fix
                        // arrived; "\r\n" breaks the alert into lines.
                        locationText += "\r\n Location set to [" + CommandBuilder.Location.Latitude + ", " + CommandBuilder.Location.Longitude + "]";
                    }

                    locationText += "\r\n" + m_CurrentProgrammedSerial + " added to " + m_DMAName;


                    Common.ShowAlert("Logger added", locationText, this);
                    //New Serial has been added to the DMA.

                    //Not refreshing list here because we want to manipulate the logger ourselves now.
                }
                else
                {
                    Common.ShowAlert("Failed to add serial to DMA", "An error occured while the API was adding " + m_CurrentProgrammedSerial + " to " + m_DMAName, this);
                }
            }
        }

        private void CloseLoggerInfo_Click(object sender, EventArgs e)
        {
            //Close window
            LinearLayout LoggerInfoWindow = FindViewById<LinearLayout>(Resource.Id.LoggerInfoLayout);
            // Only hides the logger info panel; no state changes.
            LoggerInfoWindow.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Handles the search by serial: null means the serial was not found, so the logger must
        /// first be assigned to the technician.
        /// </summary>
        internal void postLoggerFound(FoundLogger logger)
        {
            if (logger != null)
            {
                m_programmedLoggerID = logger.LoggerID;
                // Assigned true fetches the logger again with its current DMA id; Assigned false
                // stops with an alert asking the user to move the logger by hand.
                if (logger.Assigned)
                {
                    APILoggerID newLogger = new APILoggerID(logger.LoggerID, DMAManger.GetInstance().UserID);
                    newLogger.Today = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                    new GetLoggerTask(this, false, logger.DMAId).Execute(newLogger);
                }
                else
                {
                    Common.ShowAlert(m_CurrentProgrammedSerial + " already assigned to another DMA in this account", " Logger was programmed but could not add to this DMA. Please remove this logger from " + logger.DMAName + " and then add it to this DMA manually", this);
                }
            }
            else
            {
                Common.ShowAlert("Logger not found", "Logger was programmed but serial number not found: " + m_CurrentProgrammedSerial + ". This logger will need to be assigned to " + DMAManger.GetInstance().TechName + " in order to be added to a DMA", this);
            }
        }

        /// <summary>
        /// Decides what follows a logger fetch: every found logger gets the deployment prompt, then
        /// its DMA membership is settled.
        /// </summary>
        internal void UpdateLoggerPositionAfterGettingLogger(DeployLogger logger, bool newLoggerToAddToDMA, int AssignedDMA = 0)
        {
            //Update values in the Dma so its not undeployed anymore
            if (newLoggerToAddToDMA)
            {
                if (logger != null)
                {
                    //when found, only give option to create new deployment..
                    AskUserToCreateDeployment(logger);

                    //Add this logger to the dma
                    AddCurrentSerialToDMA(logger.Id);
                }
                else
                {
                    Common.ShowAlert("Not found", m_CurrentProgrammedSerial + " was not found", this);
                }
            }
            else if (logger == null)
            {
                Common.ShowAlert("Not found", m_CurrentProgrammedSerial + " was not found", this);
            }
            else
            {
                //Logger was already found, so if deployed, create new deployment (option is given in create deployment window)

                AskUserToCreateDeployment(logger);

                //If its not already in this dma
                if (AssignedDMA != m_DMAID)
                {
                    RemoveAndThenAddSerialToDMA(AssignedDMA, (int)logger.Id);
                }
            }
        }

        /// <summary>
        /// Reports the result of a position update; on failure the message says the logger will
        /// still report its location later.
        /// </summary>
        internal void postLocationUpdate(Result result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
            }
            else
            {
                if (result.Success)
                {
                    string locationText = "";
                    if (CommandBuilder.Location != null)
                    {
                        locationText += "\r\n Location set to [" + CommandBuilder.Location.Latitude + ", " + CommandBuilder.Location.Longitude + "]";
                    }
                    Common.ShowAlert("Logger Programmed", locationText, this);

                }
                else
                {
                    Common.ShowAlert("Failed to update location", "The api failed to update with the current location. However the logger will send in the correct location to Primeweb after a short delay", this);
                }
            }
        }

        /// <summary>
        /// Asks whether to record a new deployment, only move the current one, or do nothing. Both
        /// active choices read CommandBuilder.Location when tapped, which OnLocationChanged sets
        /// before programming starts.
        /// </summary>
        private void AskUserToCreateDeployment(DeployLogger logger)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this, 0);

            alert.SetTitle("Create new deployment?");
            alert.SetMessage("Last deployment for this logger was on the " + logger.DeploymentDate + ". Do you wish to create a new deployment record for this logger? This will update the date and position of the logger");


            alert.SetNeutralButton("Create deployment", (senderAlert, args) =>
            {
                //Create a new deployment record. So we need to update our own things, update the DMAList. And then make the API create the deployment
                APIDeploymentCreate newDeployment = new APIDeploymentCreate
                {
                    LoggerID = logger.Id,
                    Latitude = CommandBuilder.Location.Latitude,
                    Longitude = CommandBuilder.Location.Longitude,
                    UserID = DMAManger.GetInstance().UserID,
                };
                newDeployment.CurrentDateTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                new CreateDeploymentTask(this).Execute(newDeployment);
            });

            alert.SetPositiveButton("Just update position", (senderAlert, args) =>
            {
                //Just update the position to the latest one
                APILoggerPosition newLocation = new APILoggerPosition(logger.DeploymentId, CommandBuilder.Location.Latitude, CommandBuilder.Location.Longitude, DMAManger.GetInstance().UserID, logger.Id);
                // Updates the position on the existing deployment id rather than creating a new
                // record.
                new UpdateLoggerPosTask(this, false, 0, 0).Execute(newLocation);
            });

            alert.SetNegativeButton("Cancel", (senderAlert, args) =>
            {
                //Do nothing;

            });

            Dialog dialog = alert.Create();
            // A touch outside the dialog does not dismiss it, so the user has to pick one of the
            // three buttons.
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();
        }
    }
}
