/*
 * Sets up and programs a logger over Bluetooth. The start time, communication delay and time-sync
 * frequency are loaded from the "PrimeDeploy" shared preferences and shown in edit boxes, and
 * saving them opens ProgramActivity. Either program button shows progress, checks that GPS is on
 * and location permission is granted, then requests location updates with this activity as the
 * listener. The first fix is stored in CommandBuilder.Location and the updates are removed.
 * ProgramDevice then copies the edit boxes into the m_ fields and starts a thread that opens a
 * GATT connection to Common.SelectedBluetoothDevice with the shared Gattcallback. The public
 * result methods update the status text, the progress bar and the program button through
 * RunOnUiThread.
 */
using System;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.Callbacks;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;
using Firebase.Messaging;

namespace AndroidPrimeDeploy
{
    /// <summary>
    /// Portrait only. It implements ILocationListener to receive GPS fixes and IOnTimeSetListener
    /// so the time picker reports back here.
    /// </summary>
    [Activity(Theme = "@style/Theme.AppCompat.Light", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ConfigureActivity : Activity, ILocationListener, ActivityCompat.IOnRequestPermissionsResultCallback, TimePickerDialog.IOnTimeSetListener
    {
        /// <summary>
        /// One callback instance serves every programming attempt of this activity; ConnectGatt
        /// passes it to the connection and then gives it the current settings.
        /// </summary>
        protected Gattcallback _gattCallback = new Gattcallback();

        //Logger defaults
        private int m_StartHours = 1;
        /// <summary>
        /// With m_StartHours these give a 01:00 start when nothing is saved; ReadValuesFromPhone
        /// replaces them only when ConfigSaved is true.
        /// </summary>
        private int m_StartMinutes = 0;
        /// <summary>
        /// Communication delay; the edit box gets an InputFilterMinMax with bounds 0 and 30.
        /// </summary>
        private int m_CommDelay = 3;
        /// <summary>
        /// Time-sync frequency. A value of 0 means time sync is off, which is how the checkbox
        /// state is saved and restored.
        /// </summary>
        private float m_Frequency;

        //GPS Stuff
        private string provider = "";

        //UI
        private ProgressBar progressBar;
        private TextView resultHeaderText;
        private Button programBtn;
        private Button backBtn;
        private EditText StartTimeEdit;
        private TextView gpsMessageTextView;
        private CheckBox timesyncCheckBox;
        private LinearLayout timesyncLayout;

        /// <summary>
        /// Set in EnableLocationAndPermissions and used again in OnLocationChanged to stop the
        /// updates.
        /// </summary>
        private LocationManager locationManager;
        private EditText commisionDelayEdit;
        private EditText frequencyEdit;

        /// <summary>
        /// Runs ConnectGatt off the UI thread; a new thread is made on each programming attempt.
        /// </summary>
        private Thread backgroundThread;
        /// <summary>
        /// Non-null while a picker is open; StartTimeEdit_Touch checks it so that it never opens a
        /// second picker.
        /// </summary>
        private TimePickerDialog timepickerDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Configuration);

            // SetUpUI has to run first because PopulateTextBoxes uses the views it finds. Saved
            // values are read before the boxes are filled so that the stored settings appear.
            SetUpUI();
            ReadValuesFromPhone();
            PopulateTextBoxes();
        }

        private void SetUpUI()
        {
            resultHeaderText = FindViewById<TextView>(Resource.Id.rsltTxt_configactivity);
            programBtn = FindViewById<Button>(Resource.Id.programBtn_configactivity);
            var programBtn2 = FindViewById<Button>(Resource.Id.programBtn2_configactivity);
            backBtn = FindViewById<Button>(Resource.Id.backBtn_configactivity);
            var exitBtn = FindViewById<Button>(Resource.Id.exitbutton_configactivity);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar_configactivity);
            gpsMessageTextView = FindViewById<TextView>(Resource.Id.gps_configactivity);
            commisionDelayEdit = FindViewById<EditText>(Resource.Id.commsdelayEdit_configactivity);
            var deviceSelectedDetailsText = FindViewById<TextView>(Resource.Id.txtDeviceSelected_configactivity);
            frequencyEdit = FindViewById<EditText>(Resource.Id.frequencyEdit_configactivity);
            StartTimeEdit = FindViewById<EditText>(Resource.Id.startTimeEdit_configactivity);
            var saveConfigBtn = FindViewById<Button>(Resource.Id.saveConfigBtn_configactivity);
            timesyncLayout = FindViewById<LinearLayout>(Resource.Id.timesyncLayout_configactivity);

            exitBtn.Click += ExitConfig_Click;
            programBtn.Click += ProgramBtn_Click;
            programBtn2.Click += ProgramBtn2_Click;
            backBtn.Click += BackBtn_Click;
            saveConfigBtn.Click += SaveConfigBtn_Click;
            StartTimeEdit.Touch += StartTimeEdit_Touch;

            gpsMessageTextView.SetTextColor(Color.ParseColor("#00243b"));
            resultHeaderText.SetTextColor(Color.ParseColor("#00243b"));
            resultHeaderText.Text = "Click program to continue";

            timesyncCheckBox = FindViewById<CheckBox>(Resource.Id.timesyncCheckBox);
            timesyncCheckBox.CheckedChange += TimesyncCheckBox_CheckedChange;

            if (Common.SelectedBluetoothDevice != null)
            {
                deviceSelectedDetailsText.Text = "Device selected: " + Common.SelectedBluetoothDevice.Name;
                deviceSelectedDetailsText.SetTextColor(Color.ParseColor("#00243b"));
            }
            else
            {
                deviceSelectedDetailsText.Text = "Device was not selected on the previous page, please go back and select device";
                deviceSelectedDetailsText.SetTextColor(Color.ParseColor("#e74139"));
            }

        }

