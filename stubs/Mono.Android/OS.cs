// Stand-in for the Android platform: Android.OS, Android.Text, Android.Util, Android.Graphics.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Runtime;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IParcelable
    {
    }

    /// <summary>DoInBackground on a worker, then OnPostExecute on the UI thread.</summary>
    public abstract class AsyncTask : Java.Lang.Object
    {
        protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] native_parms);

        protected virtual void OnPostExecute(Java.Lang.Object result) { }

        public AsyncTask Execute(params Java.Lang.Object[] parameters)
        {
            // Each call starts its own thread-pool task, and a second Execute on the same object
            // is not refused. Android runs tasks one at a time by default and throws
            // IllegalStateException on a second execute.
            Task.Run(() =>
            {
                Java.Lang.Object result;
                try
                {
                    result = DoInBackground(parameters);
                }
                catch (Exception e)
                {
                    // An exception from DoInBackground is only printed, and OnPostExecute is
                    // skipped. On Android, such an exception ends the app.
                    Console.Error.WriteLine("Exception in AsyncTask: " + e);
                    return;
                }
                Host.Post(() => OnPostExecute(result));
            });
            return this;
        }
    }

    /// <summary>Memory figures, taken from the .NET garbage collector.</summary>
    public static class Debug
    {
        public static long NativeHeapSize { get { return GC.GetGCMemoryInfo().HeapSizeBytes; } }

        public static long NativeHeapAllocatedSize { get { return GC.GetTotalMemory(false); } }

        public static long NativeHeapFreeSize { get { return Math.Max(0, NativeHeapSize - NativeHeapAllocatedSize); } }
    }
}

namespace Android.Text
{
    public interface ISpanned
    {
    }

    public static class Html
    {
        private class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string m_text;

            public Spanned(string text) { m_text = text; }

            public override string ToString() { return m_text; }
        }

        /// <summary>The text of an HTML page: paragraphs and line breaks kept, tags out, entities decoded.</summary>
        public static ISpanned FromHtml(string source)
        {
            string text = System.Text.RegularExpressions.Regex.Replace(source, "<(head|script|style)[^>]*>.*?</\\1>", "", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "\\s+", " ");
            text = System.Text.RegularExpressions.Regex.Replace(text, "<br\\s*/?>|</(p|div|h\\d|li)>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "");
            text = System.Text.RegularExpressions.Regex.Replace(text, " *\n *", "\n");
            // The result is plain text with no styling spans, unlike Android's FromHtml.
            return new Spanned(System.Net.WebUtility.HtmlDecode(text).Trim());
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Dip = 1
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle
    {
        Bold = 1
    }

    public class Typeface : Java.Lang.Object
    {
        private string m_name;

        /// <summary>Fails as Android does when the asset is missing.</summary>
        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path)
        {
            if (!File.Exists(Host.AssetPath(path))) throw new Java.Lang.RuntimeException("native typeface cannot be made");
            return new Typeface { m_name = path };
        }

        public override string ToString() { return m_name; }
    }

    public class Rect : Java.Lang.Object
    {
        public int Right { get; set; }

        public int Bottom { get; set; }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, string source)
        {
            Width = width;
            Height = height;
            Source = source;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        internal string Source { get; private set; }

        public bool IsRecycled { get; private set; }

        /// <summary>
        /// This only sets the flag, since the bitmap holds no pixels to free.
        /// </summary>
        public void Recycle() { IsRecycled = true; }

        public override string ToString() { return "bitmap " + Width + "x" + Height + (Source == null ? "" : " of " + Source); }
    }

    /// <summary>Reads the width and height of PNG, JPEG and GIF data; null for data that is no image.</summary>
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public bool InPurgeable { get; set; }

            public bool InInputShareable { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) { return DecodeFile(pathName, null); }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName)) return null;
            return Decode(File.ReadAllBytes(pathName), opts, Path.GetFileName(pathName));
        }

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            return Decode(data.ToArray(), opts, null);
        }

        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            var path = Host.ResourcePath("drawable", Host.GetResourceName(id, "drawable"));
            return path == null ? null : Decode(File.ReadAllBytes(path), null, Path.GetFileNameWithoutExtension(path));
        }

        internal static Bitmap Decode(byte[] data, Options opts, string source)
        {
            int width, height;
            if (!ReadSize(data, out width, out height))
            {
                if (opts != null) opts.OutWidth = opts.OutHeight = -1;
                return null;
            }
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                if (opts.InJustDecodeBounds) return null;
            }
            // Any sample size divides the dimensions directly, while Android rounds it down to a
            // power of two. For a 300-pixel width and sample 3, this stub gives 100, where Android
            // would use 2 and give 150.
            int sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
            return new Bitmap(Math.Max(1, width / sample), Math.Max(1, height / sample), source);
        }

        private static bool ReadSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d.Length >= 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
            {
                width = d[6] | d[7] << 8;
                height = d[8] | d[9] << 8;
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length && d[i] == 0xFF)
                {
                    int marker = d[i + 1];
                    int length = d[i + 2] << 8 | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = d[i + 5] << 8 | d[i + 6];
                        width = d[i + 7] << 8 | d[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        private readonly int m_resId;

        public interface ICallback
        {
        }

        internal Drawable(int resId) { m_resId = resId; }

        public void SetCallback(ICallback callback) { }

        public override string ToString() { return Host.GetResourceName(m_resId, "drawable"); }
    }
}
