/*
 * Generic base fragment that mirrors BaseActivity for fragments. Once the host activity exists, it
 * creates a progress indicator on that activity and binds the indicator's visibility to the view
 * model's ProgressView.IsShown. It then passes creation, resume and pause on to the view model as
 * OnCreate, OnResume and OnSuspend.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using PogodaTorun.Core;

namespace PogodaTorun.Droid
{
    public class BaseFragment<T> : MvxFragment<T>
            where T : class, IMvxViewModel
    {
        protected T CurrentViewModel => ViewModel;
        
        protected ProgressIndicator ProgressIndicator { get; set; }
        
        /// <summary>
        /// Setup waits for OnActivityCreated because the indicator needs the host Activity as its
        /// context.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            ProgressIndicator = new ProgressIndicator(Activity);
            
            var bindingSet = this.CreateBindingSet<BaseFragment<T>, BaseViewModel>();
            
            bindingSet.Bind(ProgressIndicator)
                .For(x => x.IsVisible)
                .To(vm => vm.ProgressView.IsShown);
            
            // OnCreate is called on the view model only after Apply, so progress changes it makes
            // from then on reach the indicator.
            bindingSet.Apply();
            
            (ViewModel as BaseViewModel).OnCreate();
        }
        
        public override void OnResume()
        {
            base.OnResume();
            (ViewModel as BaseViewModel).OnResume();
        }

        public override void OnPause()
        {
            base.OnPause();
            (ViewModel as BaseViewModel).OnSuspend();
        }
    }
}
