/*
 * Bindable visibility flag for a progress indicator; Show and Hide only set IsShown.
 */
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    public class ProgressViewModel : MvxNotifyPropertyChanged
    {
        private bool isShown;

        public bool IsShown
        {
            get
            {
                return isShown;
            }

            set
            {
                // The guard means repeated Show or Hide calls raise PropertyChanged once, only on
                // the actual transition.
                if( isShown == value )
                    return;
                isShown = value;
                RaisePropertyChanged( () => IsShown );
            }
        }

        public void Show()
        {
            IsShown = true;
        }

        public void Hide()
        {
            IsShown = false;
        }
    }
}
