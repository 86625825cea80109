// Stand-in for Facebook: the sign-in dialog (/facebook/dialog/oauth) answers at once as the signed-in account would, with
// a redirect to the app's redirect_uri carrying a new access token; the Graph API (/facebook/graph/...) answers the calls
// the app makes (the user, the albums, an album's photos, pictures, revoking the app's permissions) and the pictures
// (/facebook/pictures/...), built from the pictures folder. A call without a token it issued is refused.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public class FacebookService
    {
        private readonly PictureFolder m_pictures = new PictureFolder();
        private readonly HashSet<string> m_tokens = new HashSet<string>();

        public async Task Handle(HttpContext context)
        {
            var request = context.Request;
            string[] path = request.Path.Value.Substring("/facebook/".Length).Split('/');
            if (string.Join("/", path) == "dialog/oauth")
            {
                await SignIn(context);
                return;
            }
            string token = request.Query["access_token"];
            bool valid;
            lock (m_tokens) valid = token != null && m_tokens.Contains(token);
            if (!valid)
            {
                System.Console.WriteLine("Facebook: refused " + request.Path + " (token " + token + ")");
                await PictureFolder.Json(context, 400, new { error = new { message = "Invalid OAuth access token.", type = "OAuthException", code = 190 } });
                return;
            }
            if (path.Length == 2 && path[0] == "pictures" && await m_pictures.ServePicture(context, path[1]))
                return;
            if (path.Length < 2 || path[0] != "graph")
            {
                context.Response.StatusCode = 404;
                return;
            }
            string node = path[1], edge = path.Length > 2 ? path[2] : "";
            var album = m_pictures.Albums.FirstOrDefault(a => a.Id == node);
            var photo = m_pictures.FindPhoto(node);
            if (node == "me" && edge == "")
                await PictureFolder.Json(context, 200, new { id = m_pictures.UserId, name = m_pictures.UserName });
            else if (node == "me" && edge == "albums")
                await PictureFolder.Json(context, 200, new
                {
                    data = m_pictures.Albums.Select(a => new { id = a.Id, name = a.Name, count = a.Photos.Count, cover_photo = new { id = a.Photos.First().Id } })
                });
            else if (node == "me" && edge == "permissions" && request.Method == "DELETE")
            {
                // Removes only the token used for this call; Facebook revokes the app's
                // permissions, so every token the user gave the app stops working.
                lock (m_tokens) m_tokens.Remove(token);
                System.Console.WriteLine("Facebook: permissions revoked for token " + token);
                await PictureFolder.Json(context, 200, new { success = true });
            }
            else if (album != null && edge == "photos")
                await PictureFolder.Json(context, 200, new
                {
                    data = album.Photos.Take(int.TryParse(request.Query["limit"], out int limit) ? limit : 25).Select(p => new { id = p.Id, picture = PictureFolder.PictureUrl(request, "facebook", p, token), source = PictureFolder.PictureUrl(request, "facebook", p, token) })
                });
            else if ((album != null || photo != null) && edge == "picture")
                context.Response.Redirect(PictureFolder.PictureUrl(request, "facebook", photo ?? album.Photos.First(), token));
            else
                await PictureFolder.Json(context, 404, new { error = new { message = "Unknown path components: /" + string.Join("/", path.Skip(1)), type = "OAuthException", code = 2500 } });
        }

        private async Task SignIn(HttpContext context)
        {
            string appId = context.Request.Query["client_id"], redirect = context.Request.Query["redirect_uri"];
            // Any non-empty client_id and redirect_uri pass in this stub; Facebook also requires a
            // registered app and a redirect_uri that its settings allow.
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(redirect))
            {
                context.Response.StatusCode = 400;
                context.Response.ContentType = "text/html";
                await context.Response.WriteAsync("<html><head><title>Error</title></head><body><h1>Facebook</h1><p>Invalid App ID: the sign-in names no application or no redirect_uri.</p></body></html>");
                return;
            }
            string token = PictureFolder.NewSecret();
            lock (m_tokens) m_tokens.Add(token);
            System.Console.WriteLine("Facebook: " + m_pictures.UserName + " signed in for app " + appId + ", token " + token);
            // The token never expires in this stub, whatever expires_in says; Facebook stops
            // accepting it after that many seconds.
            context.Response.Redirect(redirect + "#access_token=" + token + "&expires_in=5183999");
        }
    }
}
