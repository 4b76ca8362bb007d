/*
 * Shows and hides a non-cancelable, title-less dialog as a progress indicator through the
 * IsVisible property. The dialog is held in a static field, so visibility is shared by every
 * instance: one instance can hide a dialog that another instance showed. LayoutId selects the
 * dialog content, with -1 meaning the default progress layout. A new LayoutId takes effect the
 * next time the dialog is shown.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Views;

namespace PogodaTorun.Droid
{
    public class ProgressIndicator
    {
        Context context;

        private static Dialog progressDialog;

        private int layoutId = -1;

        public int LayoutId
        {
            get { return layoutId; }
            set
            {
                layoutId = value;
            }
        }


        public bool IsVisible
        {
            get
            {
                return progressDialog != null;
            }
            set
            {
                // Setting the current value again does nothing, so showing never stacks a second
                // dialog and hiding never dismisses a null one.
                if (value == IsVisible)
                    return;

                if (value == true)
                {
                    progressDialog = new Dialog(context, Resource.Style.ProgressIndicatorDialog);
                    // RequestFeature must come before SetContentView, or Android throws.
                    progressDialog.Window.RequestFeature(WindowFeatures.NoTitle);
                    progressDialog.SetCancelable(false);
                    if (layoutId != -1)
                    {
                        progressDialog.SetContentView(layoutId);
                    }
                    else
                    {
                        progressDialog.SetContentView(Resource.Layout.progressindicatorview);
                    }
                    progressDialog.Show();
                }
                else
                {
                    progressDialog.Dismiss();
                    progressDialog = null;
                }
            }
        }

        public ProgressIndicator(Context context)
        {
            this.context = context;
        }
    }
}
