/*
 * Generic base activity that links an MvvmCross view model to the Android activity lifecycle. On
 * create it builds a progress indicator, binds the indicator's visibility to the view model's
 * ProgressView.IsShown, and then calls the view model's OnCreate. Resume, pause and back presses
 * are passed on as OnResume, OnSuspend and OnBack. Each of these steps casts the view model to
 * BaseViewModel.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using PogodaTorun.Core;
using Android.Content.PM;

namespace PogodaTorun.Droid
{
    public class BaseActivity<T> : MvxAppCompatActivity<T>
        where T : class, IMvxViewModel
    {
        public ViewGroup ParentLayout { get; set; }

        protected T CurrentViewModel => ViewModel;
        
        protected ProgressIndicator ProgressIndicator { get; set; }
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ProgressIndicator = new ProgressIndicator(this);
            
            // The binding set uses BaseViewModel as its source type, so ProgressView can be
            // reached whatever T is.
            var bindingSet = this.CreateBindingSet<BaseActivity<T>, BaseViewModel>();
            
            bindingSet.Bind(ProgressIndicator)
                .For(x => x.IsVisible)
                .To(vm => vm.ProgressView.IsShown);
            
            // Bindings take effect only after Apply, so the view model is told of creation only
            // once the indicator is bound.
            bindingSet.Apply();
            
            (ViewModel as BaseViewModel).OnCreate();
        }

        protected override void OnResume()
        {
            base.OnResume();
            (ViewModel as BaseViewModel).OnResume();
            // Portrait orientation is requested again on every resume, after the view model has
            // been told of the resume.
            RequestedOrientation = ScreenOrientation.Portrait;
        }

        protected override void OnPause()
        {
            base.OnPause();
            (ViewModel as BaseViewModel).OnSuspend();
        }

        /// <summary>
        /// The base implementation is not called, so what a back press does is left entirely to the
        /// view model's OnBack.
        /// </summary>
        public override void OnBackPressed()
        {
            (ViewModel as BaseViewModel).OnBack();
        }
    }
}
