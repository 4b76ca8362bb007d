// Replacement for MvvmCross's Android views and presenter (MvvmCross.Platforms.Android.Views,
// MvvmCross.Droid.Support.V7.AppCompat, MvvmCross.Droid.Support.V4, MvvmCross.Platforms.Android.Presenters):
// the splash screen that runs the app's Setup and start, activities and fragments that carry a view model
// through their lifecycle and bind their layouts, and the presenter that shows them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    public interface IMvxAndroidView : IMvxBindingContextOwner
    {
        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// Shows its layout, runs the app's Setup once, then starts the app with the hint it gives.
    /// </summary>
    public abstract class MvxSplashScreenActivity : Activity
    {
        private static bool _setupDone;
        private readonly int _resourceId;

        protected MvxSplashScreenActivity(int resourceId)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(_resourceId);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_setupDone)
                return;
            _setupDone = true;
            // Set-up runs here in one go on the UI thread, using the first non-abstract
            // MvxAndroidSetup subclass in this activity's assembly; MvvmCross's splash screen runs
            // part of its set-up on a background thread before starting the app.
            var setupType = GetType().Assembly.GetTypes().First(t => typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
            ((MvxAndroidSetup)Activator.CreateInstance(setupType)).Initialize();
            // The tracker of the top activity starts with the set-up, after this activity resumed.
            ((Application.IActivityLifecycleCallbacks)Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()).OnActivityResumed(this);
            Mvx.IoCProvider.Resolve<IMvxAppStart>().Start(GetAppStartHint());
        }

        protected virtual object GetAppStartHint(object hint = null)
        {
            return hint;
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    using MvvmCross.Platforms.Android.Presenters;
    using MvvmCross.Platforms.Android.Views;

    /// <summary>
    /// Takes the view model the presenter sent with its Intent (or builds one), binds its layout to it and
    /// tells it of each step of the activity's lifecycle.
    /// </summary>
    public abstract class MvxAppCompatActivity : AppCompatActivity, IMvxAndroidView
    {
        public IMvxViewModel ViewModel { get; set; }

        public IMvxBindingContext BindingContext { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // A view model built here from ViewModelType gets no Prepare or Initialize call,
            // unlike one made by MvvmCross's view model loader; only the view lifecycle calls
            // below reach it.
            ViewModel = MvxAndroidViewPresenter.TakeViewModel(Intent) ?? (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(ViewModelType);
            BindingContext = new MvxAndroidBindingContext(this, ViewModel);
            ViewModel.ViewCreated();
        }

        protected abstract Type ViewModelType { get; }

        public override void SetContentView(int layoutResId)
        {
            SetContentView(this.BindingInflate(layoutResId, null));
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.ViewAppeared();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.ViewDisappearing();
        }

        protected override void OnStop()
        {
            base.OnStop();
            ViewModel.ViewDisappeared();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.ViewDestroy(IsFinishing);
            ((MvxAndroidBindingContext)BindingContext).ClearAllBindings();
        }
    }

    public abstract class MvxAppCompatActivity<TViewModel> : MvxAppCompatActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel => (TViewModel)base.ViewModel;

        protected override Type ViewModelType => typeof(TViewModel);
    }

    public class MvxAppCompatViewPresenter : MvxAndroidViewPresenter
    {
        public MvxAppCompatViewPresenter(IEnumerable<Assembly> androidViewAssemblies) : base(androidViewAssemblies)
        {
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    using MvvmCross.Platforms.Android.Views;

    public abstract class MvxFragment : Fragment, IMvxAndroidView
    {
        public IMvxViewModel ViewModel { get; set; }

        public IMvxBindingContext BindingContext { get; set; }

        /// <summary>
        /// The tag the presenter gives the fragment in its transaction.
        /// </summary>
        public virtual string UniqueImmutableCacheTag => GetType().Name;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            BindingContext = new MvxAndroidBindingContext(Activity, ViewModel);
            ViewModel.ViewCreated();
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.ViewAppearing();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel.ViewAppeared();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel.ViewDisappearing();
        }

        public override void OnStop()
        {
            base.OnStop();
            ViewModel.ViewDisappeared();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.ViewDestroy();
            ((MvxAndroidBindingContext)BindingContext).ClearAllBindings();
        }
    }

    public abstract class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel => (TViewModel)base.ViewModel;
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    public enum MvxPopBackStack
    {
        No,
        Yes
    }

    /// <summary>
    /// Shows the fragment in the container of the activity that hosts the given view model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = -1, bool addToBackStack = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; }
        public int FragmentContentId { get; }
        public bool AddToBackStack { get; }
        public MvxPopBackStack PopBackStack { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    using MvvmCross.Droid.Support.V4;
    using MvvmCross.Droid.Support.V7.AppCompat;
    using MvvmCross.Platforms.Android.Views;

    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    /// <summary>
    /// Finds the view of a view model by the generic argument of its activity or fragment: an activity is
    /// started with an Intent that carries the view model; a fragment is put in its host activity.
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        private const string ViewModelExtra = "MvxViewModelId";
        private static readonly Dictionary<string, IMvxViewModel> PendingViewModels = new Dictionary<string, IMvxViewModel>();
        private readonly Dictionary<Type, Type> _views;

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            _views = new Dictionary<Type, Type>();
            foreach (var view in androidViewAssemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && !t.ContainsGenericParameters))
                for (var type = view; type != null; type = type.BaseType)
                    if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(MvxAppCompatActivity<>) || type.GetGenericTypeDefinition() == typeof(MvxFragment<>)))
                        _views[type.GetGenericArguments()[0]] = view;
        }

        public Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = _views[request.ViewModelType];
            Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() =>
            {
                var top = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                var presentation = viewType.GetCustomAttribute<MvxFragmentPresentationAttribute>();
                if (presentation == null)
                {
                    var key = Guid.NewGuid().ToString();
                    lock (PendingViewModels)
                        PendingViewModels[key] = request.ViewModelInstance;
                    var intent = new Intent(top, viewType);
                    intent.PutExtra(ViewModelExtra, key);
                    top.StartActivity(intent);
                    return;
                }
                var host = (FragmentActivity)top;
                // If the top activity hosts a different view model, this throws on the UI thread
                // after Show has already returned, so the caller never sees it; MvvmCross's
                // presenter would show the host activity first.
                if (((IMvxAndroidView)host).ViewModel.GetType() != presentation.ActivityHostViewModelType)
                    throw new InvalidOperationException(viewType.Name + " needs a host activity for " + presentation.ActivityHostViewModelType.Name);
                var manager = host.SupportFragmentManager;
                if (presentation.PopBackStack == MvxPopBackStack.Yes)
                    while (manager.BackStackEntryCount > 0)
                        manager.PopBackStackImmediate();
                var fragment = (MvxFragment)Activator.CreateInstance(viewType);
                fragment.ViewModel = request.ViewModelInstance;
                var transaction = manager.BeginTransaction().Replace(presentation.FragmentContentId, fragment, fragment.UniqueImmutableCacheTag);
                if (presentation.AddToBackStack)
                    transaction.AddToBackStack(fragment.UniqueImmutableCacheTag);
                transaction.Commit();
            });
            // True is returned at once, before the view is shown and whatever the outcome;
            // MvvmCross's presenter returns the result of the presentation.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Finishes the top activity when it shows this view model.
        /// </summary>
        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var top = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            // Only a top activity showing this view model is finished; a fragment's view model
            // gives false here, where MvvmCross's presenter would remove the fragment.
            if (!(top is IMvxAndroidView view) || view.ViewModel != viewModel)
                return Task.FromResult(false);
            top.Finish();
            return Task.FromResult(true);
        }

        internal static IMvxViewModel TakeViewModel(Intent intent)
        {
            var key = intent?.Extras?.GetString(ViewModelExtra);
            lock (PendingViewModels)
                return key != null && PendingViewModels.Remove(key, out var viewModel) ? viewModel : null;
        }
    }
}
