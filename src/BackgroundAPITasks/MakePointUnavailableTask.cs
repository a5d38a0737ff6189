/*
 * Marks a test point unavailable on a worker thread and reports back to SignalTestActivity. The
 * constructor flag is not sent to the service. It is only passed to
 * PostMakeTestPointUnavailableUIUpdate, so the activity knows whether a signal test point or a
 * survey point was changed.
 */
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;
using System;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class MakePointUnavailableTask : AsyncTask<APIAssetID, Java.Lang.Void, Result>
    {
        SignalTestActivity m_activity;
        bool m_isSignalNotSurvey;

        public MakePointUnavailableTask(SignalTestActivity activity, bool IsSignalNotSurvey)
        {
            m_activity = activity;
            m_isSignalNotSurvey = IsSignalNotSurvey;
        }

        protected override Result RunInBackground(params APIAssetID[] @params)
        {
            Result result = new Result();
            try
            {
                // A WebException leaves Success false and sets NoNetwork.
                result.Success = APIService.MakeUnavailable(@params[0]);
            }
            catch (System.Net.WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(Result result)
        {
            base.OnPostExecute(result);
            m_activity.PostMakeTestPointUnavailableUIUpdate(result, m_isSignalNotSurvey);
        }
    }
}