        private void ExitConfig_Click(object sender, EventArgs e)
        {
            // MoveTaskToBack(true) sends the whole task to the background rather than finishing
            // this activity.
            MoveTaskToBack(true);
        }

        private void PopulateTextBoxes()
        {
            commisionDelayEdit.Text = m_CommDelay.ToString();
            frequencyEdit.Text = m_Frequency.ToString();
            // Each part is zero padded, e.g. 9 hours and 5 minutes gives "09:05", the hh:mm form
            // that UpdateCurrentValues later splits on the colon.
            string hour = m_StartHours.ToString();
            if(m_StartHours < 10)
            {
                hour = "0" + hour;
            }
            string minute = m_StartMinutes.ToString();
            if(m_StartMinutes < 10)
            {
                minute = "0" + minute;
            }
            StartTimeEdit.Text = hour + ":" +  minute;

            commisionDelayEdit.SetFilters(new IInputFilter[] { new InputFilterMinMax(0, 30) });
            // A saved non-zero frequency means time sync was on. Setting Checked fires
            // TimesyncCheckBox_CheckedChange, which re-parses the box just filled from
            // m_Frequency, so the value stays the same. At 0 the checkbox and layout keep the
            // state the layout gives them.
            if (m_Frequency != 0) 
            {
                timesyncCheckBox.Checked = true;
                timesyncLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Keeps m_Frequency in step with the checkbox. Checking reads the current box, where
        /// unparseable text gives 0. Unchecking forces 0, so the saved value means off.
        /// </summary>
        private void TimesyncCheckBox_CheckedChange(object sender, CheckBox.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                timesyncLayout.Visibility = ViewStates.Visible;
                var frequencyEditText = FindViewById<EditText>(Resource.Id.frequencyEdit_configactivity);
                float.TryParse(frequencyEditText.Text, out m_Frequency);
            }
            else
            {
                timesyncLayout.Visibility = ViewStates.Gone;
                m_Frequency = 0f;
            }
        }

        private void SaveConfigBtn_Click(object sender, EventArgs e)
        {
            // Reads the screen first so that the stored values are the ones shown.
            UpdateCurrentValues();

            ISharedPreferencesEditor prefsEditor = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private).Edit();
            prefsEditor.PutBoolean("ConfigSaved", true);
            prefsEditor.PutInt("StartHours", m_StartHours);
            prefsEditor.PutInt("StartMinutes", m_StartMinutes);
            prefsEditor.PutInt("CommsDelay", m_CommDelay);
            prefsEditor.PutFloat("TimeSyncFrequency", m_Frequency);
            // Commit writes synchronously, so the values are stored before ProgramActivity opens.
            prefsEditor.Commit();

            var intent = new Intent(this, typeof(ProgramActivity));

            // The DMA id and name this activity received are passed on unchanged to
            // ProgramActivity.
            string DMA_ID = Intent.GetStringExtra("DMA_ID");
            string DMA_NAME = Intent.GetStringExtra("DMA_NAME");

            intent.PutExtra("DMA_ID", DMA_ID);
            intent.PutExtra("DMA_NAME", DMA_NAME);

            StartActivity(intent);
        }

