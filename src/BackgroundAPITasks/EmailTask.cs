/*
 * Asks the service, on a worker thread, to email a DMA to an address. It then reports back to
 * DMAListActvity with the DMA name given to the constructor.
 */
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class EmailTask : AsyncTask<EmailModel, Java.Lang.Void, Result>
    {
        DMAListActvity m_activity;
        string m_dmaName;
        public EmailTask(DMAListActvity activity, string dmaName)
        {
            m_activity = activity;
            m_dmaName = dmaName;
        }
        protected override Result RunInBackground(params EmailModel[] @params)
        {
            Result result = new Result();
            try
            {
                // Only DMAID and EmailAddress from the first EmailModel are sent.
                result.Success = APIService.Email(@params[0].DMAID, @params[0].EmailAddress);
            }
            catch (System.Net.WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }
        protected override void OnPostExecute(Result result)
        {
            // m_dmaName is passed along so the activity can name the DMA when it reports the
            // result.
            m_activity.PostEmail(result, m_dmaName);
        }
    }
}
