/*
 * Loads a DMA together with its loggers on a worker thread, behind a progress dialog, and returns
 * the result to DeployActivity or SignalTestActivity. OnPreExecute creates and shows the dialog on
 * the UI thread, and RunInBackground calls the service. OnPostExecute dismisses the dialog before
 * it picks the callback by the activity's exact type.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;
using System.Net;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class GetDMALoggersTask : AsyncTask<APIDMAID, Java.Lang.Void, DMALoggersResult>
    {
        private APIDMAID m_dma;
        private Activity m_activity;
        private Dialog m_ProgressDialog;
        public GetDMALoggersTask(Activity activity)
        {
            m_activity = activity;
        }

        protected override DMALoggersResult RunInBackground(params APIDMAID[] @params)
        {
            m_dma = @params[0];

            DMALoggersResult result = new DMALoggersResult();

            try
            {
                result.DMAWithLoggers = APIService.GetDMALoggers(m_dma);

                // A null reply is recorded as FailedToLoadLoggers, kept separate from NoNetwork,
                // which only a WebException sets.
                if(result.DMAWithLoggers == null)
                {
                    result.FailedToLoadLoggers = true;
                }
            }
            catch (WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
            // The dialog is built on m_activity, so the constructor must receive a live Activity
            // rather than null.
            m_ProgressDialog = new Dialog(m_activity);
            m_ProgressDialog.SetContentView(Resource.Layout.custom_dialog_progress);
            m_ProgressDialog.SetTitle("Getting loggers..");
            m_ProgressDialog.Show();
        }

        protected override void OnPostExecute(DMALoggersResult result)
        {
            base.OnPostExecute(result);
            m_ProgressDialog.Dismiss();

            // Exact type equality is used, so any other activity gets no callback, though the
            // dialog has already been dismissed.
            var thisType = m_activity.GetType();

            if (thisType == typeof(DeployActivity))
            {
                var activity = m_activity as DeployActivity;
                activity.PostLoggerLoad(result);
            }
            else if(thisType == typeof(SignalTestActivity))
            {
                var activity = m_activity as SignalTestActivity;
                activity.PostLoggerLoad(result);
            }
        }
    }
}
