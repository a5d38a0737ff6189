/*
 * Saves a new test point on a worker thread and returns the assigned id together with the model
 * that was sent, so SignalTestActivity can pair them.
 */
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class SetTestPointTask : AsyncTask<SignalTestModel, Java.Lang.Void, IDResult>
    {
        SignalTestActivity m_activity;
        SignalTestModel m_model;
        public SetTestPointTask(SignalTestActivity activity)
        {
            m_activity = activity;
        }

        protected override IDResult RunInBackground(params SignalTestModel[] @params)
        {
            IDResult result = new IDResult();
            // The model is stored before the try, so it is passed back even when the request
            // throws a WebException and no id is set.
            m_model = @params[0];
            try
            {
                result.Id = APIService.SetTestNewPoint(@params[0]);
            }
            catch (System.Net.WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(IDResult result)
        {
            base.OnPostExecute(result);
            m_activity.PostSetNewTestPoint(result, m_model);
        }
    }
}
