/*
 * Defines enums for navigation flags and the page tabs.
 */
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    public enum NavigationFlag
    {
        LikeModal = 1,
        CanRestore = 2,
        /// <summary>
        /// Has no explicit value, so it takes 3, one past CanRestore.
        /// </summary>
        TabId
    }

    public enum PageTab
    {
        CurrentConditions,
        DayGraphs,
        Forecast,
        Comment,
        None
    }
}
