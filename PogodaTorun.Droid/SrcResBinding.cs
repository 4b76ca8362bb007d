/*
 * MvvmCross target binding, exposing Name as its binding name, that sets an ImageView's image from
 * a bound drawable resource ID.
 */
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;
using System;

namespace PogodaTorun.Droid
{
    public class SrcResBinding : MvxConvertingTargetBinding
    {
        public override Type TargetType => typeof(ImageView);

        public static string Name = "SrcRes";

        public SrcResBinding(ImageView imageView) : base(imageView)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            ImageView imageView = target as ImageView;
            // Null is ignored; a non-null value must be an int, or the cast throws.
            if (value != null)
            {
                int resId = (int)value;

                // Zero and negative IDs leave the current image in place.
                if (resId > 0)
                {
                    imageView.SetImageResource(resId);
                }
            }
        }
    }
}
