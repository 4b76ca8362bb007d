/*
 * Fragment that shows the current-conditions view model by inflating its layout with MvvmCross
 * bindings. It is placed in the mainContent container of the activity that hosts MainViewModel,
 * and it uses a fixed tag for fragment caching.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using PogodaTorun.Core;

namespace PogodaTorun.Droid
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.mainContent,
        false, PopBackStack = MvxPopBackStack.Yes)]
    public class CurrentConditionsFragment : BaseFragment<CurrentConditionsViewModel>
    {
        public const string TAG = "CurrentConditionsFragmentTag";
        
        /// <summary>
        /// A constant tag lets MvvmCross find this fragment again when it is cached instead of
        /// creating a new one.
        /// </summary>
        public override string UniqueImmutableCacheTag => TAG;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The base result is discarded, and the layout is inflated through the binding context
            // with no root, so it is not attached to the container here.
            return this.BindingInflate(Resource.Layout.Layout_CurrentConditions_Fragment, null);
        }
    }
}
