/*
 * Starts a signal test on a worker thread and passes the Result to SignalTestActivity.PostTestRun
 * once the request finishes.
 */
using System.Net;
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class RunTestTask : AsyncTask<APIRunTest, Java.Lang.Void, Result>
    {
        SignalTestActivity m_activity;

        public RunTestTask(SignalTestActivity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params APIRunTest[] @params)
        {
            Result result = new Result();
            try
            {
                // Success is the service's answer. A WebException sets NoNetwork instead and
                // leaves Success false, so the activity can tell a failed test request from a lost
                // connection.
                result.Success = APIService.RunTest(@params[0]);
            }
            catch (WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }
        protected override void OnPostExecute(Result result)
        {
            base.OnPostExecute(result);
            m_activity.PostTestRun(result);
        }
    }
}
