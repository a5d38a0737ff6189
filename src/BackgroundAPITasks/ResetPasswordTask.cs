/*
 * Submits a password reset on a worker thread, behind a progress dialog, and forwards the outcome
 * to ResetPasswordActivity. It reuses LoginResultModel: an OK status is treated as a login and
 * passes the technician and user ids on, while InvalidLogin and NoWIFI have their own callbacks.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class ResetPasswordTask : AsyncTask<string, Java.Lang.Void, LoginResultModel>
    {
        private ResetPasswordActivity m_activity;
        private string m_username;
        private Dialog m_ProgressDialog;
        public ResetPasswordTask(ResetPasswordActivity activity, string username)
        {
            m_activity = activity;
            m_username = username;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
            m_ProgressDialog = new Dialog(m_activity);
            m_ProgressDialog.SetContentView(Resource.Layout.custom_dialog_progress);
            m_ProgressDialog.SetTitle("Logging in");
            m_ProgressDialog.Show();
        }

        protected override LoginResultModel RunInBackground(params string[] @params)
        {

            // Only the first string argument is sent; the username given to LoginSuccess comes
            // from the constructor instead.
            return APIService.ResetPassword(@params[0]);
        }

        protected override void OnPostExecute(LoginResultModel result)
        {
            base.OnPostExecute(result);
            m_ProgressDialog.Dismiss();

            // Unlike the login flow, there is no ResetPassword check here. Any other status closes
            // the dialog without calling the activity.
            if (result.result == LoginResult.OK)
            {
                m_activity.LoginSuccess(result.TechnicianId, result.UserID, m_username);
            }
            else if (result.result == LoginResult.InvalidLogin)
            {
                m_activity.InvalidLogin();
            }
            else if (result.result == LoginResult.NoWIFI)
            {
                m_activity.NoWifi();
            }
        }
    }
}
