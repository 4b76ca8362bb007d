// Stand-in for the Android support libraries (Xamarin.Android.Support.*): DrawerLayout, GravityCompat,
// ContextCompat, fragments with their manager and transactions (lifecycle and back stack as on Android),
// AppCompatActivity, SwitchCompat, AppCompatTextView and the design library's TabLayout.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.View
{
    public static class GravityCompat
    {
        public const int Start = 8388611;
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    /// <summary>
    /// The children with a start/end layout_gravity are drawer panes, shown only while open.
    /// </summary>
    [Register("android/support/v4/widget/DrawerLayout")]
    public class DrawerLayout : ViewGroup
    {
        internal bool Open;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        internal static bool IsDrawer(View child) => (child.LayoutGravity & 7) is 3 or 5;

        /// <summary>
        /// This stub checks only that some child is a drawer, ignoring the gravity asked for.
        /// Android throws when no drawer matches that particular gravity.
        /// </summary>
        public void OpenDrawer(int gravity)
        {
            if (!Children.Any(IsDrawer))
                throw new Java.Lang.Exception("No drawer view found with gravity " + gravity);
            Open = true;
        }

        /// <summary>
        /// The gravity is ignored here: one shared flag answers for every side. Android reports the
        /// state of the drawer at the given gravity.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => Open;

        /// <summary>
        /// DrawerClosed comes after the closing, as at the end of Android's animation.
        /// </summary>
        public void CloseDrawers()
        {
            if (!Open)
                return;
            Open = false;
            View drawer = Children.FirstOrDefault(IsDrawer);
            Looper.MainLooper.Post(() => DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer)));
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; }
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// This stub wraps a single colour resource as a one-state list. Android loads the resource
        /// itself, so a selector with several states keeps all of them.
        /// </summary>
        public static ColorStateList GetColorStateList(Context context, int id) =>
            new ColorStateList(new[] { new int[0] }, new int[] { context.Resources.GetColor(id) });
    }
}

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        internal int State;
        internal int ContainerId;
        internal bool Added;

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        public bool IsAdded => Added && Activity != null;

        public LayoutInflater LayoutInflater => Activity?.LayoutInflater;

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        /// <summary>
        /// Activity created/started/resumed = fragment view created/started/resumed.
        /// </summary>
        internal override void DispatchFragments(int state) => SupportFragmentManager.Dispatch(state == 0 ? 0 : state + 1);
    }

    /// <summary>
    /// Fragment states: 0 none, 1 created, 2 view created (activity created), 3 started, 4 resumed.
    /// Fragments replaced by a back-stack transaction wait in state 1 until popped.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity host;
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<Fragment> active = new List<Fragment>();
        private readonly List<List<(int ContainerId, Fragment Added, List<Fragment> Removed)>> backStack =
            new List<List<(int, Fragment, List<Fragment>)>>();
        private int state;

        internal FragmentManager(FragmentActivity host)
        {
            this.host = host;
        }

        public IList<Fragment> Fragments => added.ToList();

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) =>
            added.LastOrDefault(f => f.Tag == tag) ?? active.LastOrDefault(f => f.Tag == tag);

        public void PopBackStack() => Looper.MainLooper.Post(() => PopBackStackImmediate());

        /// <summary>
        /// This stub pops without first running transactions still queued by Commit. Android's
        /// popBackStackImmediate executes pending actions before popping, so a freshly committed
        /// back-stack entry can be popped at once.
        /// </summary>
        public bool PopBackStackImmediate()
        {
            if (backStack.Count == 0)
                return false;
            var record = backStack[^1];
            backStack.RemoveAt(backStack.Count - 1);
            foreach (var (containerId, fragment, removed) in Enumerable.Reverse(record))
            {
                Remove(fragment, true);
                foreach (Fragment f in removed)
                    Add(f, containerId, f.Tag);
            }
            return true;
        }

        internal void Execute(List<(int ContainerId, Fragment Fragment, string Tag)> replaces, bool addToBackStack)
        {
            var record = new List<(int, Fragment, List<Fragment>)>();
            foreach (var (containerId, fragment, tag) in replaces)
            {
                var removed = added.Where(f => f.ContainerId == containerId && f != fragment).ToList();
                foreach (Fragment f in removed)
                    Remove(f, !addToBackStack);
                if (!added.Contains(fragment))
                    Add(fragment, containerId, tag);
                record.Add((containerId, fragment, removed));
            }
            if (addToBackStack)
                backStack.Add(record);
        }

        internal void Dispatch(int newState)
        {
            state = newState;
            foreach (Fragment fragment in active.ToList())
                MoveToState(fragment, fragment.Added ? state : Math.Min(state, 1));
        }

        private void Add(Fragment fragment, int containerId, string tag)
        {
            fragment.ContainerId = containerId;
            fragment.Tag = tag ?? fragment.Tag;
            fragment.Added = true;
            added.Add(fragment);
            if (!active.Contains(fragment))
                active.Add(fragment);
            MoveToState(fragment, state);
        }

        private void Remove(Fragment fragment, bool destroy)
        {
            added.Remove(fragment);
            fragment.Added = false;
            MoveToState(fragment, destroy ? 0 : 1);
            if (destroy)
                active.Remove(fragment);
        }

        private void MoveToState(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case 0:
                        f.Activity = host;
                        f.OnAttach(host);
                        // Every lifecycle call in this stub gets a null savedInstanceState, since
                        // no fragment state is saved. Android passes the saved Bundle when it
                        // recreates a fragment.
                        f.OnCreate(null);
                        break;
                    case 1:
                        var container = host.FindViewById<ViewGroup>(f.ContainerId) ?? throw new Java.Lang.Exception(
                            $"No view found for id 0x{f.ContainerId:x} ({ResourceTable.Name("id", f.ContainerId)}) for fragment {f.GetType().Name}");
                        f.View = f.OnCreateView(host.LayoutInflater, container, null);
                        if (f.View != null)
                            container.AddView(f.View);
                        f.OnActivityCreated(null);
                        break;
                    case 2:
                        f.OnStart();
                        break;
                    case 3:
                        f.OnResume();
                        break;
                }
                f.State++;
            }
            while (f.State > target)
            {
                switch (f.State)
                {
                    case 4:
                        f.OnPause();
                        break;
                    case 3:
                        f.OnStop();
                        break;
                    case 2:
                        f.OnDestroyView();
                        f.View?.Parent?.RemoveView(f.View);
                        f.View = null;
                        break;
                    case 1:
                        f.OnDestroy();
                        f.OnDetach();
                        f.Activity = null;
                        break;
                }
                f.State--;
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<(int, Fragment, string)> replaces = new List<(int, Fragment, string)>();
        private bool addToBackStack;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            replaces.Add((containerViewId, fragment, tag));
            return this;
        }

        /// <summary>
        /// The name is ignored in this stub, so entries cannot be found or popped by name. Android
        /// keeps the name for popBackStack(name, flags).
        /// </summary>
        public FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            return this;
        }

        /// <summary>
        /// Runs later on the UI thread, as on Android.
        /// </summary>
        public int Commit()
        {
            Looper.MainLooper.Post(() => manager.Execute(replaces, addToBackStack));
            return addToBackStack ? manager.BackStackEntryCount : -1;
        }

        public void CommitNow()
        {
            if (addToBackStack)
                throw new Java.Lang.Exception("This transaction is already being added to the back stack");
            manager.Execute(replaces, false);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
    }
}

