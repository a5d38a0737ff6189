/*
 * Shows one DMA's loggers and lets the user add or remove loggers, either by typed serial, by
 * picking from a list of unassigned loggers, or by reading a serial with the camera. OnCreate
 * reads the DMA id and name from the Intent, wires the buttons in SetUpEvents and starts a
 * background task to fetch the DMA's loggers. The internal methods in the last region take the
 * result types of the tasks this activity starts and update the two list adapters. The serials
 * list holds loggers already in the DMA. The unassigned list exists only after LoadLoggerListView
 * runs, so several methods check it for null. Adding by serial is two steps: PostLoggerFound
 * stores foundLogger before its add task starts, and AddUnassignedLoggerToDMAUIUpdate reads and
 * then clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Gms.Vision;
using Android.Gms.Vision.Texts;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Util;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.Adapters;
using AndroidPrimeDeploy.BackgroundAPITasks;
using AndroidPrimeDeploy.Services;


namespace AndroidPrimeDeploy.ScreenActivities
{
    [Activity(Label = "DMAActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class DMAActivity : Activity, Android.Views.ISurfaceHolderCallback, Android.Gms.Vision.Detector.IProcessor, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        /// <summary>
        /// Shown when the unassigned list is hidden and swapped with HideUnassignedLoggersButton,
        /// so only one of the two is visible at a time.
        /// </summary>
        ImageButton ShowLoggersButton;
        ImageButton HideUnassignedLoggersButton;        
        ProgressBar m_progress;

        /// <summary>
        /// Stays null until LoadLoggerListView runs; the null checks below use this to tell whether
        /// the unassigned list has been loaded.
        /// </summary>
        ListView UnassignedLoggerListView;

        /// <summary>
        /// Backs UnassignedLoggerListView; its positions are the keys used by GetSelectedLoggers,
        /// so its items must not be reordered while a selection is pending.
        /// </summary>
        UnassignedLoggersAdapter m_LoggerAdapter;
        Intent backgroundLoggerIntent;

        /// <summary>
        /// Parsed once in OnCreate and sent with every add, remove and load request, and passed on
        /// to the map and program screens.
        /// </summary>
        int m_DMAID;
        /// <summary>
        /// Backs listView with the loggers already in this DMA; created in PostDMALoaded, even when
        /// the DMA has no loggers.
        /// </summary>
        SerialsAdapter m_serialsAdapter;

        /// <summary>
        /// Single-choice list of this DMA's loggers, assigned only in PostDMALoaded; the remove
        /// flow reads its checked position.
        /// </summary>
        ListView listView;
        string m_DMAName;

        SurfaceView cameraView;
        /// <summary>
        /// Request code sent with the camera permission request and matched in
        /// OnRequestPermissionsResult to start the camera.
        /// </summary>
        const int RequestCameraPermissionID = 1001;
        CameraSource cameraSource;
        TextView NoSerialsText;
        Dialog CameraDialog;
        /// <summary>
        /// Set in SetUpEvents when the display is taller than 1200 pixels; it picks taller heights
        /// for the unassigned list.
        /// </summary>
        bool bigscreen = false;

        LoggerLoadedReceiver loggersLoadedReceiver = new LoggerLoadedReceiver();

        /// <summary>
        /// Holds the logger found by serial between PostLoggerFound and
        /// AddUnassignedLoggerToDMAUIUpdate, which uses its Serial to drop it from the unassigned
        /// list.
        /// </summary>
        AndroidPrimeDeploy.Data_Models.FoundLogger foundLogger;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.dmadetails);

            // Int32.Parse throws if the DMA_ID extra is missing or not numeric, so callers must
            // pass the id as a numeric string.
            m_DMAID = Int32.Parse(Intent.GetStringExtra("DMA_ID"));
            m_DMAName = Intent.GetStringExtra("DMA_NAME");

            ColorDrawable colorDrawable = new ColorDrawable(Color.ParseColor("#00243b"));
            this.ActionBar.SetBackgroundDrawable(colorDrawable);
            this.TitleColor = Color.ParseColor("#f6f0e1");
            this.ActionBar.Title = m_DMAName;

            /**
           * Register broadcast reciever for loggers loaded
           */
            RegisterReceiver(loggersLoadedReceiver, new IntentFilter("AndroidPrimeDeploy.LoadedLoggers"));

            // SetUpEvents must run before any result callback, because it assigns m_progress,
            // NoSerialsText and the show and hide buttons that those callbacks use.
            SetUpEvents();
            LoadLoggersForDMA();
        }

        protected override void OnRestart()
        {
            // When the app comes back after being stopped, the stored login flag is checked and
            // the user is sent to the login screen if it is false. This activity is not finished,
            // so it stays beneath that screen.
            ISharedPreferences prefs = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            bool isauthenticated = prefs.GetBoolean("LoggedIn", false);

            if (!isauthenticated)
            {
                Intent login = new Intent(this, typeof(MainActivity));
                StartActivity(login);
                base.OnRestart();
                return;
            }
            base.OnRestart();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Reached after SurfaceCreated asked for the camera permission. The camera starts only
            // when the first result is Granted; a denial leaves the dialog open with no preview.
            if (requestCode == RequestCameraPermissionID)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    // Relies on CameraBtn_Click having built cameraSource and found cameraView.
                    cameraSource.Start(cameraView.Holder);
                }
            }
        }

        void CameraBtn_Click(object sender, EventArgs e)
        {
            // A new dialog and recognizer are built on every press. The surface callback and
            // processor are attached only when the recognizer is operational; otherwise the dialog
            // shows with no camera.
            CameraDialog = new Dialog(this);
            CameraDialog.SetContentView(Resource.Layout.cameradialog);

            TextRecognizer textRecognizer = new TextRecognizer.Builder(ApplicationContext).Build();

            if (textRecognizer.IsOperational)
            {
                // Back camera at 2 frames per second with autofocus. Each frame goes to the
                // recognizer, and its results come back through ReceiveDetections.
                cameraSource = new CameraSource.Builder(ApplicationContext, textRecognizer)
                .SetFacing(CameraFacing.Back)
                .SetRequestedPreviewSize(1024, 768)
                .SetRequestedFps(2.0f)
                .SetAutoFocusEnabled(true)
                .Build();

                cameraView = CameraDialog.FindViewById<SurfaceView>(Resource.Id.surface_view);
                // Registering this activity as the surface callback means SurfaceCreated starts
                // the camera once the dialog's surface exists.
                cameraView.Holder.AddCallback(this);
                textRecognizer.SetProcessor(this);
            }

            CameraDialog.Show();
        }

        void ExitBtn_Click(object sender, EventArgs e)
        {
            // Sends the whole task to the background instead of finishing this activity.
            this.MoveTaskToBack(true);
        }

        void RefreshBtn_Click(object sender, EventArgs e)
        {
            // Rebuilds the activity, which runs OnCreate again and reloads the DMA's loggers from
            // the server.
            this.Recreate();
        }

        void MapBtn_Click(object sender, EventArgs e)
        {
            Intent deployactivity = new Intent(this, typeof(DeployActivity));
            deployactivity.PutExtra("DMA_ID", m_DMAID.ToString());
            deployactivity.PutExtra("DMA_NAME", m_DMAName.ToString());

            StartActivity(deployactivity);
        }

        void BackBtn_Click(object sender, EventArgs e)
        {
            this.OnBackPressed();
        }

        void RemoveSerial_Click(object sender, EventArgs e)
        {
            // The serials list is single choice, so this is the only selected position, or -1 when
            // nothing is picked.
            int itemPosition = listView.CheckedItemPosition;

            if (itemPosition == -1)
            {
                Common.ShowAlert("Cannot remove Logger", "No loggers were selected", this);
                return;
            }

            DisplayLogger logger = m_serialsAdapter[itemPosition];

            Android.App.AlertDialog.Builder alertConfirm = new Android.App.AlertDialog.Builder(this, 0);
            alertConfirm.SetTitle("Remove Logger");
            alertConfirm.SetMessage("This will remove the selected logger from " + m_DMAName + ", do you wish to continue?");
            // The delete request is sent only after the user confirms. RemoveLoggerFromDMAUI takes
            // the DeleteLoggerFromDMATask result and reads the checked position again at that
            // point.
            alertConfirm.SetPositiveButton("Yes", (senderAlert, args) =>
            {
                APILoggerDMA RemoveLoggerFromDMA = new APILoggerDMA(m_DMAID, logger.Id, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
                new DeleteLoggerFromDMATask(this).Execute(RemoveLoggerFromDMA);
            });
            alertConfirm.SetNegativeButton("No", (senderAlert, args) =>
            {

            });

            Dialog alertConfirmDialog = alertConfirm.Create();
            // Stops a tap outside the dialog from dismissing it, so the user must answer Yes or
            // No.
            alertConfirmDialog.SetCanceledOnTouchOutside(false);
            alertConfirmDialog.Show();
        }

        void ShowLoggersButton_Click(object sender, EventArgs e)
        {
            ShowLoggers();
        }

        void AddSerialToDMAButton_Click(object sender, EventArgs e)
        {
            AddSerialToDMA();
        }

        void HideUnassignedLoggersButton_Click(object sender, EventArgs e)
        {
            HideUnassignedLoggers();
        }

        /// <summary>
        /// Each keystroke filters the unassigned list and resizes it. One match shrinks it to 50
        /// dp; otherwise it is 200 dp on a big screen and 120 dp elsewhere. Nothing happens before
        /// the list has been loaded.
        /// </summary>
        void TextBox_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (UnassignedLoggerListView != null)
            {

                if (UnassignedLoggerListView.Visibility != ViewStates.Visible)
                {
                    UnassignedLoggerListView.Visibility = ViewStates.Visible;
                }

                // Concatenating with an empty string turns the typed character sequence into a
                // string, so the filter gets a string even when the text is null.
                m_LoggerAdapter.Filter("" + e.Text);

                if (m_LoggerAdapter.Count == 1)
                {
                    this.UnassignedLoggerListView.LayoutParameters.Height = PixelsToDp(50);
                    return;
                }
                if (bigscreen)
                {
                    this.UnassignedLoggerListView.LayoutParameters.Height = PixelsToDp(200);
                    return;
                }
                this.UnassignedLoggerListView.LayoutParameters.Height = PixelsToDp(120);
            }
        }

        /// <summary>
        /// Only asks for confirmation. The title names the typed serial when there is one,
        /// otherwise the selected list items. Both add buttons end here, and Yes continues in
        /// AddSerialsToDMA.
        /// </summary>
        void AddSerialToDMA()
        {
            var serialInput = FindViewById<EditText>(Resource.Id.logserialnum);
            string message = "Selected serials will be added to " + m_DMAName;

            if (serialInput.Text != null && serialInput.Text != "")
            {
                message = "" + serialInput.Text + " will be added to " + m_DMAName + "?";
            }

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this, 0);
            alert.SetTitle(message);
            alert.SetMessage("Do you wish to continue?");
            alert.SetPositiveButton("Yes", (senderAlert, args) =>
            {

                AddSerialsToDMA();
            });
            alert.SetNegativeButton("No", (senderAlert, args) =>
            {
                return;
            });

            Dialog dialog = alert.Create();
            dialog.Show();
        }

        public void LoadLoggerListView()
        {
            // Reads the loggers from the shared UnassignedLoggerManager instance and sorts them by
            // name before giving them to the adapter.
            List<DisplayLogger> loggers = UnassignedLoggerManager.GetInstance().AvailableLoggersToDeploy;
            loggers = loggers.OrderBy(p => p.Name).ToList();

            UnassignedLoggerListView = FindViewById<ListView>(Resource.Id.loggerlist);

            m_LoggerAdapter = new UnassignedLoggersAdapter(this, loggers);
            UnassignedLoggerListView.Adapter = m_LoggerAdapter;

            UnassignedLoggerListView.Visibility = ViewStates.Visible;
            // Multiple choice lets several unassigned loggers be checked and added in one request
            // through AddSelectedLoggers.
            UnassignedLoggerListView.ChoiceMode = ChoiceMode.Multiple;
            UnassignedLoggerListView.VerticalScrollBarEnabled = true;

            UnassignedLoggerListView.ItemClick += UnassignedLoggerListView_ItemClick;

            // Hides the spinner that ShowLoggers turned on and swaps the show button for the hide
            // button.
            m_progress.Visibility = ViewStates.Gone;

            ShowLoggersButton.Visibility = ViewStates.Gone;
            HideUnassignedLoggersButton.Visibility = ViewStates.Visible;

            // The initial height is 200 dp on a big screen and 150 dp otherwise; typing later
            // resizes it in TextBox_TextChanged.
            if (bigscreen)
            {
                this.UnassignedLoggerListView.LayoutParameters.Height = PixelsToDp(200);
                return;
            }
            this.UnassignedLoggerListView.LayoutParameters.Height = PixelsToDp(150);
        }

        /// <summary>
        /// Closes the soft keyboard when a list item is tapped. It uses the serial box's window
        /// token because that box owns the keyboard.
        /// </summary>
        private void UnassignedLoggerListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService);
            View view = this.FindViewById<EditText>(Resource.Id.logserialnum);
            imm.HideSoftInputFromWindow(view.WindowToken, 0);
        }

        /// <summary>
        /// Finds each control in the dmadetails layout and attaches its handler. FindViewById
        /// returns null for an id not in the layout, and the next line would then throw.
        /// </summary>
        void SetUpEvents()
        {
            HideUnassignedLoggersButton = FindViewById<ImageButton>(Resource.Id.hideunnasignedloggers);
            HideUnassignedLoggersButton.Click += HideUnassignedLoggersButton_Click;

            ShowLoggersButton = FindViewById<ImageButton>(Resource.Id.imageButton1);
            ShowLoggersButton.Click += ShowLoggersButton_Click;

            EditText serialinput = FindViewById<EditText>(Resource.Id.logserialnum);
            serialinput.TextChanged += TextBox_TextChanged;

            Button addserialbtn = FindViewById<Button>(Resource.Id.addserialtodma);
            addserialbtn.Click += AddSerialToDMAButton_Click;

            Button addserialnextbtn = FindViewById<Button>(Resource.Id.addserialtomultiplegroups);
            addserialnextbtn.Click += AddSerialNextButton_Click;

            m_progress = FindViewById<ProgressBar>(Resource.Id.progressBar1);

            Android.Widget.Button RemoveSerialBtn = FindViewById<Button>(Resource.Id.removeserial);
            RemoveSerialBtn.Click += RemoveSerial_Click;

            Android.Widget.Button MapBtn = FindViewById<Button>(Resource.Id.goToMapBtn);
            MapBtn.Click += MapBtn_Click;

            Android.Widget.Button ProgramBtn = FindViewById<Button>(Resource.Id.programbtn);
            ProgramBtn.Click += ProgramBtn_Click;

            Android.Widget.Button BackBtn = FindViewById<Button>(Resource.Id.backbtn);
            BackBtn.Click += BackBtn_Click;

            Android.Widget.Button DashboardBtn = FindViewById<Button>(Resource.Id.gotodash);
            DashboardBtn.Click += DashboardBtn_Click;

            Android.Widget.Button CameraBtn = FindViewById<Button>(Resource.Id.CameraBtn);
            CameraBtn.Click += CameraBtn_Click;

            Android.Widget.Button RefreshBtn = FindViewById<Button>(Resource.Id.RefreshBtn);
            RefreshBtn.Click += RefreshBtn_Click;

            Android.Widget.Button ExitBtn = FindViewById<Button>(Resource.Id.exitBtn);
            ExitBtn.Click += ExitBtn_Click;

            NoSerialsText = FindViewById<TextView>(Resource.Id.tvMessage);
            NoSerialsText.SetTextColor(Color.ParseColor("#00243b"));

            // The display's full pixel height decides bigscreen; for example 1280 pixels sets it
            // and 1200 does not, because the test is strictly greater than.
            DisplayMetrics displayMetrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            int height = displayMetrics.HeightPixels;

            if(height>1200)
            {
                bigscreen = true;
            }
        }

        void DashboardBtn_Click(object sender, EventArgs e)
        {
            // Opens the DMA list with JustSurveyDMAs set to false.
            Intent dashboard = new Intent(this, typeof(DMAListActvity));
            dashboard.PutExtra("JustSurveyDMAs", false);
            StartActivity(dashboard);
        }

        void AddSerialNextButton_Click(object sender, EventArgs e)
        {
            AddSerialToDMA();
        }

        void ProgramBtn_Click(object sender, EventArgs e)
        {
            Intent dmasettingsactivity = new Intent(this, typeof(ProgramActivity));
            dmasettingsactivity.PutExtra("DMA_ID", m_DMAID.ToString());
            dmasettingsactivity.PutExtra("DMA_NAME", m_DMAName);

            StartActivity(dmasettingsactivity);
        }

        void LoadLoggersForDMA()
        {
            // Requests the DMA's loggers along with the technician and user ids from the shared
            // DMAManger instance. The results arrive as a DMALoggerNamesResult, which
            // PostDMALoaded takes.
            APIDMAID dmaID = new APIDMAID(m_DMAID, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
            // Sends the device's local time as day/month/year with 24-hour hours.
            dmaID.Today = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            new GetDMALoggerNamesTask(this).Execute(dmaID);
        }

        /// <summary>
        /// A typed serial takes precedence: it is looked up on the server and the list selection is
        /// ignored. The list selection is used only when the box is empty.
        /// </summary>
        internal void AddSerialsToDMA()
        {
            EditText inputtext = this.FindViewById<EditText>(Resource.Id.logserialnum);
            string serial = inputtext.Text;

            if ((serial != null) && (serial != ""))
            {
                APILoggerSerial getLogger = new APILoggerSerial(serial, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
                new FindLoggerTask(this).Execute(getLogger);
                return;
            }
            // AddSelectedLoggers returns false when the unassigned list was never loaded or
            // nothing in it is checked.
            bool atLeastOneSelected = AddSelectedLoggers();

            if (!atLeastOneSelected)
                Common.ShowAlert("Logger not added", "No valid logger was selected or entered", this);
        }

        void RemoveSelectedLoggers()
        {
            if (UnassignedLoggerListView != null)
            {
                // The selection is read before removal because checked positions index into the
                // adapter. Removing items shifts the positions, so the checks are then cleared.
                List<DisplayLogger> selected = GetSelectedLoggers();
                m_LoggerAdapter.RemoveItems(selected);
                ClearSelection();
            }
        }
        void ClearSelection()
        {
            // The sparse array may keep entries for positions that were checked and then
            // unchecked, so each key's value is tested before it is reset.
            Android.Util.SparseBooleanArray checkedItems = UnassignedLoggerListView.CheckedItemPositions;
            // Iterate through all the item positions
            for (int i = 0; i < checkedItems.Size(); i++)
            {
                // Get the current key
                int key = checkedItems.KeyAt(i);

                // If checked then make it unchecked
                if (checkedItems.Get(key))
                {
                    UnassignedLoggerListView.SetItemChecked(key, false);
                }
            }
        }
        /// <summary>
        /// Returns null, not an empty list, when the unassigned list has not been loaded; an empty
        /// list means it is loaded with nothing checked.
        /// </summary>
        List<DisplayLogger> GetSelectedLoggers()
        {
            if (UnassignedLoggerListView == null)
            {
                return null;
            }

            Android.Util.SparseBooleanArray checkedItems = UnassignedLoggerListView.CheckedItemPositions;
            List<DisplayLogger> selected = new List<DisplayLogger>();
            // Iterate through all the item positions
            for (int i = 0; i < checkedItems.Size(); i++)
            {
                // Get the current key
                int key = checkedItems.KeyAt(i);

                // If checked then add it to the selection
                if (checkedItems.Get(key))
                {
                    // Each true key is an adapter position. For example, checks at 0 and 3 return
                    // the first and fourth adapter items in key order.
                    selected.Add(m_LoggerAdapter[key]);
                }
            }

            return selected;
        }

        /// <summary>
        /// Treats the argument as dp and returns pixels using the screen density. For example, 50
        /// at density 2.0 gives 100, and 50 at density 1.5 gives 75; the cast truncates any
        /// fraction.
        /// </summary>
        int PixelsToDp(int pixels)
        {
            // Get an instance of the DisplayMetrics and calculate the pixel to DP ratio
            // From this calcuate the pixels per inch for the display
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, pixels, this.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Only the visibility changes. The adapter and its checks are kept, so the selection
        /// survives a hide and a show.
        /// </summary>
        public void HideUnassignedLoggers()
        {
            if (UnassignedLoggerListView != null)
            {
                UnassignedLoggerListView.Visibility = ViewStates.Gone;

                ShowLoggersButton.Visibility = ViewStates.Visible;
                HideUnassignedLoggersButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Starts the BackgroundLoggerLoader service and shows the spinner. LoadLoggerListView is
        /// what later hides the spinner and fills the list.
        /// </summary>
        void ShowLoggers()
        {
            //Populate the ListView
            Toast.MakeText(this, "Loading unassigned loggers", ToastLength.Short).Show();
            m_progress.Visibility = ViewStates.Visible;
            backgroundLoggerIntent = new Intent(this, typeof(BackgroundLoggerLoader));
            StartService(backgroundLoggerIntent);
        }

        //camera stuff
        #region
        public void SurfaceChanged(Android.Views.ISurfaceHolder holder, [GeneratedEnum] Android.Graphics.Format format, int width, int height)
        {
            //do nothing
        }

        /// <summary>
        /// ISHOLDERCALLBACK METHOD
        /// </summary>
        /// <param name="holder"></param>    
        public void SurfaceCreated(Android.Views.ISurfaceHolder holder)
        {
            // The camera cannot start without permission. The request is made here and the start
            // is deferred to OnRequestPermissionsResult.
            if (ContextCompat.CheckSelfPermission(ApplicationContext, Android.Manifest.Permission.Camera) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.Camera }, RequestCameraPermissionID);
                return;
            }
            cameraSource.Start(cameraView.Holder);
        }

        /// <summary>
        /// ISHOLDERCALLBACK METHOD
        /// </summary>
        /// <param name="holder"></param>
        public void SurfaceDestroyed(Android.Views.ISurfaceHolder holder)
        {
            // Stops the preview when the dialog's surface goes away, for example when the dialog
            // is dismissed.
            cameraSource.Stop();
        }

        /// <summary>
        /// IPROCESSOR METHOD
        /// </summary>
        /// <param name="detections"></param>
        public void ReceiveDetections(Android.Gms.Vision.Detector.Detections detections)
        {
            EditText editText;
            // Called on the detector's thread for each processed frame, so all view changes are
            // posted to the UI thread below.
            SparseArray items = detections.DetectedItems;

            if (items.Size() != 0)
            {
                editText = this.FindViewById<EditText>(Resource.Id.logserialnum);

                // Touching the EditText or dialog off the UI thread is not allowed on Android, so
                // the scan runs inside Post.
                editText.Post(() =>
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    for (int i = 0; i < items.Size(); ++i)
                    {
                        string text = ((TextBlock)items.ValueAt(i)).Value;
                        // Only a block that parses as an int above 100000 counts as a serial. For
                        // example, "123456" is accepted, while "99999", "12 34" and "A12345" are
                        // skipped.
                        int serial = 0;
                        bool Passed = int.TryParse(text, out serial);

                        if (Passed && serial > 100000)
                        {
                            stringBuilder.Append(text);
                            editText.Text = stringBuilder.ToString();

                            // After the first match the camera stops, the dialog closes and the
                            // loop ends, so one serial at most is written to the box per frame.
                            cameraSource.TakePicture(null, null);
                            cameraSource.Stop();
                            CameraDialog.Dismiss();
                            break;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Required by the detector processor interface; the camera is stopped in SurfaceDestroyed
        /// and ReceiveDetections instead.
        /// </summary>
        public void Release()
        {

        }

        #endregion

        #region Postlogic for Background Tasks

        internal void AddLoggersToDMAUIUpdate(BackgroundAPITasks.Result result)
        {
            // The selection is read again when the result arrives, so it must still hold the
            // loggers that AddSelectedLoggers sent.
            List<DisplayLogger> selected = GetSelectedLoggers();

            if (result.Success)
            {
                // On success the loggers move from the unassigned adapter to the serials adapter,
                // the serial box is cleared and the subtitle count is refreshed from the serials
                // adapter.
                m_serialsAdapter.AddRange(selected);

                RemoveSelectedLoggers();

                EditText inputtext = FindViewById<EditText>(Resource.Id.logserialnum);
                inputtext.Text = "";

                this.ActionBar.Subtitle = "Number of loggers: " + m_serialsAdapter.Count;
                NoSerialsText.Visibility = ViewStates.Gone;
                return;
            }
            // On failure the selected names are joined with commas, for example "L1,L2", for the
            // error message.
            string loggers = string.Join(",", selected.Select(p => p.Name));
            Common.ShowAlert("Error", "Could'nt add the following loggers to " + m_DMAName + ": " + loggers, this);
        }

        internal void RemoveLoggerFromDMAUI(BackgroundAPITasks.Result result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }
            if (result.Success)
            {
                // Uses the position that is checked when the result arrives to pick the logger to
                // remove from the serials adapter.
                int itemPosition = listView.CheckedItemPosition;

                DisplayLogger logger = m_serialsAdapter[itemPosition];
                m_serialsAdapter.RemoveItem(itemPosition);

                // The removed logger is returned to the unassigned adapter only when that list has
                // been loaded.
                if (UnassignedLoggerListView != null)
                {
                    //only add back to the adapter for the unassigned loggers list view if one is currently displayed
                    //no need to keep this in memory otherwise
                    m_LoggerAdapter.AddItem(logger);
                }
            }
            else
            {
                Common.ShowAlert("Unable to remove serial from Logger", "Something went wrong", this);
            }
        }

        internal void AddUnassignedLoggerToDMAUIUpdate(LoggerResult result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }
            EditText inputtext = FindViewById<EditText>(Resource.Id.logserialnum);
            // The serial is read before the box is cleared so that the error message can still
            // name it.
            string loggerSerial = inputtext.Text;

            if (result.logger != null)
            {
                inputtext.Text = "";

                if (m_LoggerAdapter != null)
                {
                    // Looks up foundLogger, stored by PostLoggerFound before the add task started,
                    // by serial, and removes it from the unassigned list when that list exists.
                    int index = m_LoggerAdapter.GetPosition(foundLogger.Serial);
                    m_LoggerAdapter.RemoveItemAt(index);
                }

                m_serialsAdapter.AddItem(result.logger);

                NoSerialsText.Visibility = ViewStates.Gone;
                // Clearing foundLogger ends the two-step add, so a stale value cannot be used by a
                // later result.
                foundLogger = null;
            }
            else
            {
                Common.ShowAlert("Error", "Could'nt add logger " + loggerSerial + " to DMA", this);
            }
        }

        internal void PostDMALoaded(DMALoggerNamesResult dma)
        {
            if (dma.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }
            // A missing logger list is treated the same as a reported load failure, and nothing is
            // bound to the list view.
            if (dma.FailedToLoadLoggers || dma.Loggers == null)
            {
                Common.ShowAlert("Failed to load loggers", "Something went wrong while trying to load loggers. Check if the technician has the correct DMA assigned", this);
                return;
            }
            listView = FindViewById<ListView>(Resource.Id.loggerlistname);
            // Single choice matches the remove flow, which works on one checked position at a
            // time.
            listView.ChoiceMode = ChoiceMode.Single;

            if (dma.Loggers.Count > 0)
            {
                //order loggers by name
                List<DisplayLogger> loggers = dma.Loggers;
                loggers = loggers.OrderBy(p => p.Name).ToList();

                m_serialsAdapter = new SerialsAdapter(this, loggers, m_DMAID);
                listView.Adapter = m_serialsAdapter;

                //Update title
                ActionBar.Subtitle = "Number of loggers: " + dma.Loggers.Count;
                return;
            }
            // An empty adapter is still bound so that later adds and removes have an adapter to
            // update; the subtitle is left unset in this case.
            m_serialsAdapter = new SerialsAdapter(this, new List<DisplayLogger>(), m_DMAID);
            listView.Adapter = m_serialsAdapter;
            NoSerialsText.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Sends only the ids of the checked loggers in one request and reports whether a request
        /// was sent.
        /// </summary>
        private bool AddSelectedLoggers()
        {
            List<DisplayLogger> selected = GetSelectedLoggers();
            if ((selected != null) && (selected.Count != 0))
            {
                APILoggersForDMA AddLoggers = new APILoggersForDMA(m_DMAID, m_DMAName, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
                AddLoggers.Loggers = selected.Select(p => p.Id).ToList();

                 new AddLoggersToDMATask(this).Execute(AddLoggers);
                return true;
            }
            return false;
        }

        internal void PostLoggerFound(AndroidPrimeDeploy.Data_Models.FoundLogger logger)
        {
            // Null means the serial does not exist in the account. An assigned logger is refused
            // and the alert names its current DMA. Only an unassigned logger goes on to the add
            // request.
            if (logger != null)
            {
                if (!logger.Assigned)
                {
                    string Serial = FindViewById<EditText>(Resource.Id.logserialnum).Text;
                    // The serial is read from the box again, not from the found logger, so the
                    // request uses what the user typed or scanned.
                    APISerialDMA loggersToAdd = new APISerialDMA(m_DMAID, Serial, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);

                    // foundLogger must be set before the task starts, because
                    // AddUnassignedLoggerToDMAUIUpdate uses it to update the unassigned list.
                    this.foundLogger = logger;

                    new AddUnassignedLoggerToDMATask(this).Execute(loggersToAdd);
                }
                else
                {
                    Common.ShowAlert("Logger already assigned to another DMA in this account", "Please remove this logger from " + logger.DMAName + " before attempting to add to a new group", this);
                }
                return;
            }
            Common.ShowAlert("Logger not added", "This logger was not found in this account", this);
        }
        #endregion
    }
}
