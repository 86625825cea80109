/*
 * Lets the app scan for Wi-Fi access points and connect to a configured network. The single
 * instance holds the WifiManager and a WifiReceiver registered for four Wi-Fi broadcasts. The
 * receiver's list and connection events are relayed through the public events. ActionRequested,
 * PreviousActionRequested and CurrentConnectionRequestNetworkId record the request in progress:
 * ScanAvailableAccessPoints and ConnectTo set them, and a connection event or a refused
 * EnableNetwork clears the pending network id. Dispose unregisters the receiver and drops the
 * instance, so the next Instance access builds a fresh controller.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Net.Wifi;

using CommonTools;

namespace PhotoTransfer
{
    /// <summary>
    /// Wi-Fi control: scans the access points in range and connects to one, through the WifiReceiver
    /// that it registers for the Wi-Fi broadcasts; relays the receiver's list and connection events.
    /// </summary>
    public class ControllerWifi
    {
        private const string c_moduleName = "ControllerWifi";
        private int m_dbgCount = 0;

        /// <summary>
        /// Created on first Instance access and set back to null by Dispose; handlers added to the
        /// old instance's events are not carried over to a new one.
        /// </summary>
        private static ControllerWifi m_instance = null;

        /// <summary>
        /// ScanAll and ScanOpened are set by ScanAvailableAccessPoints and Connection by ConnectTo;
        /// None is the start value and the value after EnableNetwork refuses a network.
        /// </summary>
        public enum EActionResquested
        {
            None,
            ScanAll,
            ScanOpened,
            Connection
        }

        /// <summary>
        /// Retry means the same network id is already being connected; Nok means EnableNetwork
        /// returned false.
        /// </summary>
        public enum EConnectToReturnFlag
        {
            Ok,
            Nok,
            Retry
        }

        public delegate void AccessPointListAvailable(List<WifiAccessPoint> availableAccessPointsList);
        public delegate void ConnectedToAccessPoint(WifiAccessPoint previousAccessPoint, WifiAccessPoint newAccessPoint);

        public event AccessPointListAvailable OnAccessPointListAvailable;
        public event ConnectedToAccessPoint OnConnectedToAccessPoint;

        public WifiManager m_WifiManager;

        public EActionResquested ActionRequested { get; set; }
        public EActionResquested PreviousActionRequested { get; set; }
        /// <summary>
        /// -1 means no connection is pending; it is reset on a refused EnableNetwork and on every
        /// connected event.
        /// </summary>
        public int CurrentConnectionRequestNetworkId { get; set; }

        private WifiReceiver m_wifiReceiver;
        private WifiAccessPoint m_currentAccessPoint = null;

        public static ControllerWifi Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new ControllerWifi();
                }
                return m_instance;
            }
        }

        private ControllerWifi()
        {
            m_WifiManager = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
            ActionRequested = EActionResquested.None;
            PreviousActionRequested = EActionResquested.None;
            CurrentConnectionRequestNetworkId = -1;

            WifiInfo wifiInfo = m_WifiManager.ConnectionInfo;
            if (wifiInfo != null)
            {
                // The reported SSID may be wrapped in double quotes, so "\"Home\"" becomes Home
                // here; the quotes are stripped only at the ends.
                m_currentAccessPoint = new WifiAccessPoint(wifiInfo.SSID.Trim('"'), wifiInfo.NetworkId, true);
            }

            // Handlers are hooked before RegisterReceiver below, so the first broadcast already
            // reaches them.
            m_wifiReceiver = new WifiReceiver(this);
            m_wifiReceiver.OnReceiverAccessPointListAvailable += OnReceiverAccessPointListAvailable;
            m_wifiReceiver.OnReceiverConnectedToAccessPoint += OnReceiverConnectedToAccessPoint;

            // Scan results, supplicant state, network state and network id changes are the
            // broadcasts the receiver is given.
            IntentFilter filter = new IntentFilter();
            filter.AddAction(WifiManager.ScanResultsAvailableAction);
            filter.AddAction(WifiManager.SupplicantStateChangedAction);
            filter.AddAction(WifiManager.NetworkStateChangedAction);
            filter.AddAction(WifiManager.NetworkIdsChangedAction);
            Application.Context.RegisterReceiver(m_wifiReceiver, filter);
        }

        public static void Dispose()
        {
            if (m_instance != null)
            {
                // Without unregistering, the application context would keep delivering broadcasts
                // to the old receiver after the instance is dropped.
                Application.Context.UnregisterReceiver(m_instance.m_wifiReceiver);
                m_instance.m_wifiReceiver.Dispose();
                m_instance = null;
            }
        }

        public bool IsWifiEnabled()
        {
            return m_WifiManager.IsWifiEnabled;
        }

        public bool Enable(bool enable)
        {
            return m_WifiManager.SetWifiEnabled(enable);
        }

        /// <summary>
        /// Asks for a scan; the list comes with OnAccessPointListAvailable (only the opened ones when scanOnlyOpened).
        /// </summary>
        public bool ScanAvailableAccessPoints(bool scanOnlyOpened)
        {
            // keep what was being done (a connection) to come back to it once the list has come
            if (ActionRequested != EActionResquested.ScanAll && ActionRequested != EActionResquested.ScanOpened)
            {
                // Example: during a Connection, a scan saves Connection here, and a second scan
                // before the list arrives does not overwrite it with ScanAll.
                PreviousActionRequested = ActionRequested;
            }
            ActionRequested = scanOnlyOpened ? EActionResquested.ScanOpened : EActionResquested.ScanAll;
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Scan requested, ActionRequested = " + ActionRequested + "\r\n");
            // ActionRequested stays set even when StartScan returns false.
            return m_WifiManager.StartScan();
        }

        /// <summary>
        /// Asks for a connection to a configured network; OnConnectedToAccessPoint tells when it is done.
        /// </summary>
        public EConnectToReturnFlag ConnectTo(string name, int networkId, bool disableOthers)
        {
            // Example: ConnectTo("Cam", 5) twice gives Ok, then Retry, with no second
            // EnableNetwork call; a different id replaces the pending request.
            if (ActionRequested == EActionResquested.Connection && CurrentConnectionRequestNetworkId == networkId)
            {
                // the same connection is already requested
                return EConnectToReturnFlag.Retry;
            }

            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Connection requested to " + name + " (network id " + networkId + ")\r\n");
            ActionRequested = EActionResquested.Connection;
            // A new connection drops any action saved by an earlier scan.
            PreviousActionRequested = EActionResquested.None;
            CurrentConnectionRequestNetworkId = networkId;
            if (!m_WifiManager.EnableNetwork(networkId, disableOthers))
            {
                // Reverting here keeps a later ConnectTo with the same id from being taken as a
                // repeat and answered with Retry.
                ActionRequested = EActionResquested.None;
                CurrentConnectionRequestNetworkId = -1;
                return EConnectToReturnFlag.Nok;
            }
            return EConnectToReturnFlag.Ok;
        }

        private void OnReceiverAccessPointListAvailable(List<WifiAccessPoint> availableAccessPointsList)
        {
            if (OnAccessPointListAvailable != null)
            {
                OnAccessPointListAvailable(availableAccessPointsList);
            }
        }

        private void OnReceiverConnectedToAccessPoint(WifiAccessPoint newAccessPoint)
        {
            // A null new access point leaves the current one unchanged but is still passed on to
            // subscribers.
            WifiAccessPoint previousAccessPoint = m_currentAccessPoint;
            if (newAccessPoint != null)
            {
                m_currentAccessPoint = newAccessPoint;
            }
            // Only the id is cleared, and ActionRequested keeps its value, so a later ConnectTo to
            // the same network is sent again.
            CurrentConnectionRequestNetworkId = -1;
            if (OnConnectedToAccessPoint != null)
            {
                OnConnectedToAccessPoint(previousAccessPoint, newAccessPoint);
            }
        }
    }
}
