// Stand-in for the Android platform: Android.Provider (the media store over the phone's storage, secure settings),
// Android.Database, Android.Net.Uri.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string m_uri;

        private Uri(string uri) { m_uri = uri; }

        public static Uri Parse(string uriString) { return new Uri(uriString); }

        public override string ToString() { return m_uri; }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }

        bool MoveToFirst();

        bool MoveToNext();

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);

        int GetInt(int columnIndex);

        void Close();
    }
}

namespace Android.Media
{
    /// <summary>Holds the namespace the app imports; the app calls none of its members.</summary>
    public class MediaScannerConnection : Java.Lang.Object
    {
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind
    {
        MicroKind = 3
    }

    public static class BaseColumns
    {
        public const string Id = "_id";
    }

    /// <summary>The image files under the phone's storage (/sdcard): bucket = folder.</summary>
    public static class MediaStore
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly string[] s_extensions = { ".jpg", ".jpeg", ".png", ".gif" };
        internal static string StorageRoot = "/sdcard";

        public static class Images
        {
            public static class ImageColumns
            {
                public const string BucketDisplayName = "bucket_display_name";
                public const string BucketId = "bucket_id";
            }

            public static class Media
            {
                public static readonly Net.Uri ExternalContentUri = Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string Id = "_id";
                    public const string BucketDisplayName = "bucket_display_name";
                    public const string BucketId = "bucket_id";
                    public const string Data = "_data";
                }
            }

            public static class Thumbnails
            {
                /// <summary>A micro thumbnail (96x96 at most) of the image with that id, or null.</summary>
                public static Graphics.Bitmap GetThumbnail(ContentResolver cr, long origId, ThumbnailKind kind, Graphics.BitmapFactory.Options options)
                {
                    string path;
                    lock (s_ids) { path = s_ids.Where(i => i.Value == origId).Select(i => i.Key).FirstOrDefault(); }
                    if (path == null || !File.Exists(path)) return null;
                    var bounds = new Graphics.BitmapFactory.Options { InJustDecodeBounds = true };
                    Graphics.BitmapFactory.DecodeFile(path, bounds);
                    if (bounds.OutWidth <= 0) return null;
                    // The kind and options are ignored and the aspect ratio is kept. A 1000x600
                    // image gives sample 10 and a 100x60 bitmap, not Android's 96x96 micro
                    // thumbnail.
                    var decode = new Graphics.BitmapFactory.Options { InSampleSize = Math.Max(1, Math.Max(bounds.OutWidth, bounds.OutHeight) / 96) };
                    return Graphics.BitmapFactory.DecodeFile(path, decode);
                }
            }
        }

        private static int IdOf(string path)
        {
            lock (s_ids)
            {
                int id;
                if (!s_ids.TryGetValue(path, out id)) s_ids[path] = id = s_ids.Count + 1;
                return id;
            }
        }

        internal static Database.ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var rows = new List<Dictionary<string, string>>();
            if (Directory.Exists(StorageRoot))
            {
                // The uri is ignored, so every query lists the image files under StorageRoot. Any
                // path with a part starting with a dot is skipped.
                var files = Directory.EnumerateFiles(StorageRoot, "*", SearchOption.AllDirectories)
                    .Where(f => s_extensions.Contains(Path.GetExtension(f).ToLowerInvariant()) && !f.Split('/').Any(p => p.StartsWith(".")))
                    .OrderBy(f => f, StringComparer.Ordinal);
                foreach (var file in files)
                {
                    string folder = Path.GetDirectoryName(file);
                    // The bucket id comes from the folder string's GetHashCode, which .NET
                    // randomises per process. Unlike Android's stable value, it therefore holds
                    // only within one run.
                    rows.Add(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "_id", IdOf(file).ToString() },
                        { "_data", file },
                        { "bucket_display_name", Path.GetFileName(folder) },
                        { "bucket_id", ((uint)folder.GetHashCode()).ToString() },
                        { "datetaken", new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeMilliseconds().ToString() },
                    });
                }
            }
            if (selection != null)
            {
                // Only a single "column = ?" condition, with its first argument, is understood.
                // Anything else throws ArgumentException, unlike Android's full SQL selection.
                var condition = System.Text.RegularExpressions.Regex.Match(selection, "^\\s*(\\w+)\\s*=\\s*\\?\\s*$");
                if (!condition.Success) throw new ArgumentException("selection not understood: " + selection);
                rows = rows.Where(r => r[condition.Groups[1].Value] == selectionArgs[0]).ToList();
            }
            if (sortOrder != null)
            {
                var parts = sortOrder.Trim().Split(' ');
                // Sorting uses only the first word as the column and compares its values as
                // numbers. Values that are not numeric count as 0.
                Func<Dictionary<string, string>, long> key = r => { long n; return long.TryParse(r[parts[0]], out n) ? n : 0; };
                rows = parts.Length > 1 && parts[1].ToUpperInvariant() == "DESC" ? rows.OrderByDescending(key).ToList() : rows.OrderBy(key).ToList();
            }
            return new Cursor(projection, rows);
        }

        private class Cursor : Java.Lang.Object, Database.ICursor
        {
            private readonly string[] m_columns;
            private readonly List<Dictionary<string, string>> m_rows;
            private int m_position = -1;

            public Cursor(string[] columns, List<Dictionary<string, string>> rows)
            {
                m_columns = columns;
                m_rows = rows;
            }

            public int Count { get { return m_rows.Count; } }

            public bool MoveToFirst() { m_position = 0; return m_rows.Count > 0; }

            public bool MoveToNext() { m_position++; return m_position < m_rows.Count; }

            public int GetColumnIndex(string columnName) { return Array.IndexOf(m_columns, columnName); }

            public string GetString(int columnIndex) { return m_rows[m_position][m_columns[columnIndex]]; }

            public int GetInt(int columnIndex) { return int.Parse(GetString(columnIndex)); }

            public void Close() { }
        }
    }

    /// <summary>The phone's secure settings, from its description file ("androidId", "secure").</summary>
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";

        public class SettingNotFoundException : Java.Lang.Exception
        {
            public SettingNotFoundException(string message) : base(message) { }
        }

        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name == AndroidId) return Host.DeviceValue("androidId").ValueKind == System.Text.Json.JsonValueKind.String ? Host.DeviceValue("androidId").GetString() : null;
                var secure = Host.DeviceValue("secure");
                System.Text.Json.JsonElement value;
                return secure.ValueKind == System.Text.Json.JsonValueKind.Object && secure.TryGetProperty(name, out value) ? value.ToString() : null;
            }

            public static int GetInt(ContentResolver resolver, string name)
            {
                int value;
                if (!int.TryParse(GetString(resolver, name), out value)) throw new SettingNotFoundException(name);
                return value;
            }
        }
    }
}
