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
			Bitmap ImageFile = null;

			using (var webClient = new WebClient())
			{
				var imageBytes = webClient.DownloadData(urlAddress);
				if (imageBytes != null && imageBytes.Length > 0)
				{
					ImageFile = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
					imageview.SetImageBitmap(ImageFile);
				}
			}

			var CloseBtn = FindViewById<ImageButton>(Resource.Id.CloseBtn);
			CloseBtn.Click += CloseBtn_Click;
		}

        private void CloseBtn_Click(object sender, System.EventArgs e)
        {
            this.Finish();
        }
    }
}
