// Stand-in for the Android platform: Android.Content (contexts, intents, receivers, resources, assets, package manager).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string WifiService = "wifi";
        public const string LocationService = "location";

        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> s_receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public Res.Resources Resources { get { return Res.Resources.Instance; } }

        public Res.AssetManager Assets { get { return Res.AssetManager.Instance; } }

        public string PackageName { get { return Host.PackageName; } }

        public ContentResolver ContentResolver { get { return ContentResolver.Instance; } }

        public PM.PackageManager PackageManager { get { return PM.PackageManager.Instance; } }

        public string GetString(int resId) { return Resources.GetString(resId); }

        public string GetText(int resId) { return Resources.GetText(resId); }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case WifiService: return Net.Wifi.WifiManager.Instance;
                case LocationService: return Locations.LocationManager.Instance;
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            App.Activity.Launch(intent);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            // Registrations go into one static list shared by every context. This stub always
            // returns null, unlike Android, which returns the last sticky broadcast that matches
            // the filter.
            lock (s_receivers) { s_receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter)); }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // A receiver that was never registered is silently ignored here, unlike Android, which
            // throws an IllegalArgumentException.
            lock (s_receivers) { s_receivers.RemoveAll(r => r.Key == receiver); }
        }

        /// <summary>Delivers a broadcast to the receivers registered for its action, on the UI thread.</summary>
        internal static void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (s_receivers) { receivers = s_receivers.Where(r => r.Value.Actions.Contains(intent.Action)).Select(r => r.Key).ToList(); }
            foreach (var receiver in receivers)
                Host.Post(() => receiver.OnReceive(App.Application.Context, intent));
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter() { }

        public IntentFilter(string action) { Actions.Add(action); }

        public void AddAction(string action) { Actions.Add(action); }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> m_extras = new Dictionary<string, object>();

        /// <summary>The activity class the intent names, or null for a system one.</summary>
        internal Type Component;

        public Intent(Context context, Type type) { Component = type; }

        public Intent(string action) { Action = action; }

        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }

        public Net.Uri Data { get; set; }

        public string DataString { get { return Data == null ? null : Data.ToString(); } }

        public Intent PutExtra(string name, string value) { m_extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { m_extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { m_extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { m_extras[name] = value; return this; }

        public Intent PutExtras(Intent source)
        {
            foreach (var extra in source.m_extras) m_extras[extra.Key] = extra.Value;
            return this;
        }

        private T Get<T>(string name, T defaultValue)
        {
            object value;
            return m_extras.TryGetValue(name, out value) && value is T ? (T)value : defaultValue;
        }

        public string GetStringExtra(string name) { return Get<string>(name, null); }
        public bool GetBooleanExtra(string name, bool defaultValue) { return Get(name, defaultValue); }
        public int GetIntExtra(string name, int defaultValue) { return Get(name, defaultValue); }
        public IParcelable GetParcelableExtra(string name) { return Get<IParcelable>(name, null); }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        public Database.ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return Provider.MediaStore.Query(uri, projection, selection, selectionArgs, sortOrder);
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // The package argument is ignored in this stub, unlike Android, which looks the name
            // up in that package.
            return Host.GetIdentifier(name, defType);
        }

        public string GetString(int id) { return Host.GetString(id); }

        public string GetText(int id) { return Host.GetString(id); }

        public Graphics.Drawables.Drawable GetDrawable(int id)
        {
            if (Host.GetResourceName(id, "drawable") == "")
                throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
            return new Graphics.Drawables.Drawable(id);
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName)
        {
            var path = Host.AssetPath(fileName);
            if (!File.Exists(path)) throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags
    {
        MetaData = 128
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string message) : base(message) { }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is found here and the flags are ignored, unlike Android,
            // which looks up any installed package.
            if (packageName != Host.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = Host.PackageName, VersionName = Host.VersionName };
        }
    }
}

namespace Java.IO
{
    public class FileNotFoundException : Java.Lang.Exception
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
