/*
 * Removes one logger from a DMA on a worker thread and returns the outcome to the screen that
 * launched the task. The same task serves DMAActivity, LoggerDetailsActivity and ProgramActivity.
 * OnPostExecute picks the callback by the exact runtime type of the stored Activity.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class DeleteLoggerFromDMATask : AsyncTask<APILoggerDMA, Java.Lang.Void, Result>
    {
        private Activity m_activity;
        private APILoggerDMA m_dma;
        public DeleteLoggerFromDMATask(Activity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params APILoggerDMA[] @params)
        {
            m_dma = @params[0];
            Result Result = new Result();
            try
            {
                // A WebException leaves Success false and sets NoNetwork.
                Result.Success = APIService.RemoveSingleLoggerFromDMA(m_dma);
            }
            catch (System.Net.WebException ex)
            {
                Result.NoNetwork = true;
            }

            return Result;
        }

        protected override void OnPostExecute(Result result)
        {
            // Exact type equality is used, so any other Activity, including a subclass of these
            // three, gets no callback, though base.OnPostExecute still runs.
            var type = m_activity.GetType();
            if (type == typeof(DMAActivity))
            {
                var activity = m_activity as DMAActivity;
                activity.RemoveLoggerFromDMAUI(result);
            }
            else if (type == typeof(LoggerDetailsActivity))
            {
                var activity = m_activity as LoggerDetailsActivity;
                activity.RemoveLoggerFromDMAUI(result);
            }
            else if (type == typeof(ProgramActivity))
            {
                var activity = m_activity as ProgramActivity;
                activity.RemoveLoggerFromDMAUI(result);
            }
            
            base.OnPostExecute(result);
        }
    }
}