        /// <summary>
        /// Copies the screen into the m_ fields. The start time must be two integers around a
        /// colon, e.g. "13:45" gives 13 and 45. Text without a colon makes the index throw, and
        /// non-numeric parts make int.Parse throw.
        /// </summary>
        private void UpdateCurrentValues()
        {
            var startTimeEditText = FindViewById<EditText>(Resource.Id.startTimeEdit_configactivity);

            var time = startTimeEditText.Text;
            var timeArray = time.Split(":");
            m_StartHours = int.Parse(timeArray[0]);
            m_StartMinutes = int.Parse(timeArray[1]);

            var commisionDelayEditText = FindViewById<EditText>(Resource.Id.commsdelayEdit_configactivity);
            //an empty box reads as 0
            int.TryParse(commisionDelayEditText.Text, out m_CommDelay);

            // With time sync off, the frequency is forced to 0 whatever the box holds. With it on,
            // unparseable text also becomes 0.
            if (timesyncCheckBox.Checked)
            {
                var frequencyEditText = FindViewById<EditText>(Resource.Id.frequencyEdit_configactivity);
                float.TryParse(frequencyEditText.Text, out m_Frequency);
            }
            else
            {
                m_Frequency = 0f;
            }
        }

        /// <summary>
        /// Loads settings only after SaveConfigBtn_Click has written ConfigSaved; otherwise the
        /// field initialisers stay. The fallbacks here (2 hours, delay 2) apply only when the flag
        /// exists but a key does not.
        /// </summary>
        private void ReadValuesFromPhone()
        {
            ISharedPreferences prefs = this.GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            var ConfigSaved = prefs.GetBoolean("ConfigSaved", false);
            if (ConfigSaved)
            {
                m_StartHours = prefs.GetInt("StartHours", 2);
                m_StartMinutes = prefs.GetInt("StartMinutes", 0);
                m_Frequency = prefs.GetFloat("TimeSyncFrequency", 0f);
                m_CommDelay = prefs.GetInt("CommsDelay", 2);
            }
        }

        /// <summary>
        /// Same steps as ProgramBtn_Click: show progress, disable the first program button and
        /// start the GPS check. Programming itself starts in OnLocationChanged.
        /// </summary>
        private void ProgramBtn2_Click(object sender, EventArgs e)
        {
            progressBar.Visibility = ViewStates.Visible;
            gpsMessageTextView.Text = "Waiting for GPS Location..";
            resultHeaderText.Text = "";
            programBtn.Enabled = false;
            EnableLocationAndPermissions();
        }

        private void StartTimeEdit_Touch(object sender, View.TouchEventArgs e)
        {
            // Touch fires for each touch event (down, move, up), so this null check keeps a single
            // picker open. The final false asks for a 12-hour view.
            if(timepickerDialog == null)
            {
                timepickerDialog = new TimePickerDialog(this, this, m_StartHours, m_StartMinutes, false);
                timepickerDialog.DismissEvent += TimepickerDialog_DismissEvent;
                timepickerDialog.Show();
            }

        }

