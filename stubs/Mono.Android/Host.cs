// Stand-in for the Android platform: the host's side (UI thread, the app's resources and manifest,
// the stand-in phone's description, what is shown). The launcher and the tests drive the app through it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    /// <summary>
    /// Empty in this stub, unlike Xamarin's IJavaObject, which extends IDisposable and has a Handle
    /// property for the Java peer.
    /// </summary>
    public interface IJavaObject
    {
    }

    public static class Host
    {
        private static readonly BlockingCollection<Action> s_uiQueue = new BlockingCollection<Action>();
        private static Thread s_uiThread;
        private static int s_pending;
        private static DateTime s_lastUiWork = DateTime.Now;

        internal static Type ResourceType;
        internal static string BaseDirectory;
        internal static string PackageName = "";
        internal static string VersionName = "";
        internal static Dictionary<string, string> Strings = new Dictionary<string, string>();
        internal static JsonElement Device;
        internal static readonly List<object> Stack = new List<object>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> Toasts = new List<string>();
        internal static readonly object StackLock = new object();

        /// <summary>True once the app has no activity left and nothing more to do.</summary>
        public static bool Exited
        {
            get { lock (StackLock) { return s_started && Stack.Count == 0 && s_pending == 0; } }
        }

        private static bool s_started;

        /// <summary>Loads the app's resources and manifest from the assembly's folder and the phone's description file.</summary>
        public static void Load(Assembly app, string deviceFile)
        {
            BaseDirectory = Path.GetDirectoryName(app.Location);
            ResourceType = app.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null);
            var manifest = XDocument.Load(Path.Combine(BaseDirectory, "Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));
            foreach (var file in Directory.GetFiles(Path.Combine(BaseDirectory, "Resources", "values"), "*.xml"))
                foreach (var element in XDocument.Load(file).Root.Elements("string"))
                    Strings[(string)element.Attribute("name")] = element.Value.Replace("\\'", "'").Replace("\\n", "\n");
            Device = JsonDocument.Parse(deviceFile != null && File.Exists(deviceFile) ? File.ReadAllText(deviceFile) : "{}").RootElement;
            Application.Instance = new Application();
            s_uiThread = new Thread(UiLoop) { IsBackground = true, Name = "UI" };
            s_uiThread.Start();
        }

        /// <summary>Starts the app's activity marked MainLauncher.</summary>
        public static void Start(Assembly app)
        {
            var main = app.GetTypes().First(t => t.GetCustomAttributes<ActivityAttribute>(false).Any(a => a.MainLauncher));
            Application.Instance.StartActivity(new Intent(Application.Instance, main));
        }

        private static void UiLoop()
        {
            foreach (var action in s_uiQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Exception on the UI thread: " + e);
                }
                finally
                {
                    s_lastUiWork = DateTime.Now;
                    Interlocked.Decrement(ref s_pending);
                }
            }
        }

        internal static bool OnUiThread { get { return Thread.CurrentThread == s_uiThread; } }

        /// <summary>Queues an action on the UI thread.</summary>
        public static void Post(Action action)
        {
            Interlocked.Increment(ref s_pending);
            s_uiQueue.Add(action);
        }

        internal static void RunOnUi(Action action)
        {
            if (OnUiThread) action(); else Post(action);
        }

        /// <summary>Waits until the UI thread has had nothing to do for quietMs (at most maxMs in all).</summary>
        public static void WaitIdle(int quietMs = 200, int maxMs = 30000)
        {
            var end = DateTime.Now.AddMilliseconds(maxMs);
            while (DateTime.Now < end && !Exited)
            {
                if (s_pending == 0 && (DateTime.Now - s_lastUiWork).TotalMilliseconds >= quietMs)
                    return;
                Thread.Sleep(20);
            }
        }

        /// <summary>Runs an action on the UI thread and waits for it.</summary>
        public static void Run(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw new InvalidOperationException(error.Message, error);
            }
        }

        internal static object Top
        {
            get { lock (StackLock) { return Stack.Count > 0 ? Stack[Stack.Count - 1] : null; } }
        }

        /// <summary>The activity on top, or null when a system screen covers the app.</summary>
        public static Activity CurrentActivity { get { return Top as Activity; } }

        internal static void Push(object screen)
        {
            lock (StackLock) { Stack.Add(screen); s_started = true; }
        }

        internal static void Remove(object screen)
        {
            lock (StackLock) { Stack.Remove(screen); }
        }

        // ---- resources -------------------------------------------------------------------------

        private static string Kind(string type) { return char.ToUpper(type[0]) + type.Substring(1); }

        internal static int GetIdentifier(string name, string type)
        {
            var kind = ResourceType.GetNestedType(Kind(type));
            var field = kind == null ? null : kind.GetField(name);
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }

        /// <summary>The name of a resource id ("" when it is none of the app's).</summary>
        public static string GetResourceName(int id, string type = null)
        {
            if (id == 0 || ResourceType == null) return "";
            foreach (var kind in ResourceType.GetNestedTypes())
                if (type == null || kind.Name == Kind(type))
                    foreach (var field in kind.GetFields())
                        if (field.IsLiteral && (int)field.GetRawConstantValue() == id)
                            return field.Name;
            return "";
        }

        internal static string GetString(int id)
        {
            string text;
            if (!Strings.TryGetValue(GetResourceName(id, "string"), out text))
                throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            return text;
        }

        internal static string ResourcePath(string folder, string name)
        {
            var dir = Path.Combine(BaseDirectory, "Resources", folder);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
        }

        internal static string AssetPath(string name) { return Path.Combine(BaseDirectory, "Assets", name); }

        internal static JsonElement DeviceValue(string name)
        {
            JsonElement value;
            return Device.ValueKind == JsonValueKind.Object && Device.TryGetProperty(name, out value) ? value : default(JsonElement);
        }

        // ---- shown -----------------------------------------------------------------------------

        /// <summary>What the phone shows now, as text.</summary>
        public static string Screen()
        {
            var text = new System.Text.StringBuilder();
            RunOnUiOrWait(() => Screen(text));
            return text.ToString();
        }

        private static void RunOnUiOrWait(Action action)
        {
            if (OnUiThread || s_uiThread == null) action(); else Run(action);
        }

        private static void Screen(System.Text.StringBuilder text)
        {
            var top = Top;
            if (top == null)
            {
                text.AppendLine("== the app has ended");
                return;
            }
            if (top is Intent)
            {
                text.AppendLine("== system screen: " + ((Intent)top).Action + " " + ((Intent)top).DataString);
                return;
            }
            var activity = (Activity)top;
            text.AppendLine("== " + activity.GetType().Name);
            if (activity.m_contentView != null) Describe(activity.m_contentView, 1, text);
            foreach (var dialog in Dialogs.Where(d => d.IsShowing))
                dialog.Describe(text);
            lock (Toasts)
            {
                foreach (var toast in Toasts) text.AppendLine("toast: " + toast);
                Toasts.Clear();
            }
        }

        private static void Describe(Android.Views.View view, int depth, System.Text.StringBuilder text)
        {
            if (view.Visibility != Android.Views.ViewStates.Visible) return;
            string line = view.Describe();
            if (line != null) text.Append(new string(' ', depth * 2)).AppendLine(line);
            var group = view as Android.Views.ViewGroup;
            bool rows = view is Android.Widget.AdapterView;
            if (group != null)
                for (int i = 0; i < group.ChildCount; i++)
                {
                    if (rows) text.Append(new string(' ', depth * 2 + 2)).AppendLine("row " + i + ":");
                    Describe(group.GetChildAt(i), depth + (line != null ? 1 : 0) + (rows ? 1 : 0), text);
                }
            var map = view.m_fragmentMap;
            if (map != null) map.Describe(depth + 1, text);
        }

        // ---- touches ---------------------------------------------------------------------------

        /// <summary>Finds a shown view by its id name ("" when none).</summary>
        public static Android.Views.View FindShown(string idName, Android.Views.View root = null)
        {
            if (root == null)
            {
                var activity = CurrentActivity;
                if (activity == null) return null;
                root = activity.m_contentView;
            }
            if (root == null || root.Visibility != Android.Views.ViewStates.Visible) return null;
            if (GetResourceName(root.Id, "id") == idName || (root.Describe() ?? "").StartsWith("[" + idName + "]")) return root;
            var group = root as Android.Views.ViewGroup;
            if (group != null)
                for (int i = 0; i < group.ChildCount; i++)
                {
                    var found = FindShown(idName, group.GetChildAt(i));
                    if (found != null) return found;
                }
            return null;
        }

        /// <summary>A touch on a view of the activity on top, delivered through Activity.DispatchTouchEvent as Android does;
        /// touchedView is what the view does with it. True when the view or the activity consumed it.</summary>
        public static bool Touch(Func<bool> touchedView)
        {
            var activity = CurrentActivity;
            return activity != null && activity.DispatchTouchEvent(new Android.Views.MotionEvent { m_touchedView = touchedView });
        }

        /// <summary>The shown dialog on top, or null.</summary>
        public static Dialog ShownDialog { get { return Dialogs.LastOrDefault(d => d.IsShowing); } }

        /// <summary>Presses the hardware Back button.</summary>
        public static void Back()
        {
            Post(() =>
            {
                var top = Top;
                if (top is Intent)
                {
                    Remove(top);
                    if (CurrentActivity != null) CurrentActivity.PerformResume();
                }
                else if (top != null)
                {
                    ((Activity)top).OnBackPressed();
                }
            });
        }
    }
}
