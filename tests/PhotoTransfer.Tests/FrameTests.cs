/*
 * Runs the launcher with short command scripts and checks what it prints: the splash and then the
 * service choice, the legal text, the source and machine choices, leaving the app, the version
 * dialog, the debug trace settings and the inactivity timer. Screen i is the screen printed after
 * the i-th command, and screen 0 is the one printed at start.
 */
using System.IO;
using Xunit;

namespace PhotoTransfer.Tests
{
    /// <summary>The app's frame, started as the launcher starts it: splash, service choice, legal information, source choice.</summary>
    public class FrameTests
    {
        [Fact]
        public void StartShowsTheSplashThenTheServiceChoice()
        {
            // Screen 0 comes before any command and shows the splash. After the 600 ms wait, the
            // service choice has replaced it.
            var screens = LauncherRun.Screens(LauncherRun.Run("wait 600\n"));
            Assert.Contains("== TransferPhotoTemplateActivity", screens[0]);
            Assert.Contains("imageView: image splashscreen", screens[0]);
            Assert.Contains("== SelectServiceActivity", screens[1]);
            Assert.Contains("[info_button_bg]", screens[1]);
            Assert.Contains("transfer_photos_box_text: \"Send my photos\"", screens[1]);
            Assert.Contains("search_machine_text: \"Find a photo machine\"", screens[1]);
        }

        [Fact]
        public void InfoButtonShowsTheLegalInformationAndBackReturns()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run("wait 600\npress info_button_bg\nback\n"));
            Assert.Contains("== DisplayTextActivity", screens[2]);
            Assert.Contains("DescriptionContent: \"Legal information\\n", screens[2]);
            // The legal text is shown with its HTML paragraph tags removed.
            Assert.DoesNotContain("<p>", screens[2]);
            Assert.Contains("== SelectServiceActivity", screens[3]);
        }

        [Fact]
        public void TransferPhotosShowsTheSourcesAndBackReturns()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run("wait 600\npress transfer_photos_button_relative\nback\n"));
            Assert.Contains("== SelectSourceActivity", screens[2]);
            Assert.Contains("LocalAlbumsTextview: \"Phone albums\"", screens[2]);
            Assert.Contains("name: \"Facebook\"", screens[2]);
            Assert.Contains("name: \"Instagram\"", screens[2]);
            Assert.Contains("== SelectServiceActivity", screens[3]);
        }

        [Fact]
        public void SearchMachineShowsTheMachineKindsAndBackReturns()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run("wait 600\npress search_machine_button_relative\nback\n"));
            Assert.Contains("== SelectMachineToFindActivity", screens[2]);
            Assert.Contains("[SearchCabineLayout]", screens[2]);
            Assert.Contains("[SearchKioskCopierLayout]", screens[2]);
            Assert.Contains("[SearchAlbumMakerLayout]", screens[2]);
            Assert.Contains("== SelectServiceActivity", screens[3]);
        }

        [Fact]
        public void BackOnTheServiceChoiceLeavesTheApp()
        {
            // Three commands would give four screens. Only three come back, because the launcher
            // prints no screen for a command given after the app has ended.
            var screens = LauncherRun.Screens(LauncherRun.Run("wait 600\nback\npress backButton\n"));
            Assert.Contains("== the app has ended", screens[2]);
            Assert.Equal(3, screens.Length);
        }

        [Fact]
        public void LongPressOnTheTopBannerShowsPackageAndVersion()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run("wait 600\nlong TopBanner\ndialog Ok\n"));
            // The long press opens a dialog with the package name and the version. "dialog Ok"
            // closes it, so screen 3 shows no dialog.
            Assert.Contains("dialog: [com.ixnemex.phototransfer] Version: 1.0", screens[2]);
            Assert.DoesNotContain("dialog:", screens[3]);
        }

        [Fact]
        public void DebugTraceGoesToTheConfiguredFileAtTheConfiguredLevel()
        {
            string trace = Path.Combine(Path.GetTempPath(), "phototransfer-trace.txt");
            // The file is deleted first, so whatever is read below was written by this run only.
            File.Delete(trace);
            LauncherRun.Run("wait 600\n", LauncherRun.DeviceWith(
                ("\"DebugLevel\" value=\"INFO\"", "\"DebugLevel\" value=\"ERROR\""),
                ("value=\"/sdcard/MelveRel/debug.txt\"", "value=\"" + trace + "\"")));
            // With the level raised to ERROR, the "Started at" line is still written but the
            // "Starting application" line is left out.
            Assert.Contains("Started at", File.ReadAllText(trace));
            Assert.DoesNotContain("Starting application", File.ReadAllText(trace));

            // With the unchanged configuration, at level INFO and with the default path, the
            // "Starting application" line appears in /sdcard/MelveRel/debug.txt.
            LauncherRun.Run("wait 600\n");
            Assert.Contains("Starting application", File.ReadAllText("/sdcard/MelveRel/debug.txt"));

            // a file that cannot be created: the traces go nowhere and the app goes on
            var screens = LauncherRun.Screens(LauncherRun.Run("wait 600\nback\n", LauncherRun.DeviceWith(
                ("value=\"/sdcard/MelveRel/debug.txt\"", "value=\"/sdcard/MelveRel/Configuration.xml/debug.txt\""))));
            Assert.Contains("== the app has ended", screens[2]);
        }

        [Fact]
        public void TouchesOnViewsPutOffTheInactivityTimeout()
        {
            // The SelectMachine screen's timeout of 0 becomes 2500 ms, with an InactivityTimeout
            // transition to SelectService.
            const string screen = "<Screen id=\"SelectMachine\" activity=\"SelectMachineToFindActivity\" timeout=\"";
            var screens = LauncherRun.Screens(LauncherRun.Run(
                "wait 600\npress search_machine_button_relative\nwait 1000\nlong TopBanner\ndialog Ok\nwait 1000\nwait 1500\n",
                LauncherRun.DeviceWith((screen + "0\">", screen + "2500\"><Transition id=\"InactivityTimeout\">"
                    + "<Condition id=\"default\" value=\"\" next=\"SelectService\" /></Transition>"))));
            // The long press and the dialog come 1000 ms after the machine choice opens. Screen 6
            // is 1000 ms after them and still shows the machine choice. Screen 7 is 2500 ms after
            // them and shows the service choice again.
            Assert.Contains("== SelectMachineToFindActivity", screens[6]);
            Assert.Contains("== SelectServiceActivity", screens[7]);
        }
    }
}
