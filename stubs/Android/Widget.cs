// Stand-in for Mono.Android's Android.Widget: text, buttons, images, the layouts (plain view groups) and a
// ListView that builds a child for every adapter position (no recycling, no scrolling).
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        internal ColorStateList TextColors;
        private string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            text = ResourceTable.Resolve(XmlAttributeSet.Get(attrs, "text")) ?? "";
            Hint = ResourceTable.Resolve(XmlAttributeSet.Get(attrs, "hint"));
            if (ResourceTable.ParseColor(XmlAttributeSet.Get(attrs, "textColor")) is int color)
                TextColors = new ColorStateList(new[] { new int[0] }, new[] { color });
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(text));
            }
        }

        public string Hint { get; set; }

        public Typeface Typeface { get; set; }

        public void SetTextColor(ColorStateList colors) => TextColors = colors;

        /// <summary>
        /// A null typeface stays null whatever the style, whereas Android falls back to the default
        /// typeface in that style.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf?.WithStyle(style);
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        internal override bool IsClickable => true;
    }

    public abstract class CompoundButton : Button
    {
        private bool isChecked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            isChecked = XmlAttributeSet.Get(attrs, "checked") == "true";
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (value == isChecked)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        /// <summary>
        /// A tap toggles first, then runs the click listeners.
        /// </summary>
        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        internal Drawable Image;

        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Image = Drawable.FromReference(XmlAttributeSet.Get(attrs, "src"));
        }

        public void SetImageResource(int resId) => Image = Drawable.FromId(resId);
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class SeekBar : ProgressBar
    {
        private int progress;

        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public int Progress
        {
            get => progress;
            set
            {
                if (value == progress)
                    return;
                // The value is not clamped to the bar's range as on Android, so any int is stored
                // and reported.
                progress = value;
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(value, false));
            }
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress, bool fromUser)
            {
                Progress = progress;
                FromUser = fromUser;
            }

            public int Progress { get; }

            public bool FromUser { get; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// Accepts any number of children here; Android's ScrollView throws when a second direct child
    /// is added.
    /// </summary>
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public interface IListAdapter
    {
        int Count { get; }

        object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>
    /// Rebuilds its children from the adapter at the next layout pass after the adapter is set or reports
    /// a change (as Android calls GetView only while laying out an attached list), passing the old child
    /// at each position as convertView.
    /// </summary>
    public class ListView : ViewGroup
    {
        private IListAdapter adapter;
        private bool changed;

        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                    old.Changed -= OnChanged;
                adapter = value;
                if (adapter is BaseAdapter changing)
                    changing.Changed += OnChanged;
                changed = true;
            }
        }

        internal void Layout()
        {
            if (!changed)
                return;
            changed = false;
            int count = adapter?.Count ?? 0;
            for (int position = 0; position < count; position++)
            {
                View old = GetChildAt(position);
                View view = adapter.GetView(position, old, this);
                if (view == old)
                    continue;
                if (old != null)
                    RemoveView(old);
                AddView(view, position);
            }
            while (ChildCount > count)
                RemoveView(GetChildAt(ChildCount - 1));
        }

        private void OnChanged() => changed = true;
    }
}
