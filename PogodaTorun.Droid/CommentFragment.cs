/*
 * Presents the CommentViewModel as a fragment inside the mainContent container of MainViewModel's
 * screen, with a fixed tag as its cache key. The view comes from the MvvmCross binding inflater,
 * so its layout bindings attach to the fragment's view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using PogodaTorun.Core;

namespace PogodaTorun.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.mainContent, false)]
    [Register("pogodatorun.droid.CommentFragment")]
    public class CommentFragment : BaseFragment<CommentViewModel>
    {
        public const string TAG = "CommentFragmentTag";

        public override string UniqueImmutableCacheTag => TAG;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The base call's return value is discarded. The layout is inflated with no parent, so
            // no root layout parameters are applied.
            return this.BindingInflate(Resource.Layout.WarningFrame, null);
        }
    }
}
