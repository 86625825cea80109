/*
 * Drives the Instagram source through the launcher, against the servers of the "servers"
 * collection, and calls ControllerInstagram directly for the sign-in rules. The flow tests sign
 * in, select grid rows and send them to the kiosk, or log out from the grid. The rule tests give
 * SetAuthorizeCode a redirect address and check the error, the session, the user name and the
 * events raised. Photos retrieved during a test are dropped by Dispose.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Xunit;

namespace PhotoTransfer.Tests
{
    /// <summary>Instagram: sign-in in the web view, the user's photos retrieved and sent, log out; the redirect and token exchange rules.</summary>
    [Collection("servers")]
    public class InstagramTests : System.IDisposable
    {
        /// <summary>
        /// Instagram is row 1 of the source list. The 1500 ms wait lets the sign-in in the web view
        /// finish, so screen 4 is the photo grid.
        /// </summary>
        private const string c_toInstagram = "wait 600\npress transfer_photos_button_relative\nrow SocialNetworkListView 1\nwait 1500\n";
        private readonly ServersFixture m_servers;

        public InstagramTests(ServersFixture servers) { m_servers = servers; }

        /// <summary>
        /// xUnit disposes the test class after each test, so the photos retrieved by one test do
        /// not remain for the next.
        /// </summary>
        public void Dispose() { FacebookTests.DropRetrievedPhotos(); }

        [Fact]
        public void SignInShowsThePhotosUnderTheBannerAndTheSelectedOnesAreSent()
        {
            var screens = LauncherRun.Screens(FacebookTests.RunToKiosk(m_servers, c_toInstagram
                + "row gridview 0 holder\nrow gridview 3 holder\npress sendButtonLayout\nwait 1000\nrow AccessPointListView 0\nwait 3000\n"));
            // The trace shows the passage from the photos screen to the web view sign-in.
            Assert.Contains("From InstagramPhotos by Next/NeedWebViewToLogin to InstagramLogin", File.ReadAllText("/sdcard/MelveRel/debug.txt"));
            Assert.Contains("instagramBanner: image instagram_banner", screens[4]);
            Assert.Contains("gridview: 5 rows\n    row 0:\n      [holder]: image bitmap 400x300", screens[4]);
            Assert.Contains("sendButton: \"Send 2 photos\"", screens[6]);
            Assert.Contains("== EndTransmissionActivity", screens[10]);
            // Rows 0 and 3 were selected. The kiosk receives exactly their pictures, in that
            // order.
            Assert.Equal(new[] { FacebookTests.Picture("Holidays/lake.jpg"), FacebookTests.Picture("Birthday/candles.png") }, FacebookTests.KioskPhotos(m_servers));
        }

        [Fact]
        public void LogOutButtonOnTheGridSignsOutAndLeavesNothingToSelect()
        {
            // After log out the grid has no rows, so select all leaves the same screen in place.
            // Back then shows the sources with no user line.
            var screens = LauncherRun.Screens(LauncherRun.Run(c_toInstagram + "press plusOrLogoutButton\npress selectAllButton\nback\n"));
            Assert.Contains("gridview: 5 rows", screens[4]);
            Assert.Contains("gridview: 0 rows", screens[5]);
            Assert.StartsWith("== DisplayPhotosActivity", screens[6]);
            Assert.Contains("== SelectSourceActivity", screens[7]);
            Assert.DoesNotContain("user:", screens[7]);
        }

        // ---- rules ------------------------------------------------------------------------------

        private static void SignedOut()
        {
            // Each rule test starts here, so that the phone configuration is in use and the
            // Instagram controller left by another test is disposed.
            FacebookTests.UseThePhoneConfiguration();
            ControllerInstagram.Dispose();
        }

        [Fact]
        public void TheCodeOfTheRedirectIsExchangedThenGivesTheImages()
        {
            SignedOut();
            string answer;
            // Automatic redirects are off, so the authorize answer's Location header is read
            // instead of followed. That header is the app's redirect address carrying the code.
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                answer = http.GetAsync("http://127.0.0.1:8090/instagram/oauth/authorize/?client_id=phototransfer-test&redirect_uri=ixnemex://instagram&response_type=code")
                    .Result.Headers.Location.OriginalString;
            List<StatedImage> given = null;
            // The images are checked right after SetAuthorizeCode returns, so this event is
            // expected to have been raised by then.
            ControllerInstagram.Instance.OnUserImagesUrlRequestFinished += images => given = images;
            InstError error;
            ControllerInstagram.Instance.SetAuthorizeCode(answer, out error);
            Assert.Null(error);
            Assert.True(ControllerInstagram.Instance.IsConnected());
            Assert.Equal("alice_martin", ControllerInstagram.Instance.UserName);
            Assert.Equal(5, given.Count);
            Assert.All(given, image => Assert.Equal(StatedImage.EImageType.Instagram, image.ImageType));
            // Each image address carries the access token as a query parameter.
            Assert.Contains("/instagram/pictures/2005.jpg?access_token=", given[0].FullSizeImageSource);
        }

        [Fact]
        public void AnErrorRedirectGivesTheErrorAndNoSession()
        {
            SignedOut();
            InstError error;
            // The three error fields of the query are read into InstError, and the plus signs in
            // the description become spaces.
            ControllerInstagram.Instance.SetAuthorizeCode("ixnemex://instagram?error=access_denied&error_reason=user_denied&error_description=The+user+denied+your+request.", out error);
            Assert.Equal("access_denied", error.Error);
            Assert.Equal("user_denied", error.ErrorReason);
            Assert.Equal("The user denied your request.", error.ErrorDescription);
            Assert.False(ControllerInstagram.Instance.IsConnected());
        }

        [Fact]
        public void ARefusedTokenExchangeIsReportedAndGivesNoSession()
        {
            SignedOut();
            int status = 0;
            ControllerInstagram.Instance.OnAccessTokenRequestFailed += (code, text) => status = code;
            InstError error;
            // The server never issued this code. The redirect itself parses without error, but the
            // token exchange answers 400, which is reported through OnAccessTokenRequestFailed,
            // and no session or user name follows.
            ControllerInstagram.Instance.SetAuthorizeCode("ixnemex://instagram?code=0123456789abcdef", out error);
            Assert.Null(error);
            Assert.Equal(400, status);
            Assert.False(ControllerInstagram.Instance.IsConnected());
            Assert.Null(ControllerInstagram.Instance.UserName);
        }
    }
}
