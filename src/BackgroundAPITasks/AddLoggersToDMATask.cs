/*
 * Adds a set of loggers to a DMA on a worker thread and hands the outcome back to the DMAActivity
 * that started it. RunInBackground builds a Result from the service reply, and OnPostExecute,
 * which AsyncTask runs on the UI thread, passes that Result to AddLoggersToDMAUIUpdate.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class AddLoggersToDMATask : AsyncTask<APILoggersForDMA, Java.Lang.Void, Result>
    {
        private DMAActivity m_activity;
        private APILoggersForDMA m_dma;
        public AddLoggersToDMATask(DMAActivity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params APILoggersForDMA[] @params)
        {
            m_dma = @params[0];
            Result Result = new Result();
            try
            {
                // Only a WebException is caught; it sets NoNetwork and leaves Success false.
                Result.Success = APIService.AddLoggersToDMA(m_dma);
            }
            catch (System.Net.WebException ex)
            {
                Result.NoNetwork = true;
            }

            return Result;
        }

        protected override void OnPostExecute(Result result)
        {
            m_activity.AddLoggersToDMAUIUpdate(result);
            base.OnPostExecute(result);
        }
    }
}
