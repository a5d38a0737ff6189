/*
 * Looks up a logger by serial through APIService off the UI thread and hands the result back to
 * the activity that started the task. A WebException is turned into a null result plus a flag, and
 * OnPostExecute then shows the no-network alert instead of calling back. Only a DMAActivity or a
 * ProgramActivity receives the result; for any other activity, nothing happens.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class FindLoggerTask : AsyncTask<APILoggerSerial, Java.Lang.Void, FoundLogger>
    {
        private Activity m_activity;
        private bool m_NoNetwork;
        public FindLoggerTask(Activity activity)
        {
            m_activity = activity;
        }

        protected override FoundLogger RunInBackground(params APILoggerSerial[] @params)
        {
            try
            {
                // Only the first serial passed to Execute is used.
                return APIService.FindLogger(@params[0]);
            }
            catch (System.Net.WebException ex)
            {
                // Only a WebException is caught here; any other exception is not.
                m_NoNetwork = true;
            }

            return null;
        }

        protected override void OnPostExecute(FoundLogger result)
        {
            base.OnPostExecute(result);
            if (m_NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(m_activity, false);
                return;
            }

            var type = m_activity.GetType();
            // The comparison is by exact type, so a subclass of either activity gets no callback.
            if (type == typeof(DMAActivity))
            {
                var activity = m_activity as DMAActivity;
                activity.PostLoggerFound(result);
            }
            else if (type == typeof(ProgramActivity))
            {
                var activity = m_activity as ProgramActivity;
                activity.postLoggerFound(result);
            }
        }
    }
}
