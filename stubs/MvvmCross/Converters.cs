// Replacement for MvvmCross's value converters (MvvmCross.Converters) and commands (MvvmCross.Commands).
using System;
using System.Globalization;
using System.Windows.Input;
using MvvmCross.Binding;

namespace MvvmCross.Binding
{
    public static class MvxBindingConstant
    {
        public static readonly object UnsetValue = new object();
    }
}

namespace MvvmCross.Converters
{
    /// <summary>
    /// Unlike the MvvmCross interface, which also declares ConvertBack, this stub declares only
    /// Convert.
    /// </summary>
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        /// <summary>
        /// A value of another type (a null among them) gives UnsetValue: the binding leaves its target alone.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TFrom from ? Convert(from, targetType, parameter, culture) : MvxBindingConstant.UnsetValue;
        }

        protected abstract TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
    }

    public class MvxCommand : IMvxCommand
    {
        private readonly Action _execute;

        public MvxCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
