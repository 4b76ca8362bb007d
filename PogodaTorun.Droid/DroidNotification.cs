/*
 * Shows a message as a simple dialog on the activity that MvvmCross reports as the current top
 * activity.
 */
using Android.App;
using Android.Content;
using MvvmCross;
using MvvmCross.Platforms.Android;
using PogodaTorun.Core;
using System.Threading.Tasks;

namespace PogodaTorun.Droid
{
    public class DroidNotification : INotification
    {
        public Task<int> Confirm(string title, string message, params string[] buttons)
        {
            return null;
        }

        public void Notify(string title, string message)
        {
            Activity activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            // The variable is declared before it is assigned so the button lambda can capture it;
            // the lambda runs only after Create has set it.
            AlertDialog dialog = null;

            // The dialog shows a fixed title string with the message argument. It is cancelable,
            // and its single negative button dismisses it.
            dialog = new AlertDialog.Builder(activity)
                .SetTitle("Pogoda w Toruniu")
                .SetMessage(message)
                .SetCancelable(true)
                .SetNegativeButton("Ok", (send, args) => {
                    dialog.Dismiss();
                })
                .Create();
            dialog.Show();
        }
    }
}
