/*
 * Bindable entry for one day's graph: a numeric id, a title and the GraphModel holding the series.
 * Each setter raises PropertyChanged only when the new value differs.
 */
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    public class DayGraphItemModel : MvxNotifyPropertyChanged
    {
        private int id;
        public int Id
        {
            get
            {
                return id;
            }

            set
            {
                if( id == value )
                    return;
                id = value;
                RaisePropertyChanged( () => Id );
            }
        }

        private string title;
        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                // The comparison is ordinal and null-safe, so setting null over null, or equal
                // text, raises nothing.
                if( string.Equals( title, value ) )
                    return;
                title = value;
                RaisePropertyChanged( () => Title );
            }
        }

        private GraphModel model;
        public GraphModel Model
        {
            get
            {
                return model;
            }

            set
            {
                // GraphModel does not override Equals, so only assigning a different instance
                // notifies.
                if( Equals( model, value ) )
                    return;
                model = value;
                RaisePropertyChanged( () => Model );
            }
        }
    }
}
