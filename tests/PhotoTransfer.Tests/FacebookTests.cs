using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using CommonTools;
using Xunit;

namespace PhotoTransfer.Tests
{
    /// <summary>Facebook: sign-in in the web view, albums, an album's photos retrieved and sent; the token and Graph rules.</summary>
    [Collection("servers")]
    public class FacebookTests : IDisposable
    {
        /// <summary>
        /// Launcher script prefix, one command per line: it presses the transfer button, picks row
        /// 0 of the social network list (Facebook, as the screens show) and waits for sign-in and
        /// the albums.
        /// </summary>
        private const string c_toFacebook = "wait 600\npress transfer_photos_button_relative\nrow SocialNetworkListView 0\nwait 1500\n";
        /// <summary>
        /// Opens album row 1 (Holidays, which comes after Birthday), ticks the holders of its three
        /// photos, sends, then picks the first access point. One test removes the holder 1 line so
        /// that only two photos are sent.
        /// </summary>
        private const string c_sendHolidays = "row GridView 1\nwait 1000\nrow gridview 0 holder\nrow gridview 1 holder\nrow gridview 2 holder\n"
            + "press sendButtonLayout\nwait 1000\nrow AccessPointListView 0\nwait 3000\n";
        /// <summary>
        /// Given as redirect_uri in SignInAnswer; the dialog's redirect comes back to this address
        /// with the token appended.
        /// </summary>
        private const string c_successUrl = "http://www.facebook.com/connect/login_success.html";
        private readonly ServersFixture m_servers;

        /// <summary>
        /// xUnit makes a new instance for each fact and disposes it afterwards, so
        /// DropRetrievedPhotos runs after every test in this class.
        /// </summary>
        public FacebookTests(ServersFixture servers) { m_servers = servers; }

        /// <summary>Drops the photos retrieved on the phone, so other tests see only the phone's own.</summary>
        public void Dispose() { DropRetrievedPhotos(); }

        internal static void DropRetrievedPhotos()
        {
            // The whole tree is deleted recursively; the Exists check keeps a test that retrieved
            // nothing from getting a DirectoryNotFoundException.
            if (Directory.Exists("/sdcard/DravezaData")) Directory.Delete("/sdcard/DravezaData", true);
        }

