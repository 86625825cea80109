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
        NoRequirement = 0,
        Fine = 1,
        Coarse = 2
    }

    public enum Power
    {
        NoRequirement = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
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

        public string GetBestProvider(Criteria criteria, bool enabledOnly) { return null; }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener) { }

        public void RemoveUpdates(ILocationListener listener) { }

        public Location GetLastKnownLocation(string provider) { return null; }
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

        public void Remove() { m_map.m_markers.Remove(this); }

        public void ShowInfoWindow() { }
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

        public interface IOnMarkerClickListener
        {
            bool OnMarkerClick(Marker marker);
        }

        public bool MyLocationEnabled { get; set; }

        public Projection Projection { get { return new Projection(m_region); } }

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) { }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            m_markers.Add(marker);
            return marker;
        }

        public void MoveCamera(CameraUpdate update) { }

        public void AnimateCamera(CameraUpdate update) { MoveCamera(update); }
    }

    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        public static SupportMapFragment NewInstance(GoogleMapOptions options) { return new SupportMapFragment(); }

        public GoogleMap Map { get; private set; }

        internal void Describe(int depth, StringBuilder text) { }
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
            m_operations.Add(() =>
            {
                var container = m_activity.FindViewById(containerViewId);
                if (container != null && fragment is Gms.Maps.SupportMapFragment) container.m_fragmentMap = (Gms.Maps.SupportMapFragment)fragment;
            });
            return this;
        }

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