        private void TimepickerDialog_DismissEvent(object sender, EventArgs e)
        {
            // Clearing the field on every dismissal, cancel included, lets the next touch open a
            // new picker.
            timepickerDialog = null;
        }

        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            // Called when the user confirms the picker. Pads as PopulateTextBoxes does, e.g. 7 and
            // 30 give "07:30". The fields are set directly, so they are current before
            // UpdateCurrentValues runs.
            string hour = hourOfDay.ToString();
            if(hourOfDay < 10)
            {
                hour = "0" + hour;
            }
            string mins = minute.ToString();
            if(minute < 10)
            {
                mins = "0" + mins;
            }
            StartTimeEdit.Text = hour + ":" + mins;
            m_StartHours = hourOfDay;
            m_StartMinutes = minute;
            timepickerDialog.Dismiss();
            timepickerDialog = null;
        }

        private void BackBtn_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }

        private void ProgramBtn_Click(object sender, EventArgs e)
        {
            progressBar.Visibility = ViewStates.Visible;
            gpsMessageTextView.Text = "Waiting for GPS Location..";
            resultHeaderText.Text = "";
            // The button stays disabled until SuccessSendingCommands, SetErrorMessage or
            // Disconnected enables it again.
            programBtn.Enabled = false;
            EnableLocationAndPermissions();
        }

        private void ProgramDevice()
        {
            // Called from OnLocationChanged once a fix is in.
            resultHeaderText.Text = "Sending commands to the logger";
            resultHeaderText.SetTextColor(Color.ParseColor("#00243b"));

            backgroundThread = new Thread(new ThreadStart(() => {

                ConnectGatt();
            }));
            // Runs on the UI thread before Start, so the m_ fields that ConnectGatt passes on
            // already hold what is on screen.
            UpdateCurrentValues();
            backgroundThread.Start();
        }

        private void ConnectGatt()
        {
            // Runs on the background thread. autoConnect false asks for a direct connection. The
            // callback then gets a GattResultListener wrapping this activity, with the start time,
            // delay and frequency.
            Common.SelectedBluetoothDevice.ConnectGatt(this, false, _gattCallback);
            _gattCallback.SetListener(new Gattcallback.GattResultListener(this), m_StartHours, m_StartMinutes, m_CommDelay, m_Frequency);
        }

        //===================== SERVICES =============================
        private void EnableLocationAndPermissions()
        {
            // The GPS prompt below does not stop this method; the permission check runs whatever
            // the user picks.
            locationManager = (LocationManager)GetSystemService(LocationService);

            //Check is location enabled on device - if not request user to enable
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
            {
                Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(this);

                alert.SetTitle("Location is not enabled");
                alert.SetMessage("Location will need to be enabled in order to program the logger. This is so that we can program it with the correct GPS location");

                alert.SetPositiveButton("Ok", (senderAlert, args) => {
                    // Opens the system location settings screen.
                    StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
                });

                alert.SetNegativeButton("No", (senderAlert, args) => {

                    // Declining sends the app to the background.
                    MoveTaskToBack(true);
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }

            //Check all permissions are enabled for Location
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // Runtime permissions exist from API 23 (M). If fine location is denied, both
                // location permissions are requested with request code 0 and no updates are
                // requested in this pass.
                if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Permission.Denied)
                {
                    string[] permissions = new string[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
                    RequestPermissions(permissions, 0);
                }
                else
                {
                    Criteria locationCriteria = new Criteria();
                    locationCriteria.Accuracy = Accuracy.Fine;
                    locationCriteria.PowerRequirement = Power.NoRequirement;

                    // enabledOnly true limits the choice to enabled providers. A null result means
                    // none matched, and then no updates are requested.
                    provider = locationManager.GetBestProvider(locationCriteria, true);
                    if (provider != null)
                    {
                        // Minimum time 0 and distance 0 ask for fixes as often as possible;
                        // OnLocationChanged removes the listener after the first fix.
                        locationManager.RequestLocationUpdates(provider, 0, 0f, this);
                    }
                }
            }
            else
            {
                // Below API 23 permissions come with the install, so updates are requested
                // directly.
                Criteria locationCriteria = new Criteria();
                locationCriteria.Accuracy = Accuracy.Fine;
                locationCriteria.PowerRequirement = Power.NoRequirement;

                provider = locationManager.GetBestProvider(locationCriteria, true);
                if (provider != null)
                {
                    locationManager.RequestLocationUpdates(provider, 0, 0f, this);
                }
            }
        }

        //=========== INTERFACE FROM ASYNC TASK - USUNG ==============
        public void SuccessSendingCommands()
        {
            // The result methods may be called off the UI thread, so each one makes its view
            // changes through RunOnUiThread.
            RunOnUiThread(() =>
            {
                TextView commandProcessText = FindViewById<TextView>(Resource.Id.commandSentText_configactivity);
                commandProcessText.Text = "";

                TextView confirmationText = FindViewById<TextView>(Resource.Id.rsltTxt_configactivity);
                confirmationText.Text = "Successfully sent all commands";
                confirmationText.SetTextColor(Color.ParseColor("#67a55f"));

                // Created inside RunOnUiThread, so it posts to the main thread. After 3000 ms the
                // success text changes to the ready message.
                Handler handler = new Handler();
                Action myAction = () =>
                {
                    confirmationText.Text = "Module is ready";
                    confirmationText.SetTextColor(Color.ParseColor("#00243b"));

                };
                handler.PostDelayed(myAction, 3000);

                // Hiding the progress bar and enabling the program button again ends the attempt,
                // as SetErrorMessage and Disconnected also do.
                progressBar.Visibility = ViewStates.Gone;
                programBtn.Enabled = true;
            });
        }

        internal void SetFinalResultMessage(string message)
        {
            // Writes to a separate final-result view and leaves the header text and button state
            // as they are.
            RunOnUiThread(() =>
            {
                TextView finalResult = FindViewById<TextView>(Resource.Id.finalResultTxt_configactivity);
                finalResult.Text = message;
                finalResult.SetTextColor(Color.ParseColor("#00243b"));
            });
        }

        public void SetErrorMessage(string message)
        {
            // Ends the attempt with an error: clears the per-command line, shows the message in
            // the header and lets the user program again.
            RunOnUiThread(() =>
            {
                TextView commandProcessText = FindViewById<TextView>(Resource.Id.commandSentText_configactivity);
                commandProcessText.Text = "";
                resultHeaderText.Text = message;
                resultHeaderText.SetTextColor(Color.ParseColor("#e74139"));
                progressBar.Visibility = ViewStates.Gone;
                programBtn.Enabled = true;
            });
        }

        public void SetCommandMessage(string message)
        {
            // Shows per-command progress; SuccessSendingCommands and SetErrorMessage clear this
            // same view.
            RunOnUiThread(() =>
            {
                TextView commandText = FindViewById<TextView>(Resource.Id.commandSentText_configactivity);
                commandText.Text = message;
            });
        }

        public void Disconnected()
        {
            // A lost connection also ends the attempt and enables the program button again.
            RunOnUiThread(() =>
            {
                TextView confirmationText = FindViewById<TextView>(Resource.Id.rsltTxt_configactivity);
                confirmationText.Text = "Failed to connect to the IR Comms, please try again";
                confirmationText.SetTextColor(Color.ParseColor("#e74139"));
                progressBar.Visibility = ViewStates.Gone;
                programBtn.Enabled = true;
            });
        }

        //===================== LOCATION - LISTNER METHODS ========================
        public void OnLocationChanged(Location location)
        {
            // This method returns changes in location and returns the new position
            locationManager.RemoveUpdates(this);
            // Stored before ProgramDevice so that building the commands sees this fix. Removing
            // the updates first means only the first fix starts programming.
            CommandBuilder.Location = location;

            // Rounded to 4 places for display only, e.g. 51.507351 shows as 51.5074; the stored
            // location is not rounded.
            gpsMessageTextView.Text = "GPS found at: [" + Math.Round(location.Latitude,4).ToString() + ", " + Math.Round(location.Longitude,4).ToString() + "]";

            ProgramDevice();

        }

        /// <summary>
        /// Provider and status changes are ignored.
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
    }
}
