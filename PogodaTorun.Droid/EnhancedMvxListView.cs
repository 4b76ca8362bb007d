/*
 * An MvxListView that always uses EnhancedMvxAdapter, even when another adapter is passed in. It
 * has that adapter release its graph data once the view is detached from the window.
 */
using Android.Content;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Views;

namespace PogodaTorun.Droid
{
    public class EnhancedMvxListView : MvxListView
    {
        public EnhancedMvxListView(Context context, IAttributeSet attrs): base(context, attrs, new EnhancedMvxAdapter(context))
        {
        }

        public EnhancedMvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter)
            : base(context, attrs, new EnhancedMvxAdapter(context))
        {
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            (Adapter as EnhancedMvxAdapter).ClearData();
        }
    }
}