namespace Android.Support.V7.Widget
{
    [Register("android/support/v7/widget/SwitchCompat")]
    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context)
        {
        }

        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// In this stub this is only a stored value that changes nothing drawn. Android's
        /// SwitchCompat tints the thumb drawable with it.
        /// </summary>
        public ColorStateList ThumbTintList { get; set; }
    }

    [Register("android/support/v7/widget/AppCompatTextView")]
    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context)
        {
        }

        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AppCompatTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public AppCompatTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>
    /// A row of tabs, each shown as a tappable TabView child; the first tab added is selected.
    /// </summary>
    [Register("android/support/design/widget/TabLayout")]
    public class TabLayout : ViewGroup
    {
        private readonly List<Tab> tabs = new List<Tab>();
        private Tab selected;

        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The defStyleAttr argument is dropped in this stub. Android's TabLayout uses it to pick
        /// the default style.
        /// </summary>
        public TabLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public int TabCount => tabs.Count;

        public Tab NewTab() => new Tab(this);

        public void AddTab(Tab tab)
        {
            tab.Position = tabs.Count;
            tabs.Add(tab);
            AddView(tab.View);
            if (selected == null)
                Select(tab);
        }

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public void RemoveTab(Tab tab)
        {
            int position = tabs.IndexOf(tab);
            if (position < 0)
                return;
            tabs.RemoveAt(position);
            RemoveView(tab.View);
            for (int i = 0; i < tabs.Count; i++)
                tabs[i].Position = i;
            if (selected == tab)
            {
                selected = null;
                if (tabs.Count > 0)
                    Select(tabs[Math.Max(0, position - 1)]);
            }
        }

        private void Select(Tab tab)
        {
            // Tapping the tab that is already selected raises nothing in this stub. Android's
            // TabLayout reports it through its reselected callback and also reports the previous
            // tab as unselected on a change.
            if (selected == tab)
                return;
            selected = tab;
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        public sealed class Tab : Java.Lang.Object
        {
            internal readonly TabView View;
            private readonly TabLayout layout;

            internal Tab(TabLayout layout)
            {
                this.layout = layout;
                View = new TabView(layout.Context, this);
            }

            public int Position { get; internal set; }

            internal bool IsSelected => layout.selected == this;

            public Tab SetText(string text)
            {
                View.Text = text;
                return this;
            }

            internal void Select() => layout.Select(this);
        }

        internal sealed class TabView : TextView
        {
            internal readonly Tab Tab;

            internal TabView(Context context, Tab tab) : base(context)
            {
                Tab = tab;
            }

            internal override bool IsClickable => true;

            public override bool PerformClick()
            {
                Tab.Select();
                return base.PerformClick();
            }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }
    }
}
