/*
 * Picks the first screen. MvvmCross passes an optional hint, and a TabNavigationModel hint opens
 * MainViewModel with a parameter for the Forecast tab. Any other hint, or none, opens
 * MainViewModel with no parameter.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    public class AppStart : MvxAppStart
    {
        public AppStart(IMvxApplication application, IMvxNavigationService navigationService) : base(application, navigationService)
        {
        }

        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            // The parameter is always built for PageTab.Forecast; the hint's own Tab value is not
            // passed on.
            if (hint != null && hint is TabNavigationModel)
                await NavigationService.Navigate<MainViewModel, TabNavigationModel>(
                    new TabNavigationModel(PageTab.Forecast));
            else await NavigationService.Navigate<MainViewModel>();
        }
    }
}
