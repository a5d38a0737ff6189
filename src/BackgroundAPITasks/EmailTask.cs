using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class EmailTask : AsyncTask<EmailModel, Java.Lang.Void, Result>
    {
        DMAListActvity m_activity;
        string m_serial;
        public EmailTask(DMAListActvity activity, string serial)
        {
            m_activity = activity;
            m_serial = serial;
        }
        protected override Result RunInBackground(params EmailModel[] @params)
        {
            Result result = new Result();

            return result;
        }
        protected override void OnPostExecute(Result result)
        {
        }
    }
}
