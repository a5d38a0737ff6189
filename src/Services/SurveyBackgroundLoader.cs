/*
 * Runs the survey load for the current technician on a worker thread inside a started Android
 * service, then announces completion with a broadcast. While a worker is still alive,
 * OnStartCommand starts no second one, and the broadcast goes out only after
 * DMAManger.LoadSurveysForCurrentTechnician returns.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System.Threading;

namespace AndroidPrimeDeploy.Services
{
    [Service]
    public class SurveyBackgroundLoader : Service
    {
        private Thread backgroundThread;

        public override void OnCreate()
        {
            base.OnCreate();
        }

        /// <summary>
        /// Returning null means the service can only be started, never bound.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Sticky asks the system to recreate the service if it is killed.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // a load already running answers this request too
            if (backgroundThread != null && backgroundThread.IsAlive)
                return StartCommandResult.Sticky;

            backgroundThread = new Thread(LoadSurveys);
            backgroundThread.Start();
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            backgroundThread.Interrupt();
            base.OnDestroy();
        }

        private void LoadSurveys()
        {
            DMAManger.LoadSurveysForCurrentTechnician();

            // Listeners register for this action string to learn that loading has finished; the
            // broadcast is sent from the worker thread.
            Intent intent = new Intent("AndroidPrimeDeploy.LoadedSurveys");
            SendBroadcast(intent);
        }
    }
}
