// Stand-in for the Android platform: Android.App (activities and their lifecycle, the application, dialogs).
using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public bool MainLauncher { get; set; }
    }

    public class Application : ContextWrapper
    {
        internal static Application Instance;

        public static Context Context { get { return Instance; } }
    }

    public class Activity : ContextWrapper
    {
        internal View m_contentView;
        internal bool m_resumed;
        internal bool m_finished;

        public Intent Intent { get; set; }

        public ScreenOrientation RequestedOrientation { get; set; }

        public Application Application { get { return Application.Instance; } }

        public Window Window { get { return new Window(m_contentView); } }

        public LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }

        /// <summary>Starts the activity an intent names on the UI thread (the app's activities), or records a system screen.</summary>
        internal static void Launch(Intent intent)
        {
            // The new activity gets OnCreate then OnResume, and the one below only OnPause; this
            // stub never calls OnStart, OnStop or OnRestart, unlike Android.
            Host.Post(() =>
            {
                var below = Host.CurrentActivity;
                if (below != null && below.m_resumed) below.PerformPause();
                if (intent.Component == null)
                {
                    Host.Push(intent);
                    return;
                }
                var activity = (Activity)System.Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                Host.Push(activity);
                activity.OnCreate(null);
                if (!activity.m_finished) activity.PerformResume();
            });
        }

        internal void PerformResume()
        {
            m_resumed = true;
            OnResume();
        }

        internal void PerformPause()
        {
            m_resumed = false;
            OnPause();
        }

        /// <summary>
        /// This stub does not check that subclasses call the base OnCreate, unlike Android, which
        /// throws SuperNotCalledException when they do not.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnDestroy() { }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnTouchEvent(MotionEvent e) { return false; }

        /// <summary>Every touch on the activity: the touched view gets it, OnTouchEvent only when no view consumes it.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev) { return (ev.m_touchedView != null && ev.m_touchedView()) || OnTouchEvent(ev); }

        public void Finish()
        {
            if (m_finished) return;
            m_finished = true;
            Host.Post(() =>
            {
                bool wasTop = Host.Top == this;
                if (m_resumed) PerformPause();
                OnDestroy();
                Host.Dialogs.RemoveAll(d => d.m_context == this);
                Host.Remove(this);
                var top = Host.CurrentActivity;
                if (wasTop && top != null && !top.m_resumed && !top.m_finished) top.PerformResume();
            });
        }

        /// <summary>
        /// The request code is ignored and no result is ever delivered back, unlike Android, which
        /// calls OnActivityResult when the started activity finishes.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            StartActivity(intent);
        }

        public void RunOnUiThread(Action action)
        {
            Host.RunOnUi(action);
        }

        public void SetContentView(int layoutResId)
        {
            m_contentView = LayoutInflater.From(this).Inflate(layoutResId, null);
        }

        public View FindViewById(int id)
        {
            return m_contentView == null ? null : m_contentView.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        /// <summary>
        /// Empty in this stub, so no transition animation is applied, unlike Android.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
    }

    public class Dialog : Java.Lang.Object
    {
        internal Context m_context;
        internal string m_title;
        internal string m_message;
        internal bool m_cancelable = true;
        internal readonly System.Collections.Generic.List<Tuple<string, string, EventHandler<DialogClickEventArgs>>> m_buttons =
            new System.Collections.Generic.List<Tuple<string, string, EventHandler<DialogClickEventArgs>>>();

        public bool IsShowing { get; private set; }

        public void Show()
        {
            Host.RunOnUi(() =>
            {
                IsShowing = true;
                Host.Dialogs.Remove(this);
                Host.Dialogs.Add(this);
            });
        }

        public void Hide()
        {
            Host.RunOnUi(() => IsShowing = false);
        }

        public void Dismiss()
        {
            Host.RunOnUi(() =>
            {
                IsShowing = false;
                Host.Dialogs.Remove(this);
            });
        }

        public void SetTitle(string title) { m_title = title; }

        public void SetMessage(string message) { m_message = message; }

        public void SetCancelable(bool cancelable) { m_cancelable = cancelable; }

        internal virtual void Describe(StringBuilder text)
        {
            text.Append("dialog: ");
            if (!string.IsNullOrEmpty(m_title)) text.Append("[" + m_title + "] ");
            text.Append(m_message);
            foreach (var button in m_buttons) text.Append(" (" + button.Item1 + ": " + button.Item2 + ")");
            text.AppendLine();
        }

        /// <summary>Presses the button of that kind (positive, negative, neutral) or with that text.</summary>
        public bool Press(string button)
        {
            var pressed = m_buttons.FirstOrDefault(b => b.Item1 == button || b.Item2 == button);
            if (pressed == null) return false;
            Dismiss();
            if (pressed.Item3 != null) pressed.Item3(this, new DialogClickEventArgs());
            return true;
        }

        /// <summary>Back on a dialog: a cancelable one goes, another stays.</summary>
        public void CancelByBack()
        {
            if (m_cancelable) Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog m_dialog = new AlertDialog();

            public Builder(Context context) { m_dialog.m_context = context; }

            public Builder SetTitle(string title) { m_dialog.m_title = title; return this; }

            public Builder SetMessage(string message) { m_dialog.m_message = message; return this; }

            public Builder SetCancelable(bool cancelable) { m_dialog.m_cancelable = cancelable; return this; }

            private Builder SetButton(string kind, string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.m_buttons.RemoveAll(b => b.Item1 == kind);
                m_dialog.m_buttons.Add(Tuple.Create(kind, text, handler));
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return SetButton("positive", text, handler); }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return SetButton("negative", text, handler); }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { return SetButton("neutral", text, handler); }

            public AlertDialog Create() { return m_dialog; }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) { m_context = context; }

        public bool Indeterminate { get; set; }

        /// <summary>
        /// Ignored in this stub; the dialog is described the same way whatever style is set.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style) { }

        /// <summary>
        /// Ignored in this stub, unlike Android, where a touch outside the dialog then cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Show();
            return dialog;
        }

        internal override void Describe(StringBuilder text)
        {
            text.Append("wait: ");
            if (!string.IsNullOrEmpty(m_title)) text.Append("[" + m_title + "] ");
            text.AppendLine(m_message);
        }
    }
}
