/*
 * Fetches the display names of a DMA's loggers on a worker thread for one of two callers. Built
 * with a DMAActivity, the task shows a progress dialog, dismisses it afterwards and passes the
 * whole result on. Built with a DMAHolder, it shows no dialog and only tells the holder whether
 * the list is empty. Each constructor sets only one of m_activity and m_holder.
 */
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.Adapters;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    /// <summary>
    /// FailedToLoadLoggers marks a null reply from a reachable server, while NoNetwork marks a
    /// WebException, so callers can tell the two cases apart.
    /// </summary>
    public class DMALoggerNamesResult
    {
        public List<DisplayLogger> Loggers { get; set; }
        public bool NoNetwork { get; set; }
        public bool FailedToLoadLoggers { get; set; }
    }

    public class GetDMALoggerNamesTask : AsyncTask<APIDMAID, Java.Lang.Void, DMALoggerNamesResult>
    {
        private DMAActivity m_activity;
        private APIDMAID m_dma;
        private Dialog m_ProgressDialog;
        private DMAHolder m_holder;

        public GetDMALoggerNamesTask(DMAActivity activity)
        {
            m_activity = activity;
        }

        public GetDMALoggerNamesTask(DMAHolder holder)
        {
            m_holder = holder;
        }

        protected override DMALoggerNamesResult RunInBackground(params APIDMAID[] @params)
        {
            m_dma = @params[0];

            DMALoggerNamesResult result = new DMALoggerNamesResult();

            try
            {
                result.Loggers = APIService.GetLoggerNamesForDMA(m_dma);

                if (result.Loggers == null)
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

            // A holder-built task has no activity to attach a dialog to, so none is created.
            if (m_activity != null)
            {
                m_ProgressDialog = new Dialog(m_activity);
                m_ProgressDialog.SetContentView(Resource.Layout.custom_dialog_progress);
                m_ProgressDialog.SetTitle("Getting loggers..");
                m_ProgressDialog.Show();
            }
     

        }

        protected override void OnPostExecute(DMALoggerNamesResult result)
        {
            base.OnPostExecute(result);

            if (m_activity != null)
            {
                // m_ProgressDialog is only created when m_activity is set, which is why the
                // dismiss sits inside this branch.
                m_ProgressDialog.Dismiss();
                m_activity.PostDMALoaded(result);
            }
            else if(m_holder != null)
            {
                // The holder gets a callback only for a non-null list. The flag it receives is
                // true when the list is empty: 0 loggers gives true and 3 gives false.
                if(result.Loggers != null)
                {
                    if(result.Loggers.Count > 0)
                    {
                        m_holder.PostGetNumLoggers(false);
                    }
                    else
                    {
                        m_holder.PostGetNumLoggers(true);
                    }
                }
            }
        }
    }
}
