// The host's part (stand-in for the phone's launcher and touch screen): lays the stand-in phone's storage onto
// /sdcard, starts the app's MainLauncher activity, prints the screen after each command read from standard input.
using System;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Launcher
{
    public static class Program
    {
        private const string c_usage = "commands: press ID | long ID | row ID N [CHILD_ID] | spinner ID N | marker N | dialog BUTTON | back | wait MS | quit";

        public static int Main(string[] args)
        {
            string device = args.Length > 0 ? args[0] : FindDeviceFolder();
            var screen = Console.Out;
            Console.SetOut(Console.Error); // the app's own traces go to standard error

            LayStorage(Path.Combine(device, "sdcard"), "/sdcard");
            var app = typeof(PhotoTransfer.TransferPhotoTemplateActivity).Assembly;
            Host.Load(app, Path.Combine(device, "device.json"));
            Host.Start(app);
            Host.WaitIdle();
            screen.Write(Host.Screen());

            string line;
            while (!Host.Exited && (line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                if (line == "quit") break;
                screen.WriteLine("> " + line);
                string error = Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                if (error != null) screen.WriteLine("! " + error);
                Host.WaitIdle();
                screen.Write(Host.Screen());
            }
            screen.Flush();
            return 0;
        }

        /// <summary>Runs one command; returns what went wrong, or null.</summary>
        private static string Execute(string[] words)
        {
            try
            {
                switch (words[0])
                {
                    case "wait":
                        System.Threading.Thread.Sleep(int.Parse(words[1]));
                        return null;
                    case "back":
                        Host.Run(() => { if (Host.ShownDialog != null) Host.ShownDialog.CancelByBack(); else Host.Back(); });
                        return null;
                    case "marker":
                        return OnUi(() => Android.Gms.Maps.SupportMapFragment.PressShownMarker(int.Parse(words[1])));
                    case "dialog":
                        return OnUi(() => Host.ShownDialog == null ? "no dialog" : Host.ShownDialog.Press(string.Join(" ", words.Skip(1))) ? null : "no button " + words[1]);
                    case "press":
                    case "long":
                        return OnUi(() =>
                        {
                            var view = Host.FindShown(words[1]);
                            if (view == null) return "no view " + words[1];
                            bool done = Host.Touch(() => words[0] == "press" ? view.PerformClick() : view.PerformLongClick());
                            return done ? null : words[1] + " does nothing";
                        });
                    case "row":
                        return OnUi(() =>
                        {
                            var list = Host.FindShown(words[1]) as Android.Widget.AdapterView;
                            int position = int.Parse(words[2]);
                            if (list == null) return "no list " + words[1];
                            if (words.Length < 4) return Host.Touch(() => list.PerformItemClick(position)) ? null : "no row " + position;
                            var row = list.GetChildAt(position);
                            var child = row == null ? null : Host.FindShown(words[3], row);
                            return child != null && Host.Touch(child.PerformClick) ? null : "nothing to press at " + words[3] + " of row " + position;
                        });
                    case "spinner":
                        return OnUi(() =>
                        {
                            var spinner = Host.FindShown(words[1]) as Android.Widget.Spinner;
                            if (spinner == null) return "no spinner " + words[1];
                            spinner.SetSelection(int.Parse(words[2]));
                            return null;
                        });
                    default:
                        return c_usage;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private static string OnUi(Func<string> action)
        {
            string result = null;
            Host.Run(() => result = action());
            return result;
        }

        private static string FindDeviceFolder()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs", "device")))
                    return Path.Combine(dir.FullName, "stubs", "device");
            throw new DirectoryNotFoundException("stubs/device");
        }

        /// <summary>Copies the stand-in phone's storage onto /sdcard, /sdcard/MelveRel emptied first.</summary>
        private static void LayStorage(string from, string to)
        {
            if (Directory.Exists(Path.Combine(to, "MelveRel"))) Directory.Delete(Path.Combine(to, "MelveRel"), true);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
