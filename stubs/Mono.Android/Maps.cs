// Stand-in for the Android platform: Android.Locations (the stand-in phone's location), Google Maps and Play services
// (a plain stand-in that keeps the markers and the camera), and the support library's fragments.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
    public enum Accuracy
    {
        NoRequirement = 0
    }

    public enum Power
    {
        NoRequirement = 0
    }

    public enum Availability
    {
        Available = 2
    }

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }

        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; internal set; }

        public double Longitude { get; internal set; }

        public long Time { get; internal set; }

        public override string ToString() { return "Location[gps " + Latitude + "," + Longitude + "]"; }
    }

    public class LocationManager : Java.Lang.Object
    {
        internal static readonly LocationManager Instance = new LocationManager();

        private const string c_provider = "gps";
        private readonly List<ILocationListener> m_listeners = new List<ILocationListener>();

        /// <summary>The phone's location from its description file ("location": latitude, longitude), or null.</summary>
        private static Location DeviceLocation()
        {
            var location = Host.DeviceValue("location");
            if (location.ValueKind != System.Text.Json.JsonValueKind.Object) return null;
            return new Location
            {
                Latitude = location.GetProperty("latitude").GetDouble(),
                Longitude = location.GetProperty("longitude").GetDouble(),
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }

        /// <summary>
        /// The criteria and enabledOnly are ignored. Android weighs providers by the criteria,
        /// while this stub gives "gps" whenever the device description has a location, and null
        /// otherwise.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) { return DeviceLocation() != null ? c_provider : null; }

        /// <summary>Registers the listener and reports the location to it on the UI thread, as a fix arrives.</summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (m_listeners) if (!m_listeners.Contains(listener)) m_listeners.Add(listener);
            // The provider, minTime and minDistance are ignored, and each call posts a single fix.
            // Android keeps sending updates until RemoveUpdates.
            Host.Post(() =>
            {
                Location location = DeviceLocation();
                bool registered;
                lock (m_listeners) registered = m_listeners.Contains(listener);
                if (registered && location != null) listener.OnLocationChanged(location);
            });
        }

        public void RemoveUpdates(ILocationListener listener) { lock (m_listeners) m_listeners.Remove(listener); }

        /// <summary>
        /// Android returns its cached last fix, while this stub reads the described location anew
        /// and stamps it with the current time.
        /// </summary>
        public Location GetLastKnownLocation(string provider) { return provider == c_provider ? DeviceLocation() : null; }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public static class GooglePlayServicesUtil
    {
        /// <summary>
        /// This stub always reports Success, unlike Play services, which checks what is installed
        /// on the device.
        /// </summary>
        public static int IsGooglePlayServicesAvailable(Context context) { return ConnectionResult.Success; }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; private set; }

        public LatLng Northeast { get; private set; }
    }

    public class VisibleRegion : Java.Lang.Object
    {
        internal VisibleRegion(LatLngBounds bounds) { LatLngBounds = bounds; }

        public LatLngBounds LatLngBounds { get; private set; }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng m_position;
        internal string m_title;
        internal string m_snippet;

        public MarkerOptions SetPosition(LatLng position) { m_position = position; return this; }

        public MarkerOptions SetTitle(string title) { m_title = title; return this; }

        public MarkerOptions SetSnippet(string snippet) { m_snippet = snippet; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        internal readonly MarkerOptions m_options;
        internal GoogleMap m_map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            m_map = map;
            m_options = options;
        }

        public LatLng Position { get { return m_options.m_position; } }

        public void Remove()
        {
            m_map.m_markers.Remove(this);
            if (m_map.m_infoWindow == this) m_map.m_infoWindow = null;
        }

        public void ShowInfoWindow() { m_map.m_infoWindow = this; }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public class GoogleMapOptions : Java.Lang.Object
    {
        public GoogleMapOptions InvokeMapType(int mapType) { return this; }

        public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled) { return this; }

        public GoogleMapOptions InvokeCompassEnabled(bool enabled) { return this; }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal LatLng m_center;
        internal LatLngBounds m_bounds;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLng(LatLng latLng) { return new CameraUpdate { m_center = latLng }; }

        /// <summary>
        /// Padding, width and height are ignored, so the bounds become the visible region exactly.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) { return new CameraUpdate { m_bounds = bounds }; }

        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int width, int height, int padding) { return new CameraUpdate { m_bounds = bounds }; }
    }

    public class Projection : Java.Lang.Object
    {
        internal Projection(LatLngBounds bounds) { VisibleRegion = new VisibleRegion(bounds); }

        public VisibleRegion VisibleRegion { get; private set; }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;

        internal readonly List<Marker> m_markers = new List<Marker>();
        internal LatLngBounds m_region = new LatLngBounds(new LatLng(0, 0), new LatLng(0, 0));
        internal Marker m_infoWindow;
        private IOnMarkerClickListener m_markerClickListener;

        public interface IOnMarkerClickListener
        {
            bool OnMarkerClick(Marker marker);
        }

        public bool MyLocationEnabled { get; set; }

        public Projection Projection { get { return new Projection(m_region); } }

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) { m_markerClickListener = listener; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            m_markers.Add(marker);
            return marker;
        }

        /// <summary>Bounds: shows them; a new centre: moves the visible region there, keeping its span.</summary>
        public void MoveCamera(CameraUpdate update)
        {
            if (update.m_bounds != null)
            {
                m_region = update.m_bounds;
                return;
            }
            // Google Maps keeps the zoom level, while this stub keeps the old span. A fresh map
            // starts with a zero span at 0,0, so centring it on 10,20 gives bounds from 10,20 to
            // 10,20.
            double halfLatitude = (m_region.Northeast.Latitude - m_region.Southwest.Latitude) / 2;
            double halfLongitude = (m_region.Northeast.Longitude - m_region.Southwest.Longitude) / 2;
            m_region = new LatLngBounds(
                new LatLng(update.m_center.Latitude - halfLatitude, update.m_center.Longitude - halfLongitude),
                new LatLng(update.m_center.Latitude + halfLatitude, update.m_center.Longitude + halfLongitude));
        }

        /// <summary>
        /// The camera moves at once, with no animation, unlike Google Maps.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) { MoveCamera(update); }

        /// <summary>A touch on marker N: the marker-click listener, else the marker's info window.</summary>
        internal void PressMarker(int index)
        {
            Marker marker = m_markers[index];
            if (m_markerClickListener == null || !m_markerClickListener.OnMarkerClick(marker)) marker.ShowInfoWindow();
        }
    }

    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// The options are ignored. The map exists only after a FragmentTransaction adds the
        /// fragment to a container.
        /// </summary>
        public static SupportMapFragment NewInstance(GoogleMapOptions options) { return new SupportMapFragment(); }

        /// <summary>The map, there once the fragment is in its container.</summary>
        public GoogleMap Map { get; internal set; }

        private static string Point(LatLng position)
        {
            return position.Latitude.ToString("0.00000", System.Globalization.CultureInfo.InvariantCulture) + ","
                + position.Longitude.ToString("0.00000", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Prints the camera (centre and bounds) and each marker, with its info window when shown.</summary>
        internal void Describe(int depth, StringBuilder text)
        {
            if (Map == null) return;
            string indent = new string(' ', depth * 2);
            LatLngBounds region = Map.m_region;
            var centre = new LatLng((region.Southwest.Latitude + region.Northeast.Latitude) / 2, (region.Southwest.Longitude + region.Northeast.Longitude) / 2);
            text.AppendLine(indent + "map: centre " + Point(centre) + ", bounds " + Point(region.Southwest) + " to " + Point(region.Northeast));
            for (int i = 0; i < Map.m_markers.Count; i++)
            {
                MarkerOptions marker = Map.m_markers[i].m_options;
                text.AppendLine(indent + "  marker " + i + ": \"" + marker.m_title + "\" \"" + marker.m_snippet + "\" at " + Point(marker.m_position));
                if (Map.m_infoWindow == Map.m_markers[i])
                    text.AppendLine(indent + "    info window: \"" + marker.m_title + "\" \"" + marker.m_snippet + "\"");
            }
        }

        /// <summary>Presses marker N of the map shown on the activity on top; returns what went wrong, or null.</summary>
        public static string PressShownMarker(int index)
        {
            var activity = Host.CurrentActivity;
            SupportMapFragment fragment = activity == null ? null : Find(activity.m_contentView);
            if (fragment == null || fragment.Map == null) return "no map";
            if (index < 0 || index >= fragment.Map.m_markers.Count) return "no marker " + index;
            fragment.Map.PressMarker(index);
            return null;
        }

        private static SupportMapFragment Find(Android.Views.View view)
        {
            if (view == null || view.Visibility != Android.Views.ViewStates.Visible) return null;
            if (view.m_fragmentMap != null) return view.m_fragmentMap;
            var group = view as Android.Views.ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                var found = Find(group.GetChildAt(i));
                if (found != null) return found;
            }
            return null;
        }
    }
}

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly List<Action> m_operations = new List<Action>();
        private readonly Android.App.Activity m_activity;

        internal FragmentTransaction(Android.App.Activity activity) { m_activity = activity; }

        /// <summary>Puts a fragment in a container of the activity (the map fragment is the only kind the app adds).</summary>
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            // Only map fragments are placed in the container. Any other fragment, and the tag, are
            // ignored.
            m_operations.Add(() =>
            {
                var container = m_activity.FindViewById(containerViewId);
                var map = fragment as Gms.Maps.SupportMapFragment;
                if (container != null && map != null)
                {
                    container.m_fragmentMap = map;
                    map.Map = new Gms.Maps.GoogleMap();
                }
            });
            return this;
        }

        /// <summary>
        /// The operations run at once on the calling thread and the result is always 0. The support
        /// library schedules the transaction instead, and returns a negative number when it is not
        /// on the back stack.
        /// </summary>
        public int Commit()
        {
            foreach (var operation in m_operations) operation();
            return 0;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Android.App.Activity m_activity;

        internal FragmentManager(Android.App.Activity activity) { m_activity = activity; }

        public FragmentTransaction BeginTransaction() { return new FragmentTransaction(m_activity); }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager { get { return new FragmentManager(this); } }
    }
}
