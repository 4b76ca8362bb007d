/*
 * Bindable data for one graph: a DateTime plus two parallel-looking collections of doubles. Each
 * setter stores and notifies only on change.
 */
using System;
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    public class GraphModel : MvxNotifyPropertyChanged
    {
        private DateTime time;
        public DateTime Time
        {
            get
            {
                return time;
            }

            set
            {
                // DateTime equality compares ticks only, so a value differing just in Kind (UTC
                // versus local) is treated as unchanged.
                if( time == value )
                    return;
                time = value;
                RaisePropertyChanged( () => Time );
            }
        }

        private MvxObservableCollection<double> times;
        public MvxObservableCollection<double> Times
        {
            get
            {
                return times;
            }

            set
            {
                // Only a new collection instance notifies here; adding to or removing from the
                // current one is reported through the collection's own change events.
                if( Equals( times, value ) )
                    return;
                times = value;
                RaisePropertyChanged( () => Times );
            }
        }

        private MvxObservableCollection<double> values;
        public MvxObservableCollection<double> Values
        {
            get
            {
                return values;
            }

            set
            {
                if( Equals( values, value ) )
                    return;
                values = value;
                RaisePropertyChanged( () => Values );
            }
        }
    }
}
