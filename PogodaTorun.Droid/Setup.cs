/*
 * Configures the MvvmCross Android app. It creates the App instance, uses an AppCompat view
 * presenter and adds the MvvmCross localization assembly to the assemblies searched for value
 * converters. During first-chance initialization, after the base class's own work, it registers
 * the Android implementations of the core notification, notification hub and App Center service
 * interfaces. It also maps the custom binding names used in layouts to binding classes for graph,
 * image, text colour, drawer and switch views.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Widget;

using MvvmCross;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;

using PogodaTorun.Core;

namespace PogodaTorun.Droid
{
    public class Setup : MvxAndroidSetup
    {
        public Setup()
        {

        }
        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new MvxAppCompatViewPresenter(this.AndroidViewAssemblies);
        }
        protected override IEnumerable<Assembly> ValueConverterAssemblies
        {
            get
            {
                var assemblies = base.ValueConverterAssemblies;
                // Concat keeps every base assembly and appends the one containing
                // MvxLanguageConverter, so converters from that assembly can be used in bindings.
                assemblies = assemblies.Concat(new Assembly[] { typeof(MvvmCross.Localization.MvxLanguageConverter).Assembly });
                return assemblies;
            }
        }

        protected override IMvxApplication CreateApp()
        {
            return new App();
        }

        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();
            // RegisterType builds a new instance on each resolve instead of sharing one.
            Mvx.IoCProvider.RegisterType<INotification, DroidNotification>();
            Mvx.IoCProvider.RegisterType<INotificationHub, DroidNotificationHub>();
            Mvx.IoCProvider.RegisterType<IPogodaTorunAppCenterService, DroidAppCenterService>();

        }

        /// <summary>
        /// Each factory ties a binding name to a view type. Picasso and SrcRes both target
        /// ImageView, so the name written in the layout decides which binding runs.
        /// </summary>
        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            //Register custom bindings
            registry.RegisterFactory(
                    new MvxCustomBindingFactory<GraphView>(GraphCustomBinding.Name, view => new GraphCustomBinding(view)));
            registry.RegisterFactory(
                    new MvxCustomBindingFactory<ImageView>(PicassoBinding.Name, img => new PicassoBinding(img)));
            registry.RegisterFactory(
                    new MvxCustomBindingFactory<ImageView>(SrcResBinding.Name, view => new SrcResBinding(view)));
            registry.RegisterFactory(
                    new MvxCustomBindingFactory<TextView>(TextColorResBinding.Name, view => new TextColorResBinding(view)));
            registry.RegisterFactory(
                    new MvxCustomBindingFactory<DrawerLayout>(DrawerLayoutShowHideBinding.Name, view => new DrawerLayoutShowHideBinding(view)));
            // This extension method builds the same kind of MvxCustomBindingFactory that the calls
            // above create explicitly.
            registry.RegisterCustomBindingFactory<SwitchCompat>(
                    MvxButtonCheckedChangeBinding.Name, view => new MvxButtonCheckedChangeBinding(view));
        }

    }
}
