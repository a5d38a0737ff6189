/*
 * Sends a decommission request for a logger on a worker thread and reports the outcome to
 * LoggerDetailsActivity through PostDecomission.
 */
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class DecomissionLoggerTask : AsyncTask<APILoggerDecommision, Java.Lang.Void,Result>
    {
        private LoggerDetailsActivity m_activity;
        private APILoggerDecommision m_Logger;
        public DecomissionLoggerTask(LoggerDetailsActivity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params APILoggerDecommision[] @params)
        {
            m_Logger = @params[0];
            Result Result = new Result();
            try
            {
                // Success holds whatever Decommission returns. A WebException leaves it false and
                // sets NoNetwork instead, so the activity can tell a refused request from an
                // unreachable server.
                Result.Success = APIService.Decommission(m_Logger);
            }
            catch (System.Net.WebException ex)
            {
                Result.NoNetwork = true;
            }

            return Result;
        }

        protected override void OnPostExecute(Result result)
        {
            base.OnPostExecute(result);
            m_activity.PostDecomission(result);
        }
    }
}
