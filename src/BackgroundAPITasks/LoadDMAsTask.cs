/*
 * Loads the DMAs for the current technician behind a progress dialog. DMAManger does the work on
 * the worker thread and reports only a bool. OnPostExecute passes that bool to LoadDMAListView and
 * then dismisses the dialog.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class LoadDMAsTask : AsyncTask<Java.Lang.Void, int, bool>
    {
        private DMAListActvity m_activity = null;
        private Dialog m_ProgressDialog;

        public LoadDMAsTask(DMAListActvity activity)
        {
            m_activity = activity;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
            m_ProgressDialog = new Dialog(m_activity);
            m_ProgressDialog.SetContentView(Resource.Layout.custom_dialog_progress);
            m_ProgressDialog.SetTitle("Downloading DMAs");
            m_ProgressDialog.Show();
        }

        protected override void OnPostExecute(bool result)
        {
            base.OnPostExecute(result);
            m_activity.LoadDMAListView(result);
            m_ProgressDialog.Dismiss();

        }

        protected override bool RunInBackground(params Java.Lang.Void[] @params)
        {
            // The bool from DMAManger is the whole result; no separate network flag is produced
            // here.
            return DMAManger.LoadDMAsForCurrentTechnician();
        }
    }
}
