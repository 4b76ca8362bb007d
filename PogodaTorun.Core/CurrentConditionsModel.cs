/*
 * Bindable holder for the current-conditions parameter list, raising a change only when the list
 * reference changes.
 */
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    public class CurrentConditionsModel : MvxNotifyPropertyChanged
    {
        private MvxObservableCollection<ParameterModel> parameters;
        public MvxObservableCollection<ParameterModel> Parameters
        {
            get { return parameters; }
            set
            {
                // The collection has no Equals override, so this is reference equality: assigning
                // the same instance does nothing.
                if (Equals(parameters, value))
                    return;
                parameters = value;
                RaisePropertyChanged( () => Parameters );
            }
        }
    }
}
