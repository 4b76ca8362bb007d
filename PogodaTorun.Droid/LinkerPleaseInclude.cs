/*
 * Each Include overload subscribes to an event on a widget or interface and reads and writes that
 * type's properties inside the handler. This gives those events and properties direct references
 * in code. A linker that strips unreferenced members then keeps the ones that bindings only reach
 * by reflection at run time.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Input;

using Android.Widget;

namespace PogodaTorun.Droid
{
    public class LinkerPleaseInclude
    {
        public void Include(Button button)
        {
            // Appending string.Empty calls both the getter and the setter of Text without changing
            // the text.
            button.Click += (s, e) => button.Text = button.Text + string.Empty;
        }

        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += OnCheckBoxCheckedChange;

            // The handler is a local function, and it references both the getter and the setter of
            // Checked.
            void OnCheckBoxCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args) => checkBox.Checked = !checkBox.Checked;
        }

        public void Include(Android.Views.View view)
        {
            view.Click += (s, e) => view.ContentDescription = view.ContentDescription + string.Empty;
        }

        public void Include(TextView text)
        {
            text.TextChanged += OnTextChanged;
            // Hint is touched outside any handler, so its getter and setter are referenced
            // directly by this method.
            text.Hint = text.Hint + string.Empty;

            void OnTextChanged(object sender, Android.Text.TextChangedEventArgs args) => text.Text = text.Text + string.Empty;
        }

        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += OnCompoundButtonCheckedChange;

            void OnCompoundButtonCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args) => cb.Checked = !cb.Checked;
        }

        public void Include(SeekBar sb)
        {
            sb.ProgressChanged += OnProgressChanged;

            void OnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs args) => sb.Progress = sb.Progress + 1;
        }

        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (object s, NotifyCollectionChangedEventArgs e) =>
            {
                // The interpolated string reads every NotifyCollectionChangedEventArgs property
                // that bindings use, and the result is never stored anywhere.
                var h = $"{e.Action}{e.NewItems}{e.NewStartingIndex}{e.OldItems}{e.OldStartingIndex}";
            };
        }

        public void Include(ICommand command)
        {
            command.CanExecuteChanged += (s, e) =>
            {
                // This references CanExecute and Execute, each called with a null parameter.
                if (command.CanExecute(null))
                    command.Execute(null);
            };
        }
    }

}
