/*
 * Shows the About screen by filling a version label from the installed package's version name and
 * a fixed publish-date label, and wires the back button to normal back navigation.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace AndroidPrimeDeploy
{
    [Activity(Label = "Prime Deploy v2", Icon = "@drawable/PrimeDeploy")]
    public class AboutActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set our view to the about view
            SetContentView(Resource.Layout.AboutView);

            var versionLabel = FindViewById<TextView>(Resource.Id.versionLabel);

            // Flags 0 ask only for the basic package info. VersionName is the version the
            // installed build declares.
            PackageInfo info = PackageManager.GetPackageInfo(PackageName, 0);
            versionLabel.Text = "Version:  " + info.VersionName;

            var dateLabel = FindViewById<TextView>(Resource.Id.publishDateLabel);
            dateLabel.Text = "Date Published:  07 January 2020";

            var backBtn = FindViewById<Button>(Resource.Id.backBtn_about);
            backBtn.Click += BackBtn_Click;
        }

        private void BackBtn_Click(object sender, System.EventArgs e)
        {
            OnBackPressed();
        }

    }
}
