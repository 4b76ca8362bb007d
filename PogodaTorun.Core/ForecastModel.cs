using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    /// <summary>
    /// Bindable wrapper for the list of forecast days; replacing the list instance raises
    /// PropertyChanged for Days.
    /// </summary>
    public class ForecastModel : MvxNotifyPropertyChanged
    {
        private MvxObservableCollection<ForecastDayModel> days;
        public MvxObservableCollection<ForecastDayModel> Days
        {
            get { return days; }
            set
            {
                // Reference comparison: changes made inside the same collection are reported by
                // the collection's own events, not here.
                if (Equals(days, value))
                    return;
                days = value;
                RaisePropertyChanged( () => Days );
            }
        }
    }
}
