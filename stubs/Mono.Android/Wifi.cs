// Stand-in for the Android platform: Android.Net.Wifi and Android.Net.NetworkInfo (the Wi-Fi of the stand-in phone).
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;

namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object, IParcelable
    {
        private readonly State m_state;

        internal NetworkInfo(State state) { m_state = state; }

        /// <summary>
        /// Only Connected is defined here; Android's NetworkInfo.State has more values, such as
        /// Connecting and Disconnected.
        /// </summary>
        public class State : Java.Lang.Object
        {
            public static readonly State Connected = new State("CONNECTED");

            private readonly string m_name;

            private State(string name) { m_name = name; }

            public override string ToString() { return m_name; }
        }

        public State GetState() { return m_state; }
    }
}

namespace Android.Net.Wifi
{
    public enum KeyManagementType
    {
        None = 0,
        WpaPsk = 1,
        WpaEap = 2,
        Ieee8021x = 3
    }

    /// <summary>
    /// Only four states are defined in this stub, out of the many in Android's SupplicantState.
    /// </summary>
    public class SupplicantState : Java.Lang.Object, IParcelable
    {
        public static readonly SupplicantState Inactive = new SupplicantState("INACTIVE");
        public static readonly SupplicantState Associating = new SupplicantState("ASSOCIATING");
        public static readonly SupplicantState Completed = new SupplicantState("COMPLETED");
        public static readonly SupplicantState Invalid = new SupplicantState("INVALID");

        private readonly string m_name;

        private SupplicantState(string name) { m_name = name; }

        public override string ToString() { return m_name; }
    }

    public class ScanResult : Java.Lang.Object
    {
        public string Ssid { get; internal set; }

        public string Capabilities { get; internal set; }
    }

    public class WifiInfo : Java.Lang.Object
    {
        public string SSID { get; internal set; }

        public int NetworkId { get; internal set; }
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        private static readonly string[] s_keyManagementNames = { "NONE", "WPA_PSK", "WPA_EAP", "IEEE8021X" };

        public WifiConfiguration()
        {
            NetworkId = -1;
            AllowedKeyManagement = new Java.Util.BitSet();
        }

        public string Ssid { get; set; }

        public bool HiddenSSID { get; set; }

        public int NetworkId { get; internal set; }

        public Java.Util.BitSet AllowedKeyManagement { get; private set; }

        /// <summary>As Android prints a configuration: "ID: 0 SSID: "x" … KeyMgmt: WPA_PSK …".</summary>
        public override string ToString()
        {
            var keyManagement = new List<string>();
            for (int i = 0; i < s_keyManagementNames.Length; i++)
                if (AllowedKeyManagement.Get(i)) keyManagement.Add(s_keyManagementNames[i]);
            return "ID: " + NetworkId + " SSID: " + Ssid + " HIDDEN: " + HiddenSSID + "\n KeyMgmt: " + string.Join(" ", keyManagement) + " Protocols:";
        }
    }

    /// <summary>
    /// The stand-in phone's Wi-Fi, from the "wifi" part of its description file: "enabled", "canEnable",
    /// "inRange" (ssid, capabilities), "configured" (ssid in quotes, keyManagement, with the password known),
    /// "connected" (ssid). A scan or a connection request is answered with the broadcasts Android sends.
    /// </summary>
    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";
        public const string SupplicantStateChangedAction = "android.net.wifi.supplicant.STATE_CHANGE";
        public const string NetworkStateChangedAction = "android.net.wifi.STATE_CHANGE";
        public const string NetworkIdsChangedAction = "android.net.wifi.NETWORK_IDS_CHANGED";
        public const string ExtraNewState = "newState";
        public const string ExtraNetworkInfo = "networkInfo";
        private const int c_answerDelayMs = 300;

        private static WifiManager s_instance;

        private readonly List<ScanResult> m_inRange = new List<ScanResult>();
        private readonly List<WifiConfiguration> m_configured = new List<WifiConfiguration>();
        private readonly List<int> m_withPassword = new List<int>();
        private readonly bool m_canEnable;
        private bool m_enabled;
        private WifiConfiguration m_connected;
        private int m_nextNetworkId;

        internal static WifiManager Instance { get { return s_instance ?? (s_instance = new WifiManager()); } }

