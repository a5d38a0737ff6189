/*
 * Collects a technician name, the current password and a new password typed twice, checks them,
 * and passes them joined with '|' to a ResetPasswordTask along with this activity and the name.
 * Each of the three password boxes has an eye button whose handler flips a bool field, swaps the
 * icon and switches the box between showing and masking its text. LoginSuccess saves the
 * technician to the "PrimeDeploy" shared preferences and to the DMAManger singleton, moves
 * Firebase topic subscriptions from the previously stored technician to the new one, and opens
 * StartActivity. NoWifi and InvalidLogin only show alerts.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

using Firebase.Messaging;

namespace AndroidPrimeDeploy.ScreenActivities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ResetPasswordActivity : Activity
    {
        ImageButton ShowOldPasswordBtn;
        ImageButton ShowNewPasswordButton;
        ImageButton ShowConfirmPasswordButton;

        /// <summary>
        /// Each flag starts true. While a flag is true, the next click on its eye button reveals
        /// the text, sets the flag to false and shows the ic_visibility_off icon. The click after
        /// that masks the text again.
        /// </summary>
        bool OldPasswordVisible = true;
        bool NewPasswordVisible = true;
        bool ConfirmPasswordVisible = true;

        EditText OldPasswordEdit;
        EditText NewPasswordEdit;
        EditText ConfirmPasswordEdit;
        EditText TechNameEdit;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // RequestWindowFeature has to run before SetContentView, because Android rejects
            // window features requested after content has been added.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_reset_password);
            // The button ids do not follow the field order: eyeButton toggles the old password,
            // eye3Button the new one and eye2Button the confirmation.
            ShowOldPasswordBtn = FindViewById<ImageButton>(Resource.Id.eyeButton);
            ShowOldPasswordBtn.Click += ShowOldPasswordBtn_Click;

            ShowNewPasswordButton = FindViewById<ImageButton>(Resource.Id.eye3Button);
            ShowNewPasswordButton.Click += ShowNewPasswordButton_Click ;

            ShowConfirmPasswordButton = FindViewById<ImageButton>(Resource.Id.eye2Button);
            ShowConfirmPasswordButton.Click += ShowConfirmPasswordButton_Click;

            OldPasswordEdit = FindViewById<EditText>(Resource.Id.OldpasswordEdit);
            NewPasswordEdit = FindViewById<EditText>(Resource.Id.NewpasswordEdit);
            ConfirmPasswordEdit = FindViewById<EditText>(Resource.Id.ConfirmpasswordEdit);
            Button ResetButton = FindViewById<Button>(Resource.Id.sumbitBtn);
            ResetButton.Click += ResetPasswordBtn_Click;
            TechNameEdit = FindViewById<EditText>(Resource.Id.technamecontrol);
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure, so each tap shows at most
        /// one alert. The match check runs last, so an empty box gets its own message instead of a
        /// mismatch message.
        /// </summary>
        private void ResetPasswordBtn_Click(object sender, EventArgs e)
        {
            if (TechNameEdit.Text == "")
            {
                Services.Common.ShowAlert("Enter Technician Name", "We will need the Technician name in order to know which account needs a password reset", this);
                return;
            }
            if (OldPasswordEdit.Text == "")
            {
                Services.Common.ShowAlert("Enter your old password", "Your old password is required in order to authenticate this request", this);
                return;
            }
            if (NewPasswordEdit.Text == "")
            {
                Services.Common.ShowAlert("Enter your new password", "New password box is empty", this);
                return;
            }
            if (ConfirmPasswordEdit.Text == "")
            {
                Services.Common.ShowAlert("Confirm your new password", "Confirm password box is empty", this);
                return;
            }
            // The comparison is ordinal and case-sensitive, so "Secret" and "secret" count as
            // different.
            if (NewPasswordEdit.Text != ConfirmPasswordEdit.Text)
            {
                Services.Common.ShowAlert("Passwords do not match", "Please enter the new password in both the boxes again", this);
                return;
            }
            // For example, name "tech1", old "abc" and new "xyz" become "tech1|abc|xyz". The name
            // is also passed separately to the task constructor.
            string PackedDetails = $"{TechNameEdit.Text}|{OldPasswordEdit.Text}|{NewPasswordEdit.Text}";

            new BackgroundAPITasks.ResetPasswordTask(this, TechNameEdit.Text).Execute(PackedDetails);
        }

        private void ShowConfirmPasswordButton_Click(object sender, EventArgs e)
        {
            if (ConfirmPasswordVisible)
            {
                ShowConfirmPasswordButton.SetBackgroundResource(Resource.Drawable.ic_visibility_off);
                ConfirmPasswordVisible = false;
                // HideReturnsTransformationMethod shows the characters unmasked, replacing the
                // password masking.
                ConfirmPasswordEdit.TransformationMethod = HideReturnsTransformationMethod.Instance;
            }
            else
            {
                ShowConfirmPasswordButton.SetBackgroundResource(Resource.Drawable.ic_visibility);
                ConfirmPasswordVisible = true;
                // PasswordTransformationMethod masks the characters again.
                ConfirmPasswordEdit.TransformationMethod = PasswordTransformationMethod.Instance;
            }
            // done to preserve position of the cursor when switching views
            ConfirmPasswordEdit.SetSelection(ConfirmPasswordEdit.Text.Length);
        }

        private void ShowNewPasswordButton_Click(object sender, EventArgs e)
        {
           if (NewPasswordVisible)
            {
                ShowNewPasswordButton.SetBackgroundResource(Resource.Drawable.ic_visibility_off);
                NewPasswordVisible = false;
                NewPasswordEdit.TransformationMethod = HideReturnsTransformationMethod.Instance;
            }
            else
            {
                ShowNewPasswordButton.SetBackgroundResource(Resource.Drawable.ic_visibility);
                NewPasswordVisible = true;
                NewPasswordEdit.TransformationMethod = PasswordTransformationMethod.Instance;
            }
            // done to preserve position of the cursor when switching views
            NewPasswordEdit.SetSelection(NewPasswordEdit.Text.Length);

        }

        private void ShowOldPasswordBtn_Click(object sender, EventArgs e)
        {
            if (OldPasswordVisible)
            {
                ShowOldPasswordBtn.SetBackgroundResource(Resource.Drawable.ic_visibility_off);
                OldPasswordVisible = false;
                OldPasswordEdit.TransformationMethod = HideReturnsTransformationMethod.Instance;
            }
            else
            {
                ShowOldPasswordBtn.SetBackgroundResource(Resource.Drawable.ic_visibility);
                OldPasswordVisible = true;
                OldPasswordEdit.TransformationMethod = PasswordTransformationMethod.Instance;
            }
            // done to preserve position of the cursor when switching views
            OldPasswordEdit.SetSelection(OldPasswordEdit.Text.Length);
        }

        /// <summary>
        /// The order matters: UnsubscribeNotifications reads the TechnicianID still stored in
        /// preferences, so it must run before UpdateAppWithDetails overwrites that key, or the
        /// previous technician's topics would never be dropped.
        /// </summary>
        internal void LoginSuccess(Guid TechnicianID, Guid UserID, string username)
        {
            UnsubscribeNotifications();
            UpdateAppWithDetails(TechnicianID, UserID, username);
            SubscribeToNotifications(TechnicianID);
            // Finish is not called here, so this activity stays on the back stack beneath
            // StartActivity.
            Intent OpenHomeScreenIntent = new Intent(this, typeof(StartActivity));
            StartActivity(OpenHomeScreenIntent);
        }

        internal void NoWifi()
        {
            Services.Common.ShowNoNetworkAlertMessage(this, false);
        }

        internal void InvalidLogin()
        {
            Services.Common.ShowAlert("Invalid login details", "Check the credentials and try again", this);
        }

        /// <summary>
        /// The preferences persist across app restarts, while the DMAManger fields live only in
        /// memory. Both receive the same three values, and StartActivity's label reads TechName
        /// from the singleton.
        /// </summary>
        private void UpdateAppWithDetails(Guid TechnicianID, Guid UserID, string username)
        {
            ISharedPreferencesEditor Editor = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private).Edit();
            Editor.PutBoolean("LoggedIn", true);
            Editor.PutString("TechnicianID", TechnicianID.ToString());
            Editor.PutString("UserID", UserID.ToString());
            Editor.PutString("UserName", username);
            // Commit writes synchronously, so the values are stored before LoginSuccess subscribes
            // to topics and opens the next screen.
            Editor.Commit();

            var manager = DMAManger.GetInstance();
            manager.TechnicianID = TechnicianID;
            manager.UserID = UserID;
            manager.TechName = username;
        }

        /// <summary>
        /// Each topic name is the GUID in its default lowercase hyphenated form plus a suffix, for
        /// example "0f8fad5b-d9cb-469f-a165-70867728950e-deploy" and the same GUID followed by
        /// "-signaltest".
        /// </summary>
        private void SubscribeToNotifications(Guid TechnicianID)
        {
            FirebaseMessaging.Instance.SubscribeToTopic(TechnicianID.ToString() + "-deploy");

            FirebaseMessaging.Instance.SubscribeToTopic(TechnicianID.ToString() + "-signaltest");
        }

        /// <summary>
        /// The key holds the GUID string written by UpdateAppWithDetails. When the key is absent,
        /// the empty default skips both unsubscribe calls.
        /// </summary>
        private void UnsubscribeNotifications()
        {
            var Prefs = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            string CurrentTechnician = Prefs.GetString("TechnicianID", "");
            if (CurrentTechnician != "")
            {
                FirebaseMessaging.Instance.UnsubscribeFromTopic(CurrentTechnician + "-deploy");
                FirebaseMessaging.Instance.UnsubscribeFromTopic(CurrentTechnician + "-signaltest");
            }
        }
    }
}
