/*
 * Handles app launch and login. On start it first checks whether the launch came from a tapped
 * deployment or signal-test notification and, if so, opens that screen directly. Otherwise, if the
 * "PrimeDeploy" shared preferences show a technician already logged in, it copies their name and
 * IDs into DMAManger and opens StartActivity. In every other case it shows the login layout.
 * LoginSuccess, NoWifi and InvalidLogin receive the login outcome; on success the technician's
 * details go into both the preferences and DMAManger, and Firebase topic subscriptions move to
 * that technician.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.BackgroundAPITasks;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;
using Firebase.Messaging;
using System;

namespace AndroidPrimeDeploy
{
    [Activity(Label = "Prime Deploy v2", MainLauncher = true, Icon = "@drawable/PrimeDeploy")]
    public class MainActivity : Activity
    {
        Button Login;
        ImageButton ShowPassword;
        EditText passwordEdit;
        /// <summary>
        /// Starts true and flips on each tap of ShowPassword; while it is true, the next tap
        /// reveals the password and shows the "show" image.
        /// </summary>
        bool visiblePassword = true;
        Button forgotPassword;
        Dialog ForgotPasswordDialog;
        EditText TechUser;
        EditText Email;
        /// <summary>
        /// Channel ID that CreateNotificationChannel registers on Android 8 and later.
        /// </summary>
        internal static readonly string CHANNEL_ID = "primedeploy_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Log.WriteLine(LogPriority.Debug, "Main", "oncreate");
            // When a notification tap opens its target activity, OnCreate returns before any
            // layout is set, so the login screen is never built for that launch.
            if (CheckNotificationReceived())
            {
                return;
            }

            // Device must support Play Services for the FCM library to work.
            CheckPlayServicesAvailable();

            // A window feature has to be requested before SetContentView, which runs further down
            // only when the login screen is shown.
            RequestWindowFeature(WindowFeatures.NoTitle);
            ISharedPreferences prefs = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            var yesnoLoggedIn = prefs.GetBoolean("LoggedIn", false);
            bool showLogin = true;
            if (yesnoLoggedIn)
            {
                // The name falls back to "no-one" if the logged-in flag is set but no name was
                // stored.
                DMAManger.GetInstance().TechName = prefs.GetString("UserName", "no-one");
                // kick off some shared prefs 
                try
                {                    
                    // If either stored ID is missing, Guid.Parse receives "" and throws a
                    // FormatException. The empty catch swallows it and showLogin stays true, so
                    // the login screen appears instead of StartActivity. Because TechnicianID is
                    // parsed and assigned first, a stored TechnicianID with a missing UserID still
                    // leaves TechnicianID set in DMAManger.
                    DMAManger.GetInstance().TechnicianID = Guid.Parse(prefs.GetString("TechnicianID", ""));
                    DMAManger.GetInstance().UserID = Guid.Parse(prefs.GetString("UserID", ""));
                    Intent intentLoggedIn = new Intent(this, typeof(StartActivity));
                    StartActivity(intentLoggedIn);
                    showLogin = false;
                }
                catch 
                {
                }
            }
            if (showLogin)
            {
                CreateNotificationChannel();
                SetContentView(Resource.Layout.activity_main);
                // all the spportable events on this activity
                SetUpEvents();
            }
        }

        // declare the Notification channel for Prime Deploy (a requirement for Android 8+)
        // in line with Google's docs https://developer.android.com/training/notify-user/channels
        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            var channel = new NotificationChannel(CHANNEL_ID,
                                                  "Primedeploy Notifications",
                                                  NotificationImportance.Default)
            {
                Description = "Channel for deployment notifications"
            };
            // Creating a channel again with the same ID does not duplicate it, so this is safe to
            // run on every launch that shows the login screen.
            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        bool CheckNotificationReceived()
        {
            Log.WriteLine(LogPriority.Debug, "Main", "CheckNotificationReceived");
            // Check for extras sent from Deployment notification
            if (Intent.Extras != null)
            {
                // If the dmaid, group, testid, loggername or loggerid extra that a branch needs is
                // absent, GetStringExtra returns null and the ToString call throws. The catch
                // below turns that into false, so OnCreate carries on with a normal launch.
                try
                {
                    var page = Intent.GetStringExtra("page");
                    var dmaID = Intent.GetStringExtra("dmaid");
                    var loggerName = Intent.GetStringExtra("loggername");
                    // Only the page values "signaltest" and "deploy" are routed. Any other value,
                    // or no page extra, falls through and returns false.
                    if (page == "signaltest")
                    {
                        // set intent details                        
                        var intent = new Intent(this, typeof(SignalTestActivity));
                        intent.PutExtra("DMA_ID", dmaID.ToString());

                        String dmaName = Intent.GetStringExtra("group");
                        intent.PutExtra("DMA_NAME", dmaName.ToString());

                        String testID = Intent.GetStringExtra("testid");
                        intent.PutExtra("SelectedTest", testID.ToString());

                        // launch Signal Test activity
                        StartActivity(intent);
                        return true;
                    }
                    else if (page == "deploy")
                    {
                        var intent = new Intent(this, typeof(DeployActivity));
                        intent.PutExtra("DMA_ID", dmaID.ToString());
                        // For deployments, DMA_NAME comes from the loggername extra rather than
                        // from group as in the signal-test branch.
                        intent.PutExtra("DMA_NAME", loggerName.ToString());

                        String loggerIDToDeploy = Intent.GetStringExtra("loggerid");
                        intent.PutExtra("SelectedLogger", loggerIDToDeploy.ToString());

                        // launch Deploy activity
                        StartActivity(intent);
                        return true;
                    }
                }
                catch (Exception)
                {
                    Log.WriteLine(LogPriority.Error, "Exception while reading", "");
                    return false;
                }
            }
            return false;
        }

        public void CheckPlayServicesAvailable()
        {
            // This runs on every launch that no notification handled. The dialog's Ok button
            // finishes the activity, but OnCreate does not wait for it, so the login layout or
            // StartActivity is still reached behind the dialog.
            var resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                // Errors that the user can resolve show Play Services' own message; any other
                // failure shows a generic "not supported" message.
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetTitle("Error");
                    builder.SetMessage(Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode));
                    builder.SetPositiveButton("Ok", (senderAlert, args) => {
                        Finish();
                    });

                    Dialog dialog = builder.Create();
                    dialog.SetCanceledOnTouchOutside(false);
                    dialog.Show();
                }
                else
                {
                    Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetTitle("Error");
                    builder.SetMessage("This device is not supported");
                    builder.SetPositiveButton("Ok", (senderAlert, args) => {
                        Finish();
                    });

                    Dialog dialog = builder.Create();
                    dialog.SetCanceledOnTouchOutside(false);
                    dialog.Show();
                }
            }
        }

        void SetUpEvents()
        {
            // Each ID here has to exist in activity_main. Otherwise FindViewById returns null and
            // attaching the handler throws.
            passwordEdit = FindViewById<EditText>(Resource.Id.password_edit);
            Login = FindViewById<Button>(Resource.Id.loginBtn);
            Login.Click += Login_Click;

            ShowPassword = FindViewById<ImageButton>(Resource.Id.ShowPasswordBtn);
            ShowPassword.Click += ShowPassword_Click;

            Button CloseButton = FindViewById<Button>(Resource.Id.CloseBtn);
            CloseButton.Click += CloseBtn_Click;

            forgotPassword = FindViewById<Button>(Resource.Id.ForgotPasswordBtn);
            forgotPassword.Click += ForgotPassword_Click;

            Button ResetButton = FindViewById<Button>(Resource.Id.ResetPasswordBtn);
            ResetButton.Click += ResetPasswordBtn_Click;

            Button UnsubscribeButton = FindViewById<Button>(Resource.Id.UnsubscribeBtn);
            UnsubscribeButton.Click += Unsubscribe_Click;
        }

        private void ResetPasswordBtn_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(ResetPasswordActivity));
            StartActivity(intent);
        }

        private void ForgotPassword_Click(object sender, EventArgs e)
        {
            // set the forgot password dialog fields
            ForgotPasswordDialog = new Dialog(this);
            // A new dialog is built on every tap, so TechUser and Email always refer to the fields
            // of the dialog that is currently open.
            ForgotPasswordDialog.SetContentView(Resource.Layout.forgot_dialog);

            TechUser = (EditText)ForgotPasswordDialog.FindViewById(Resource.Id.TechNameInput);
            // Pre-fills the technician name with the one held in DMAManger, which is empty unless
            // a login was restored or completed.
            TechUser.Text = DMAManger.GetInstance().TechName == null ? "" : DMAManger.GetInstance().TechName;

            Email = (EditText)ForgotPasswordDialog.FindViewById(Resource.Id.EmailInput);

            Button actionCancel = ForgotPasswordDialog.FindViewById<Button>(Resource.Id.BtnCancel);
            actionCancel.Click += CancelForgotBtn_Click;

            Button actionOK = ForgotPasswordDialog.FindViewById<Button>(Resource.Id.BtnOk);
            actionOK.Click += SendForgotBtnOk_Click;

            ForgotPasswordDialog.Show();
        }

        private void SendForgotBtnOk_Click(object sender, EventArgs e)
        {
            try
            {
                //get the details
                string TechnicianName = TechUser.Text;
                string EmailAddress = Email.Text;

                // The checks run in this order: the name, then a non-empty email, then the email
                // format, then the API call. The first check that fails shows an alert and returns
                // without contacting the server.
                if (TechnicianName == null || TechnicianName == "")
                {
                    Common.ShowAlert("Technician not entered", "Ensure that a valid technician name is entered", this);
                    return;
                }
                if (EmailAddress == null || EmailAddress == "")
                {
                    Common.ShowAlert("Email address not entered", "Ensure that a valid email address is entered", this);
                    return;
                }
                // vlidate the email
                var isValidEmail = Patterns.EmailAddress.Matcher(EmailAddress).Matches();
                if (!isValidEmail)
                {
                    Common.ShowAlert("Not a vaid email address", "Ensure that a valid email address is entered", this);
                    return;
                }
                // Neither result closes the dialog; only Cancel dismisses it.
                bool passwordResetSuccess = APIService.ForgotPassword(TechnicianName, EmailAddress);
                if (passwordResetSuccess)
                {
                    Common.ShowAlert("Password reset sent", "A temporary password has been sent to your email address. Use this password to rest your password when you next login", this);
                }
                else
                {
                    Common.ShowAlert("Unable to send temporary password", "Check that the email address is correct and associated to this account", this);
                }

            }
            catch (System.Net.WebException)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
            }
            catch
            {
                Common.ShowAlert("Something went wrong", "It appears that something has gone wrong..", this);
            }
        }

        // cancel the forgot password process
        private void CancelForgotBtn_Click(object sender, EventArgs e)
        {
            ForgotPasswordDialog.Dismiss();
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            // Sends the whole task to the background instead of finishing the activity, so the
            // activity and the static managers stay in memory.
            MoveTaskToBack(true);
        }

        void Unsubscribe_Click(object sender, EventArgs e)
        {
            // This removes only the Firebase topic subscriptions. The LoggedIn and TechnicianID
            // preferences stay set, so later launches still skip the login screen. Notifications
            // resume only when LoginSuccess subscribes again.
            UnsubscribeNotifications();

            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("All notificiations stopped");
            builder.SetMessage("All notifications for this technician on this device have been stopped for now, login to start receiving them again. You now will not be notified of a deployment or signal test");
            builder.SetPositiveButton("Ok", (senderAlert, args) => {
            });

            Dialog dialog = builder.Create();
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();
        }

        void Login_Click(object sender, EventArgs e)
        {            
            var username = (FindViewById<AutoCompleteTextView>(Resource.Id.username_edit)).Text;
            var password = passwordEdit.Text;
            // Username and password are joined with a pipe into the single string handed to
            // LoginTask, for example "tech1|pw"; the username is also passed to the constructor
            // separately.
            var combined = $"{username}|{password}";

            new LoginTask(this, username).Execute(combined);
        }

        void ShowPassword_Click(object sender, EventArgs eventArgs)
        {
            // While visiblePassword is true, HideReturnsTransformationMethod shows the text in
            // plain form; otherwise PasswordTransformationMethod masks it again.
            if (visiblePassword)
            {
                ShowPassword.SetBackgroundResource(Resource.Drawable.show);
                visiblePassword = false;
                passwordEdit.TransformationMethod = HideReturnsTransformationMethod.Instance;
            }

            else
            {
                ShowPassword.SetBackgroundResource(Resource.Drawable.hide);
                visiblePassword = true;
                passwordEdit.TransformationMethod = PasswordTransformationMethod.Instance;
            }
            // Changing the transformation method can move the cursor, so it is put back at the end
            // of the text.
            passwordEdit.SetSelection(passwordEdit.Text.Length);
        }

        public override void OnBackPressed()
        {
            MoveTaskToBack(true);
        }

        /// <summary>
        /// The order here matters. UnsubscribeNotifications reads the previous TechnicianID from
        /// preferences, so it must run before UpdateAppWithDetails overwrites that value. If the
        /// order were reversed, the old technician's topics would stay subscribed.
        /// </summary>
        internal void LoginSuccess(Guid TechnicianID, Guid UserID, string username)
        {
            //remove old subbscriptions
            UnsubscribeNotifications();
            // update app preferences
            UpdateAppWithDetails(TechnicianID, UserID, username);
            // Add subscriptions to any notifications targeted at this technician
            SubscribeToNotifications(TechnicianID);

            Intent intentLoggedIn = new Intent(this, typeof(StartActivity));
            StartActivity(intentLoggedIn);
        }

        internal void GoToResetPassword()
        {
            Intent intent = new Intent(this, typeof(ResetPasswordActivity));
            StartActivity(intent);
        }
        
        internal void NoWifi()
        {
                 
            Common.ShowNoNetworkAlertMessage(this, false);            
        }
        
        internal void InvalidLogin()
        {
            Common.ShowAlert("Invalid login details", "Check the credentials and try again", this);
        }

        private void UpdateAppWithDetails(System.Guid TechnicianID, System.Guid UserID, string username)
        {
            // update the prefs
            ISharedPreferences prefs = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutBoolean("LoggedIn", true);
            editor.PutString("TechnicianID", TechnicianID.ToString());
            editor.PutString("UserID", UserID.ToString());
            editor.PutString("UserName", username);
            // Commit writes synchronously, so the values are stored before StartActivity opens.
            // These key names must match the ones OnCreate reads on later launches.
            editor.Commit();

            // save in the manager
            DMAManger.GetInstance().TechnicianID = TechnicianID;
            // Sets DMAManger's TechnicianID and UserID alongside the preferences so that this
            // session can use them without going back to the preferences.
            DMAManger.GetInstance().UserID = UserID;
            DMAManger.GetInstance().TechName = username;
        }

        // subscribe to fcm notifications assigned to the technician
        private void SubscribeToNotifications(Guid TechnicianID)
        {
            //subscribe to notifications meant for this technician
            FirebaseMessaging.Instance.SubscribeToTopic(TechnicianID.ToString() + "-deploy");
            // Each technician has two topics; for an ID x they are "x-deploy" and "x-signaltest".
            // These match the deploy and signaltest pages that CheckNotificationReceived routes.
            FirebaseMessaging.Instance.SubscribeToTopic(TechnicianID.ToString() + "-signaltest");
        }

        // unsubscribes from notifications (for the current user if one is logged in)
        private void UnsubscribeNotifications()
        {
            ISharedPreferences prefs = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            var techid = prefs.GetString("TechnicianID", "");
            // The ID is empty when no technician has ever logged in on this device, and in that
            // case nothing is unsubscribed.
            if(techid != "")
            {
                FirebaseMessaging.Instance.UnsubscribeFromTopic(techid + "-deploy");
                FirebaseMessaging.Instance.UnsubscribeFromTopic(techid + "-signaltest");                
            }
        }
    }

}
