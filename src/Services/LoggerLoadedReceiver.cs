/*
 * Asks DMAActivity to reload its logger list when the receiving context is exactly a DMAActivity.
 * Any other context, including a subclass, is ignored.
 */
using Android.App;
using Android.Content;
using AndroidPrimeDeploy.ScreenActivities;

namespace AndroidPrimeDeploy.Services
{
    [BroadcastReceiver]
    public class LoggerLoadedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var type = context.GetType();
            if (type == typeof(DMAActivity))
            {
                var dmaActivity = context as DMAActivity;
                dmaActivity.LoadLoggerListView();
            }     
        }
    }
}
