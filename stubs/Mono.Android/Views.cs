// Stand-in for the Android platform: Android.Views (views, view groups, layout inflation from Resources/layout).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class MotionEvent : Java.Lang.Object
    {
        /// <summary>What the touched view does with the touch (click, long click, a row's pick): true when it consumes it.</summary>
        internal Func<bool> m_touchedView;
    }

    public class Window : Java.Lang.Object
    {
        internal Window(View decorView) { DecorView = decorView; }

        public View DecorView { get; private set; }
    }

    public class View : Java.Lang.Object
    {
        private readonly Dictionary<int, Java.Lang.Object> m_tags = new Dictionary<int, Java.Lang.Object>();
        private IOnClickListener m_clickListener;
        internal ViewGroup m_parent;
        internal Gms.Maps.SupportMapFragment m_fragmentMap;

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public class LongClickEventArgs : EventArgs
        {
        }

        public View(Context context) { Context = context; }

        public Context Context { get; private set; }

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public bool Clickable { get; set; }

        public Graphics.Drawables.Drawable Background { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// Right, Width, Height and Bottom are always 0 here because the stub lays nothing out; on
        /// Android they give the view's measured position and size.
        /// </summary>
        public int Right { get { return 0; } }

        public int Width { get { return 0; } }

        public int Height { get { return 0; } }

        public int Bottom { get { return 0; } }

        public View RootView
        {
            get { var view = this; while (view.m_parent != null) view = view.m_parent; return view; }
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public void SetTag(int key, Java.Lang.Object tag) { m_tags[key] = tag; }

        public Java.Lang.Object GetTag(int key)
        {
            Java.Lang.Object tag;
            return m_tags.TryGetValue(key, out tag) ? tag : null;
        }

        public void SetOnClickListener(IOnClickListener listener) { m_clickListener = listener; }

        public void SetBackgroundResource(int resId) { Background = new Graphics.Drawables.Drawable(resId); }

        public void SetBackgroundDrawable(Graphics.Drawables.Drawable drawable) { Background = drawable; }

        /// <summary>
        /// Does nothing in this stub; Android runs the animation on the view.
        /// </summary>
        public void StartAnimation(Animations.Animation animation) { }

        /// <summary>
        /// Only Right and Bottom are set, both 0; Android fills the whole rectangle from the view's
        /// scroll offset and size.
        /// </summary>
        public void GetDrawingRect(Graphics.Rect rect) { rect.Right = Right; rect.Bottom = Bottom; }

        public virtual View FindViewById(int id) { return Id == id ? this : null; }

        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

        /// <summary>A touch: the click listener, then the Click handlers.</summary>
        public bool PerformClick()
        {
            // The listener and the Click handlers are kept apart here and both run. In Xamarin,
            // Click is carried by the same listener that SetOnClickListener sets, so whichever is
            // set last replaces the other.
            if (m_clickListener == null && Click == null) return false;
            if (m_clickListener != null) m_clickListener.OnClick(this);
            if (Click != null) Click(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            if (LongClick == null) return false;
            LongClick(this, new LongClickEventArgs());
            return true;
        }

        /// <summary>The line the host prints for this view, or null for a plain layout.</summary>
        internal virtual string Describe()
        {
            return Id != 0 && (Click != null || m_clickListener != null || LongClick != null) ? "[" + Host.GetResourceName(Id, "id") + "]" : null;
        }

        internal string Name { get { var name = Host.GetResourceName(Id, "id"); return name == "" ? GetType().Name : name; } }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> m_children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }

        public int ChildCount { get { return m_children.Count; } }

        /// <summary>
        /// A negative index throws here, while Android's getChildAt gives null for any index out of
        /// range.
        /// </summary>
        public View GetChildAt(int index) { return index < m_children.Count ? m_children[index] : null; }

        public void AddView(View child) { AddView(child, -1); }

        public void AddView(View child, int index)
        {
            // A child that already has a parent is moved without a check here; Android throws
            // IllegalStateException. An index past the end is appended here, where Android throws
            // IndexOutOfBoundsException.
            child.m_parent = this;
            if (index < 0 || index > m_children.Count) m_children.Add(child); else m_children.Insert(index, child);
        }

        public void RemoveAllViews()
        {
            foreach (var child in m_children) child.m_parent = null;
            m_children.Clear();
        }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var child in m_children)
            {
                var found = child.FindViewById(id);
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>Makes views from Resources/layout/NAME.xml: one view per element.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private const string c_android = "http://schemas.android.com/apk/res/android";
        private readonly Context m_context;

        private LayoutInflater(Context context) { m_context = context; }

        public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

        public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

        /// <summary>
        /// Only the id, text, src and visibility attributes are read, and root is used only for
        /// attaching. When attachToRoot is false, Android also uses root to make the view's layout
        /// parameters.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var path = Host.ResourcePath("layout", Host.GetResourceName(resource, "layout"));
            if (path == null) throw new Content.Res.Resources.NotFoundException("Layout resource ID #0x" + resource.ToString("x"));
            var view = Make(XDocument.Load(path).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Make(XElement element)
        {
            string name = element.Name.LocalName;
            var type = new[] { "Android.Widget.", "Android.Webkit.", "Android.Views." }
                .Select(ns => typeof(LayoutInflater).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null);
            if (type == null) throw new Java.Lang.RuntimeException("Binary XML file: Error inflating class " + name);
            var view = (View)Activator.CreateInstance(type, m_context);
            foreach (var attribute in element.Attributes().Where(a => a.Name.NamespaceName == c_android))
            {
                string value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "id":
                        view.Id = Host.GetIdentifier(value.Substring(value.IndexOf('/') + 1), "id");
                        break;
                    case "text":
                        if (view is Widget.TextView)
                            ((Widget.TextView)view).Text = value.StartsWith("@string/") ? Host.Strings[value.Substring(8)] : value;
                        break;
                    case "src":
                        if (view is Widget.ImageView)
                            ((Widget.ImageView)view).SetImageResource(Host.GetIdentifier(value.Substring(value.IndexOf('/') + 1), "drawable"));
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                }
            }
            var group = view as ViewGroup;
            if (group != null)
                foreach (var child in element.Elements())
                    group.AddView(Make(child));
            return view;
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
    }

    public class ScaleAnimation : Animation
    {
        public ScaleAnimation(float fromX, float toX, float fromY, float toY, float pivotX, float pivotY) { }
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>Holds the namespace the app imports; the app calls none of its members.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
    }
}
