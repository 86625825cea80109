/*
 * Checks the map of nearest photo machines through the launcher, and the locator's parsing and
 * search rules directly. MapTests runs with the servers collection: each machine kind gives
 * markers that must lie inside the printed camera bounds and come nearest first, and marker
 * presses, a missing location and the command board are covered too. MapWithoutWebTests runs
 * outside that collection, once with nothing answering and once with its own slow listener on port
 * 8090. MapRulesTests calls WebServiceMapParser and ControllerFindMachine without the launcher.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PhotoTransfer.Tests
{
    /// <summary>Finding the nearest photo machines on the map, with the machine locator of stubs/Servers.</summary>
    [Collection("servers")]
    public class MapTests
    {
        /// <summary>
        /// After these two commands the kind press is command 3, and the markers appear on the
        /// screen after the following wait, screen 4.
        /// </summary>
        private const string c_toMap = "wait 600\npress search_machine_button_relative\n";

        public MapTests(ServersFixture fixture) { }

        /// <summary>
        /// Invariant culture, so "48.85320" reads as 48.8532 whatever the machine's locale.
        /// </summary>
        private static double Number(Group group) { return double.Parse(group.Value, CultureInfo.InvariantCulture); }

        /// <summary>The markers' titles of a screen, after checking that the camera takes them all in.</summary>
        private static List<string> MarkersInView(string screen)
        {
            // The bounds are read as the south-west latitude and longitude, then the north-east
            // ones. With bounds 48.83160,2.32720 to 48.88160,2.37720, a marker at 48.85320,2.37100
            // passes both range checks.
            var bounds = Regex.Match(screen, @"map: centre \S+, bounds ([-\d.]+),([-\d.]+) to ([-\d.]+),([-\d.]+)");
            Assert.True(bounds.Success, screen);
            var markers = Regex.Matches(screen, @"marker \d+: ""([^""]*)"" ""[^""]*"" at ([-\d.]+),([-\d.]+)");
            foreach (Match marker in markers)
            {
                Assert.InRange(Number(marker.Groups[2]), Number(bounds.Groups[1]), Number(bounds.Groups[3]));
                Assert.InRange(Number(marker.Groups[3]), Number(bounds.Groups[2]), Number(bounds.Groups[4]));
            }
            return markers.Select(m => m.Groups[1].Value).ToList();
        }

        private static void AssertInOrder(List<string> titles, params string[] nearestFirst)
        {
            // Keeps only the named titles, in screen order, and compares them with the given
            // order, ignoring other markers. Titles [A, X, B, C] pass for A, B, C. Titles [B, A,
            // C] fail, and so does a list with a missing or repeated name.
            Assert.Equal(nearestFirst, titles.Where(nearestFirst.Contains));
        }

        [Fact]
        public void EachKindShowsItsNearestMachinesAndTheCameraTakesThemIn()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toMap + "press SearchCabineLayout\nwait 2500\nback\n"
                + "press SearchKioskCopierLayout\nwait 2500\nback\npress SearchAlbumMakerLayout\nwait 2500\n"));
            // Screens 4, 7 and 10 follow the waits after the booth, kiosk-copier and album-maker
            // kinds. Each back returns to the kind choice.
            var booths = MarkersInView(screens[4]);
            Assert.Equal(6, booths.Count);
            AssertInOrder(booths, "Photo booth Saint-Paul", "Photo booth Chatelet-Les Halles", "Photo booth Gare de Lyon");
            AssertInOrder(booths, "Vintage booth Marais", "Vintage booth Canal Saint-Martin", "Vintage booth Palais de Tokyo");
            var kiosks = MarkersInView(screens[7]);
            Assert.Equal(9, kiosks.Count);
            AssertInOrder(kiosks, "Photo kiosk Hotel de Ville", "Photo kiosk Les Halles", "Photo kiosk Haussmann");
            AssertInOrder(kiosks, "Copy shop Ecoles", "Copy shop Republique", "Copy shop Opera");
            AssertInOrder(kiosks, "Scanner kiosk Italie", "Scanner kiosk Saint-Lazare", "Scanner kiosk Montmartre");
            Assert.Equal(new[] { "Album maker Saint-Michel", "Album maker Bastille", "Album maker Montparnasse" }, MarkersInView(screens[10]));
            // The second quoted text joins the place name and the address fields with spaces.
            Assert.Contains("\"Album maker Montparnasse\" \"Centre commercial Montparnasse 22 rue du Depart Level 1 Paris\"", screens[10]);
        }

        [Fact]
        public void PressedMarkerShowsItsInformationWindow()
        {
            // Markers are numbered from 0, so marker 1 is Bastille, the second album maker.
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toMap + "press SearchAlbumMakerLayout\nwait 2500\nmarker 1\n"));
            Assert.DoesNotContain("info window", screens[4]);
            // The info window is printed under its own marker, and only one is open.
            Assert.Contains("at 48.85320,2.37100\n        info window: \"Album maker Bastille\" \"Photo studio Bastille 5 rue de la Roquette  Paris\"", screens[5]);
            Assert.Single(Regex.Matches(screens[5], "info window"));
        }

        [Fact]
        public void WithoutLocationTheNoProviderPopupLeadsBack()
        {
            string device = LauncherRun.DeviceWith();
            var description = JsonNode.Parse(File.ReadAllText(Path.Combine(device, "device.json"))).AsObject();
            description.Remove("location");
            File.WriteAllText(Path.Combine(device, "device.json"), description.ToJsonString());
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toMap + "press SearchCabineLayout\nwait 1500\ndialog positive\n", device));
            // Screen 4 holds the popup and no marker. The popup's positive button leads back to
            // the kind choice on screen 5.
            Assert.Contains("dialog: [Location unavailable]", screens[4]);
            Assert.DoesNotContain("marker", screens[4]);
            Assert.Contains("== SelectMachineToFindActivity", screens[5]);
        }

        [Fact]
        public void CommandBoardSearchesAroundTheMapCentreAndReturnsToThePhone()
        {
            // With EnableCommandBoard switched on, the map gains the machine-type spinner and the
            // search and current-location buttons.
            string device = LauncherRun.DeviceWith(("\"EnableCommandBoard\" value=\"no\"", "\"EnableCommandBoard\" value=\"yes\""));
            // Spinner index 1 is Photo booth in the listed order. The search around the map centre
            // gives screen 7, and the current-location button gives screen 8.
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toMap + "press SearchCabineLayout\nwait 2500\n"
                + "spinner FindMachine_MachineType 1\npress FindMachine_SearchButton\nwait 2000\npress FindMachine_CurrentLocalisationButton\n", device));
            Assert.Contains("[FindMachine_MachineType] spinner: Album maker (Album maker | Photo booth | Copier | Kiosk | Kiosk with scanner | Vintage photo booth)", screens[4]);
            Assert.Contains("map: centre 48.85805,2.33550", screens[4]);
            // around that centre, Gare du Nord is nearer than Gare de Lyon (the nearest to the phone)
            Assert.Equal(new[] { "Photo booth Chatelet-Les Halles", "Photo booth Saint-Paul", "Photo booth Gare du Nord" }, MarkersInView(screens[7]));
            // The camera returns to 48.85660,2.35220 with 0.025 degrees on each side: 48.85660 -
            // 0.025 = 48.83160 and 2.35220 + 0.025 = 2.37720.
            Assert.Contains("map: centre 48.85660,2.35220, bounds 48.83160,2.32720 to 48.88160,2.37720", screens[8]);
        }
    }

    /// <summary>Finding machines when the locator's web site does not answer (no stubs/Servers running).</summary>
    public class MapWithoutWebTests
    {
        [Fact]
        public void NoWebLeadsToTheWebWifiScreenOrTheNoInternetPopup()
        {
            const string commands = "wait 600\npress search_machine_button_relative\npress SearchCabineLayout\nwait 1500\n";
            // By default the app offers the web Wi-Fi screen. With ManageNetworkSwitchInternaly
            // off, it stays on the map screen and shows the no-Internet popup.
            Assert.Contains("== ChangeWifiToWebAccessPointActivity", LauncherRun.Screens(LauncherRun.Run(commands))[4]);
            var screens = LauncherRun.Screens(LauncherRun.Run(commands, LauncherRun.DeviceWith(
                ("\"ManageNetworkSwitchInternaly\" value=\"yes\"", "\"ManageNetworkSwitchInternaly\" value=\"no\""))));
            Assert.Contains("== FindMachineActivity", screens[4]);
            Assert.Contains("dialog: No Internet connection.", screens[4]);
        }

        [Fact]
        public void MapLeftWhileTheWebCheckRunsTakesNoLocation()
        {
            // a locator that answers after 1.5 s, and a map screen left after 0.5 s without a touch
            var locator = new TcpListener(IPAddress.Loopback, 8090);
            locator.Start();
            Task.Run(() =>
            {
                using (var client = locator.AcceptTcpClient())
                {
                    // One read of up to 4096 bytes takes the request. The empty 200 answer comes
                    // 1500 ms later and closes the connection.
                    client.GetStream().Read(new byte[4096]);
                    Thread.Sleep(1500);
                    client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                }
            });
            // The map screen gets a 500 ms inactivity timeout back to the kind choice, so it is
            // left well before the answer arrives.
            const string screen = "<Screen id=\"FindMachine\" activity=\"FindMachineActivity\" timeout=\"";
            var screens = LauncherRun.Screens(LauncherRun.Run(
                "wait 600\npress search_machine_button_relative\npress SearchCabineLayout\nwait 2500\n",
                LauncherRun.DeviceWith((screen + "0\">", screen + "500\"><Transition id=\"InactivityTimeout\">"
                    + "<Condition id=\"default\" value=\"\" next=\"SelectMachine\" /></Transition>"))));
            locator.Stop();
            Assert.Contains("== SelectMachineToFindActivity", screens[4]);
            string trace = File.ReadAllText("/sdcard/MelveRel/debug.txt");
            // The web check did succeed, yet no location update was handled after the screen had
            // been left.
            Assert.Contains("We can access to the Web", trace);
            Assert.DoesNotContain("In OnLocationChanged", trace);
        }
    }

    /// <summary>The rules the map's search rests on: reading the locator's answer, and a search that gets no token.</summary>
    public class MapRulesTests
    {
        [Fact]
        public void ParserReadsEachLocationAndGivesNullForABadOneOrANonXmlAnswer()
        {
            var machines = WebServiceMapParser.GetMachineLocations(@"<locations>
  <location eomac='A1'><name>First</name><ladr1>1 rue A</ladr1><ladr2 /><ladr3 /><lpost>75001</lpost><lbdis>Paris</lbdis><latitude>48.85</latitude><longitude>2,35</longitude></location>
  <location eomac='B2'><name>Bad</name><latitude>north</latitude><longitude>2.36</longitude></location>
  <location eomac='C3'><name>Third</name><latitude>-33.9</latitude><longitude>151.2</longitude></location>
</locations>");
            Assert.Equal(3, machines.Count);
            // The longitude "2,35" reads as 2.35, so a comma is accepted as the decimal separator.
            // The empty ladr2 gives "".
            Assert.Equal(new object[] { "A1", "First", "1 rue A", "", "75001", "Paris", 48.85, 2.35 }, new object[] {
                machines[0].MachineName, machines[0].PlaceName, machines[0].Address1, machines[0].Address2,
                machines[0].PostalCode, machines[0].City, machines[0].Latitude, machines[0].Longitude });
            // A location that cannot be read keeps its place in the list as null, so the count
            // stays at 3.
            Assert.Null(machines[1]);
            Assert.Equal("Third", machines[2].PlaceName);
            Assert.Equal(-33.9, machines[2].Latitude);
            // An answer that is not XML gives null, not an empty list.
            Assert.Null(WebServiceMapParser.GetMachineLocations("Service unavailable"));
        }

        [Fact]
        public void SearchWithoutTokenGivesTheEventNull()
        {
            var controller = new ControllerFindMachine();
            var raised = new ManualResetEventSlim();
            // The list starts non-null, so the null assertion shows that the event itself passed
            // null.
            List<MachineLocation> found = new List<MachineLocation>();
            controller.FoundMachineEvent += machines => { found = machines; raised.Set(); };
            controller.FindMachines(MachineType.Kiosk, 48.8566, 2.3522);
            // The event is awaited for up to 60 s in case it is raised on another thread.
            Assert.True(raised.Wait(60000));
            Assert.Null(found);
        }
    }
}
