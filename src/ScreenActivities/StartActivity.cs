/*
 * Main menu screen. Each button starts another activity, except logout, which hands off to
 * Services.Common.Logout. A label names the logged-in technician using the TechName held in the
 * DMAManger singleton.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidPrimeDeploy.ScreenActivities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartActivity : Activity
    {

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_start);
            // The DMA and survey buttons both open DMAListActvity and differ only in the boolean
            // "JustSurveyDMAs" extra, which is false for this button and true for the survey
            // button.
            Button DmaButton = FindViewById<Button>(Resource.Id.dmaButton);
            DmaButton.Click += DmaButton_Click;
            Button SurveyButton = FindViewById<Button>(Resource.Id.surveyButton);
            SurveyButton.Click += SurveyButton_Click;

            Button LogoutButton = FindViewById<Button>(Resource.Id.logoutButton);
            LogoutButton.Click += LogOut_Click;
            Button AboutButton = FindViewById<Button>(Resource.Id.aboutButton);
            AboutButton.Click += AboutBtn_Click;

            Button BluetoothButton = FindViewById<Button>(Resource.Id.bluetoothButton);
            BluetoothButton.Click += BluetoothBtn_Click;
            TextView LoggedInLabel = FindViewById<TextView>(Resource.Id.loggedInUser);
            // TechName is read from the in-memory singleton, which LoginSuccess in
            // ResetPasswordActivity sets before opening this screen. A null TechName appears as
            // nothing in the interpolated text.
            LoggedInLabel.Text = $"{DMAManger.GetInstance().TechName} is currently logged in, click logout to login as another user. Note that logging out will disable push notifications on this phone for this user.";

        }

        private void BluetoothBtn_Click(object sender, EventArgs e)
        {
            Intent BluetoothIntent = new Intent(this, typeof(BluetoothSelectActivity));
            StartActivity(BluetoothIntent);
        }

        private void AboutBtn_Click(object sender, EventArgs e)
        {
            Intent AboutIntent = new Intent(this, typeof(AboutActivity));
            StartActivity(AboutIntent);
        }

        /// <summary>
        /// Logging out is delegated entirely: this activity clears no preferences or topic
        /// subscriptions itself and does not finish.
        /// </summary>
        private void LogOut_Click(object sender, EventArgs e)
        {
            Services.Common.Logout(this);
        }

        private void SurveyButton_Click(object sender, EventArgs e)
        {
            Intent DMAIntent = new Intent(this, typeof(DMAListActvity));
            DMAIntent.PutExtra("JustSurveyDMAs", true);
            StartActivity(DMAIntent);
        }

        private void DmaButton_Click(object sender, EventArgs e)
        {
            Intent DMAIntent = new Intent(this, typeof(DMAListActvity));
            DMAIntent.PutExtra("JustSurveyDMAs", false);
            StartActivity(DMAIntent);
        }
    }
}
