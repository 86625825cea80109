/*
 * Checks the phone's albums and the sending of photos. PhotosTests drives the album list and the
 * photo grids through the launcher, counting selection overlays, album counts and dialogs. It also
 * calls ControllerSelectedImages, Album and HttpPhotosTransmitter directly. PhotosSendTests runs
 * with the servers collection and compares what reaches its kiosk folder with the photos sent,
 * including when the kiosk addresses do not resolve, a photo is refused or the transfer is
 * cancelled.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PhotoTransfer.Tests
{
    /// <summary>The phone's albums and photos, and the rules of their selection.</summary>
    public class PhotosTests
    {
        /// <summary>
        /// Start, then the transfer choice, then the phone albums. Screen 3 is the album list, and
        /// the next row command and wait give screens 4 and 5.
        /// </summary>
        internal const string c_toAlbums = "wait 600\npress transfer_photos_button_relative\npress LocalAlbumsLayout\n";
        /// <summary>
        /// The trace that the default configuration writes, read after runs to check what the app
        /// logged.
        /// </summary>
        internal const string c_trace = "/sdcard/MelveRel/debug.txt";

        [Fact]
        public void AlbumsListShowsAllPhotosThenEachFolderWithItsCoverAndSelectedCount()
        {
            // Camera is row 1. Its photo at row 1 is selected on screen 6, back asks about the
            // selection on screen 7, and Yes keeps it on screen 8.
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toAlbums + "row GridView 1\nwait 300\nrow gridview 1 holder\nback\ndialog Yes\n"));
            Assert.Contains("== DisplayAlbumsActivity", screens[3]);
            // Rows come as All photos, Camera, Holidays and Party, with each row's cover line
            // printed just before its name: IMG_0001.png for Camera, beach.png for Holidays and
            // party.gif for Party.
            Assert.Matches("name: \"All photos\"(.|\n)*of IMG_0001.png\n *name: \"Camera\"(.|\n)*of beach.png\n *name: \"Holidays\"(.|\n)*of party.gif\n *name: \"Party\"", screens[3]);
            // With nothing selected, the album list shows no send bar.
            Assert.DoesNotContain("LinearLayoutSend", screens[3]);
            Assert.Contains("name: \"Camera (1)\"", screens[8]);
            Assert.Contains("name: \"Holidays\"", screens[8]);
            Assert.Contains("TextSend: \"Send 1 photo\"", screens[8]);
        }

        [Fact]
        public void AlbumGridTogglesPhotosSelectsAllAndCountsThemOnTheSendButton()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toAlbums
                + "row GridView 2\nwait 300\nrow gridview 0 holder\nrow gridview 1 holder\nrow gridview 0 holder\npress selectAllButton\npress selectAllButton\n"));
            Assert.Contains("albumTitle: \"Holidays\"", screens[5]);
            // After 300 ms no thumbnail is still waiting to load.
            Assert.DoesNotContain("wait:", screens[5]);
            Assert.Contains("[holder]: image bitmap 100x75 of beach.png", screens[5]);
            Assert.Contains("[holder]: image bitmap 102x76 of mountain.png", screens[5]);
            // Overlays on screens 5 to 10: none, photo 0, both, photo 1 once photo 0 is
            // unselected, both after select all, and none after the second press, which unselects
            // all. The send button shows exactly when a photo is selected.
            int[] selected = { 0, 1, 2, 1, 2, 0 };
            for (int i = 0; i < selected.Length; i++)
            {
                Assert.Equal(selected[i], Regex.Matches(screens[5 + i], "overlay: image android_small_ok").Count);
                Assert.Equal(selected[i] > 0, screens[5 + i].Contains("sendButtonLayout"));
            }
            Assert.Contains("sendButton: \"Send 1 photo\"", screens[6]);
            Assert.Contains("sendButton: \"Send 2 photos\"", screens[7]);
            // The one overlay left on screen 8 belongs to row 1.
            Assert.Contains("overlay", screens[8].Substring(screens[8].IndexOf("row 1:")));
        }

        [Fact]
        public void BackWithPhotosSelectedAsksWhetherToDropThem()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toAlbums
                + "row GridView 1\nwait 300\nrow gridview 0 holder\nback\ndialog No\nrow GridView 2\nwait 300\nrow gridview 0 holder\nback\ndialog Yes\nback\ndialog No\nback\ndialog Yes\n"));
            Assert.Contains("dialog: Keep the photos selected in this album?", screens[7]);
            // Answering No drops that album's selection, so Camera shows no count and the send bar
            // is gone.
            Assert.Contains("name: \"Camera\"", screens[8]);
            Assert.DoesNotContain("LinearLayoutSend", screens[8]);
            Assert.Contains("name: \"Holidays (1)\"", screens[13]);
            // Back on the album list with a selection warns that every photo will be unselected.
            // Answering No keeps the selection and the list.
            Assert.Contains("dialog: Going back will unselect all your photos. Continue?", screens[14]);
            Assert.Contains("name: \"Holidays (1)\"", screens[15]);
            Assert.DoesNotContain("dialog:", screens[15]);
            Assert.Contains("== SelectSourceActivity", screens[17]);
        }

        [Fact]
        public void SelectAllInAllPhotosCountsInEachFolderAndDroppingThereDropsEveryPhoto()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toAlbums + "row GridView 0\nwait 300\npress selectAllButton\nback\ndialog Yes\nrow GridView 0\nback\ndialog No\n"));
            // Select all in All photos (row 0) picks 5 photos. After Yes, screen 8 shows them
            // spread as 2 in Camera, 2 in Holidays and 1 in Party.
            Assert.Contains("sendButton: \"Send 5 photos\"", screens[6]);
            Assert.Contains("name: \"Camera (2)\"", screens[8]);
            Assert.Contains("name: \"Holidays (2)\"", screens[8]);
            Assert.Contains("name: \"Party (1)\"", screens[8]);
            Assert.Contains("TextSend: \"Send 5 photos\"", screens[8]);
            // Entering All photos and going back asks again. Answering No there drops the whole
            // selection, so even Camera loses its count.
            Assert.Contains("dialog: Keep the photos selected in this album?", screens[10]);
            Assert.Contains("name: \"Camera\"", screens[11]);
            Assert.DoesNotContain("LinearLayoutSend", screens[11]);
        }

        [Fact]
        public void SelectionCountsPerAlbumAndInAll()
        {
            // Disposed first, since the counts below assume nothing is selected yet.
            ControllerSelectedImages.Dispose();
            var selection = ControllerSelectedImages.Instance;
            var camera = new StatedImage(1, "camera", "/sdcard/DCIM/Camera/a.png");
            var beach = new StatedImage(2, "holidays", "/sdcard/DCIM/Holidays/beach.png");
            selection.SelectImage(camera, "camera");
            // beach is selected under both "0" and "holidays". The photo added with album ""
            // belongs to no folder.
            selection.SelectImage(beach, "0");
            selection.SelectImage(beach, "holidays");
            selection.Add("/sdcard/Received/fb.jpg", "/sdcard/Received/fb.jpg", "");
            Assert.True(beach.Selected);
            // The counts are 1 for camera, 1 for holidays, 2 for "0" (camera and beach, with beach
            // counted once though selected twice) and 3 for "" (those two plus fb.jpg).
            Assert.Equal(new[] { 1, 1, 2, 3 }, new[] { "camera", "holidays", "0", "" }.Select(selection.GetSelectedImagesCount));

            selection.UnselectImage(camera);
            Assert.False(camera.Selected);
            Assert.Equal(0, selection.GetSelectedImagesCount("camera"));
            selection.Clean("0");
            // Cleaning "0" leaves only the photo added with "". Cleaning "" leaves none, and the
            // list is then null, not empty.
            Assert.Equal(new[] { "/sdcard/Received/fb.jpg" }, selection.GetSelectedImageList());
            selection.Clean("");
            Assert.Null(selection.GetSelectedImageList());
        }

        [Fact]
        public void AnAlbumDisposedDirectlyOrAsIDisposableDropsItsCover()
        {
            string path = Path.Combine(LauncherRun.DeviceFolder, "sdcard", "DCIM", "Camera", "IMG_0001.png");
            // Each album gets its own decoded cover. One is disposed by a direct call, the other
            // by a using block.
            var direct = new Album("Camera", "1", path, Android.Graphics.BitmapFactory.DecodeFile(path));
            var disposable = new Album("Camera", "1", path, Android.Graphics.BitmapFactory.DecodeFile(path));
            direct.Dispose();
            using (disposable) { }
            Assert.Null(direct.CoverPhoto);
            Assert.Null(disposable.CoverPhoto);
        }

        [Fact]
        public void APhotoWithoutItsThumbnailCannotBeToggled()
        {
            string device = LauncherRun.DeviceWith();
            Directory.CreateDirectory(Path.Combine(device, "sdcard", "DCIM", "Scans"));
            // A file with a .jpg name but text content, so no thumbnail can be decoded from it.
            File.WriteAllText(Path.Combine(device, "sdcard", "DCIM", "Scans", "scan.jpg"), "not an image");
            try
            {
                // Scans sorts after Party, so it is row 4. Its photo shows the launcher icon in
                // place of a thumbnail, and toggling it adds no overlay and no send bar.
                var screens = LauncherRun.Screens(LauncherRun.Run(c_toAlbums + "row GridView 4\nwait 500\nrow gridview 0 holder\n", device));
                Assert.Contains("albumTitle: \"Scans\"", screens[5]);
                Assert.Contains("[holder]: image ic_launcher", screens[5]);
                Assert.DoesNotContain("overlay", screens[6]);
                Assert.DoesNotContain("sendButtonLayout", screens[6]);
            }
            finally
            {
                // The test expects the run to leave a Scans folder under /sdcard/DCIM. It removes
                // that folder and the device copy so that later album rows keep their numbers.
                Directory.Delete("/sdcard/DCIM/Scans", true);
                Directory.Delete(device, true);
            }
        }

        [Fact]
        public void ThePingFallsBackFromTheMainToTheBackupAddress()
        {
            // no kiosk answers: the main address does not resolve, the backup one (this machine) answers the ping
            string device = LauncherRun.DeviceWith(("value=\"127.0.0.1\"", "value=\"kiosk-main.invalid\""),
                ("\"AlwaysAskUserToSelectKioskWifiAccessPoint\" value=\"yes\"", "\"AlwaysAskUserToSelectKioskWifiAccessPoint\" value=\"no\""));
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toAlbums + "row GridView 1\nwait 300\nrow gridview 0 holder\npress sendButtonLayout\nwait 1000\n", device));
            string trace = File.ReadAllText(c_trace);
            Assert.Contains("Try to ping on main ip address : kiosk-main.invalid", trace);
            Assert.Contains("Ip 127.0.0.2 is alive", trace);
            Assert.Contains("m_ServerIP = 127.0.0.2", trace);
            // The backup address answers the ping but receives no photos, so the transfer ends as
            // failed.
            Assert.Contains("TransferFinishedStatus: \"The transfer failed. Please try again.\"", screens.Last());
        }

        [Fact]
        public void ATransferCancelledThroughTheTransmitterEndsAndTheNextOneCompletes()
        {
            HttpPhotosTransmitter.Dispose();
            var transmitter = HttpPhotosTransmitter.Instance;
            // Events may come from another thread. The collection keeps them in order, and TryTake
            // waits up to 5 s.
            var ended = new System.Collections.Concurrent.BlockingCollection<string>();
            // When the first photo starts, the handler cancels that transfer from inside the
            // event.
            transmitter.OnStartPhotoTransferEvent += (index, count, photo) => { if (photo == "a.png") HttpPhotosTransmitter.Instance.CancelTransfer(); };
            transmitter.OnTransferCancelledEvent += () => ended.Add("cancelled");
            transmitter.OnAllPhotoTransferredEvent += (success, message) => ended.Add("all");
            string first, second;
            transmitter.PhotoList = new[] { "a.png", "b.png" };
            transmitter.TransferPhotos("127.0.0.1", "phone", 1);
            Assert.True(ended.TryTake(out first, 5000));
            transmitter.PhotoList = new[] { "c.png" };
            transmitter.TransferPhotos("127.0.0.1", "phone", 1);
            Assert.True(ended.TryTake(out second, 5000));
            // The first transfer ends in cancellation. The second one, started afterwards on the
            // same instance, still runs to completion.
            Assert.Equal(new[] { "cancelled", "all" }, new[] { first, second });
            HttpPhotosTransmitter.Dispose();
        }
    }

    /// <summary>Sending the selected photos to the kiosk (stubs/Servers).</summary>
    [Collection("servers")]
    public class PhotosSendTests
    {
        /// <summary>
        /// Camera (row 1) with both photos selected, then send. Screen 8 is the kiosk Wi-Fi screen,
        /// its first access point is chosen on screen 10, and the transfer has 3000 ms to end.
        /// </summary>
        private const string c_sendCamera = PhotosTests.c_toAlbums + "row GridView 1\nwait 300\nrow gridview 0 holder\nrow gridview 1 holder\npress sendButtonLayout\nwait 1500\nrow AccessPointListView 0\nwait 3000\n";
        private readonly ServersFixture m_servers;

        public PhotosSendTests(ServersFixture servers)
        {
            m_servers = servers;
        }

        private string[] KioskPhotos()
        {
            // Lists every file now in the kiosk folder. Tests compare the lists from before and
            // after a run to find what arrived.
            return Directory.GetFiles(m_servers.KioskFolder, "*", SearchOption.AllDirectories);
        }

        private static string KioskDown(params (string from, string to)[] more)
        {
            // Both kiosk addresses become names under .invalid, which never resolve, and any
            // further replacements are added after them.
            return LauncherRun.DeviceWith(new[] { ("value=\"127.0.0.1\"", "value=\"kiosk-main.invalid\""), ("value=\"127.0.0.2\"", "value=\"kiosk-backup.invalid\"") }.Concat(more).ToArray());
        }

        [Fact]
        public void SendShowsTheKioskWifiScreenThenSendsThePhotosByteForByte()
        {
            var before = KioskPhotos();
            var screens = LauncherRun.Screens(LauncherRun.Run(c_sendCamera));
            Assert.Contains("== ChangeWifiToKioskAccessPointActivity", screens[8]);
            Assert.Contains("== EndTransmissionActivity", screens.Last());
            Assert.Contains("TransferFinishedStatus: \"Your photos were sent to the kiosk.\"", screens.Last());
            // Contents are compared as sorted Base64 strings, so neither arrival order nor stored
            // file names matter. They must equal every file of the Camera folder, both of which
            // were selected.
            var sent = KioskPhotos().Except(before).Select(f => Convert.ToBase64String(File.ReadAllBytes(f))).OrderBy(s => s);
            var photos = Directory.GetFiles(Path.Combine(LauncherRun.DeviceFolder, "sdcard", "DCIM", "Camera")).Select(f => Convert.ToBase64String(File.ReadAllBytes(f))).OrderBy(s => s);
            Assert.Equal(photos, sent);
        }

        [Fact]
        public void KioskDownGoesBackToTheKioskWifiScreen()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run(c_sendCamera, KioskDown()));
            Assert.Contains("Try to ping on backup ip address : kiosk-backup.invalid", File.ReadAllText(PhotosTests.c_trace));
            // The passage to the kiosk Wi-Fi screen happens twice: once after send, and again once
            // both pings have failed.
            Assert.Equal(2, Regex.Matches(File.ReadAllText(PhotosTests.c_trace), "by Next/ConnectWifiKioskAccessPoint to KioskWifiLocal").Count);
            Assert.Contains("== ChangeWifiToKioskAccessPointActivity", screens.Last());
        }

        [Fact]
        public void KioskDownWithTheInternalSwitchOffShowsThePopup()
        {
            // With the internal switch off and no Wi-Fi question, the failed pings leave the send
            // screen showing a popup.
            var screens = LauncherRun.Screens(LauncherRun.Run(PhotosTests.c_toAlbums + "row GridView 1\nwait 300\nrow gridview 0 holder\npress sendButtonLayout\nwait 1000\n",
                KioskDown(("\"ManageNetworkSwitchInternaly\" value=\"yes\"", "\"ManageNetworkSwitchInternaly\" value=\"no\""),
                    ("\"AlwaysAskUserToSelectKioskWifiAccessPoint\" value=\"yes\"", "\"AlwaysAskUserToSelectKioskWifiAccessPoint\" value=\"no\""))));
            Assert.Contains("Try to ping on backup ip address : kiosk-backup.invalid", File.ReadAllText(PhotosTests.c_trace));
            Assert.Contains("== SendPhotosActivity", screens.Last());
            Assert.Contains("dialog: Could not connect to the kiosk.", screens.Last());
        }

        [Fact]
        public void APhotoTheKioskRefusesIsRetriedAndTheEndScreenSaysFailure()
        {
            var before = KioskPhotos();
            var screens = LauncherRun.Screens(LauncherRun.Run(PhotosTests.c_toAlbums
                + "row GridView 3\nwait 300\nrow gridview 0 holder\nback\ndialog Yes\npress LinearLayoutSend\nwait 1500\nrow AccessPointListView 0\nwait 3000\n",
                LauncherRun.DeviceWith(("\"NbTransferRetries\" value=\"2\"", "\"NbTransferRetries\" value=\"3\""))));
            // With NbTransferRetries at 3, the refused photo (photo 0 of 1) is tried three times,
            // and nothing is stored.
            Assert.Equal(3, Regex.Matches(File.ReadAllText(PhotosTests.c_trace), "TransferPhoto for photo 0/1 returned False").Count);
            Assert.Contains("TransferFinishedStatus: \"The transfer failed. Please try again.\"", screens.Last());
            Assert.Empty(KioskPhotos().Except(before));
        }

        [Fact]
        public void TheEndScreenGoesBackToTheServiceChoiceAfterItsInactivityTimeout()
        {
            // The end screen is still shown after the 4000 ms wait and has been replaced by the
            // service choice after the further 7000 ms.
            var screens = LauncherRun.Screens(LauncherRun.Run(c_sendCamera + "wait 4000\nwait 7000\n"));
            Assert.Contains("== EndTransmissionActivity", screens[screens.Length - 2]);
            Assert.Contains("== SelectServiceActivity", screens.Last());
        }

        [Fact]
        public void BackDuringTheTransferCancelsIt()
        {
            // three large photos, so that the transfer lasts long enough to be cancelled
            string device = LauncherRun.DeviceWith(("\"AlwaysAskUserToSelectKioskWifiAccessPoint\" value=\"yes\"", "\"AlwaysAskUserToSelectKioskWifiAccessPoint\" value=\"no\""));
            string folder = Path.Combine(device, "sdcard", "DCIM", "Wedding");
            Directory.CreateDirectory(folder);
            // Each picture is 6300 by 6300 RGB, stored uncompressed. That is 6300 rows of 1 + 6300
            // × 3 = 18901 bytes each, about 119 MB of image data per file.
            WriteLargePng(Path.Combine(folder, "w0.png"), 6300);
            File.Copy(Path.Combine(folder, "w0.png"), Path.Combine(folder, "w1.png"));
            File.Copy(Path.Combine(folder, "w0.png"), Path.Combine(folder, "w2.png"));
            var before = KioskPhotos();
            try
            {
                // Wedding sorts after Party, so it is row 4. The script does select all, send, and
                // an immediate back, then gives the app 3000 ms to settle.
                string output = LauncherRun.Run(PhotosTests.c_toAlbums + "row GridView 4\npress selectAllButton\npress sendButtonLayout\nback\nwait 3000\n", device);
                var screens = LauncherRun.Screens(output);
                // Right after send, the transfer is working on its first or second photo of three.
                Assert.Matches("text_view1: \"[12]/3\"", screens[6]);
                Assert.Matches("horizontalProgressBar: progress [01]/3", screens[6]);
                // Back cancels the transfer. The album list returns with no send bar, no end
                // screen was ever printed, and at most two photos reached the kiosk.
                Assert.Contains("== DisplayAlbumsActivity", screens.Last());
                Assert.DoesNotContain("LinearLayoutSend", screens.Last());
                Assert.DoesNotContain("EndTransmissionActivity", output);
                Assert.InRange(KioskPhotos().Except(before).Count(), 0, 2);
            }
            finally
            {
                // Removes the Wedding folder the run leaves under /sdcard, the device copy, and
                // any photos that reached the kiosk.
                Directory.Delete("/sdcard/DCIM/Wedding", true);
                Directory.Delete(device, true);
                foreach (var photo in KioskPhotos().Except(before)) File.Delete(photo);
            }
        }

        /// <summary>A square PNG of random colors, stored without compression.</summary>
        private static void WriteLargePng(string path, int size)
        {
            // A fixed seed, so every run writes the same bytes.
            var random = new Random(1);
            var pixels = new MemoryStream();
            // leaveOpen keeps pixels usable after the using block. The block must close first so
            // the zlib stream writes its final block and checksum before ToArray.
            using (var zlib = new ZLibStream(pixels, CompressionLevel.NoCompression, true))
            {
                // Each scanline is one filter byte followed by three bytes per pixel.
                var row = new byte[1 + size * 3];
                for (int y = 0; y < size; y++)
                {
                    random.NextBytes(row);
                    // Filter type 0 means the row's bytes are taken as they are.
                    row[0] = 0;
                    zlib.Write(row, 0, row.Length);
                }
            }
            var header = new byte[13];
            // IHDR holds the width and height big-endian, then bit depth 8 and color type 2 (RGB).
            // The compression, filter and interlace methods stay 0.
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, size);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), size);
            header[8] = 8;
            header[9] = 2;
            using (var png = File.Create(path))
            {
                // The fixed eight-byte PNG signature.
                png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", pixels.ToArray());
                WriteChunk(png, "IEND", new byte[0]);
            }
        }

        /// <summary>
        /// Writes one PNG chunk: the data length big-endian, the type, the data, then the CRC-32 of
        /// the type and data together.
        /// </summary>
        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var bytes = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(bytes, data.Length);
            png.Write(bytes);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            png.Write(typeBytes);
            png.Write(data);
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                table[n] = n;
                // The table is built on each call for the reflected polynomial 0xEDB88320. The
                // mask is all ones when the low bit is 1, since -(1) as uint is 0xFFFFFFFF, and
                // zero otherwise, so the polynomial is XORed in only then.
                for (int k = 0; k < 8; k++) table[n] = (table[n] >> 1) ^ (0xEDB88320 & (uint)-(int)(table[n] & 1));
            }
            // The CRC starts from all ones and is inverted at the end, as PNG's CRC requires. The
            // length field is not covered.
            uint crc = 0xFFFFFFFF;
            foreach (var part in new[] { typeBytes, data })
                foreach (byte b in part) crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bytes, ~crc);
            png.Write(bytes);
        }

        [Fact]
        public void ASecondSendingEndsOnTheEndScreenWithoutError()
        {
            string send = "row GridView 1\nwait 300\nrow gridview 0 holder\npress sendButtonLayout\nwait 1500\n";
            // Substring(9) drops the leading "wait 600\n". Back from the end screen returns to the
            // service choice, so the script resumes at the transfer press without the splash wait.
            var screens = LauncherRun.Screens(LauncherRun.Run(PhotosTests.c_toAlbums + send + "back\n" + PhotosTests.c_toAlbums.Substring(9) + send,
                LauncherRun.DeviceWith(("\"AlwaysAskUserToSelectKioskWifiAccessPoint\" value=\"yes\"", "\"AlwaysAskUserToSelectKioskWifiAccessPoint\" value=\"no\""))));
            Assert.Contains("TransferFinishedStatus: \"Your photos were sent to the kiosk.\"", screens.Last());
            // The second sending also reports success, with no popup on its end screen.
            Assert.DoesNotContain("dialog:", screens.Last());
        }
    }
}
