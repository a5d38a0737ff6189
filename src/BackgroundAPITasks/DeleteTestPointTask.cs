/*
 * Deletes a test point, identified by an asset id, on a worker thread and passes the Result to
 * SignalTestActivity.PostDeleteTestPoint on the UI thread.
 */
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class DeleteTestPointTask : AsyncTask<APIAssetID, Java.Lang.Void, Result>
    {
        SignalTestActivity m_activity;
        public DeleteTestPointTask(SignalTestActivity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params APIAssetID[] @params)
        {
            Result result = new Result();
            try
            {
                // A WebException becomes NoNetwork with Success left false; other exception types
                // are not caught here.
                result.Success = APIService.DeleteTestPoint(@params[0]);
            }
            catch (System.Net.WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(Result result)
        {
            base.OnPostExecute(result);
            m_activity.PostDeleteTestPoint(result);
        }
    }
}
