/*
 * Shows one logger's details. OnCreate reads the logger and DMA ids from the intent and starts
 * GetLoggerTask. PopulateTheLogger then either stores the DeployLogger and builds the UI, or on
 * null sends the user back to DeployActivity. Buttons are wired only after TheLogger is set,
 * because their handlers read it. Removing from the DMA and archiving each ask for confirmation
 * before running a background task. RemoveLoggerFromDMAUI and PostDecomission take its Result,
 * check NoNetwork first and return to DeployActivity on success.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.BackgroundAPITasks;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;
using Firebase.Messaging;
using System;
using Result = AndroidPrimeDeploy.BackgroundAPITasks.Result;

namespace AndroidPrimeDeploy
{
    /// <summary>
    /// StateAlwaysHidden keeps the soft keyboard closed when the screen opens.
    /// </summary>
    [Activity(Label = "Prime Deploy v2", Icon = "@drawable/PrimeDeploy", Theme = "@style/Theme.AppCompat.Light", WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class LoggerDetailsActivity : Activity
    {

        /// <summary>
        /// From the "LoggerID" extra, 0 if absent; used for the fetch and for archiving.
        /// </summary>
        private long LoggerID;
        /// <summary>
        /// From the "DMAID" extra; sent back as a string under DMA_ID when returning to
        /// DeployActivity.
        /// </summary>
        private int m_DMAID;
        private string DMAName;
        /// <summary>
        /// Null until PopulateTheLogger receives a logger; each UI method reads it.
        /// </summary>
        private DeployLogger TheLogger;
        private Button decomissionBtn;
        

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.LoggerDetails);

            // Missing numeric extras default to 0 and a missing name is null.
            LoggerID = Intent.GetLongExtra("LoggerID", 0);
            m_DMAID = Intent.GetIntExtra("DMAID", 0);
            DMAName = Intent.GetStringExtra("DMANAME");

            //Download model (then populateloggerdetails())
            
            APILoggerID logger = new APILoggerID(LoggerID, DMAManger.GetInstance().UserID);
            logger.DMAID = m_DMAID;
            logger.TechnicianID = DMAManger.GetInstance().TechnicianID;
            // The current device time as day/month/year with 24-hour hours, minutes and seconds.
            logger.Today = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

            // The screen stays empty until PopulateTheLogger runs with the fetched logger.
            new GetLoggerTask(this, false, 0).Execute(logger);
        }

        /// <summary>
        /// Called only from PopulateTheLogger after TheLogger is set, so the handlers wired here
        /// can read it.
        /// </summary>
        private void SetUpUI()
        {

            decomissionBtn = FindViewById<Button>(Resource.Id.decomissionBtn);

            if (TheLogger.Decommissioned)
            {
                // logger is already decomissioned
                decomissionBtn.Enabled = false;
            }

            // The handler is attached even when the button is disabled; a disabled button raises
            // no clicks.
            decomissionBtn.Click += DecomissionBtn_Click;

            var backBtn = FindViewById<Button>(Resource.Id.backBtn_logdet);
            backBtn.Click += BackBtn_Click;

            var removeBtn = FindViewById<Button>(Resource.Id.removeBtn_logdet);
            removeBtn.Click += RemoveBtn_Click;

            var viewImageBtn = FindViewById<Button>(Resource.Id.viewImageBtn);
            viewImageBtn.Click += ViewImageBtn_Click;

            var logoutBtn = FindViewById<Button>(Resource.Id.logoutBtn);
            logoutBtn.Click += LogOutBtn_Click;

            // Filling the details last means the early return in PopulateLoggerDetails cannot skip
            // any wiring.
            PopulateLoggerDetails();
        }

        private void PopulateLoggerDetails()
        {
            //Get controls to populate them
            TextView loggerIDNameText = FindViewById<TextView>(Resource.Id.loggerIdTxt);
            TextView decomText = FindViewById<TextView>(Resource.Id.decomText);
            TextView signalText = FindViewById<TextView>(Resource.Id.signalText);
            TextView dateText = FindViewById<TextView>(Resource.Id.dateText);
            TextView noDataText = FindViewById<TextView>(Resource.Id.noDataText);
            TextView gpsText = FindViewById<TextView>(Resource.Id.gpsText);
            TextView batteryText = FindViewById<TextView>(Resource.Id.battText);
            TextView tempText = FindViewById<TextView>(Resource.Id.tempText);
            TextView deploymentDateText = FindViewById<TextView>(Resource.Id.deploydDateText);
            TextView frequenciesSubHeader = FindViewById<TextView>(Resource.Id.frequenciesSubHeader);

            ListView frequenciesList = FindViewById<ListView>(Resource.Id.frequenciesList);

            //Populate all details
            loggerIDNameText.Text = "Serial number " + TheLogger.Name;

            // Also shows the decommissioned notice, which SetUpUI does not.
            if (TheLogger.Decommissioned)
            {
                decomissionBtn.Enabled = false;
                decomText.Visibility = ViewStates.Visible;
            }

            signalText.Text = "Signal Strength:  " + TheLogger.Signal.ToString();
            dateText.Text = "This was recorded on the " + TheLogger.Date;

            if (!TheLogger.DataSentToday)
            {
                TextView noDataSentText = FindViewById<TextView>(Resource.Id.noDataSentText);
                noDataSentText.Visibility = ViewStates.Visible;
            }

            // Rounded to 3 places, e.g. 52.48261 shows as 52.483.
            gpsText.Text = "GPS: " + Math.Round(TheLogger.Latitude, 3).ToString() + ", " + Math.Round(TheLogger.Longitude, 3).ToString();

            // A battery value of exactly 0 hides the row instead of showing 0%.
            if (TheLogger.Battery == 0.0)
            {
                batteryText.Visibility = ViewStates.Gone;
            }
            else
            {
                batteryText.Visibility = ViewStates.Visible;
                batteryText.Text = "Battery: " + TheLogger.Battery.ToString() + "%";
            }

            // A temperature string of exactly "C" hides the row; any other value is shown as
            // received.
            if(TheLogger.Temperature == "C")
            {
                tempText.Visibility = ViewStates.Gone;
            }
            else
            {
                tempText.Text = "Temperature:  " + TheLogger.Temperature;
            }

            deploymentDateText.Text = "Deployed on: " + TheLogger.DeploymentDate;

            // Without frequencies the subheader is hidden and the method returns, so the list gets
            // no adapter. This check has to stay last.
            if (TheLogger.Frequencies == null || TheLogger.Frequencies.Count == 0)
            {
                frequenciesSubHeader.Visibility = ViewStates.Gone;
                return;
            }

            // Each frequency string fills the frequencieslayout text view, one row per entry.
            frequenciesList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.frequencieslayout, Resource.Id.frequencieslayout, TheLogger.Frequencies);
        }

        private void LogOutBtn_Click(object sender, EventArgs e)
        {
            // Unsubscribes from both topics named after the technician id, e.g. 42-deploy and
            // 42-signaltest. It then clears LoggedIn and sends the task to the background without
            // finishing this activity.
            FirebaseMessaging.Instance.UnsubscribeFromTopic(DMAManger.GetInstance().TechnicianID.ToString() + "-deploy");
            FirebaseMessaging.Instance.UnsubscribeFromTopic(DMAManger.GetInstance().TechnicianID.ToString() + "-signaltest");
            ISharedPreferencesEditor editor = this.GetSharedPreferences("PrimeDeploy", FileCreationMode.Private).Edit();
            editor.PutBoolean("LoggedIn", false);
            editor.Commit();
            MoveTaskToBack(true);
        }

        private void BackBtn_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }

        private void RemoveBtn_Click(object sender, EventArgs e)
        {
            // Nothing is removed until the positive button is pressed.
            // SetCanceledOnTouchOutside(false) below stops an outside tap from dismissing the
            // choice.
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Confirm removal from group");
            alert.SetMessage("Are you sure that you want to remove this logger: " + TheLogger.Name + " from " + DMAName + " ?");
            alert.SetPositiveButton("Remove", (senderAlert, args) => {

                //Do removal task
                APILoggerDMA logger = new APILoggerDMA(m_DMAID, TheLogger.Id, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
                // Uses TheLogger.Id from the fetched logger along with the DMA, technician and
                // user ids.
                new DeleteLoggerFromDMATask(this).Execute(logger);

            });
            alert.SetNegativeButton("Cancel", (senderAlert, args) => {
                //Do nothing
            });

            Dialog dialog = alert.Create();
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();
        }

        private void ViewImageBtn_Click(object sender, EventArgs e)
        {
            string imageAddress = TheLogger.ImageURL;
            // Null and empty addresses both mean no picture: the alert shows and no activity
            // opens.
            if(imageAddress == null || imageAddress == "")
            {
                Common.ShowAlert("No picture available", "There is no picture available for this logger", this);
                return;
            }

            Intent intent = new Intent(this, typeof(LoggerPicActivity));
            intent.PutExtra("Address", imageAddress);
            StartActivity(intent);
        }

        private void DecomissionBtn_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Confirm decommission");
            alert.SetMessage("Are you sure that you want to archive Logger:" + TheLogger.Name);
            alert.SetPositiveButton("Archive", (senderAlert, args) => {
                // Archiving uses the LoggerID from the intent, not TheLogger.Id.
                APILoggerDecommision logger = new APILoggerDecommision(LoggerID, DMAManger.GetInstance().UserID);
                new DecomissionLoggerTask(this).Execute(logger);
            });
            alert.SetNegativeButton("Cancel", (senderAlert, args) => {
                //Do nothing
            });

            Dialog dialog = alert.Create();
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();
        }

        //All models and backround task results below here
        internal void RemoveLoggerFromDMAUI(Result result)
        {
            // NoNetwork is checked before Success, so a no-network result shows neither the
            // success alert nor the failure alert.
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }

            if (result.Success)
            {
                //Show alert message
                Common.ShowAlert("Logger removed", TheLogger.Name + " was removed from " + DMAName, this);

                // Return to main 
                Intent intent = new Intent(this, typeof(DeployActivity));
                // The DMA id goes back as a string under DMA_ID, the same key used when returning
                // below.
                intent.PutExtra("DMA_ID", m_DMAID.ToString());
                intent.PutExtra("DMA_NAME", DMAName);
                StartActivity(intent);

            }
            else
            {
                Common.ShowAlert("Unable to remove serial from Logger", "Something went wrong", this);
            }
        }

        internal void PopulateTheLogger(DeployLogger logger)
        {
            if (logger != null)
            {
                TheLogger = logger;
                SetUpUI();
            }
            else
            {
                // A null logger means the fetch returned none; the user is sent back with Error
                // set to true.
                Common.ShowApp7Alert("Can't access logger", "DMA is not assigned to technician", this);

                //Return to main 
                Intent intent = new Intent(this, typeof(DeployActivity));
                intent.PutExtra("Error", true);
                intent.PutExtra("DMA_ID", m_DMAID.ToString());
                intent.PutExtra("DMA_NAME", DMAName);
                StartActivity(intent);
            }

        }

        internal void PostDecomission(Result result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }
            else if (result.Success)
            {
                Common.ShowAlert("Archived", TheLogger.Name + " is now archived", this);

                Handler handler = new Handler();
                Action myAction = () =>
                {
                    Intent intent = new Intent(this, typeof(DeployActivity));
                    intent.PutExtra("DMA_ID", m_DMAID.ToString());
                    intent.PutExtra("DMA_NAME", DMAName.ToString());
                    StartActivity(intent);
                };
                // The 2000 ms delay keeps the archived alert on screen before DeployActivity
                // opens.
                handler.PostDelayed(myAction, 2000);
                
            }
            else
            {
                Common.ShowAlert("Failed", "Could not archive " + TheLogger.Name, this);
            }
        }
    }
}