        private WifiManager()
        {
            var wifi = Host.DeviceValue("wifi");
            System.Text.Json.JsonElement value;
            Func<string, System.Text.Json.JsonElement> get = name => wifi.ValueKind == System.Text.Json.JsonValueKind.Object && wifi.TryGetProperty(name, out value) ? value : default(System.Text.Json.JsonElement);
            m_enabled = get("enabled").ValueKind != System.Text.Json.JsonValueKind.False;
            m_canEnable = get("canEnable").ValueKind != System.Text.Json.JsonValueKind.False;
            if (get("inRange").ValueKind == System.Text.Json.JsonValueKind.Array)
                foreach (var network in get("inRange").EnumerateArray())
                    m_inRange.Add(new ScanResult { Ssid = network.GetProperty("ssid").GetString(), Capabilities = network.GetProperty("capabilities").GetString() });
            if (get("configured").ValueKind == System.Text.Json.JsonValueKind.Array)
                foreach (var network in get("configured").EnumerateArray())
                {
                    var config = new WifiConfiguration { Ssid = network.GetProperty("ssid").GetString() };
                    config.AllowedKeyManagement.Set(Array.IndexOf(new[] { "NONE", "WPA_PSK", "WPA_EAP", "IEEE8021X" }, network.GetProperty("keyManagement").GetString()));
                    AddNetwork(config);
                    m_withPassword.Add(config.NetworkId);
                }
            if (get("connected").ValueKind == System.Text.Json.JsonValueKind.String)
                m_connected = m_configured.Find(c => c.Ssid == "\"" + get("connected").GetString() + "\"");
        }

        public bool IsWifiEnabled { get { return m_enabled; } }

        /// <summary>
        /// The state changes at once here and no broadcast follows; Android reports the change with
        /// a WIFI_STATE_CHANGED broadcast.
        /// </summary>
        public bool SetWifiEnabled(bool enabled)
        {
            if (!m_canEnable) return false;
            m_enabled = enabled;
            return true;
        }

        public IList<ScanResult> ScanResults { get { lock (this) { return m_enabled ? new List<ScanResult>(m_inRange) : new List<ScanResult>(); } } }

        public IList<WifiConfiguration> ConfiguredNetworks { get { lock (this) { return new List<WifiConfiguration>(m_configured); } } }

        /// <summary>The connection (the SSID in quotes, as Android gives a UTF-8 one), or null.</summary>
        public WifiInfo ConnectionInfo
        {
            // This stub gives null when nothing is connected, while Android gives a WifiInfo whose
            // network id is -1.
            get { lock (this) { return m_connected == null ? null : new WifiInfo { SSID = m_connected.Ssid, NetworkId = m_connected.NetworkId }; } }
        }

        public int AddNetwork(WifiConfiguration config)
        {
            lock (this)
            {
                config.NetworkId = m_nextNetworkId++;
                m_configured.Add(config);
                return config.NetworkId;
            }
        }

        /// <summary>
        /// Removing the connected network keeps m_connected here; on Android, removing the current
        /// network drops the connection.
        /// </summary>
        public bool RemoveNetwork(int netId) { lock (this) { return m_configured.RemoveAll(c => c.NetworkId == netId) > 0; } }

        /// <summary>
        /// Saves nothing here and always reports success.
        /// </summary>
        public bool SaveConfiguration() { return true; }

        public bool StartScan()
        {
            if (!m_enabled) return false;
            Later(() => Content.Context.SendBroadcast(new Content.Intent(ScanResultsAvailableAction)));
            return true;
        }

        /// <summary>
        /// Connects to a configured network: it comes when the network is in range and the configuration's security
        /// is the access point's (open for an open one, which has no WEP, WPA or RSN in its capabilities), secured ones
        /// needing their password known.
        /// </summary>
        public bool EnableNetwork(int netId, bool disableOthers)
        {
            WifiConfiguration config;
            lock (this) { config = m_configured.Find(c => c.NetworkId == netId); }
            if (config == null || !m_enabled) return false;
            bool open = config.AllowedKeyManagement.Get((int)KeyManagementType.None);
            ScanResult accessPoint = m_inRange.Find(r => "\"" + r.Ssid + "\"" == config.Ssid);
            bool openAccessPoint = accessPoint != null && !System.Text.RegularExpressions.Regex.IsMatch(accessPoint.Capabilities, "WEP|WPA|RSN");
            bool connects = accessPoint != null && (open ? openAccessPoint : !openAccessPoint && m_withPassword.Contains(netId));
            Later(() =>
            {
                Broadcast(SupplicantStateChangedAction, ExtraNewState, SupplicantState.Associating);
                if (!connects)
                {
                    Broadcast(SupplicantStateChangedAction, ExtraNewState, SupplicantState.Inactive);
                    return;
                }
                lock (this) { m_connected = config; }
                Broadcast(SupplicantStateChangedAction, ExtraNewState, SupplicantState.Completed);
                Broadcast(NetworkStateChangedAction, ExtraNetworkInfo, new NetworkInfo(NetworkInfo.State.Connected));
            });
            return true;
        }

        private static void Broadcast(string action, string extra, IParcelable value)
        {
            Content.Context.SendBroadcast(new Content.Intent(action).PutExtra(extra, value));
        }

        private static void Later(Action action)
        {
            System.Threading.Tasks.Task.Delay(c_answerDelayMs).ContinueWith(t => action());
        }
    }
}
