// Stand-in for the Android platform: Android.Widget (text, images, lists and grids laid out through adapters, toasts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android
{
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Long = 1
    }

    public enum LayoutRules
    {
        AlignParentRight = 11,
        CenterVertical = 15
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2
    }

    public class Toast : Java.Lang.Object
    {
        private string m_text;

        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast { m_text = text }; }

        /// <summary>
        /// Only records the text in Host.Toasts; Android shows it on screen for the chosen
        /// duration, which MakeText here ignores along with the context.
        /// </summary>
        public void Show() { lock (Host.Toasts) { Host.Toasts.Add(m_text); } }
    }

    public class TextView : View
    {
        public enum BufferType
        {
            Normal = 0
        }

        private string m_text = "";

        public TextView(Context context) : base(context) { }

        /// <summary>The text shown ("" for null, as Android shows it).</summary>
        public string Text { get { return m_text; } set { m_text = value ?? ""; } }

        public Graphics.Typeface Typeface { get; set; }

        /// <summary>
        /// The style argument is ignored in this stub; Android applies it to the typeface.
        /// </summary>
        public void SetTypeface(Graphics.Typeface typeface, Graphics.TypefaceStyle style) { Typeface = typeface; }

        /// <summary>
        /// Ignores both arguments; Android changes the text size.
        /// </summary>
        public void SetTextSize(Util.ComplexUnitType unit, float size) { }

        /// <summary>
        /// Keeps only the plain string and ignores the buffer type; Android keeps the spans and
        /// shows their styling.
        /// </summary>
        public void SetText(Text.ISpanned text, BufferType type) { Text = text == null ? "" : text.ToString(); }

        internal override string Describe()
        {
            var line = base.Describe() ?? Name;
            return Text == "" && line == Name ? null : line + ": \"" + Text.TrimEnd('\n').Replace("\n", "\\n") + "\"";
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        private string m_image;

        public ImageView(Context context) : base(context) { }

        public void SetImageResource(int resId) { m_image = resId == 0 ? null : Host.GetResourceName(resId, "drawable"); }

        public void SetImageBitmap(Graphics.Bitmap bitmap) { m_image = bitmap == null ? null : bitmap.ToString(); }

        public void SetImageDrawable(Graphics.Drawables.Drawable drawable) { m_image = drawable == null ? null : drawable.ToString(); }

        internal override string Describe()
        {
            var line = base.Describe() ?? Name;
            return m_image == null && line == Name ? null : line + (m_image == null ? "" : ": image " + m_image);
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }

        internal override string Describe()
        {
            return base.Describe() ?? (Id == 0 ? "[" + (Background != null ? Background.ToString() : "ImageButton") + "]" : null);
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            /// <summary>
            /// Does nothing in this stub; Android records the rule and uses it when placing the
            /// view.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public int Progress { get; set; }

        public int Max { get; set; }

        internal override string Describe() { return Name + ": progress " + Progress + "/" + Max; }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal readonly List<AdapterView> m_views = new List<AdapterView>();

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            foreach (var view in m_views.ToList()) view.RequestLayout();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) { return this[position] as Java.Lang.Object; }
    }

    public class ArrayAdapter : BaseAdapter
    {
        private readonly IList m_items;

        /// <summary>
        /// The resource id is ignored; GetView makes a bare TextView for each row, where Android
        /// inflates that layout.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList objects) { m_items = objects; }

        public void SetDropDownViewResource(int resource) { }

        public override int Count { get { return m_items.Count; } }

        public override Java.Lang.Object GetItem(int position) { return m_items[position] as Java.Lang.Object ?? (Java.Lang.Object)m_items[position].ToString(); }

        public override long GetItemId(int position) { return position; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(parent.Context);
            view.Text = m_items[position].ToString();
            return view;
        }
    }

    /// <summary>A view whose rows come from an adapter; laid out on the UI thread after the adapter changes.</summary>
    public abstract class AdapterView : ViewGroup
    {
        private BaseAdapter m_adapter;
        private bool m_layoutRequested;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }

            public View View { get; private set; }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }

        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get { return m_adapter; }
            set
            {
                if (m_adapter != null) m_adapter.m_views.Remove(this);
                m_adapter = value;
                if (m_adapter != null) m_adapter.m_views.Add(this);
                RequestLayout();
            }
        }

        internal void RequestLayout()
        {
            if (m_layoutRequested) return;
            m_layoutRequested = true;
            Host.Post(() =>
            {
                m_layoutRequested = false;
                Layout();
            });
        }

        internal virtual void Layout()
        {
            var old = m_children.ToList();
            RemoveAllViews();
            int count = m_adapter == null ? 0 : m_adapter.Count;
            for (int position = 0; position < count; position++)
            {
                var convertView = position < old.Count ? old[position] : null;
                var row = m_adapter.GetView(position, convertView, this);
                if (convertView != null && row != convertView) Recycled(convertView);
                if (row != null) AddView(row);
            }
            foreach (var row in old.Skip(count)) Recycled(row);
        }

        internal virtual void Recycled(View row) { }

        /// <summary>Picks row N, as a touch on it does.</summary>
        public bool PerformItemClick(int position)
        {
            if (ItemClick == null || m_adapter == null || position >= m_adapter.Count) return false;
            ItemClick(this, new ItemClickEventArgs(this, GetChildAt(position), position, m_adapter.GetItemId(position)));
            return true;
        }

        internal override string Describe()
        {
            return Name + ": " + ChildCount + " rows";
        }
    }

    public abstract class AbsListView : AdapterView
    {
        private IRecyclerListener m_recyclerListener;
        private IOnScrollListener m_scrollListener;

        public interface IRecyclerListener
        {
            void OnMovedToScrapHeap(View view);
        }

        public interface IOnScrollListener
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);

            void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
        }

        protected AbsListView(Context context) : base(context) { }

        public void SetRecyclerListener(IRecyclerListener listener) { m_recyclerListener = listener; }

        public void SetOnScrollListener(IOnScrollListener listener) { m_scrollListener = listener; }

        internal override void Recycled(View row)
        {
            if (m_recyclerListener != null) m_recyclerListener.OnMovedToScrapHeap(row);
        }

        internal override void Layout()
        {
            base.Layout();
            // Reports every row as visible, starting at row 0, after each layout; Android reports
            // only the rows on screen, and when they scroll.
            if (m_scrollListener != null) m_scrollListener.OnScroll(this, 0, ChildCount, Adapter == null ? 0 : Adapter.Count);
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }

        public int SelectedItemPosition { get; private set; }

        public Java.Lang.Object SelectedItem
        {
            get { return Adapter == null || SelectedItemPosition < 0 || SelectedItemPosition >= Adapter.Count ? null : Adapter.GetItem(SelectedItemPosition); }
        }

        /// <summary>
        /// Only stores the position in this stub; Android also notifies the spinner's item-selected
        /// listener.
        /// </summary>
        public void SetSelection(int position) { SelectedItemPosition = position; }

        internal override string Describe()
        {
            var items = Enumerable.Range(0, Adapter == null ? 0 : Adapter.Count).Select(i => Adapter.GetItem(i).ToString());
            return "[" + Name + "] spinner: " + SelectedItem + " (" + string.Join(" | ", items) + ")";
        }

        /// <summary>
        /// Creates no rows, so ChildCount stays 0; Android's Spinner shows the selected item's
        /// view.
        /// </summary>
        internal override void Layout() { }
    }
}
