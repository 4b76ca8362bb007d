// Replacement for MvvmCross's data binding (MvvmCross.Binding and MvvmCross.Platforms.Android.Binding):
// "Swiss" MvxBind descriptions read while a layout is inflated, fluent binding sets, source paths followed
// through PropertyChanged, value converters by name, target bindings (custom ones from the registry, Click,
// or the target's property), with target updates made on the UI thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;

namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding
    {
        Type TargetType { get; }
        void SetValue(object value);
        event EventHandler<object> ValueChanged;
    }

    /// <summary>
    /// While a value from the source is being set on the target, the target's own change events are not
    /// sent back to the source.
    /// </summary>
    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        [ThreadStatic] private static bool _updatingTarget;

        protected MvxTargetBinding(object target)
        {
            Target = target;
        }

        protected object Target { get; }

        public abstract Type TargetType { get; }

        public event EventHandler<object> ValueChanged;

        public void SetValue(object value)
        {
            var updating = _updatingTarget;
            _updatingTarget = true;
            try
            {
                SetValueImpl(Target, value);
            }
            finally
            {
                _updatingTarget = updating;
            }
        }

        protected abstract void SetValueImpl(object target, object value);

        protected void FireValueChanged(object newValue)
        {
            if (!_updatingTarget)
                ValueChanged?.Invoke(this, newValue);
        }
    }

    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object target) : base(target)
        {
        }
    }

    /// <summary>
    /// "Checked" both ways: the button's checked state follows the source, and the user's changes go back.
    /// </summary>
    public class MvxButtonCheckedChangeBinding : MvxConvertingTargetBinding
    {
        public static string Name = "Checked";

        public MvxButtonCheckedChangeBinding(CompoundButton button) : base(button)
        {
            button.CheckedChange += (sender, args) => FireValueChanged(args.IsChecked);
        }

        public override Type TargetType => typeof(bool);

        protected override void SetValueImpl(object target, object value) => ((CompoundButton)target).Checked = (bool)value;
    }

    internal class MvxViewClickBinding : MvxTargetBinding
    {
        private ICommand _command;

        public MvxViewClickBinding(View view) : base(view)
        {
            // The command's CanExecute is checked only when a click happens, and the view's
            // Enabled state is never changed. MvvmCross's click binding, by contrast, also enables
            // or disables the view as CanExecute changes.
            view.Click += (sender, args) =>
            {
                if (_command != null && _command.CanExecute(null))
                    _command.Execute(null);
            };
        }

        public override Type TargetType => typeof(ICommand);

        protected override void SetValueImpl(object target, object value) => _command = value as ICommand;
    }

    internal class MvxPropertyInfoTargetBinding : MvxTargetBinding
    {
        private readonly System.Reflection.PropertyInfo _property;

        public MvxPropertyInfoTargetBinding(object target, System.Reflection.PropertyInfo property) : base(target)
        {
            _property = property;
        }

        public override Type TargetType => _property.PropertyType;

        protected override void SetValueImpl(object target, object value)
        {
            _property.SetValue(target, value == null || TargetType.IsInstanceOfType(value) ? value
                : TargetType == typeof(string) ? value.ToString() : Convert.ChangeType(value, TargetType, CultureInfo.InvariantCulture));
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxPluginTargetBindingFactory
    {
        Type TargetType { get; }
        string TargetName { get; }
        IMvxTargetBinding CreateBinding(object target);
    }

    public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory where TTarget : class
    {
        private readonly Func<TTarget, IMvxTargetBinding> _targetBindingCreator;

        public MvxCustomBindingFactory(string targetFakePropertyName, Func<TTarget, IMvxTargetBinding> targetBindingCreator)
        {
            TargetName = targetFakePropertyName;
            _targetBindingCreator = targetBindingCreator;
        }

        public Type TargetType => typeof(TTarget);
        public string TargetName { get; }

        public IMvxTargetBinding CreateBinding(object target) => _targetBindingCreator((TTarget)target);
    }

    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterFactory(IMvxPluginTargetBindingFactory factory);
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<IMvxPluginTargetBindingFactory> _factories = new List<IMvxPluginTargetBindingFactory>();

        public void RegisterFactory(IMvxPluginTargetBindingFactory factory) => _factories.Add(factory);

        /// <summary>
        /// A registered factory for the name and the target's type first, then Click, or the target's
        /// property of that name.
        /// </summary>
        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            var factory = _factories.FirstOrDefault(f => f.TargetName == targetName && f.TargetType.IsInstanceOfType(target));
            if (factory != null)
                return factory.CreateBinding(target);
            if (targetName == "Click" && target is View view)
                return new MvxViewClickBinding(view);
            var property = target.GetType().GetProperty(targetName)
                ?? throw new InvalidOperationException("No binding " + targetName + " on " + target.GetType().Name);
            return new MvxPropertyInfoTargetBinding(target, property);
        }
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class
        {
            registry.RegisterFactory(new MvxCustomBindingFactory<TView>(customName, creator));
        }
    }
}

