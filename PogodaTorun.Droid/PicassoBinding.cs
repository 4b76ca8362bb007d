using System;

using Android.Widget;

using Com.Squareup.Picasso;

using MvvmCross.Binding.Bindings.Target;

namespace PogodaTorun.Droid
{

    public class PicassoBinding : MvxConvertingTargetBinding
    {
        public static string Name = "Picasso";

        public PicassoBinding(ImageView target) : base(target)
        {

        }

        public override Type TargetType
        {
            get { return typeof(ImageView); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            var view = target as ImageView;
            if (value != null)
            {
                // The bound value is a drawable resource name; GetIdentifier returns zero when no
                // drawable has that name, and the image is then left as it is.
                int id = view.Resources.GetIdentifier(value.ToString(), "drawable", view.Context.PackageName);
                if (id == 0) return;
                // NoCache skips Picasso's memory cache so each change loads the drawable fresh; a
                // null value leaves the old image in place.
                Picasso.With(view.Context).Load(id).MemoryPolicy(MemoryPolicy.NoCache).Into(view);
            }
        }
    }
}
