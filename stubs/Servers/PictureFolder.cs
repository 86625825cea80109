// Stand-in data for the Facebook and Instagram replacements: the account and its pictures, read from the folder
// Pictures beside the program (account.json: the account; each subfolder an album, its .jpg and .png files its photos).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public class PictureFolder
    {
        public class Photo
        {
            public string Id;
            public string File;
        }

        public class Album
        {
            public string Id;
            public string Name;
            public List<Photo> Photos = new List<Photo>();
        }

        public PictureFolder()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Pictures");
            var account = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "account.json"))).RootElement;
            UserId = account.GetProperty("id").GetString();
            UserName = account.GetProperty("name").GetString();
            Login = account.GetProperty("username").GetString();
            int photoId = 2000;
            foreach (var directory in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
            {
                var album = new Album { Id = (1001 + Albums.Count).ToString(), Name = Path.GetFileName(directory) };
                foreach (var file in Directory.GetFiles(directory).Where(f => f.EndsWith(".jpg") || f.EndsWith(".png")).OrderBy(f => f, StringComparer.Ordinal))
                    album.Photos.Add(new Photo { Id = (++photoId).ToString(), File = file });
                Albums.Add(album);
            }
        }

        public string UserId { get; private set; }

        public string UserName { get; private set; }

        public string Login { get; private set; }

        public List<Album> Albums { get; } = new List<Album>();

        public Photo FindPhoto(string id)
        {
            return Albums.SelectMany(a => a.Photos).FirstOrDefault(p => p.Id == id);
        }

        /// <summary>The address of a photo's picture, carrying the token it is asked with.</summary>
        public static string PictureUrl(HttpRequest request, string service, Photo photo, string token)
        {
            // These addresses lead back to this server and work only with the access token, while
            // the real Facebook and Instagram give CDN picture addresses that need no token.
            return request.Scheme + "://" + request.Host + "/" + service + "/pictures/" + photo.Id + Path.GetExtension(photo.File) + "?access_token=" + token;
        }

        /// <summary>Answers /SERVICE/pictures/ID.EXT with the photo's file; false when no photo has that name.</summary>
        public async Task<bool> ServePicture(HttpContext context, string name)
        {
            var photo = FindPhoto(Path.GetFileNameWithoutExtension(name));
            if (photo == null || Path.GetExtension(photo.File) != Path.GetExtension(name)) return false;
            context.Response.ContentType = photo.File.EndsWith(".png") ? "image/png" : "image/jpeg";
            await context.Response.Body.WriteAsync(File.ReadAllBytes(photo.File));
            return true;
        }

        public static Task Json(HttpContext context, int status, object value)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonSerializer.Serialize(value));
        }

        public static string NewSecret() { return Guid.NewGuid().ToString("N"); }
    }
}
