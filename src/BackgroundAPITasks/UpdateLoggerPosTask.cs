/*
 * Sends a logger's new position on a worker thread and reports the outcome to the screen that
 * asked for it. ProgramActivity gets only the Result. DeployActivity also gets the zoom flag and
 * coordinates given to the constructor, which pass through the task unchanged.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;
using System;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class UpdateLoggerPosTask : AsyncTask<APILoggerPosition, Java.Lang.Void, Result>
    {
        private Activity m_activity;
        private APILoggerPosition m_LoggerPos;
        private bool m_ZoomToLogger;
        private double m_latitude;
        private double m_longitude;
        /// <summary>
        /// All three extra arguments are optional. When they are left out, the flag is false and
        /// both coordinates are 0, and these defaults are still passed to DeployActivity.
        /// </summary>
        public UpdateLoggerPosTask(Activity activity, bool UpdateMapToZoomToMarker = false, double lat = 0, double lng = 0)
        {
            m_activity = activity;
            m_ZoomToLogger = UpdateMapToZoomToMarker;
            m_latitude = lat;
            m_longitude = lng;
        }

        protected override Result RunInBackground(params APILoggerPosition[] @params)
        {
            m_LoggerPos = @params[0];
            Result Result = new Result();
            try
            {
                Result.Success = APIService.UpdateLoggerPosition(m_LoggerPos);
            }
            catch (System.Net.WebException ex)
            {
                Result.NoNetwork = true;
            }

            return Result;
        }

        protected override void OnPostExecute(Result result)
        {
            base.OnPostExecute(result);

            // The callback is chosen by exact type equality, so any other Activity, including a
            // subclass, is not notified.
            var type = m_activity.GetType();

            if (type == typeof(ProgramActivity))
            {
                ProgramActivity activity = m_activity as ProgramActivity;
                activity.postLocationUpdate(result);
            }
            else if(type == typeof(DeployActivity))
            {
                DeployActivity activity = m_activity as DeployActivity;
                activity.PostLoggerPositionUpdate(result, m_ZoomToLogger, m_latitude, m_longitude);
            }
        }
    }
}
