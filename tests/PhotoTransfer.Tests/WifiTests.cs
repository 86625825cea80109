using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Net.Wifi;
using Android.Runtime;
using Xunit;

namespace PhotoTransfer.Tests
{
    /// <summary>Choosing the kiosk's Wi-Fi access point and a web access point, as the launcher starts the app.</summary>
    public class WifiTests
    {
        /// <summary>
        /// Steps up to the kiosk Wi-Fi screen: start the transfer, open an album, select its first
        /// row and press send. In these runs the kiosk list is screen 9.
        /// </summary>
        internal const string ToKioskWifi = "wait 600\npress transfer_photos_button_relative\npress LocalAlbumsLayout\nwait 500\nrow GridView 1\nwait 800\n"
            + "row gridview 0 holder\npress sendButtonLayout\nwait 1500\n";
        /// <summary>
        /// Steps up to the web Wi-Fi screen from the machine search, which is screen 4 in these
        /// runs.
        /// </summary>
        private const string c_toWebWifi = "wait 600\npress search_machine_button_relative\npress SearchCabineLayout\nwait 1500\n";

        /// <summary>A copy of the stand-in phone whose description file has this replacement.</summary>
        private static string PhoneWith(string from, string to)
        {
            string folder = LauncherRun.DeviceWith();
            string file = Path.Combine(folder, "device.json");
            string text = File.ReadAllText(file);
            // Failing here shows that the description no longer holds the expected text, rather
            // than letting an unchanged replace pass silently.
            Assert.Contains(from, text);
            File.WriteAllText(file, text.Replace(from, to));
            return folder;
        }

        [Fact]
        public void KioskListShowsOpenNetworksOnlyAndBackCancelsTheSelection()
        {
            // Going back and choosing the album again checks that the earlier selection was
            // cancelled. The two rows are the open networks only.
            var screens = LauncherRun.Screens(LauncherRun.Run(ToKioskWifi + "back\nrow GridView 1\nwait 800\n"));
            Assert.Contains("== ChangeWifiToKioskAccessPointActivity", screens[9]);
            Assert.Contains("AccessPointListView: 2 rows", screens[9]);
            Assert.Contains("textViewAccessPointName: \"Kiosk-PhotoTransfer\"", screens[9]);
            Assert.Contains("textViewAccessPointName: \"Cafe-Open\"", screens[9]);
            Assert.Contains("== DisplayAlbumsActivity", screens[10]);
            Assert.DoesNotContain("overlay: image android_small_ok", screens[12]);
            Assert.DoesNotContain("sendButton", screens[12]);
        }

        [Fact]
        public void KioskConnectionThatNeverComesShowsTheFailurePopup()
        {
            // a WPA3 access point: the app takes it for an open one, its open configuration never connects
            string phone = PhoneWith("\"Kiosk-PhotoTransfer\", \"capabilities\": \"[ESS]\"", "\"Kiosk-PhotoTransfer\", \"capabilities\": \"[RSN-SAE-CCMP][ESS]\"");
            // The popup is absent on screen 11 and appears on screen 12, after the long waits. Its
            // positive button leads back to the albums.
            var screens = LauncherRun.Screens(LauncherRun.Run(ToKioskWifi + "row AccessPointListView 0\nwait 5000\nwait 27500\ndialog positive\n", phone));
            Assert.DoesNotContain("dialog:", screens[11]);
            Assert.Contains("dialog: [Wi-Fi connection failed] Could not connect to this Wi-Fi network.", screens[12]);
            Assert.Contains("== DisplayAlbumsActivity", screens[13]);
        }

