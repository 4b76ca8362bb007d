/*
 * Fragment that shows the forecast view model by inflating its layout with MvvmCross bindings. It
 * is placed in the mainContent container of the activity that hosts MainViewModel, and it uses a
 * fixed tag for fragment caching.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using PogodaTorun.Core;

namespace PogodaTorun.Droid
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.mainContent,
        false, PopBackStack = MvxPopBackStack.Yes)]
    public class ForecastFragment : BaseFragment<ForecastViewModel>
    {
        public const string TAG = "ForecastFragmentTag";
        
        /// <summary>
        /// The tag is fixed, so every instance of this fragment shares one cache key.
        /// </summary>
        public override string UniqueImmutableCacheTag => TAG;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The layout is inflated with no root, so it is not attached to the container at this
            // point.
            return this.BindingInflate(Resource.Layout.Layout_Forecast_Fragment, null);
        }
    }
}
