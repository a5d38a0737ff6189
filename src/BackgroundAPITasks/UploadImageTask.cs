/*
 * Uploads an image on a worker thread and reports the outcome to DeployActivity, along with the
 * serial given to the constructor.
 */
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;
using System.Net;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class UploadImageTask : AsyncTask<UploadImageModel, Java.Lang.Void, Result>
    {
        private DeployActivity m_activity;
        string m_serial;
        public UploadImageTask(DeployActivity activity, string serial)
        {
            m_activity = activity;
            // The serial is not sent with the upload; it is only passed back to PostUploadImage so
            // the activity can match the result to it.
            m_serial = serial;
        }

        protected override Result RunInBackground(params UploadImageModel[] @params)
        {
            Result result = new Result();
            try
            {
                // A WebException leaves Success false and sets NoNetwork.
                result.Success = APIService.UploadImage(@params[0]);
            }
            catch (WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(Result result)
        {
            m_activity.PostUploadImage(result, m_serial);
        }
    }
}
