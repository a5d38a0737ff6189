/*
 * Fetches the signal tests and surveys for a test point group on a worker thread and hands them to
 * SignalTestActivity. SignalTestsResult carries either the list or a NoNetwork flag.
 */
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;
using System.Net;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    /// <summary>
    /// On a WebException, SignalTests stays null and NoNetwork is true.
    /// </summary>
    public class SignalTestsResult
    {
        public SignalTestModelList SignalTests { get; set; }
        public bool NoNetwork { get; set; }
    }
    public class GetAllTestPointsTask : AsyncTask<APITestPointGroupID, Java.Lang.Void, SignalTestsResult>
    {
        SignalTestActivity m_activity;
        public GetAllTestPointsTask(SignalTestActivity activity)
        {
            m_activity = activity;
        }

        protected override SignalTestsResult RunInBackground(params APITestPointGroupID[] @params)
        {
            SignalTestsResult result = new SignalTestsResult();
            try
            {
                // Whatever the service returns is stored as it is, including null.
                result.SignalTests = APIService.GetSignalTestsAndSurveys(@params[0]);
            }
            catch (WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }
        protected override void OnPostExecute(SignalTestsResult result)
        {
            base.OnPostExecute(result);
            m_activity.GetAllPointsUIUpdate(result);
        }
    }
}
