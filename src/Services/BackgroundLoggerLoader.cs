/*
 * A started service that loads the technician's unassigned loggers on a worker thread, then sends
 * the AndroidPrimeDeploy.LoadedLoggers broadcast. Binding is not offered, because OnBind returns
 * null.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Threading;

namespace AndroidPrimeDeploy.Services
{
    [Service()]
    public class BackgroundLoggerLoader : Android.App.Service
    {
        Thread backgroundThread;

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // a load already running answers this request too
            if (backgroundThread != null && backgroundThread.IsAlive)
                return StartCommandResult.Sticky;

            backgroundThread = new Thread(LoadUnassignedLoggers);
            backgroundThread.Start();
            // Sticky asks the system to start the service again if it is killed.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            backgroundThread.Interrupt();
            base.OnDestroy();
        }

        private void LoadUnassignedLoggers()
        {
            var sharedPreferences = this.GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            // Needs a TechnicianID stored as a Guid string; Guid.Parse throws otherwise.
            var technicianIDString = sharedPreferences.GetString("TechnicianID", "");

            UnassignedLoggerManager.GetInstance().LoadUnassignedLoggers(Guid.Parse(technicianIDString));

            // Sent only after the load returns, so receivers run once the loggers are loaded.
            Intent intent = new Intent("AndroidPrimeDeploy.LoadedLoggers");
            this.SendBroadcast(intent);
        }
    }
}
