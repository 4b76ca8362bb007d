/*
 * Sets up the app's dependency container when MvvmCross calls Initialize, and picks the custom
 * start object. Classes whose names end in "Service" are registered lazily against their
 * interfaces. The text provider and both repositories are created at once and registered as
 * singletons. AppStart is registered last.
 */
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.Localization;

namespace PogodaTorun.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // Each matching class is bound to every interface it implements, and is built only on
            // first resolve; later resolves share that one instance.
            CreatableTypes().EndingWith("Service")
				.AsInterfaces().RegisterAsLazySingleton();
            
            // The builder loads its language resources in its constructor, so localized text is
            // ready before the first view model starts.
            InitializeTextProviderBuilder();
            InitializeRepositories();
            RegisterCustomAppStart<AppStart>();
        }

        private void InitializeTextProviderBuilder()
        {
            var builder = new TextProviderBuilder();
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProviderBuilder>(builder);
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProvider>(builder.TextProvider);
        }

        private void InitializeRepositories()
        {
            // Unlike the lazy services, these instances are built right away, so any work in their
            // constructors runs during Initialize.
            var weatherRepository = new WeatherRepository();
            Mvx.IoCProvider.RegisterSingleton<IWeatherRepository>(weatherRepository);
            var pushNotificationRepository = new PushNotificationRepository();
            Mvx.IoCProvider.RegisterSingleton<IPushNotificationRepository>(pushNotificationRepository);
        }
    }
}
