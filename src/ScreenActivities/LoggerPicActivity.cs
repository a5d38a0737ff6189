/*
 * Shows a logger picture downloaded from the URL in the Address extra. OnCreate starts
 * DownloadPictureTask, which fetches the bytes on a background thread. Back on the UI thread, it
 * either shows a network alert or decodes the bytes into the image view. The close button finishes
 * the activity.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using System.Net;

namespace AndroidPrimeDeploy.ScreenActivities
{
    [Activity(Theme = "@style/ValmebexMapTheme")]
    public class LoggerPicActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

			// Create your application here
			SetContentView(Resource.Layout.LoggerPicView);

			var imageview = FindViewById<ImageView>(Resource.Id.loggerImageView);
			var urlAddress = Intent.GetStringExtra("Address");

			// The picture is downloaded off the UI thread
			new DownloadPictureTask(this, imageview).Execute(urlAddress);

			var CloseBtn = FindViewById<ImageButton>(Resource.Id.CloseBtn);
			CloseBtn.Click += CloseBtn_Click;
		}

        private void CloseBtn_Click(object sender, System.EventArgs e)
        {
            this.Finish();
        }

        private class DownloadPictureTask : AsyncTask<string, Java.Lang.Void, byte[]>
        {
            private Activity m_activity;
            private ImageView m_imageview;
            /// <summary>
            /// Set by the background step when the download throws a WebException, and read in
            /// OnPostExecute on the UI thread.
            /// </summary>
            private bool m_NoNetwork;

            public DownloadPictureTask(Activity activity, ImageView imageview)
            {
                m_activity = activity;
                m_imageview = imageview;
            }

            protected override byte[] RunInBackground(params string[] @params)
            {
                try
                {
                    using (var webClient = new WebClient())
                    {
                        return webClient.DownloadData(@params[0]);
                    }
                }
                catch (WebException)
                {
                    // Any WebException, not only a lost connection, ends in the no-network alert.
                    m_NoNetwork = true;
                }

                return null;
            }

            protected override void OnPostExecute(byte[] imageBytes)
            {
                base.OnPostExecute(imageBytes);
                if (m_NoNetwork)
                {
                    Services.Common.ShowNoNetworkAlertMessage(m_activity, false);
                    return;
                }

                // Null or empty data leaves the image view unchanged.
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    Bitmap ImageFile = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                    m_imageview.SetImageBitmap(ImageFile);
                }
            }
        }
    }
}
