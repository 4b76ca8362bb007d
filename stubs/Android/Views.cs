// Stand-in for Mono.Android's Android.Views: View and ViewGroup keep the state a screen shows (id, text,
// size, visibility, attached or not), LayoutInflater builds view trees from the app's layout XML, and the
// layout pass gives attached views their sizes on a 1080x1920 screen once the UI queue is idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Always returns true and never throws, whereas Android returns whether the feature is
        /// supported and throws when it is requested after content has been added.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;
    }

    public class View : Java.Lang.Object
    {
        internal const int MatchParent = -1, WrapContent = -2;
        internal int LayoutWidth = MatchParent, LayoutHeight = WrapContent, LayoutGravity;
        internal Drawable Background;
        internal bool Attached;
        private bool clickable;

        public View(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// Applies the android: attributes of a layout element: id, layout size and gravity, visibility,
        /// background, clickable, contentDescription.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            ApplyLayoutAttributes(attrs);
            Visibility = XmlAttributeSet.Get(attrs, "visibility") switch
            {
                "gone" => ViewStates.Gone,
                "invisible" => ViewStates.Invisible,
                _ => ViewStates.Visible
            };
            Background = Drawable.FromReference(XmlAttributeSet.Get(attrs, "background"));
            clickable = XmlAttributeSet.Get(attrs, "clickable") == "true";
            ContentDescription = ResourceTable.Resolve(XmlAttributeSet.Get(attrs, "contentDescription"));
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        /// <summary>
        /// Context stays null for views made through this constructor, whereas a Xamarin view
        /// wrapped around a Java reference reads its context from the Java object.
        /// </summary>
        public View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler Click;

        public int Id { get; set; } = -1;

        public Context Context { get; }

        public ViewGroup Parent { get; internal set; }

        public Resources Resources => Resources.Shared;

        public ViewStates Visibility { get; set; }

        public object Tag { get; set; }

        public string ContentDescription { get; set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Whether a tap stops here rather than going on to the parent.
        /// </summary>
        internal virtual bool IsClickable => clickable || Click != null;

        public virtual bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id) => FindView(id);

        public T FindViewById<T>(int id) where T : View => FindView(id) as T;

        /// <summary>
        /// Does nothing here, whereas Android schedules the view to be redrawn.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// Gives true for any visible view and moves no focus, unlike Android, which also needs the
        /// view to be focusable and then gives it focus.
        /// </summary>
        public bool RequestFocus() => Visibility == ViewStates.Visible;

        public void SetBackgroundResource(int resid) => Background = Drawable.FromId(resid);

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        /// <summary>
        /// Draws nothing, not even the background, unlike Android's View.Draw, which paints the
        /// background, the view's content and its children.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal virtual View FindView(int id) => Id == id ? this : null;

        internal virtual void DispatchAttached(bool attached)
        {
            if (Attached == attached)
                return;
            Attached = attached;
            if (attached)
                OnAttachedToWindow();
            else
                OnDetachedFromWindow();
        }

        internal void SetSize(int width, int height)
        {
            if (width == Width && height == Height)
                return;
            int oldWidth = Width, oldHeight = Height;
            Width = width;
            Height = height;
            OnSizeChanged(width, height, oldWidth, oldHeight);
        }

        /// <summary>
        /// The layout parameters of an element (as the parent reads them), and its id when the view's
        /// constructor did not take it. Sizes in dp/sp are pixels at density 3; 0dp with a weight fills.
        /// </summary>
        internal void ApplyLayoutAttributes(IAttributeSet attrs)
        {
            if (Id == -1 && XmlAttributeSet.Get(attrs, "id") is string id)
                Id = ResourceTable.IdFor(id);
            bool weighted = XmlAttributeSet.Get(attrs, "layout_weight") != null;
            LayoutWidth = Dimension(XmlAttributeSet.Get(attrs, "layout_width"), MatchParent, weighted);
            LayoutHeight = Dimension(XmlAttributeSet.Get(attrs, "layout_height"), WrapContent, weighted);
            // Only left, right, start, end and center are known, so names such as top, bottom or
            // center_vertical count as 0, unlike Android; the parts are also added rather than
            // OR-ed, so a repeated flag gives a value Android would not.
            LayoutGravity = (XmlAttributeSet.Get(attrs, "layout_gravity") ?? "").Split('|').Sum(g => g switch
            {
                "left" => 3,
                "right" => 5,
                "start" => 8388611,
                "end" => 8388613,
                "center" => 17,
                _ => 0
            });
        }

        private static int Dimension(string value, int missing, bool weighted)
        {
            switch (value)
            {
                // A missing layout_width or layout_height falls back to a default here, whereas
                // Android's inflater throws when either is absent.
                case null:
                    return missing;
                case "match_parent":
                case "fill_parent":
                    return MatchParent;
                case "wrap_content":
                    return WrapContent;
            }
            string number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            // Text that does not start with a number, such as a dimension resource reference,
            // becomes wrap_content here instead of being resolved as Android would.
            if (!float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out float size))
                return WrapContent;
            int pixels = (int)Math.Round(value.EndsWith("px") ? size : size * 3);
            return pixels == 0 && weighted ? MatchParent : pixels;
        }
    }

    public abstract class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public int ChildCount => Children.Count;

        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        public void AddView(View child) => AddView(child, Children.Count);

        internal void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
            Children.Insert(index, child);
            child.Parent = this;
            if (Attached)
                child.DispatchAttached(true);
        }

        public void RemoveView(View view)
        {
            if (!Children.Contains(view))
                return;
            view.DispatchAttached(false);
            Children.Remove(view);
            view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (View child in Children.ToList())
                RemoveView(child);
        }

        internal override View FindView(int id) =>
            Id == id ? this : Children.Select(c => c.FindView(id)).FirstOrDefault(v => v != null);

        internal override void DispatchAttached(bool attached)
        {
            if (attached)
                base.DispatchAttached(true);
            foreach (View child in Children.ToList())
                child.DispatchAttached(attached);
            if (!attached)
                base.DispatchAttached(false);
        }
    }

    /// <summary>
    /// Builds views from the app's Resources/layout/*.xml: Factory2 is asked first for every element, else
    /// the inflater makes the view itself; &lt;include&gt; and &lt;merge&gt; work as on Android.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        internal LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public IFactory2 Factory2 { get; set; }

        public static LayoutInflater From(Context context) => context is Activity activity ? activity.LayoutInflater : new LayoutInflater(context);

        public LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext) { Factory2 = Factory2 };

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            XElement element = ResourceTable.Layout(resource);
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new Java.Lang.Exception("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(root, element);
                return root;
            }
            View view = CreateViewFromTag(root, element);
            InflateChildren(view, element);
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        /// <summary>
        /// Makes a view from an element name: short names are Android.Widget / Android.Views types, dotted
        /// names are full type names or [Register] names (case-insensitive).
        /// </summary>
        public View CreateView(string name, string prefix, IAttributeSet attrs)
        {
            Type type = FindViewType(prefix + name) ?? throw new Java.Lang.Exception("Binary XML file: Error inflating class " + name);
            ConstructorInfo withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            return (View)(withAttributes != null
                ? AndroidDevice.Create(withAttributes, Context, attrs)
                : AndroidDevice.Create(type.GetConstructor(new[] { typeof(Context) }), Context));
        }

        private void InflateChildren(View parent, XElement element)
        {
            // requestFocus elements are dropped, so no view gets focus from them as it would on
            // Android.
            foreach (XElement child in element.Elements().Where(e => e.Name.LocalName != "requestFocus"))
            {
                if (!(parent is ViewGroup group))
                    throw new Java.Lang.Exception(element.Name.LocalName + " cannot have children");
                XElement source = child.Name.LocalName != "include"
                    ? child
                    : ResourceTable.Layout(ResourceTable.Id("layout", child.Attribute("layout").Value.Substring("@layout/".Length)));
                if (source.Name.LocalName == "merge")
                {
                    InflateChildren(group, source);
                    continue;
                }
                View view = CreateViewFromTag(group, source);
                InflateChildren(view, source);
                // Only the include tag's id is carried over; Android also applies the include
                // tag's layout_* attributes to the included root.
                if (source != child && XmlAttributeSet.Get(new XmlAttributeSet(child), "id") is string id)
                    view.Id = ResourceTable.IdFor(id);
                group.AddView(view);
            }
        }

        private View CreateViewFromTag(View parent, XElement element)
        {
            var attrs = new XmlAttributeSet(element);
            string name = element.Name.LocalName == "view" ? element.Attribute("class").Value : element.Name.LocalName;
            View view = Factory2?.OnCreateView(parent, name, Context, attrs) ?? CreateView(name, null, attrs);
            view.ApplyLayoutAttributes(attrs);
            return view;
        }

        private static Type FindViewType(string name)
        {
            lock (viewTypes)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(scanned.Add))
                {
                    if (assembly != typeof(View).Assembly && assembly.GetReferencedAssemblies().All(a => a.Name != "Mono.Android"))
                        continue;
                    foreach (Type type in AndroidDevice.Types(assembly).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters))
                    {
                        viewTypes[type.FullName.Replace('+', '.')] = type;
                        if (type.GetCustomAttribute<RegisterAttribute>(false) is RegisterAttribute register)
                            viewTypes[register.Name.Replace('/', '.')] = type;
                    }
                }
                string[] candidates = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name };
                return candidates.Select(c => viewTypes.GetValueOrDefault(c)).FirstOrDefault(t => t != null);
            }
        }

        public interface IFactory2
        {
            View OnCreateView(View parent, string name, Context context, IAttributeSet attrs);
        }
    }

    /// <summary>
    /// The layout pass run when the UI queue is idle: lists take their adapters' changes, and a view is as
    /// wide as its parent unless it has a fixed width; its height is fixed, its parent's (match_parent) or
    /// 150 px (wrap_content).
    /// </summary>
    internal static class WindowManager
    {
        internal const int ScreenWidth = 1080, ScreenHeight = 1920;

        internal static void Layout()
        {
            foreach (Activity activity in ActivityStack.Activities.ToList())
                Measure(activity.Decor, ScreenWidth, ScreenHeight);
            foreach (Dialog dialog in Dialog.Showing.Where(d => d.Content != null).ToList())
                Measure(dialog.Content, ScreenWidth, Size(dialog.Content.LayoutHeight, ScreenHeight));
        }

        private static void Measure(View view, int width, int height)
        {
            if (view.Visibility == ViewStates.Gone || !view.Attached)
                return;
            view.SetSize(width, height);
            (view as Android.Widget.ListView)?.Layout();
            // Every child gets its parent's whole box, or its own fixed size; unlike Android,
            // children are not stacked along a LinearLayout, and weights, margins and padding are
            // ignored.
            if (view is ViewGroup group)
                foreach (View child in group.Children.ToList())
                    Measure(child, child.LayoutWidth >= 0 ? child.LayoutWidth : width, Size(child.LayoutHeight, height));
        }

        private static int Size(int spec, int parent) => spec == View.MatchParent ? parent : spec == View.WrapContent ? 150 : spec;
    }
}