        internal static string Picture(string name)
        {
            // Base64 lets Assert.Equal compare whole files as strings, in the same form that
            // KioskPhotos returns.
            return Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(Servers.Program).Assembly.Location), "Pictures", name)));
        }

        /// <summary>What the launcher printed, the kiosk's folder emptied first.</summary>
        internal static string RunToKiosk(ServersFixture servers, string commands, string device = null)
        {
            // Only the subfolders are emptied, one per phone as KioskService saves them, so photos
            // from an earlier run are not counted.
            foreach (var folder in Directory.GetDirectories(servers.KioskFolder)) Directory.Delete(folder, true);
            return LauncherRun.Run(commands, device);
        }

        /// <summary>The photos the kiosk saved, in the order received.</summary>
        internal static string[] KioskPhotos(ServersFixture servers)
        {
            // Sorting the full paths gives the order received because KioskService names the files
            // photo1, photo2 and so on within each phone's subfolder.
            return Directory.GetFiles(servers.KioskFolder, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(f => Convert.ToBase64String(File.ReadAllBytes(f))).ToArray();
        }

        [Fact]
        public void SignInShowsTheAlbumsWithCoversThenTheAccountOnTheSourceChoice()
        {
            // Screens splits the launcher output per screen: index 4 is the albums screen, and
            // index 5 is the source choice reached by back.
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toFacebook + "back\n"));
            Assert.Contains("From FacebookAlbums by Next/NeedWebViewToLogin to FacebookLogin", File.ReadAllText("/sdcard/MelveRel/debug.txt"));
            Assert.Contains("== DisplayFacebookAlbumsActivity", screens[4]);
            Assert.Contains("image: image bitmap 320x240\n      name: \"Birthday\"", screens[4]);
            Assert.Contains("image: image bitmap 360x240\n      name: \"Holidays\"", screens[4]);
            Assert.Contains("name: \"Facebook\"\n      user: \"Alice Martin\"\n      [logoutIcon]", screens[5]);
        }

        [Fact]
        public void AlbumPhotosSelectedAreRetrievedThenSentToTheKiosk()
        {
            // Without the holder 1 line, Holidays photos 0 and 2 are picked: the 360x240 and
            // 400x300 bitmaps, saved as SocialImage0 and SocialImage1, which reach the kiosk as
            // dunes.jpg and lake.jpg.
            var screens = LauncherRun.Screens(RunToKiosk(m_servers, c_toFacebook + c_sendHolidays.Replace("row gridview 1 holder\n", "")));
            Assert.Contains("[holder]: image bitmap 360x240", screens[5]);
            Assert.Contains("[holder]: image bitmap 400x300", screens[5]);
            Assert.Contains("sendButton: \"Send 2 photos\"", screens[8]);
            Assert.Contains("== EndTransmissionActivity", screens[12]);
            var received = Directory.GetFiles("/sdcard/DravezaData/PhotosReceivedFromSocialDefault").Select(Path.GetFileName).OrderBy(f => f);
            Assert.Equal(new[] { "SocialImage0.jpg", "SocialImage1.jpg" }, received);
            Assert.Equal(new[] { Picture("Holidays/dunes.jpg"), Picture("Holidays/lake.jpg") }, KioskPhotos(m_servers));
        }

        [Fact]
        public void BackFromTheSignInPageLogsOutToTheSourceChoice()
        {
            // Empties the AppId in the phone's configuration, so the dialog address carries an
            // empty client_id= and the page shows Invalid App ID instead of signing in.
            var device = LauncherRun.DeviceWith(("\"AppId\" value=\"phototransfer-test\"", "\"AppId\" value=\"\""));
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toFacebook + "press backButton\n", device));
            Assert.Contains("== WebviewActivity", screens[4]);
            Assert.Contains("webview: http://127.0.0.1:8090/facebook/dialog/oauth?client_id=&", screens[4]);
            Assert.Contains("Invalid App ID", screens[4]);
            Assert.Contains("== SelectSourceActivity", screens[5]);
            Assert.DoesNotContain("user:", screens[5]);
            Assert.Contains("From FacebookLogin by Back/LoggedOut to SelectSource", File.ReadAllText("/sdcard/MelveRel/debug.txt"));
        }

        [Fact]
        public void LogOutIconSignsOutAndTheNextVisitSignsInAgain()
        {
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toFacebook + "back\nrow SocialNetworkListView 0 logoutIcon\nrow SocialNetworkListView 0\nwait 1500\n"));
            string trace = File.ReadAllText("/sdcard/MelveRel/debug.txt");
            // Split gives one more piece than there are matches, so subtracting one counts them:
            // both the first visit and the visit after logout go to FacebookLogin and set a token.
            Assert.Equal(2, trace.Split("to FacebookLogin\r\n").Length - 1);
            Assert.Equal(2, trace.Split("Set ControllerFacebook.FacebookAccessToken").Length - 1);
            Assert.Contains("name: \"Holidays\"", screens[8]);
        }

        [Fact]
        public void AFailedDownloadSendsThePhotosRetrievedSoFar()
        {
            // forest.png answers its thumbnail, then refuses its download: dunes.jpg is retrieved, forest.png fails, lake.jpg is not sent
            using (var graph = new GraphBetween((path, times) => path.EndsWith("/2004.png") && times > 1 ? "" : null))
            {
                // The phone's Graph address is swapped for the in-between listener. Photo 2004 is
                // forest.png: Birthday's two photos take 2001 and 2002, and Holidays' sorted
                // dunes.jpg, forest.png and lake.jpg take 2003 to 2005.
                var device = LauncherRun.DeviceWith(("http://127.0.0.1:8090/facebook/graph", graph.Address + "/facebook/graph"));
                RunToKiosk(m_servers, c_toFacebook + c_sendHolidays, device);
                Assert.Equal(new[] { Picture("Holidays/dunes.jpg") }, KioskPhotos(m_servers));
            }
        }

        // ---- rules ------------------------------------------------------------------------------

        internal static void UseThePhoneConfiguration()
        {
            // The rules tests call the app's classes in this process, so they are pointed at the
            // phone's Configuration.xml under the device folder.
            ActivityConfigurationManager.ConfigurationFile = Path.Combine(LauncherRun.DeviceFolder, "sdcard", "MelveRel", "Configuration.xml");
        }

        private static string SignInAnswer()
        {
            UseThePhoneConfiguration();
            ControllerFacebook.Dispose();
            // Redirects are not followed, so the Location of the dialog's answer is returned as
            // sent; .Result blocks because the facts are synchronous.
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                return http.GetAsync("http://127.0.0.1:8090/facebook/dialog/oauth?client_id=test&redirect_uri=" + c_successUrl).Result.Headers.Location.OriginalString;
        }

        [Fact]
        public void TheTokenOfTheSuccessAddressOpensTheGraph()
        {
            string answer = SignInAnswer();
            // Given the success address, the web view client returns true, meaning it handles the
            // load itself, and stores the token on the controller, which then holds the user and
            // both albums.
            Assert.True(new FacebookWebviewActivityClient(new WebviewActivity()).ShouldOverrideUrlLoading(null, answer));
            // Split on '#' and '&' takes the piece after '#', which has the form access_token=…,
            // the same form the refused-token test sets by hand.
            Assert.Equal(answer.Split('#', '&')[1], ControllerFacebook.Instance.FacebookAccessToken);
            Assert.True(ControllerFacebook.Instance.IsConnected());
            Assert.Equal("Alice Martin", ControllerFacebook.Instance.UserName);
            Assert.Equal(new[] { "Birthday", "Holidays" }, ControllerFacebook.Instance.Albums.Values.Select(a => a.Name));
            Assert.Equal(new[] { 2, 3 }, ControllerFacebook.Instance.Albums.Values.Select(a => a.NbPhotosInAlbum));
        }

        [Fact]
        public void AGraphAnswerWithoutAlbumsLeavesTheUserSignedInWithNoAlbum()
        {
            string answer = SignInAnswer();
            using (var graph = new GraphBetween((path, times) => path.EndsWith("/me/albums") ? "{\"data\":[]}" : null))
            {
                // A temporary configuration whose only setting is GraphUrl sends RequestAlbums to
                // the listener: the user still comes from the Graph replacement, but /me/albums
                // answers an empty list.
                File.WriteAllText(ActivityConfigurationManager.ConfigurationFile = Path.GetTempFileName(),
                    "<Configuration><Section name='Facebook'><Parameter name='GraphUrl' value='" + graph.Address + "/facebook/graph' /></Section></Configuration>");
                ControllerFacebook.Instance.FacebookAccessToken = answer.Split('#', '&')[1];
                // The albums are requested inside the using block, while the listener is still
                // open.
                ControllerFacebook.Instance.RequestAlbums();
            }
            Assert.True(ControllerFacebook.Instance.IsConnected());
            Assert.Equal("Alice Martin", ControllerFacebook.Instance.UserName);
            Assert.Empty(ControllerFacebook.Instance.Albums);
        }

        [Fact]
        public void ARefusedTokenGivesNoUserAndNoAlbums()
        {
            SignInAnswer();
            // A token the Graph replacement never issued, written in the access_token= form that
            // the success address gives.
            ControllerFacebook.Instance.FacebookAccessToken = "access_token=0123456789abcdef";
            ControllerFacebook.Instance.RequestAlbums();
            Assert.True(ControllerFacebook.Instance.IsConnected()); // the albums screen shows none, it does not ask to sign in again
            Assert.Null(ControllerFacebook.Instance.UserName);
            Assert.Null(ControllerFacebook.Instance.Albums);
        }

        /// <summary>Stands between the app and the Graph replacement: answers a path itself where the rule gives a body
        /// (given the times that path was asked; "" refuses it), and passes the rest on.</summary>
        private sealed class GraphBetween : IDisposable
        {
            private readonly HttpListener m_listener = new HttpListener();
            private readonly HttpClient m_http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseProxy = false });
            /// <summary>
            /// Counts how many times each path has been requested, which is given to the rule as
            /// its second argument.
            /// </summary>
            private readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> m_asked = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();

            public GraphBetween(Func<string, int, string> rule)
            {
                // A TcpListener on port 0 gets a free port from the system; the port is then
                // released and handed to the HttpListener.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                m_listener.Prefixes.Add(Address + "/");
                m_listener.Start();
                // Requests are served one at a time on a pool thread; Dispose closes the listener,
                // which ends the loop.
                Task.Run(() =>
                {
                    while (m_listener.IsListening)
                    {
                        var context = m_listener.GetContext();
                        // AddOrUpdate gives 1 on the first request for a path and adds one on each
                        // later request: for /2004.png the thumbnail is request 1 and is passed
                        // on, the download is request 2 and is refused.
                        string path = context.Request.Url.AbsolutePath, body = rule(path, m_asked.AddOrUpdate(path, 1, (p, n) => n + 1));
                        var message = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), "http://127.0.0.1:8090" + context.Request.RawUrl);
                        // PictureUrl builds addresses from the request's Host, so keeping the
                        // listener's authority makes those picture addresses lead back through
                        // this listener, where the rule can refuse them.
                        message.Headers.Host = context.Request.Url.Authority;
                        // When the rule gives a body, nothing is forwarded and answer is null,
                        // which a using statement accepts.
                        using (var answer = body != null ? null : m_http.Send(message))
                        {
                            // An empty body gives 503, any other body 200, and a forwarded answer
                            // keeps its own status.
                            context.Response.StatusCode = body == "" ? 503 : answer == null ? 200 : (int)answer.StatusCode;
                            if (answer != null && answer.Headers.Location != null) context.Response.RedirectLocation = answer.Headers.Location.OriginalString;
                            var bytes = answer != null ? answer.Content.ReadAsByteArrayAsync().Result : System.Text.Encoding.UTF8.GetBytes(body);
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            context.Response.Close();
                        }
                    }
                });
            }

            public string Address { get; private set; }

            public void Dispose() { m_listener.Close(); }
        }
    }
}
