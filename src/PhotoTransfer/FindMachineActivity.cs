/*
 * Shows a map of nearby machines of the kinds named by the intent extra "MachineTypeToFind",
 * centred on the user's position. OnCreate first checks web access on a background task, then on
 * the UI thread builds the search controller, adds the map fragment and starts location updates.
 * Each location event lazily obtains the map, moves the camera once and starts one automatic
 * search per machine type. The controller reports results through OnFoundMachineEvent, which adds
 * markers and fits the camera around them. An optional command board lets the user search one
 * chosen type around the centre of the visible map and recentre on the user.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;

using Android.Locations;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Gms.Maps;

using Android.Gms.Maps.Model;

namespace PhotoTransfer
{
    /// <summary>
    /// The activity is itself the location listener and the marker click listener, so `this` is
    /// what gets passed to RequestLocationUpdates, RemoveUpdates and SetOnMarkerClickListener.
    /// </summary>
    [Activity(Label = "@string/FindMachineActivityTitle")]
    public class FindMachineActivity : TransferPhotoTemplateActivity,
        ILocationListener, IJavaObject, GoogleMap.IOnMarkerClickListener
    {
        /// <summary>
        /// Tags every debug trace, and is also the configuration section from which the
        /// EnableCommandBoard parameter is read.
        /// </summary>
        private const string c_moduleName = "FindMachineActivity";

        /// <summary>
        /// Sequence number passed to each trace write, post-incremented on every call.
        /// </summary>
        private int m_dbgCount = 0;
        /// <summary>
        /// True at start and set again by the current-location button; OnLocationChanged clears it
        /// when it moves the camera, so later location fixes leave the view where the user put it.
        /// </summary>
        private bool m_moveMapOnNextLocatisationEvent = true;
        /// <summary>
        /// Makes the automatic search over m_machineTypesToFind run only on the first location
        /// event that also moves the map.
        /// </summary>
        private bool m_searchOnNextLocatisationEvent = true;
        /// <summary>
        /// Set in OnPause and cleared in OnResume, so the asynchronous continuation in OnCreate
        /// does not request location updates while the activity is paused.
        /// </summary>
        private bool m_isPaused = false;

        /// <summary>
        /// Latest usable fix; it stays null until OnLocationChanged receives or recovers a
        /// location.
        /// </summary>
        private Location m_userLocation = null;
        /// <summary>
        /// Pixel size of the map container, measured once in OnLocationChanged; 0 means it has not
        /// been measured yet.
        /// </summary>
        private int m_mapWidth = 0;
        private int m_mapHeight = 0;
        /// <summary>
        /// Chosen by GetBestProvider in the OnCreate continuation; while it is null, OnResume
        /// requests no updates.
        /// </summary>
        private string m_locationProvider = null;
        private LocationManager m_locMgr = null;
        private SupportMapFragment m_supportMapFrag = null;
        /// <summary>
        /// Obtained lazily through ConfigureGoogleMap because the fragment may not supply a map
        /// right after it is committed.
        /// </summary>
        private GoogleMap m_map = null;
        private ControllerFindMachine m_controller = null;
        /// <summary>
        /// Markers currently on the map. The list is created by the first AddMachineMarker, emptied
        /// by RemoveAllMachinesMarkers, and disposed and set to null in OnDestroy.
        /// </summary>
        private List<Marker> m_markers = null;
        /// <summary>
        /// Filled from the intent extra in OnCreate; an unknown or missing value leaves it empty,
        /// so the automatic search then sends no request.
        /// </summary>
        private List<MachineType> m_machineTypesToFind = null;
        /// <summary>
        /// Assigned only when the command board is enabled, which is also the only case in which
        /// OnSearchButtonClick is wired.
        /// </summary>
        private Spinner m_machineTypeSpinner = null;

        /// <summary>
        /// Spans in degrees of the first view around the user: 0.05 means ±0.025 around the fix.
        /// </summary>
        private const double c_initialMapViewLatitudeArc = 0.05;
        private const double c_initialMapViewLongitudeArc = 0.05;
        /// <summary>
        /// Minimum span in degrees kept when fitting the camera to found machines, so a single
        /// marker (zero span) still gets a 0.005° wide view.
        /// </summary>
        private const double c_minMapViewLatitudeWhenMachineAlign = 0.005;
        private const double c_minMapViewLongitudeWhenMachineAlign = 0.005;

        /// <summary>
        /// Sets up the layout and the optional command board, maps the requested kind to machine
        /// types, then defers all map and location work until the background web check succeeds.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreateWithConfiguration(bundle, NavigationToolbarConfiguration.BackNavigation);
                this.SetCustomContent(Resource.Layout.FindMachineLayout);

                // A previous connection failure sends the activity straight back; the return skips
                // all setup.
                if (this.Intent.GetBooleanExtra("ConnectionFailed", false))
                {
                    CommonTools.DebugTrace.Instance.Write(
                        c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR,
                        "In OnCreate,  ConnectionFailed is true => go Back\r\n");

                    OnBackButtonClick(null, null);
                    return;
                }

                // Lowercased so "YES" or "Yes" also enable the board; the default "no" hides it.
                string searchButtonState = CommonTools.ActivityConfigurationManager.Instance.GetParameter(
                    c_moduleName, "EnableCommandBoard", "no").ToLower();

                if (searchButtonState == "yes") // Admin
                {
                    Button searchButton = (Button)FindViewById(Resource.Id.FindMachine_SearchButton);
                    searchButton.Click += OnSearchButtonClick;

                    // Six spinner entries, one per MachineType. OnSearchButtonClick casts the
                    // selected item back to Machine to read its Type.
                    List<Machine> list = new List<Machine>();
                    list.Add(new Machine(this.Resources.GetString(Resource.String.FindMachine_AlbumMaker), MachineType.Album));
                    list.Add(new Machine(this.Resources.GetString(Resource.String.FindMachine_Booth), MachineType.Booth));
                    list.Add(new Machine(this.Resources.GetString(Resource.String.FindMachine_Copier), MachineType.Copier));
                    list.Add(new Machine(this.Resources.GetString(Resource.String.FindMachine_Kiosk), MachineType.Kiosk));
                    list.Add(new Machine(this.Resources.GetString(Resource.String.FindMachine_KioskScanner), MachineType.KioskScanner));
                    list.Add(new Machine(this.Resources.GetString(Resource.String.FindMachine_Vintage), MachineType.Vintage));

                    ArrayAdapter spinnerArrayAdapter = new ArrayAdapter(
                        this, Android.Resource.Layout.SimpleSpinnerItem, list);
                    spinnerArrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                    m_machineTypeSpinner = (Spinner)FindViewById(Resource.Id.FindMachine_MachineType);
                    m_machineTypeSpinner.Adapter = spinnerArrayAdapter;

                    Button currentLocalisationButton = (Button)FindViewById(Resource.Id.FindMachine_CurrentLocalisationButton);
                    currentLocalisationButton.Click += OnShowCurrentLocalisationButtonClick;
                }
                else
                {
                    // Without the admin board, the whole command row is removed from the layout.
                    LinearLayout CommandLayout = (LinearLayout)FindViewById(Resource.Id.findmachine_CommandLayout);
                    CommandLayout.Visibility = ViewStates.Gone;
                }

                //====================================

                string machineTypeToFind = this.Intent.GetStringExtra("MachineTypeToFind");

                // Some kinds cover several types: for example, "Booth" searches both Booth and
                // Vintage machines, and "KioskAndCopier" searches three types.
                m_machineTypesToFind = new List<MachineType>();

                switch (machineTypeToFind)
                {
                    case "AlbumMaker":
                        m_machineTypesToFind.Add(MachineType.Album);
                        break;

                    case "Booth":
                        m_machineTypesToFind.Add(MachineType.Booth);
                        m_machineTypesToFind.Add(MachineType.Vintage);
                        break;

                    case "KioskAndCopier":
                        m_machineTypesToFind.Add(MachineType.Kiosk);
                        m_machineTypesToFind.Add(MachineType.KioskScanner);
                        m_machineTypesToFind.Add(MachineType.Copier);
                        break;

                    default:
                        break;
                }

                //====================================

                DisplayWaitPopup("", this.Resources.GetString(Resource.String.GeneralText_SearchMachines));

                // Created unstarted so that the continuation is attached before Start. The check
                // runs on a pool thread, which keeps the UI thread free while it waits; the -1 is
                // passed through as is.
                System.Threading.Tasks.Task<bool> task = new System.Threading.Tasks.Task<bool>(() =>
                {
                    return ControllerNetConnection.Instance.CanAccessWeb(-1);
                });
                // With OnlyOnRanToCompletion, this continuation runs only when the check returned
                // normally, so reading t.Result cannot rethrow a task exception here.
                task.ContinueWith(t =>
                {
                    // The continuation runs on a pool thread, while popups, fragments and views
                    // must be touched on the UI thread.
                    this.RunOnUiThread(() =>
                    {
                        HideWaitPopup();

                        // We must manage switch of wifi access point internaly when we need to find machine (scenario #6413)
                        string manageNetworkSwitchInternaly = CommonTools.ActivityConfigurationManager.Instance.GetParameter(
                            "All", "ManageNetworkSwitchInternaly", "yes").ToLower();

                        // Without web access, one of two things happens. Either the network-switch
                        // flow is entered through OnNextButtonClick with the
                        // "ConnectWifiWebAccessPoint" condition, or a message is shown whose OK
                        // relaunches this activity.
                        if (t.Result == false)
                        {
                            if (manageNetworkSwitchInternaly == "yes")
                            {
                                CommonTools.DebugTrace.Instance.Write(
                                    c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR,
                                    "In OnCreate, CanAccessWeb returned false\r\n");

                                // Switch to a WIFI where we have internet access
                                CommonTools.ConditionEventArgs e = new CommonTools.ConditionEventArgs("ConnectWifiWebAccessPoint", "");
                                OnNextButtonClick(this, e);
                                return;
                            }
                            else
                            {
                                CommonTools.PopupMessageBox.Show(
                                    this,
                                    "",
                                    this.Resources.GetText(Resource.String.GeneralText_NoInternetConnection),
                                    CommonTools.PopupMessageBox.EType.Ok,
                                    () =>
                                    {
                                        // Finishing and then starting the same Intent creates a
                                        // fresh instance, which runs the web check again.
                                        this.Finish();
                                        this.StartActivity(this.Intent);
                                        return;
                                    });
                                return;
                            }
                        }
                        else
                        {
                            CommonTools.DebugTrace.Instance.Write(
                                c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO,
                                "We can access to the Web\r\n");

                            try
                            {
                                // ---------------------------------------------------------------------------------

                                m_controller = new ControllerFindMachine();
                                // Subscribed before any search is issued. Results arrive through
                                // OnFoundMachineEvent, which marshals to the UI thread itself.
                                m_controller.FoundMachineEvent += OnFoundMachineEvent;

                                // ---------------------------------------------------------------------------------
                                // Location management

                                m_locMgr = this.GetSystemService(Context.LocationService) as LocationManager;

                                // ---------------------------------------------------------------------------------
                                // Google Map management

                                GoogleMapOptions options = new GoogleMapOptions();
                                // Each Invoke call returns the options object, hence the
                                // reassignment.
                                options = options.InvokeMapType(GoogleMap.MapTypeNormal);
                                options = options.InvokeZoomControlsEnabled(false);
                                options = options.InvokeCompassEnabled(true);

                                // The map fragment goes into the FindMachine_GoogleMap container
                                // under the tag "map".
                                Android.Support.V4.App.FragmentTransaction fragTx = this.SupportFragmentManager.BeginTransaction();
                                m_supportMapFrag = SupportMapFragment.NewInstance(options);

                                fragTx.Add(Resource.Id.FindMachine_GoogleMap, m_supportMapFrag, "map");
                                fragTx.Commit();

                                // Right after Commit the fragment may not yet have a map. In that
                                // case m_map stays null and OnLocationChanged or the search button
                                // retries.
                                ConfigureGoogleMap();

                                // ---------------------------------------------------------------------------------
                            }
                            catch (Exception innerEx)
                            {
                                // Only logged: location setup below still runs even if the map or
                                // controller setup failed.
                                CommonTools.DebugTrace.Instance.Write(
                                    c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR,
                                    "In OnCreate (in ContinueWith), exception: " + innerEx.Message + "\r\n");
                            }

                            if (m_locMgr != null)
                            {
                                // No accuracy or power requirement. The true argument limits the
                                // choice to enabled providers, so null means none is enabled.
                                Criteria criteria = new Criteria();
                                criteria.Accuracy = Accuracy.NoRequirement;
                                criteria.PowerRequirement = Power.NoRequirement;
                                m_locationProvider = m_locMgr.GetBestProvider(criteria, true);

                                if (m_locationProvider == null)
                                {
                                    // With no enabled provider the map cannot centre on the user,
                                    // so the user is told and sent back on OK.
                                    CommonTools.PopupMessageBox.Show(
                                        this,
                                        Resources.GetString(Resource.String.GeneralText_NoLocationDataProvider),
                                        Resources.GetString(Resource.String.GeneralText_NoLocationDataProvider_Message),
                                        CommonTools.PopupMessageBox.EType.Ok,
                                        () =>
                                        {
                                            CommonTools.ConditionEventArgs e = new CommonTools.ConditionEventArgs("default", "");
                                            OnBackButtonClick(this, e);
                                            return;
                                        });
                                    return;
                                }
                                else
                                {
                                    CommonTools.DebugTrace.Instance.Write(
                                        c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR,
                                        "RequestLocationUpdates with " + m_locationProvider + "\r\n");

                                    // When paused meanwhile, OnResume requests them
                                    if (!m_isPaused)
                                    {
                                        // Updates come at most every 2000 ms, with a 0 m minimum
                                        // distance, to this activity's OnLocationChanged.
                                        m_locMgr.RequestLocationUpdates(m_locationProvider, 2000, 0, this);
                                    }
                                }
                            }
                            else
                            {
                                CommonTools.DebugTrace.Instance.Write(
                                    c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR,
                                    "In task.ContinueWith, m_locMgr is null\r\n");
                            }
                        }
                        return;
                    });
                },
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);
                // Starting after ContinueWith ensures the continuation is registered before the
                // check can finish.
                task.Start();
            }
            catch (Exception ex)
            {
                // Catches failures of the synchronous part only; errors inside the UI-thread
                // lambda are not caught here.
                CommonTools.DebugTrace.Instance.Write(
                    c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR,
                    "In OnCreate, Exception: " + ex.Message + "\r\n");

                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Disposes each marker's managed peer, unlike RemoveAllMachinesMarkers, which only takes
        /// markers off the map; the list is then dropped.
        /// </summary>
        protected override void OnDestroy()
        {
            if (m_markers != null)
            {
                foreach (Marker marker in m_markers)
                {
                    marker.Dispose();
                }
                m_markers.Clear();
                m_markers = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Does nothing once m_map is set or when there is no fragment. Otherwise it reads the
        /// fragment's Map, which can still be null, and on success enables the my-location layer
        /// and routes marker clicks here.
        /// </summary>
        private void ConfigureGoogleMap()
        {
            if ((m_map == null) && (m_supportMapFrag != null))
            {
                // If we have a SupportMapFragment (the Google Map) we try to get a GoogleMap object

                m_map = m_supportMapFrag.Map;
                if (m_map != null)
                {
                    m_map.MyLocationEnabled = true;
                    m_map.SetOnMarkerClickListener(this);
                }
            }
        }

        /// <summary>
        /// Searches only the spinner's selected type around the centre of what is visible,
        /// replacing all current markers. Example: SW (48.80, 2.30) and NE (48.90, 2.40) give a
        /// centre of (48.85, 2.35).
        /// </summary>
        private void OnSearchButtonClick(object sender, EventArgs e)
        {
            // The map may not be obtained yet (no location received since its fragment was added)
            ConfigureGoogleMap();
            if (m_map == null)
            {
                return;
            }

            // find the visible map region and calculate the center
            LatLngBounds bounds = m_map.Projection.VisibleRegion.LatLngBounds;
            double latitude = (bounds.Southwest.Latitude + bounds.Northeast.Latitude) / 2;
            double longitude = (bounds.Northeast.Longitude + bounds.Southwest.Longitude) / 2;

            // -1 means nothing is selected, so no search is sent and existing markers stay.
            if (m_machineTypeSpinner.SelectedItemPosition == -1)
            {
                return;
            }

            RemoveAllMachinesMarkers();
            RequestSearchMachine(
                ((Machine)m_machineTypeSpinner.SelectedItem).Type, latitude, longitude);
        }

        /// <summary>
        /// Passing m_userLocation, which may be null, lets OnLocationChanged fall back to the
        /// provider's last known location. The search flag is not reset, so only the camera moves.
        /// </summary>
        private void OnShowCurrentLocalisationButtonClick(object sender, EventArgs e)
        {
            m_moveMapOnNextLocatisationEvent = true;
            this.OnLocationChanged(m_userLocation);
        }

        /// <summary>
        /// Appends markers without clearing, so results from several per-type requests accumulate.
        /// Each non-empty result refits the camera over every marker shown so far.
        /// </summary>
        private void OnFoundMachineEvent(List<MachineLocation> machines)
        {
            this.RunOnUiThread(() =>
            {
                if (machines != null)
                {
                    CommonTools.DebugTrace.Instance.Write(
                        c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO,
                        "In OnFoundMachineEvent, found " + machines.Count + " machines\r\n");

                    foreach (MachineLocation machine in machines)
                    {
                        // The snippet joins the three address lines and the city with single
                        // spaces.
                        AddMachineMarker(
                            machine.Latitude, machine.Longitude,
                            machine.Type,
                            machine.PlaceName,
                            machine.Address1 + " " + machine.Address2 + " " + machine.Address3 + " " + machine.City);
                    }

                    if (machines.Count != 0)
                    {
                        AlignMapOnFoundMachines();
                    }
                }
                else
                {
                    CommonTools.DebugTrace.Instance.Write(
                        c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO,
                        "In OnFoundMachineEvent, No machine found\r\n");
                }
                return;
            });
        }

        /// <summary>
        /// Stops updates while the activity is not visible; the flag keeps a still-pending OnCreate
        /// continuation from re-registering.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            m_isPaused = true;

            if (m_locMgr != null)
            {
                m_locMgr.RemoveUpdates(this);
            }
        }

        /// <summary>
        /// Re-registers only once a provider has been chosen; before that, the OnCreate
        /// continuation does the first request.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            m_isPaused = false;

            if ((m_locMgr != null) && (m_locationProvider != null))
            {
                m_locMgr.RequestLocationUpdates(m_locationProvider, 2000, 0, this);
            }
        }

        /// <summary>
        /// Automatic search around the user's position: it clears markers, then sends one
        /// FindMachines request per wanted type, each reporting back through OnFoundMachineEvent.
        /// </summary>
        public void RequestSearchMachine()
        {
            RemoveAllMachinesMarkers();

            foreach (MachineType machineType in m_machineTypesToFind)
            {
                m_controller.FindMachines(machineType, m_userLocation.Latitude, m_userLocation.Longitude);
            }
        }

        /// <summary>
        /// Sends one request without touching markers; OnSearchButtonClick clears them before
        /// calling.
        /// </summary>
        public void RequestSearchMachine(MachineType machineType, double latitude, double longitude)
        {
            m_controller.FindMachines(machineType, latitude, longitude);
        }

        /// <summary>
        /// Title and snippet appear in the marker's info window, which OnMarkerClick opens.
        /// </summary>
        public void AddMachineMarker(double latitude, double longitude, MachineType type, string title, string snippet)
        {
            MarkerOptions markerOpt = new MarkerOptions();
            markerOpt.SetPosition(new LatLng(latitude, longitude));
            markerOpt.SetTitle(title);
            markerOpt.SetSnippet(snippet);

            if (m_markers == null)
            {
                m_markers = new List<Marker>();
            }

            // If AddMarker throws, the failure is only logged and the marker is not tracked, so
            // later alignment ignores it.
            try
            {
                Marker machineMarker = m_map.AddMarker(markerOpt);
                m_markers.Add(machineMarker);
            }
            catch (Exception ex)
            {
                CommonTools.DebugTrace.Instance.Write(
                    c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR,
                    "In AddMachineMarker, exception: " + ex.Message + "\r\n");
            }
        }

        /// <summary>
        /// Takes markers off the map but keeps the list object, so AddMachineMarker reuses it.
        /// </summary>
        public void RemoveAllMachinesMarkers()
        {
            if (m_markers != null)
            {
                foreach (Marker marker in m_markers)
                {
                    marker.Remove();
                }
                m_markers.Clear();
            }
        }

        /// <summary>
        /// Builds the bounding box of all tracked markers and animates the camera to it. The start
        /// values are the opposite extremes, so the first marker sets all four limits.
        /// </summary>
        public void AlignMapOnFoundMachines()
        {
            if (m_markers != null)
            {
                double minLatitude = 90;
                double maxLatitude = -90;
                double minLongitude = 180;
                double maxLongitude = -180;

                foreach (Marker marker in m_markers)
                {
                    if (marker.Position.Latitude > maxLatitude)
                    {
                        maxLatitude = marker.Position.Latitude;
                    }

                    if (marker.Position.Latitude < minLatitude)
                    {
                        minLatitude = marker.Position.Latitude;
                    }

                    if (marker.Position.Longitude > maxLongitude)
                    {
                        maxLongitude = marker.Position.Longitude;
                    }

                    if (marker.Position.Longitude < minLongitude)
                    {
                        minLongitude = marker.Position.Longitude;
                    }
                }

                if (m_map != null)
                {
                    try
                    {
                        // Example with markers at (48.850, 2.350) and (48.852, 2.350). The
                        // latitude span is 0.002 < 0.005, so the margin is 0.003, giving 48.8485
                        // to 48.8535. The longitude span is 0, so it widens to 2.3475 to 2.3525.
                        CameraUpdate cameraPos = CameraUpdateFactory.NewLatLng(
                            new LatLng((maxLatitude + minLatitude) / 2, (maxLongitude + minLongitude) / 2));

                        // Keep a minimal visible area around the found machines
                        if (maxLatitude - minLatitude < c_minMapViewLatitudeWhenMachineAlign)
                        {
                            double latitudeMargin = c_minMapViewLatitudeWhenMachineAlign - (maxLatitude - minLatitude);
                            minLatitude -= latitudeMargin / 2;
                            maxLatitude += latitudeMargin / 2;
                        }

                        if (maxLongitude - minLongitude < c_minMapViewLongitudeWhenMachineAlign)
                        {
                            double longitudeMargin = c_minMapViewLongitudeWhenMachineAlign - (maxLongitude - minLongitude);
                            minLongitude -= longitudeMargin / 2;
                            maxLongitude += longitudeMargin / 2;
                        }

                        LatLngBounds bounds = new LatLngBounds(
                            new LatLng(minLatitude, minLongitude),
                            new LatLng(maxLatitude, maxLongitude));

                        // A padding of 0 px puts the box edges at the map edges.
                        CameraUpdate cu = CameraUpdateFactory.NewLatLngBounds(bounds, 0);

                        // The centre animation is issued first; the bounds animation that follows
                        // takes over the camera.
                        m_map.AnimateCamera(cameraPos);
                        m_map.AnimateCamera(cu);
                    }
                    catch (Exception ex)
                    {
                        CommonTools.DebugTrace.Instance.Write(
                            c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR,
                            "In AlignMapOnFoundMachines, exception: " + ex.Message + "\r\n");
                    }
                }
            }
        }

        /// <summary>
        /// Returning true consumes the click so the map's default handling is skipped, and the info
        /// window is opened explicitly instead.
        /// </summary>
        public bool OnMarkerClick(Marker marker)
        {
            marker.ShowInfoWindow();
            return true;
        }

        //==========================================

        public void OnLocationChanged(Location location)
        {
            CommonTools.DebugTrace.Instance.Write(
                c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.WARNING,
                "In OnLocationChanged, location = " + location + "\r\n");

            // A null location comes from the current-location button. In that case the provider's
            // last known location is used, and the method returns if there is none.
            if (location == null)
            {
                location = m_locMgr.GetLastKnownLocation(m_locationProvider);
                if (location == null)
                {
                    CommonTools.DebugTrace.Instance.Write(
                        c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.WARNING,
                        "In OnLocationChanged, location is null and no last known location\r\n");
                    return;
                }

                // Time is in milliseconds since the epoch; it is formatted here only for the
                // trace.
                Java.Util.Date date = new Java.Util.Date(location.Time);
                string dateStr = date.ToLocaleString();

                CommonTools.DebugTrace.Instance.Write(
                    c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.WARNING,
                    "In OnLocationChanged, location is null, using last known location from " + dateStr + "\r\n");
            }

            m_userLocation = location;

            CommonTools.DebugTrace.Instance.Write(
                        c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO,
                        "In OnLocationChanged, using location = " + m_userLocation +
                            ", m_moveMapOnNextLocatisationEvent = " + m_moveMapOnNextLocatisationEvent +
                            " and  m_map = " + m_map + "\r\n");

            // Every location event retries obtaining the map until the fragment provides one.
            if (m_map == null)
            {
                ConfigureGoogleMap();
            }

            // The flag is cleared before the camera calls, so a failure inside this block does not
            // cause another attempt on the next fix.
            if (m_moveMapOnNextLocatisationEvent && (m_map != null))
            {
                try
                {
                    m_moveMapOnNextLocatisationEvent = false;

                    // Example fix (48.85, 2.35): the view bounds become SW (48.825, 2.325) and NE
                    // (48.875, 2.375).
                    CameraUpdate cameraPos = CameraUpdateFactory.NewLatLng(new LatLng(location.Latitude, location.Longitude));
                    LatLngBounds bounds = new LatLngBounds(
                        new LatLng(location.Latitude - c_initialMapViewLatitudeArc / 2, location.Longitude - c_initialMapViewLongitudeArc / 2),
                        new LatLng(location.Latitude + c_initialMapViewLatitudeArc / 2, location.Longitude + c_initialMapViewLongitudeArc / 2));

                    // The container size is measured only once; if the frame is missing, the size
                    // stays 0 and is measured again on the next move.
                    if (m_mapWidth == 0)
                    {
                        FrameLayout frame = (FrameLayout)FindViewById(Resource.Id.FindMachine_GoogleMap);
                        Rect rectangle = new Rect();
                        if (frame != null)
                        {
                            frame.GetDrawingRect(rectangle);
                            // Right and Bottom of the drawing rectangle are used as the map's
                            // width and height in pixels.
                            m_mapWidth = rectangle.Right;
                            m_mapHeight = rectangle.Bottom;
                        }
                    }

                    // This overload takes an explicit size, so it can be built before the map has
                    // its own layout dimensions.
                    CameraUpdate cu = CameraUpdateFactory.NewLatLngBounds(bounds, m_mapWidth, m_mapHeight, 0);

                    m_map.MoveCamera(cameraPos);
                    m_map.MoveCamera(cu);

                    // The first automatic search runs only after the map has been positioned,
                    // using m_userLocation set just above.
                    if (m_searchOnNextLocatisationEvent)
                    {
                        CommonTools.DebugTrace.Instance.Write(
                            c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO,
                            "Calling RequestSearchMachine()\r\n");
                        RequestSearchMachine();
                        m_searchOnNextLocatisationEvent = false;
                    }
                }
                catch (Exception ex)
                {
                    CommonTools.DebugTrace.Instance.Write(
                        c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR,
                        "In OnLocationChanged, exception: " + ex.Message + "\r\n");
                }
            }
        }

        /// <summary>
        /// Needed by ILocationListener; a disabled provider does not change m_locationProvider.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            // Do nothing

            // This callback means that the user has disabled the GPS
        }

        /// <summary>
        /// Needed by ILocationListener; enabling a provider does not trigger a new provider choice.
        /// </summary>
        public void OnProviderEnabled(string provider)
        {
            // Do nothing

            // This callback means the user has enabled the GPS
        }

        /// <summary>
        /// Needed by ILocationListener; provider availability changes do not affect the map or
        /// searches.
        /// </summary>
        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            // Do nothing

            // Status has change to either Available, TemporarilyUnavailable, or OutOfService
            // If the status changes to AVAILABLE, then you can also check the value of extras
            // for keys "satellites" and "usedInFix."
            // These keys will tell you how many satellites are visible and how many satellite
            // were used in the last fix.
        }
    }
}
