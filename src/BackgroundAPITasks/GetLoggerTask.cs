/*
 * Fetches a logger by id through APIService in the background and returns it to a
 * LoggerDetailsActivity or a ProgramActivity. The add-to-DMA flag and DMA id given to the
 * constructor are only passed on to ProgramActivity's callback. A WebException sets a flag and
 * leaves a null result, and OnPostExecute then shows the no-network alert and calls neither
 * activity.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class GetLoggerTask : AsyncTask<APILoggerID, Java.Lang.Void, DeployLogger>
    {
        private Activity m_activity;
        private bool m_NewLoggerToAddToDMA;
        /// <summary>
        /// This is read only when the caller is a ProgramActivity.
        /// </summary>
        private int m_AssignedDMA;
        private bool m_NoNetwork;
        public GetLoggerTask(Activity activity, bool newLoggerToAddToDMA, int assignedDMA)
        {
            m_activity = activity;
            m_NewLoggerToAddToDMA = newLoggerToAddToDMA;
            m_AssignedDMA = assignedDMA;
        }

        protected override DeployLogger RunInBackground(params APILoggerID[] @params)
        {
            try
            {
                // Only the first id passed to Execute is used.
                return APIService.GetLogger(@params[0]);
            }
            catch (System.Net.WebException ex)
            {
                m_NoNetwork = true;
            }

            return null;
        }

        protected override void OnPostExecute(DeployLogger result)
        {
            base.OnPostExecute(result);
            if (m_NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(m_activity, false);
                return;
            }

            var type = m_activity.GetType();
            // The comparison is by exact type, so a subclass of either activity gets nothing.
            if (type == typeof(LoggerDetailsActivity))
            {
                var activity = m_activity as LoggerDetailsActivity;
                activity.PopulateTheLogger(result);
            }
            else if (type == typeof(ProgramActivity))
            {
                var activity = m_activity as ProgramActivity;
                // The flag and DMA id set at construction go along with the logger.
                activity.UpdateLoggerPositionAfterGettingLogger(result, m_NewLoggerToAddToDMA, m_AssignedDMA);
            }
        }
    }
}
