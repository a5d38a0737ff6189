/*
 * Assigns an unassigned logger to a DMA on a worker thread and returns the resulting logger to the
 * screen that started the task. OnPostExecute checks the exact runtime type of the stored Activity
 * and calls the matching DMAActivity or ProgramActivity callback.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class AddUnassignedLoggerToDMATask : AsyncTask<APISerialDMA, Java.Lang.Void, LoggerResult>
    {
        private Activity m_activity;
        private APISerialDMA m_dma;
        public AddUnassignedLoggerToDMATask(Activity activity)
        {
            m_activity = activity;
        }

        protected override LoggerResult RunInBackground(params APISerialDMA[] @params)
        {
            m_dma = @params[0];
            LoggerResult Result = new LoggerResult();
            try
            {
                // On a WebException, logger is left unset and NoNetwork is set instead.
                Result.logger = APIService.AddUnassignedLoggerToDMA(m_dma);
            }
            catch (System.Net.WebException ex)
            {
                Result.NoNetwork = true;
            }

            return Result;
        }

        protected override void OnPostExecute(LoggerResult result)
        {
            // GetType is compared for exact equality, so any other Activity, including a subclass
            // of either one, gets no callback.
            var type = m_activity.GetType();
            if (type == typeof(DMAActivity))
            {
                var activity = m_activity as DMAActivity;
                activity.AddUnassignedLoggerToDMAUIUpdate(result);
            }
            else if (type == typeof(ProgramActivity))
            {
                var activity = m_activity as ProgramActivity;
                activity.AddUnassignedToDMAUIUpdate(result);
            }

            base.OnPostExecute(result);
        }
    }
}
