// Stand-in for Google Play services maps (Android.Gms.Maps): the map fragment and a map that keeps markers, lines and its camera.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Views;
using StandIn;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapFragment : Android.App.Fragment
    {
        internal readonly GoogleMap Map = new GoogleMap();

        public MapFragment()
        {
            View = new MapHost(Map);
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            Device.Current.Looper.Post(() => callback.OnMapReady(Map));
        }
    }

    // the view a map fragment puts in its layout
    internal sealed class MapHost : ViewGroup
    {
        internal readonly GoogleMap Map;

        internal MapHost(GoogleMap map) : base(Android.App.Application.Instance)
        {
            Map = map;
        }
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; }
        public bool CompassEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
        public bool ZoomControlsEnabled { get; set; }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal Func<Projection, Projection> Apply;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom)
        {
            return new CameraUpdate { Apply = p => new Projection(latLng, zoom) };
        }

        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
        {
            return new CameraUpdate { Apply = p => Projection.Fit(bounds, padding) };
        }
    }

    // a plain linear mapping of screen points to positions around the camera's target
    public sealed class Projection : Java.Lang.Object
    {
        /// <summary>
        /// The screen is a fixed 1080-pixel square, whereas Google Maps measures the map view.
        /// </summary>
        internal const int Size = 1080;

        internal Projection(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        internal LatLng Target { get; }

        internal float Zoom { get; }

        private double DegreesPerPixel => 360.0 / (256 * Math.Pow(2, Zoom));

        internal static Projection Fit(LatLngBounds bounds, int padding)
        {
            var target = new LatLng((bounds.South + bounds.North) / 2, (bounds.West + bounds.East) / 2);
            double span = Math.Max(bounds.North - bounds.South, bounds.East - bounds.West);
            // Zoom fits the larger degree span linearly into the padded width and is clamped to
            // 0–21, so a single point gives 21. Google Maps fits bounds on the Mercator projection
            // instead.
            double zoom = span <= 0 ? 21 : Math.Log(360.0 * (Size - 2 * padding) / (256 * span), 2);
            return new Projection(target, (float)Math.Max(0, Math.Min(21, zoom)));
        }

        public LatLng FromScreenLocation(Point point)
        {
            return new LatLng(Target.Latitude - (point.Y - Size / 2) * DegreesPerPixel, Target.Longitude + (point.X - Size / 2) * DegreesPerPixel);
        }

        public Point ToScreenLocation(LatLng location)
        {
            return new Point((int)Math.Round(Size / 2 + (location.Longitude - Target.Longitude) / DegreesPerPixel),
                             (int)Math.Round(Size / 2 - (location.Latitude - Target.Latitude) / DegreesPerPixel));
        }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        internal readonly List<Marker> Markers = new List<Marker>();
        internal readonly List<Polyline> Polylines = new List<Polyline>();

        internal GoogleMap()
        {
        }

        public Projection Projection { get; private set; } = new Projection(new LatLng(0, 0), 2);

        public UiSettings UiSettings { get; } = new UiSettings();

        public bool MyLocationEnabled { get; set; }

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<MarkerDragEndEventArgs> MarkerDragEnd;
        public event EventHandler<MapClickEventArgs> MapClick;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker { Position = options.Position };
            Markers.Add(marker);
            return marker;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var line = new Polyline(options.Points.ToList());
            Polylines.Add(line);
            return line;
        }

        public void MoveCamera(CameraUpdate update)
        {
            Projection = update.Apply(Projection);
        }

        private Marker Find(string title)
        {
            // a marker without a title is told by its tag, as the screen shows it
            return Markers.FirstOrDefault(m => m.Title == title) ?? Markers.FirstOrDefault(m => m.Title == null && m.Tag?.ToString() == title)
                ?? throw new InvalidOperationException($"no marker {title} on the map");
        }

        internal void ClickMarker(string title)
        {
            Marker marker = Find(title);
            StandIn.Device.Current.Looper.Post(() => MarkerClick?.Invoke(this, new MarkerClickEventArgs(true, marker)));
        }

        internal void DragMarker(string title, double latitude, double longitude)
        {
            Marker marker = Find(title);
            if (!marker.Draggable)
            {
                throw new InvalidOperationException($"marker {title} cannot be dragged");
            }
            StandIn.Device.Current.Looper.Post(() =>
            {
                marker.Position = new LatLng(latitude, longitude);
                MarkerDragEnd?.Invoke(this, new MarkerDragEndEventArgs(marker));
            });
        }

        internal void Click(double latitude, double longitude)
        {
            StandIn.Device.Current.Looper.Post(() => MapClick?.Invoke(this, new MapClickEventArgs(new LatLng(latitude, longitude))));
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker)
            {
                Handled = handled;
                Marker = marker;
            }

            public bool Handled { get; set; }

            public Marker Marker { get; }
        }

        public class MarkerDragEndEventArgs : EventArgs
        {
            public MarkerDragEndEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point)
            {
                Point = point;
            }

            public LatLng Point { get; }
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            // Values are stored as given. Google's LatLng clamps latitude to -90..90 and wraps
            // longitude into -180..180.
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>
        /// Google's LatLng prints as "lat/lng: (lat,lng)". This stub prints at most five decimals
        /// in bare parentheses.
        /// </summary>
        public override string ToString() => $"({Latitude:0.#####}, {Longitude:0.#####})";
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        internal double South, West, North, East;

        public sealed class Builder : Java.Lang.Object
        {
            private readonly List<LatLng> m_points = new List<LatLng>();

            public Builder Include(LatLng point)
            {
                m_points.Add(point);
                return this;
            }

            public LatLngBounds Build()
            {
                if (m_points.Count == 0)
                {
                    throw new InvalidOperationException("no included points");
                }
                // Longitudes are a plain min and max, whereas Google's builder takes the shorter
                // way around the antimeridian. When no points are included, Google's builder
                // throws IllegalStateException rather than this exception.
                return new LatLngBounds
                {
                    South = m_points.Min(p => p.Latitude),
                    North = m_points.Max(p => p.Latitude),
                    West = m_points.Min(p => p.Longitude),
                    East = m_points.Max(p => p.Longitude)
                };
            }
        }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal int ResourceId;
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId)
        {
            return new BitmapDescriptor { ResourceId = resourceId };
        }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker()
        {
        }

        public string Title { get; set; }

        public LatLng Position { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public bool Draggable { get; set; }

        internal int IconResource;

        public void SetIcon(BitmapDescriptor icon)
        {
            IconResource = icon.ResourceId;
        }
    }

    public sealed class PolylineOptions : Java.Lang.Object
    {
        internal readonly List<LatLng> Points = new List<LatLng>();

        public PolylineOptions Add(params LatLng[] points)
        {
            Points.AddRange(points);
            return this;
        }
    }

    public sealed class Polyline : Java.Lang.Object
    {
        internal readonly List<LatLng> Points;

        internal Polyline(List<LatLng> points)
        {
            Points = points;
        }

        public float Width { get; set; }

        public int Color { get; set; }
    }
}
