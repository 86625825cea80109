/*
 * Turns Android Wi-Fi broadcasts into controller events. On scan results, it matches each detected
 * network to a saved configuration by quoted SSID and key-management type. If a match is missing,
 * it adds a configuration and rescans. Otherwise it publishes a list built in a dictionary keyed
 * by SSID, with the currently connected entry selected. On supplicant states, it remembers the
 * network reached at Completed or removes the pending network at Inactive. A network state of
 * Connected then raises the connected event with that remembered access point. Each branch acts
 * only when the controller's ActionRequested fits, and the scan branch restores the previous
 * action afterwards.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Net;
using Android.Support.V4.App;

namespace PhotoTransfer
{
    [BroadcastReceiver]
    public class WifiReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Sequence number passed to every trace write and incremented on each call.
        /// </summary>
        private int m_dbgCount = 0;
        private string c_moduleName = "WifiReceiver";
        private ControllerWifi m_wifiController;
        /// <summary>
        /// Rebuilt on each handled scan and keyed by the unquoted SSID, so two detections with the
        /// same SSID collapse into one entry and the later one wins.
        /// </summary>
        private Dictionary<string, WifiAccessPoint> m_availableAccessPointsDictionary;
        /// <summary>
        /// Carries state between two broadcasts: it is filled when the supplicant reports Completed
        /// and read when the network reports Connected. It is never cleared in this class.
        /// </summary>
        private WifiAccessPoint m_newWifiAccessPoint;

        public bool m_allowWifiReset;

        /// <summary>
        /// The receiver reads and writes the given controller's WifiManager, ActionRequested,
        /// PreviousActionRequested and CurrentConnectionRequestNetworkId.
        /// </summary>
        public WifiReceiver(ControllerWifi wifiController)
        {
            m_wifiController = wifiController;
        }

        public void Dispose()
        {
            if (m_availableAccessPointsDictionary != null)
            {
                m_availableAccessPointsDictionary.Clear();
                m_availableAccessPointsDictionary = null;
            }
            m_wifiController = null;
            base.Dispose();
        }

        // Notify the controller of a new wifi access point list
        public delegate void ReceiverAccessPointListAvailable(List<WifiAccessPoint> availableAccessPointsList);
        public delegate void ReceiverConnectedToAccessPoint(WifiAccessPoint newAccessPoint);


        public event ReceiverAccessPointListAvailable OnReceiverAccessPointListAvailable;
        public event ReceiverConnectedToAccessPoint OnReceiverConnectedToAccessPoint;

        // Check that the detected wifi access point is an open one
        private bool IsDetectedAccessPointOpened(Android.Net.Wifi.ScanResult accessPoint)
        {
                // Capabilities is the scan result's security text, such as "[WPA2-PSK-CCMP][ESS]".
                // Containing WEP, PSK or EAP counts as secured; anything else counts as open.
                if (accessPoint.Capabilities.Contains("WEP"))
                {
                    return (false);
                }
                if (accessPoint.Capabilities.Contains("PSK"))
                {
                    return (false);
                }
                if (accessPoint.Capabilities.Contains("EAP"))
                {
                    return (false);  // Enterprise
                }
                return (true);
        }

        // Obtain the Key Management Type of a detected access point
        private Android.Net.Wifi.KeyManagementType GetDetectedAccessPointKeyManagement(Android.Net.Wifi.ScanResult detectedAccessPoint)
        {
            // Checks the same three markers in the same order as IsDetectedAccessPointOpened. A
            // WEP network maps to Ieee8021x, which is also what a configuration listing IEEE8021X
            // yields, so the two compare equal in the matching loop. For example,
            // "[WPA2-PSK-CCMP]" contains PSK and yields WpaPsk.
            if (detectedAccessPoint.Capabilities.Contains("WEP")) {
              return (Android.Net.Wifi.KeyManagementType.Ieee8021x);
            }
            if (detectedAccessPoint.Capabilities.Contains("PSK")) {
                return (Android.Net.Wifi.KeyManagementType.WpaPsk);
            }
            if (detectedAccessPoint.Capabilities.Contains("EAP")) {
                return (Android.Net.Wifi.KeyManagementType.WpaEap);  // Enterprise
            }
            return (Android.Net.Wifi.KeyManagementType.None);
        }

        // Obtain the Key Management Type of a configured access point
        private Android.Net.Wifi.KeyManagementType GetConfiguredAccessPointKeyManagement(Android.Net.Wifi.WifiConfiguration configuredAccessPoint)
        {
            // Reads the key management by searching the configuration's ToString text. A
            // configuration matching none of the three strings yields None, which equals the type
            // of an open detected network.
            if (configuredAccessPoint.ToString().Contains("KeyMgmt: WPA_PSK"))   // These are from results of WifiConfiguratin.ToString()
            {
                return (Android.Net.Wifi.KeyManagementType.WpaPsk);
            }
            if (configuredAccessPoint.ToString().Contains("KeyMgmt: WPA_EAP"))   // These are from results of WifiConfiguratin.ToString()
            {
                return (Android.Net.Wifi.KeyManagementType.WpaEap);
            }
            if (configuredAccessPoint.ToString().Contains("KeyMgmt: IEEE8021X"))   // As a detected WEP access point is configured here
            {
                return (Android.Net.Wifi.KeyManagementType.Ieee8021x);
            }
            return (Android.Net.Wifi.KeyManagementType.None);
        }

        // This is called when a Wifi change of state is notified
        public override void OnReceive(Context c, Intent intent)
        {
            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "In OnReceive, intent.Action = " + intent.Action.ToString() + " intent.Data = [" +  intent.Data + "] intent.DataString = [" + intent.DataString + "] actionRequested = " + m_wifiController.ActionRequested + "\r\n");

            // Scan results are used only while the controller has a scan request pending; any
            // other scan result is ignored and changes nothing.
            if (intent.Action.Equals(Android.Net.Wifi.WifiManager.ScanResultsAvailableAction))
            {
                if ((m_wifiController.ActionRequested == ControllerWifi.EActionResquested.ScanAll) ||
                    (m_wifiController.ActionRequested == ControllerWifi.EActionResquested.ScanOpened))
                {
                    IList<Android.Net.Wifi.ScanResult> availableAccessPointsList = m_wifiController.m_WifiManager.ScanResults;
                    IList<Android.Net.Wifi.WifiConfiguration> allConfiguredAccessPointsList = m_wifiController.m_WifiManager.ConfiguredNetworks;
                    Android.Net.Wifi.WifiInfo wifiInfo = m_wifiController.m_WifiManager.ConnectionInfo;

                    if (m_availableAccessPointsDictionary != null) {
                        m_availableAccessPointsDictionary.Clear();
                    }
                    // The old dictionary is cleared before being replaced. Lists already published
                    // are unaffected because each one was a separate copy of the values.
                    m_availableAccessPointsDictionary = new Dictionary<string, WifiAccessPoint>();

                    for (int detectedAccessPointCounter = 0; detectedAccessPointCounter < availableAccessPointsList.Count; detectedAccessPointCounter++)
                    {
                        // Saved configurations hold SSIDs in double quotes, so the scanned SSID is
                        // wrapped the same way: MyNet becomes "MyNet" with quotes.
                        string detectedAccessPointSSid = String.Format("\"{0}\"", availableAccessPointsList[detectedAccessPointCounter].Ssid);
                        int configuredAccessPointCounter = 0;
                        int foundConfiguredAccessPointCounter = -1;

                        Android.Net.Wifi.KeyManagementType detectedAccessPointKeyManagement = GetDetectedAccessPointKeyManagement(availableAccessPointsList[detectedAccessPointCounter]);

                        // Linear search that stops at the first configuration whose quoted SSID
                        // and key-management type both match. A saved open network with the same
                        // SSID as a detected PSK network does not match, so a second configuration
                        // would be added for it.
                        while ((foundConfiguredAccessPointCounter == -1) && (configuredAccessPointCounter < allConfiguredAccessPointsList.Count))
                        {
                            if (allConfiguredAccessPointsList[configuredAccessPointCounter].Ssid == detectedAccessPointSSid)
                            {
                                Android.Net.Wifi.KeyManagementType configuredAccessPointKeyManagement = GetConfiguredAccessPointKeyManagement(allConfiguredAccessPointsList[configuredAccessPointCounter]);
                                if (detectedAccessPointKeyManagement == configuredAccessPointKeyManagement) 
                                {
                                    foundConfiguredAccessPointCounter = configuredAccessPointCounter;
                                }
                            }
                            configuredAccessPointCounter++;
                        }
                        // ScanAll keeps every network, while ScanOpened keeps only networks whose
                        // detected type is None. Networks filtered out here are neither configured
                        // nor listed.
                        if ((m_wifiController.ActionRequested == ControllerWifi.EActionResquested.ScanAll) ||
                            ((m_wifiController.ActionRequested == ControllerWifi.EActionResquested.ScanOpened) && (detectedAccessPointKeyManagement == Android.Net.Wifi.KeyManagementType.None)))
                        {
                            // At the first kept network with no matching configuration, a
                            // configuration is added and saved, and a new scan starts in the same
                            // mode. The method then returns without publishing this round's list
                            // and without restoring ActionRequested. Each scan round therefore
                            // adds at most one configuration, and the next round finds it.
                            if (foundConfiguredAccessPointCounter == -1) {
                                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Detected Ssid " + detectedAccessPointSSid + " could not be found in configured access point\r\n");

                                // Create a configured network entry for this new Wifi access point
                                Android.Net.Wifi.WifiConfiguration configAP = new Android.Net.Wifi.WifiConfiguration();
                                configAP.Ssid = detectedAccessPointSSid;
                                configAP.HiddenSSID = false;
                                // The enum value is used as the bit index in AllowedKeyManagement.
                                // The network id returned by AddNetwork goes into the counter but
                                // is not read again before the return.
                                configAP.AllowedKeyManagement.Set((int)detectedAccessPointKeyManagement);
                                foundConfiguredAccessPointCounter = m_wifiController.m_WifiManager.AddNetwork(configAP);
                                m_wifiController.m_WifiManager.SaveConfiguration();
                                if (m_wifiController.ActionRequested == ControllerWifi.EActionResquested.ScanAll) {
                                    m_wifiController.ScanAvailableAccessPoints(false);
                                    return;
                                }
                                if (m_wifiController.ActionRequested == ControllerWifi.EActionResquested.ScanOpened) {
                                    m_wifiController.ScanAvailableAccessPoints(true);
                                }
                                return;
                            }

                            if (foundConfiguredAccessPointCounter != -1) {
                                // A repeated SSID is only logged; the assignment below overwrites
                                // the earlier entry.
                                if (m_availableAccessPointsDictionary.ContainsKey(availableAccessPointsList[detectedAccessPointCounter].Ssid)) {
                                    CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In OnReceive, ssid " + availableAccessPointsList[detectedAccessPointCounter].Ssid + " already added to dictionary.\r\n");
                                }
                                // ConnectionInfo reports the SSID in quoted form, so it is
                                // compared with the quoted SSID. Only the currently connected
                                // network gets Selected true, while Name keeps the unquoted SSID.
                                if (wifiInfo == null || wifiInfo.SSID != detectedAccessPointSSid) {
                                    m_availableAccessPointsDictionary[availableAccessPointsList[detectedAccessPointCounter].Ssid] =
                                        new WifiAccessPoint(availableAccessPointsList[detectedAccessPointCounter].Ssid,
                                                            allConfiguredAccessPointsList[foundConfiguredAccessPointCounter].NetworkId,
                                                            false);
                                } else {
                                    m_availableAccessPointsDictionary[availableAccessPointsList[detectedAccessPointCounter].Ssid] =
                                        new WifiAccessPoint(availableAccessPointsList[detectedAccessPointCounter].Ssid,
                                                            allConfiguredAccessPointsList[foundConfiguredAccessPointCounter].NetworkId,
                                                            true);
                                }
                            }
                        }
                    }
                    if (OnReceiverAccessPointListAvailable != null) {
                        CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Calling OnReceiverAccessPointListAvailable \r\n");
                        // Subscribers receive a new list copied from the dictionary values, in
                        // whatever order the dictionary enumerates them.
                        OnReceiverAccessPointListAvailable(new List<WifiAccessPoint>(m_availableAccessPointsDictionary.Values));
                    }
                    // Restores the action that was pending before the scan and resets the saved
                    // one to None. If the saved action was Connection, the supplicant and network
                    // branches below act again on later broadcasts.
                    m_wifiController.ActionRequested = m_wifiController.PreviousActionRequested;
                    m_wifiController.PreviousActionRequested = ControllerWifi.EActionResquested.None;
                }
                return;
            }
            if (intent.Action.Equals(Android.Net.Wifi.WifiManager.SupplicantStateChangedAction))
            {
                Android.Net.Wifi.SupplicantState state = (Android.Net.Wifi.SupplicantState)intent.GetParcelableExtra(Android.Net.Wifi.WifiManager.ExtraNewState);

                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "state = " + state + "\r\n");
        
                // Supplicant states are ignored unless a connection is being requested.
                if (m_wifiController.ActionRequested == ControllerWifi.EActionResquested.Connection)
                {
                    if (state == Android.Net.Wifi.SupplicantState.Completed)
                    {
                        Android.Net.Wifi.WifiInfo wifiInfo = m_wifiController.m_WifiManager.ConnectionInfo;
                        if (wifiInfo != null)
                        {
                            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Connected to " + wifiInfo.SSID + "\r\n");
                            // Trimming the quotes gives the same unquoted form used for scan
                            // entries' Name. For example, "MyNet" with quotes becomes MyNet, so
                            // the adapter can match it by Name.
                            m_newWifiAccessPoint = new WifiAccessPoint(wifiInfo.SSID.Trim('"'), wifiInfo.NetworkId, true);
                        }
                    }
                    else if (state == Android.Net.Wifi.SupplicantState.Inactive)
                    {
                        // When the supplicant goes Inactive during a connection request, the
                        // requested network is removed from the saved configurations. The id is
                        // then reset to -1 so the removal happens only once.
                        if (m_wifiController.CurrentConnectionRequestNetworkId != -1) {
                            m_wifiController.m_WifiManager.RemoveNetwork(m_wifiController.CurrentConnectionRequestNetworkId);
                            m_wifiController.m_WifiManager.SaveConfiguration();
                            m_wifiController.CurrentConnectionRequestNetworkId = -1;
                        }
                    }
                    else if (state == Android.Net.Wifi.SupplicantState.Invalid)
                    {
                        CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "Received state INVALID in WifiReceiver\r\n");
                    }
                }
                return;
            }
            if (intent.Action.Equals(Android.Net.Wifi.WifiManager.NetworkStateChangedAction))
            {
                Android.Net.NetworkInfo networkInfo = (Android.Net.NetworkInfo)intent.GetParcelableExtra(Android.Net.Wifi.WifiManager.ExtraNetworkInfo);
                // Serializes this block with any other code that locks the same controller object.
                lock (m_wifiController)
                {
                    // Check if connected to wifi access point
                    if (OnReceiverConnectedToAccessPoint != null)
                    {
                        if ((m_wifiController.ActionRequested == ControllerWifi.EActionResquested.Connection) &&
                            (networkInfo.GetState() == NetworkInfo.State.Connected))
                        {
                            // ActionRequested is cleared before the event is raised, so later
                            // Connected broadcasts do not raise it again.
                            m_wifiController.ActionRequested = ControllerWifi.EActionResquested.None;
                            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Set ActionRequested to None\r\n");
                            if ((m_newWifiAccessPoint != null) && (networkInfo != null))
                            {
                                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Calling OnReceiverConnectedToAccessPoint with network name = " + m_newWifiAccessPoint.Name + " network id = " + m_newWifiAccessPoint.NetworkId + "\r\n");
                                OnReceiverConnectedToAccessPoint(m_newWifiAccessPoint);
                            }
                            else
                            {
                                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.WARNING, "Calling OnReceiverConnectedToAccessPoint with m_newWifiAccessPoint OR networkInfo NULL\r\n");
                                // Reached when no Completed state with ConnectionInfo has been
                                // recorded; the event is still raised, carrying null.
                                OnReceiverConnectedToAccessPoint(null);
                            }
                        }
                    }
                }
                return;
            }
            if (intent.Action.Equals(Android.Net.Wifi.WifiManager.NetworkIdsChangedAction))
            {
                // Network id changes are only logged.
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Received NetworkIdsChangedAction\r\n");
                return;
            }
        }
    }
}
