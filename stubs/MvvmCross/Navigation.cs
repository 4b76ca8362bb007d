// Replacement for MvvmCross's navigation (MvvmCross.Navigation, MvvmCross.Presenters) and its platform
// set-up (MvvmCross.Core.MvxSetup): view models built through the IoC, prepared, and handed to a presenter.
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<bool> Close(IMvxViewModel viewModel);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewPresenter _presenter;

        public MvxNavigationService(IMvxViewPresenter presenter)
        {
            _presenter = presenter;
        }

        public Task Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            return _presenter.Show(new MvxViewModelRequest(Create<TViewModel>()));
        }

        public Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = Create<TViewModel>();
            // Here only Prepare runs on the new view model; MvvmCross's navigation service also
            // calls the view model's Initialize during navigation.
            viewModel.Prepare(param);
            return _presenter.Show(new MvxViewModelRequest(viewModel));
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            return _presenter.Close(viewModel);
        }

        private static TViewModel Create<TViewModel>()
        {
            return (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
        }
    }
}

namespace MvvmCross.Core
{
    using MvvmCross.Navigation;

    /// <summary>
    /// The platform-independent start of the framework: a new container, the platform's services, the
    /// presenter and navigation, then the application itself.
    /// </summary>
    public abstract class MvxSetup
    {
        public virtual void Initialize()
        {
            MvxIoCProvider.Initialize();
            InitializeFirstChance();
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            InitializePlatformServices();
            var presenter = CreateViewPresenter();
            Mvx.IoCProvider.RegisterSingleton(presenter);
            Mvx.IoCProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(presenter));
            var app = CreateApp();
            Mvx.IoCProvider.RegisterSingleton(app);
            app.Initialize();
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected abstract void InitializePlatformServices();

        protected abstract IMvxViewPresenter CreateViewPresenter();

        protected abstract IMvxApplication CreateApp();
    }
}
