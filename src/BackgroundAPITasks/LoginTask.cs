/*
 * Logs a user in on a worker thread, behind a progress dialog, and steers MainActivity by the
 * outcome. RunInBackground returns the service's LoginResultModel directly. OnPostExecute
 * dismisses the dialog and branches on the status: OK leads to either the password reset screen or
 * a successful login, and InvalidLogin and NoWIFI each have their own callback.
 */
using Android.App;
using Android.OS;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    /// <summary>
    /// The reset password task uses this model too. TechnicianId and UserID are only read when
    /// result is OK.
    /// </summary>
    public class LoginResultModel 
    {
        public LoginResult result { get; set; }
        public System.Guid TechnicianId { get; set; }
        public System.Guid UserID { get; set; }
        public bool ResetPassword { get; set; }
    }

    public class LoginTask : AsyncTask<string, Java.Lang.Void, LoginResultModel>
    {
        private MainActivity m_activity;
        private Dialog m_ProgressDialog;
        private string m_username;
        /// <summary>
        /// m_username is what LoginSuccess receives; the argument given to Execute is only passed
        /// to Login.
        /// </summary>
        public LoginTask(MainActivity activity, string username)
        {
            m_activity = activity;
            m_username = username;
        }

        protected override LoginResultModel RunInBackground(params string[] @params)
        {

            return APIService.Login(@params[0]);
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
            m_ProgressDialog = new Dialog(m_activity);
            m_ProgressDialog.SetContentView(Resource.Layout.custom_dialog_progress);
            m_ProgressDialog.SetTitle("Logging in");
            m_ProgressDialog.Show();
        }

        protected override void OnPostExecute(LoginResultModel result)
        {
            base.OnPostExecute(result);
            m_ProgressDialog.Dismiss();

            // Any status other than these three gets no callback, though the dialog is already
            // gone by then.
            if (result.result == LoginResult.OK)
            {
                // ResetPassword takes priority, so an OK result with this flag set never reaches
                // LoginSuccess.
                if(result.ResetPassword)
                {
                    m_activity.GoToResetPassword();
                }
                else
                {
                    m_activity.LoginSuccess(result.TechnicianId, result.UserID, m_username);
                }
               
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