namespace MvvmCross.Binding
{
    internal static class MvxValueConverterRegistry
    {
        private static readonly Dictionary<string, IMvxValueConverter> Converters = new Dictionary<string, IMvxValueConverter>();

        /// <summary>
        /// Known by the class name less "Mvx" in front and "ValueConverter" or "Converter" behind.
        /// </summary>
        public static void Register(Type type)
        {
            var name = Regex.Replace(Regex.Replace(type.Name, "^Mvx", ""), "(Value)?Converter$", "");
            Converters[name] = (IMvxValueConverter)Activator.CreateInstance(type);
        }

        public static IMvxValueConverter Find(string name) =>
            Converters.TryGetValue(name, out var converter) ? converter : throw new KeyNotFoundException("No converter " + name);
    }

    /// <summary>
    /// One binding: follows the source path from the data context, re-reading it whenever an object on the
    /// path raises PropertyChanged, and sets the converted value on the target on the UI thread; a two-way
    /// binding writes the target's changes back to the last property of the path.
    /// </summary>
    internal class MvxBinding
    {
        private readonly IMvxTargetBinding _target;
        private readonly string[] _path;
        private readonly IMvxValueConverter _converter;
        private readonly object _parameter;
        private readonly List<INotifyPropertyChanged> _observed = new List<INotifyPropertyChanged>();
        private object _dataContext;

        public MvxBinding(IMvxTargetBinding target, string path, IMvxValueConverter converter, object parameter, bool twoWay)
        {
            _target = target;
            _path = string.IsNullOrEmpty(path) ? new string[0] : path.Replace("[", ".[").Split('.');
            _converter = converter;
            _parameter = parameter;
            if (twoWay)
                target.ValueChanged += (sender, value) => WriteSource(value);
        }

        public object DataContext
        {
            set
            {
                _dataContext = value;
                Update();
            }
        }

        public void Clear()
        {
            Unobserve();
            _dataContext = null;
        }

