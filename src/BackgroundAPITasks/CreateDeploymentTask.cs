/*
 * Creates a deployment through APIService on a worker thread and routes the new id to the calling
 * screen. DeployActivity receives the raw IDResult plus the logger id and map position given to
 * the constructor. ProgramActivity receives the outcome converted into a plain Result.
 */
using Android.App;
using Android.Gms.Maps.Model;
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class CreateDeploymentTask : AsyncTask<APIDeploymentCreate, Java.Lang.Void,IDResult>
    {
        private Activity m_activity;
        private long m_LoggerID;
        private LatLng m_position;
        public CreateDeploymentTask(Activity activity, long logger, LatLng pos)
        {
            m_activity = activity;
            m_LoggerID = logger;
            m_position = pos;
        }

        /// <summary>
        /// With this constructor, m_LoggerID stays 0 and m_position stays null, and both are still
        /// forwarded if the activity is a DeployActivity.
        /// </summary>
        public CreateDeploymentTask(Activity activity)
        {
            m_activity = activity;
           
        }

        protected override IDResult RunInBackground(params APIDeploymentCreate[] @params)
        {
            IDResult Result = new IDResult();
            try
            {
                // The service's return value is cast to int before it is stored in Id.
                Result.Id = (int)APIService.CreateDeployment(@params[0]);
            }
            catch (System.Net.WebException ex)
            {
                Result.NoNetwork = true;
            }

            return Result;
        }

        protected override void OnPostExecute(IDResult result)
        {
            base.OnPostExecute(result);
            var type = m_activity.GetType();

            if (type == typeof(DeployActivity))
            {
                DeployActivity activity = m_activity as DeployActivity;
                activity.PostDeployment(result, m_LoggerID, m_position);
            }
            else if (type == typeof(ProgramActivity))
            {
                ProgramActivity activity = m_activity as ProgramActivity;
                // For ProgramActivity, a nonzero Id counts as success: Id 57 gives Success true
                // and Id 0 gives false. NoNetwork is copied unchanged.
                Result convert = new Result()
                {
                    NoNetwork = result.NoNetwork,
                    Success = result.Id != 0
                };
                
                activity.postLocationUpdate(convert);
            }
        }
    }
}
