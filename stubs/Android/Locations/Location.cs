// Stand-in for Mono.Android's Android.Locations: the location manager answers from the GPS fix the phone is given.
using System.Collections.Generic;
using Android.OS;
using StandIn;

namespace Android.Locations
{
    public enum Accuracy
    {
        NoRequirement = 0,
        Fine = 1,
        Coarse = 2
    }

    public enum Power
    {
        NoRequirement = 0,
        Low = 1
    }

    public enum Availability
    {
        OutOfService = 0,
        Available = 2
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }

        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        public Location GetLastKnownLocation(string provider)
        {
            // Any provider but gps gives null here.
            return provider == GpsProvider ? Device.Current.Fix : null;
        }

        public IList<string> GetProviders(bool enabledOnly)
        {
            return new List<string> { GpsProvider };
        }

        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            // The criteria are ignored and gps is always returned, whereas Android chooses by them
            // and may return null.
            return GpsProvider;
        }

        public bool IsProviderEnabled(string provider)
        {
            return provider == GpsProvider;
        }

        /// <summary>
        /// minTime and minDistance are ignored, unlike Android, which uses them to space out
        /// updates.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            Device device = Device.Current;
            device.LocationListeners.Remove(listener);
            device.LocationListeners.Add(listener);
            Location fix = device.Fix;
            if (fix != null)
            {
                device.Looper.Post(() =>
                {
                    if (device.LocationListeners.Contains(listener))
                    {
                        listener.OnLocationChanged(fix);
                    }
                });
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            Device.Current.LocationListeners.Remove(listener);
        }
    }
}
