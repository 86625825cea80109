// Stand-in for Instagram: the authorize page (/instagram/oauth/authorize) answers at once as the signed-in account would,
// with a redirect to the app's redirect_uri carrying a new code; the token exchange (/instagram/oauth/access_token) gives
// an access token for a code it issued (once); the API (/instagram/v1/users/self/media/recent) answers the account's
// recent media and /instagram/pictures/... the pictures, built from the pictures folder. A call without a token it issued is refused.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public class InstagramService
    {
        private readonly PictureFolder m_pictures = new PictureFolder();
        private readonly Dictionary<string, string> m_codes = new Dictionary<string, string>();
        private readonly HashSet<string> m_tokens = new HashSet<string>();

        public async Task Handle(HttpContext context)
        {
            var request = context.Request;
            string path = request.Path.Value.TrimEnd('/');
            if (path == "/instagram/oauth/authorize")
            {
                string client = request.Query["client_id"], redirect = request.Query["redirect_uri"];
                // Any client_id is accepted here, while the real Instagram authorize page refuses
                // one that names no registered app.
                if (string.IsNullOrEmpty(client) || string.IsNullOrEmpty(redirect) || request.Query["response_type"] != "code")
                {
                    await PictureFolder.Json(context, 400, new { code = 400, error_type = "OAuthException", error_message = "You must include a valid client_id, response_type, and redirect_uri parameters" });
                    return;
                }
                string code = PictureFolder.NewSecret();
                lock (m_codes) m_codes[code] = client + " " + redirect;
                System.Console.WriteLine("Instagram: " + m_pictures.Login + " authorized app " + client + ", code " + code);
                context.Response.Redirect(redirect + "?code=" + code);
                return;
            }
            if (path == "/instagram/oauth/access_token" && request.Method == "POST")
            {
                var form = await request.ReadFormAsync();
                string issued, token = m_pictures.UserId + "." + PictureFolder.NewSecret(); // the user's id, then a secret
                bool granted;
                // The client_secret is not checked against a registered app secret here, unlike
                // the real Instagram token exchange, which refuses a wrong one.
                lock (m_codes) granted = m_codes.Remove((string)form["code"] ?? "", out issued) && issued == form["client_id"] + " " + form["redirect_uri"] && form["client_secret"] != "";
                if (!granted)
                {
                    await PictureFolder.Json(context, 400, new { code = 400, error_type = "OAuthException", error_message = "Matching code was not found or was already used." });
                    return;
                }
                lock (m_tokens) m_tokens.Add(token);
                System.Console.WriteLine("Instagram: code exchanged for token " + token);
                await PictureFolder.Json(context, 200, new
                {
                    access_token = token,
                    user = new { id = m_pictures.UserId, username = m_pictures.Login, full_name = m_pictures.UserName }
                });
                return;
            }
            string asked = request.Query["access_token"];
            bool valid;
            lock (m_tokens) valid = asked != null && m_tokens.Contains(asked);
            if (!valid)
            {
                System.Console.WriteLine("Instagram: refused " + request.Path + " (token " + asked + ")");
                await PictureFolder.Json(context, 400, new { meta = new { code = 400, error_type = "OAuthAccessTokenException", error_message = "The access_token provided is invalid." } });
                return;
            }
            if (path.StartsWith("/instagram/pictures/") && await m_pictures.ServePicture(context, path.Substring("/instagram/pictures/".Length)))
                return;
            if (path == "/instagram/v1/users/self/media/recent")
            {
                // Thumbnail and standard_resolution give the same full-size picture here, while
                // the real API gives a smaller image for the thumbnail.
                var media = m_pictures.Albums.SelectMany(a => a.Photos).Reverse().Select(p => new
                {
                    id = p.Id + "_" + m_pictures.UserId,
                    type = "image",
                    images = new
                    {
                        thumbnail = new { url = PictureFolder.PictureUrl(request, "instagram", p, asked) },
                        standard_resolution = new { url = PictureFolder.PictureUrl(request, "instagram", p, asked) }
                    }
                });
                await PictureFolder.Json(context, 200, new { meta = new { code = 200 }, data = media });
                return;
            }
            await PictureFolder.Json(context, 404, new { meta = new { code = 404, error_type = "APINotFoundError", error_message = "this request path was not found" } });
        }
    }
}
