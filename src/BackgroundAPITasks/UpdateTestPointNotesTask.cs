/*
 * Sends updated notes for a test point on a worker thread and hands the Result to
 * SignalTestActivity.PostUpdateNotes.
 */
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class UpdateTestPointNotesTask : AsyncTask<APIUpdateAssetNote, Java.Lang.Void, Result>
    {
        SignalTestActivity m_activity;
        public UpdateTestPointNotesTask(SignalTestActivity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params APIUpdateAssetNote[] @params)
        {
            Result result = new Result();
            try
            {
                // A WebException becomes NoNetwork with Success false, so the activity receives
                // the same Result shape whether or not the request failed.
                result.Success = APIService.UpdateSignalTestNotes(@params[0]);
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
            m_activity.PostUpdateNotes(result);
        }
    }
}