        private void Update()
        {
            Unobserve();
            object source = _dataContext;
            foreach (var step in _path)
            {
                if (source == null)
                    return;
                if (source is INotifyPropertyChanged observable)
                {
                    observable.PropertyChanged += OnPropertyChanged;
                    _observed.Add(observable);
                }
                source = Step(source, step);
            }
            var value = _converter == null ? source : _converter.Convert(source, _target.TargetType, _parameter, CultureInfo.CurrentUICulture);
            if (value == MvxBindingConstant.UnsetValue)
                return;
            try
            {
                _target.SetValue(value);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MvxBind: " + string.Join(".", _path) + " on " + _target.GetType().Name + ": " + e.Message);
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dispatcher = Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>();
            dispatcher.ExecuteOnMainThreadAsync(() =>
            {
                if (_dataContext != null && (string.IsNullOrEmpty(e.PropertyName) || _path.Contains(e.PropertyName)))
                    Update();
            });
        }

        private void WriteSource(object value)
        {
            object source = _dataContext;
            foreach (var step in _path.Take(_path.Length - 1))
                source = source == null ? null : Step(source, step);
            // The target's value is written back unchanged. MvvmCross passes it through the
            // converter's ConvertBack, but here a converter given for the binding is not used in
            // this direction.
            source?.GetType().GetProperty(_path.Last()).SetValue(source, value);
        }

        private static object Step(object source, string step)
        {
            return step.StartsWith("[")
                ? ((IList)source)[int.Parse(step.Trim('[', ']'))]
                : source.GetType().GetProperty(step).GetValue(source);
        }

        private void Unobserve()
        {
            foreach (var observable in _observed)
                observable.PropertyChanged -= OnPropertyChanged;
            _observed.Clear();
        }
    }
}

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner)
            where TOwner : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwner, TSource> where TOwner : class, IMvxBindingContextOwner
    {
        private readonly TOwner _owner;
        private readonly List<Action> _bindings = new List<Action>();

        public MvxFluentBindingDescriptionSet(TOwner owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>();
            // Each fluent binding is made one-way with no converter or parameter. MvvmCross would
            // instead use the target binding's default mode.
            _bindings.Add(() => ((Platforms.Android.Binding.BindingContext.MvxAndroidBindingContext)_owner.BindingContext)
                .AddBinding(target, description.TargetName, description.SourcePath, null, null, false));
            return description;
        }

        public void Apply()
        {
            _bindings.ForEach(bind => bind());
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
    {
        internal string TargetName { get; private set; }
        internal string SourcePath { get; private set; }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            TargetName = Path(targetProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            SourcePath = Path(sourceProperty.Body);
            return this;
        }

        private static string Path(Expression expression)
        {
            var names = new List<string>();
            for (var e = expression is UnaryExpression unary ? unary.Operand : expression; e is MemberExpression member; e = member.Expression)
                names.Insert(0, member.Member.Name);
            return string.Join(".", names);
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    /// <summary>
    /// A data context and the bindings made against it; inflates layouts, binding each view that has a
    /// local:MvxBind description.
    /// </summary>
    public class MvxAndroidBindingContext : IMvxBindingContext, LayoutInflater.IFactory2
    {
        private const string ResAuto = "http://schemas.android.com/apk/res-auto";
        private readonly Context _context;
        private readonly List<MvxBinding> _bindings = new List<MvxBinding>();
        private LayoutInflater _inflater;
        private object _dataContext;

        public MvxAndroidBindingContext(Context context, object dataContext)
        {
            _context = context;
            _dataContext = dataContext;
        }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var binding in _bindings)
                    binding.DataContext = value;
            }
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup)
        {
            _inflater = LayoutInflater.From(_context).CloneInContext(_context);
            _inflater.Factory2 = this;
            return _inflater.Inflate(resourceId, viewGroup, viewGroup != null);
        }

        public View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
        {
            var view = _inflater.CreateView(name, null, attrs);
            var descriptions = attrs.GetAttributeValue(ResAuto, "MvxBind");
            foreach (var description in (descriptions ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var targetName = description.Split(' ')[0];
                var parts = description.Substring(targetName.Length).Split(',').Select(p => p.Trim()).ToList();
                // Options other than Converter, ConverterParameter and Mode are parsed but
                // ignored, so a FallbackValue, which MvvmCross supports, has no effect here.
                var options = parts.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0].Trim(), p => p[1].Trim().Trim('\'', '"'));
                // A binding is two-way only when the description says Mode=TwoWay. When no mode is
                // given, MvvmCross instead takes the target binding's default mode; Checked, for
                // example, is two-way by default there but one-way here.
                AddBinding(view, targetName, parts[0],
                    options.TryGetValue("Converter", out var converter) ? MvxValueConverterRegistry.Find(converter) : null,
                    options.GetValueOrDefault("ConverterParameter"),
                    options.GetValueOrDefault("Mode") == "TwoWay");
            }
            return view;
        }

        internal void AddBinding(object target, string targetName, string path, IMvxValueConverter converter, object parameter, bool twoWay)
        {
            var targetBinding = Mvx.IoCProvider.Resolve<IMvxTargetBindingFactoryRegistry>().CreateBinding(target, targetName);
            var binding = new MvxBinding(targetBinding, path, converter, parameter, twoWay);
            _bindings.Add(binding);
            binding.DataContext = _dataContext;
        }

        public void ClearAllBindings()
        {
            _bindings.ForEach(binding => binding.Clear());
            _bindings.Clear();
        }
    }

    public static class MvxBindingInflateExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            return ((MvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup);
        }
    }
}