        [Fact]
        public void WebListShowsAllNetworksAndBackGoesBackFailed()
        {
            // a WEP access point too, which the app configures when it first sees it
            string phone = PhoneWith("\"inRange\": [", "\"inRange\": [ { \"ssid\": \"Old-Wep\", \"capabilities\": \"[WEP][ESS]\" },");
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toWebWifi + "back\n", phone));
            Assert.Contains("== ChangeWifiToWebAccessPointActivity", screens[4]);
            // Unlike the kiosk list, networks that are not open are listed too, including the
            // added WEP one.
            Assert.Contains("ListWebAccessPoint: 4 rows", screens[4]);
            Assert.Contains("textViewAccessPointName: \"Old-Wep\"", screens[4]);
            // The phone's current network, Home-Network, is the only row marked selected.
            Assert.Matches("textViewAccessPointName: \"Home-Network\"\n *imageViewAccessPointSelected: image android_small_ok", screens[4]);
            Assert.Single(Regex.Matches(screens[4], "imageViewAccessPointSelected"));
            Assert.Contains("== SelectMachineToFindActivity", screens[5]);
        }

        [Fact]
        public void WebConnectionGoesBackSucceeded()
        {
            // Row 1 is Cafe-Open, as the trace checked below shows.
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toWebWifi + "row ListWebAccessPoint 1\nwait 1500\n"));
            // back on the machine finding, which (no web here) comes to this screen again
            Assert.Contains("== ChangeWifiToWebAccessPointActivity", screens[6]);
            // The app's debug trace records the network reached and the Back transition taken with
            // condition default, with no ConnectionFailed extra.
            string trace = File.ReadAllText("/sdcard/MelveRel/debug.txt");
            Assert.Contains("Current network is Cafe-Open (Wifi)", trace);
            Assert.Contains("From WebWifi by Back/default to FindMachine", trace);
            Assert.DoesNotContain("ConnectionFailed is true", trace);
        }

        [Fact]
        public void WifiOffIsSwitchedOnAndRefreshScansAgain()
        {
            string phone = PhoneWith("\"enabled\": true", "\"enabled\": false");
            // With Wi-Fi off, the app switches it on and still lists both open networks. Refresh
            // then shows the searching indicator on screen 10 until the new scan ends.
            var screens = LauncherRun.Screens(LauncherRun.Run(ToKioskWifi + "press refreshButton\nwait 1500\n", phone));
            Assert.Contains("AccessPointListView: 2 rows", screens[9]);
            Assert.Contains("wait: Searching for Wi-Fi networks...", screens[10]);
            Assert.DoesNotContain("wait:", screens[11]);
            Assert.Contains("AccessPointListView: 2 rows", screens[11]);
        }

        [Fact]
        public void WifiThatCannotBeSwitchedOnShowsThePopup()
        {
            string phone = PhoneWith("\"enabled\": true", "\"enabled\": false, \"canEnable\": false");
            var screens = LauncherRun.Screens(LauncherRun.Run(ToKioskWifi + "dialog positive\n", phone));
            Assert.Contains("dialog: [Wi-Fi connection failed] Wi-Fi could not be turned on.", screens[9]);
            Assert.Contains("== DisplayAlbumsActivity", screens[10]);
            // The same phone on the web path shows a different popup and returns to the machine
            // search.
            screens = LauncherRun.Screens(LauncherRun.Run(c_toWebWifi + "dialog positive\n", phone));
            Assert.Contains("dialog: [Connection] Wi-Fi is turned off and could not be turned on.", screens[4]);
            Assert.Contains("== SelectMachineToFindActivity", screens[5]);
        }

        [Fact]
        public void PoorNetworkWatchdogAsksToSwitchItOffInTheWifiSettings()
        {
            string phone = PhoneWith("\"wifi_watchdog_poor_network_test_enabled\": 0", "\"wifi_watchdog_poor_network_test_enabled\": 1");
            // The positive button opens the system Wi-Fi settings, and back from there returns to
            // the kiosk list.
            var screens = LauncherRun.Screens(LauncherRun.Run(ToKioskWifi + "dialog positive\nback\n", phone));
            Assert.Contains("Please turn off the option Avoid poor connections in the Wi-Fi settings.", screens[9]);
            Assert.Contains("== system screen: android.settings.WIFI_SETTINGS", screens[10]);
            Assert.Contains("== ChangeWifiToKioskAccessPointActivity", screens[11]);
        }
    }

    /// <summary>
    /// Belongs to the servers collection, so the stub kiosk is running and its folder is known.
    /// </summary>
    [Collection("servers")]
    public class WifiKioskConnectionTests
    {
        private readonly ServersFixture m_servers;

        public WifiKioskConnectionTests(ServersFixture servers)
        {
            m_servers = servers;
        }

        [Fact]
        public void KioskConnectionGoesBackToTheSendingThatSendsThePhotos()
        {
            // Row 0 is the kiosk network. After connecting, the app returns to the sending and
            // ends on EndTransmissionActivity.
            var screens = LauncherRun.Screens(LauncherRun.Run(WifiTests.ToKioskWifi + "row AccessPointListView 0\nwait 3000\n"));
            Assert.Contains("== EndTransmissionActivity", screens[11]);
            Assert.Contains("TransferFinishedStatus: \"Your photos were sent to the kiosk.\"", screens[11]);
            // The kiosk stub saves photos in a subfolder per phone, hence the recursive search.
            Assert.NotEmpty(Directory.GetFiles(m_servers.KioskFolder, "*", SearchOption.AllDirectories));
        }
    }

    /// <summary>WifiReceiver's rules, through ControllerWifi, in this process on the stand-in phone (stubs/device).</summary>
    public class WifiReceiverTests
    {
        private readonly ControllerWifi m_wifi;

        public WifiReceiverTests()
        {
            // Test classes can be constructed on parallel threads. The lock lets only one of them
            // load the host, and later ones find Context already set.
            lock (typeof(Host))
            {
                if (Android.App.Application.Context == null)
                {
                    Host.Load(typeof(ControllerWifi).Assembly, Path.Combine(LauncherRun.DeviceFolder, "device.json"));
                }
            }
            // Dispose comes before Instance, so each test works with the controller Instance gives
            // after it rather than one left by an earlier test.
            ControllerWifi.Dispose();
            m_wifi = ControllerWifi.Instance;
        }

        /// <summary>
        /// Subscribes for one list and starts the scan. It then waits up to 100 × 50 ms (about five
        /// seconds) for the event and fails the test if the scan cannot start or no list arrives.
        /// </summary>
        private List<WifiAccessPoint> Scan(bool onlyOpened)
        {
            List<WifiAccessPoint> list = null;
            ControllerWifi.AccessPointListAvailable handler = l => list = l;
            m_wifi.OnAccessPointListAvailable += handler;
            Assert.True(m_wifi.ScanAvailableAccessPoints(onlyOpened));
            for (int i = 0; i < 100 && list == null; i++) Thread.Sleep(50);
            Host.Run(() => { }); // the receiver has ended
            m_wifi.OnAccessPointListAvailable -= handler;
            Assert.NotNull(list);
            return list;
        }

        [Fact]
        public void ScansAddTheNetworksNotConfiguredListOpenOnesForTheKioskAndMarkTheConnectedOne()
        {
            // Dropping every configuration except Home-Network means any open network configured
            // afterwards was added by the scan.
            foreach (var network in m_wifi.m_WifiManager.ConfiguredNetworks.Where(c => c.Ssid != "\"Home-Network\""))
            {
                m_wifi.m_WifiManager.RemoveNetwork(network.NetworkId);
            }
            var list = Scan(true);
            Assert.Equal(new[] { "Kiosk-PhotoTransfer", "Cafe-Open" }, list.Select(a => a.Name));
            var configured = m_wifi.m_WifiManager.ConfiguredNetworks;
            // Each listed network has a configuration with the same id, the SSID in quotes as
            // Android stores it, and key management None, which makes it an open one.
            Assert.All(list, a => Assert.Contains(configured, c => c.NetworkId == a.NetworkId && c.Ssid == "\"" + a.Name + "\"" && c.AllowedKeyManagement.Get((int)KeyManagementType.None)));
            Assert.Equal(ControllerWifi.EActionResquested.None, m_wifi.ActionRequested);

            list = Scan(false);
            Assert.Equal(new[] { "Kiosk-PhotoTransfer", "Cafe-Open", "Home-Network" }, list.Select(a => a.Name));
            // The single Selected entry is the connected network, whose SSID ConnectionInfo gives
            // in quotes.
            Assert.Equal(m_wifi.m_WifiManager.ConnectionInfo.SSID, "\"" + list.Single(a => a.Selected).Name + "\"");
        }

        [Fact]
        public void ConnectionCompletesOrFailsAndAScanMeanwhileKeepsTheRequest()
        {
            string before = m_wifi.m_WifiManager.ConnectionInfo.SSID;
            var cafe = Scan(false).Single(a => a.Name == "Cafe-Open");
            WifiAccessPoint previous = null, now = null;
            m_wifi.OnConnectedToAccessPoint += (p, n) => { previous = p; now = n; };
            Assert.Equal(ControllerWifi.EConnectToReturnFlag.Ok, m_wifi.ConnectTo("Cafe-Open", cafe.NetworkId, true));
            // A second request while the first is still pending gives Retry instead of starting
            // another.
            Assert.Equal(ControllerWifi.EConnectToReturnFlag.Retry, m_wifi.ConnectTo("Cafe-Open", cafe.NetworkId, true));
            for (int i = 0; i < 100 && now == null; i++) Thread.Sleep(50);
            // The event carries the network left, the one connected before, and the one reached.
            Assert.Equal(before, "\"" + previous.Name + "\"");
            Assert.Equal("Cafe-Open", now.Name);
            Assert.Equal(ControllerWifi.EActionResquested.None, m_wifi.ActionRequested);
            // Once connected, no action stays requested and the pending request id is back to -1.
            Assert.Equal(-1, m_wifi.CurrentConnectionRequestNetworkId);

            // a configured network out of range: the connection fails, its configuration goes
            now = null;
            var away = new WifiConfiguration { Ssid = "\"Out-Of-Range\"" };
            away.AllowedKeyManagement.Set((int)KeyManagementType.WpaPsk);
            int id = m_wifi.m_WifiManager.AddNetwork(away);
            Assert.Equal(ControllerWifi.EConnectToReturnFlag.Ok, m_wifi.ConnectTo("Out-Of-Range", id, false));
            // Waits up to about five seconds for the pending id to return to -1, which marks the
            // end of the failed attempt.
            for (int i = 0; i < 100 && m_wifi.CurrentConnectionRequestNetworkId != -1; i++) Thread.Sleep(50);
            Host.Run(() => { });
            Assert.Equal(-1, m_wifi.CurrentConnectionRequestNetworkId);
            Assert.DoesNotContain(m_wifi.m_WifiManager.ConfiguredNetworks, c => c.NetworkId == id);
            // The failed attempt removed the configuration it used and raised no connected event.
            Assert.Null(now);
            Scan(true);
            // A scan after the failure leaves ActionRequested at Connection. ConnectTo with the
            // removed id then returns Nok and clears it to None.
            Assert.Equal(ControllerWifi.EActionResquested.Connection, m_wifi.ActionRequested);
            Assert.Equal(ControllerWifi.EConnectToReturnFlag.Nok, m_wifi.ConnectTo("Out-Of-Range", id, false));
            Assert.Equal(ControllerWifi.EActionResquested.None, m_wifi.ActionRequested);
        }
    }
}
