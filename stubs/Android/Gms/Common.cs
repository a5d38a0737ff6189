// Stand-in for Google Play services base (Android.Gms.Common, Android.Gms.Tasks) and Firebase messaging, which records subscribed topics.
using Android.Content;
using StandIn;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always reports success, whatever the context. Google's call checks the device and can
        /// return an error code.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => "";
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public Android.Gms.Tasks.Task SubscribeToTopic(string topic)
        {
            Device.Current.TopicSet.Add(topic);
            return new Android.Gms.Tasks.Task();
        }

        public Android.Gms.Tasks.Task UnsubscribeFromTopic(string topic)
        {
            Device.Current.TopicSet.Remove(topic);
            return new Android.Gms.Tasks.Task();
        }
    }
}
