/*
 * Runs the DMA create, delete, rename and status-change calls off the UI thread and hands each
 * outcome back to the DMA list screen. Each task takes the activity in its constructor. In
 * RunInBackground it builds or receives the payload, calls the matching APIService method and
 * keeps the payload in a field, so OnPostExecute, which runs after the background step, can pass
 * its id or name to the activity. A WebException sets the result's NoNetwork flag and leaves
 * Success false or Id zero; other exceptions are not caught.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.Services;
using System;
using System.Net;


namespace AndroidPrimeDeploy.BackgroundAPITasks
{  
    public class CreateDMATask : AsyncTask<string, Java.Lang.Void, IDResult>
    {
        private APICreateDMA m_DMA;
        private AndroidPrimeDeploy.ScreenActivities.DMAListActvity m_activity;

        public CreateDMATask(AndroidPrimeDeploy.ScreenActivities.DMAListActvity activity)
        {
            m_activity = activity;
        }

        protected override IDResult RunInBackground(params string[] @params)
        {
            // Only the first argument is used, as the new DMA's name, so Execute must be given at
            // least one. Technician and user ids are read from the DMAManger singleton when the
            // task runs.
            m_DMA = new APICreateDMA(@params[0], DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);

            IDResult result = new IDResult();
            try
            {
                // Id keeps its default of 0 when the call throws, so the activity has to check
                // NoNetwork before using it.
                result.Id = APIService.CreateDMA(m_DMA);
            }
            catch (WebException)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(IDResult result)
        {
            // m_DMA was set in RunInBackground, which AsyncTask finishes before this UI-thread
            // callback, so the name is available even when the call failed.
            m_activity.ShowNewlyCreatedDMA(result, m_DMA.Name);
            base.OnPostExecute(result);
        }
    }

    public class DeleteDMATask : AsyncTask<int, Java.Lang.Void, Result>
    {
        private AndroidPrimeDeploy.ScreenActivities.DMAListActvity m_activity;
        private APIDMAID m_DMA;

        public DeleteDMATask(AndroidPrimeDeploy.ScreenActivities.DMAListActvity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params int[] @params)
        {
            // The id is kept in m_DMA so OnPostExecute can tell the activity which list item to
            // remove, whether or not the delete succeeded.
            var id = @params[0];
            m_DMA = new APIDMAID(id, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
            Result result = new Result();
            try
            {
                result.Success = APIService.DeleteDMA(m_DMA);
            }
            catch(WebException)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(Result result)
        {
            m_activity.RemoveDMAFromUI(m_DMA.Id, result);
            base.OnPostExecute(result);
        }
    }

    public class ChangeDMANameTask: AsyncTask<APIDMAName, Java.Lang.Void, Result>
    {
        private AndroidPrimeDeploy.ScreenActivities.DMAListActvity m_activity;
        private APIDMAName m_DMA;

        public ChangeDMANameTask(AndroidPrimeDeploy.ScreenActivities.DMAListActvity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params APIDMAName[] @params)
        {
            m_DMA = @params[0];
            Result result = new Result();
            try
            {
                result.Success = APIService.ChangeDMAName(m_DMA);
            }
            catch (WebException)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(Result result)
        {
            m_activity.SetListItemNameChanged(m_DMA.Id, m_DMA.Name, result);
            base.OnPostExecute(result);
        }
    }

    public class ChangeDMAStatusTask: AsyncTask<APIDMAStatus, Java.Lang.Void, Result>
    {
        private AndroidPrimeDeploy.ScreenActivities.DMAListActvity m_activity;
        private APIDMAStatus m_DMA;

        public ChangeDMAStatusTask(AndroidPrimeDeploy.ScreenActivities.DMAListActvity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params APIDMAStatus[] @params)
        {
            m_DMA = @params[0];
            Result result = new Result();
            try
            {
                result.Success = APIService.SetDMAStatus(m_DMA);
            }
            catch (WebException)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(Result result)
        {
            m_activity.SetListItemStatusChangedToComplete(m_DMA.Id, result);
            base.OnPostExecute(result);
        }
    }

    /// <summary>
    /// Outcome of a call that returns only a flag: when a WebException was caught, NoNetwork is set
    /// and Success stays false.
    /// </summary>
    public class Result
    {
        public bool Success { get; set; }
        public bool NoNetwork { get; set; }
    }

    /// <summary>
    /// Outcome of a create call: Id holds what the service returned, or 0 with NoNetwork set after
    /// a network failure.
    /// </summary>
    public class IDResult
    {
        public int Id { get; set; }
        public bool NoNetwork { get; set; }

    }

    public class LoggerResult
    {
        public AndroidPrimeDeploy.Data_Models.DisplayLogger logger { get; set; }
        public bool NoNetwork { get; set; }
    }

    /// <summary>
    /// Pairs a DMA and its loggers with two separate flags, one for network loss and one for a
    /// failed logger load.
    /// </summary>
    public class DMALoggersResult
    {
        public DeployDma DMAWithLoggers { get; set; }
        public bool NoNetwork { get; set; }
        public bool FailedToLoadLoggers { get; set; }
    }


}
