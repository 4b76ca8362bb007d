/*
 * MvvmCross target binding, exposing Name as its binding name, that sets a TextView's text color
 * from a bound color resource ID. The ID is resolved as a color state list through the view's own
 * context.
 */
using Android.Support.V4.Content;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;
using System;

namespace PogodaTorun.Droid
{
    public class TextColorResBinding : MvxConvertingTargetBinding
    {
        public override Type TargetType => typeof(TextView);

        public static string Name = "TextColorRes";

        public TextColorResBinding(TextView textView) : base(textView)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            TextView textView = target as TextView;
            // Null is ignored; otherwise the value must be an int resource ID, and an ID that
            // names no color makes the lookup throw.
            if (value != null)
            {
                var resId = (int)value;
                textView.SetTextColor(ContextCompat.GetColorStateList(textView.Context, resId));
            }
        }
    }
}
