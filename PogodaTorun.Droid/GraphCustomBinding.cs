/*
 * Custom MvvmCross binding that pushes a bound GraphModel onto a GraphView. It copies the model's
 * Time first and then assigns the model itself. A null model leaves the view unchanged.
 */
using System;

using Android.Widget;

using MvvmCross.Binding.Bindings.Target;

using PogodaTorun.Core;

namespace PogodaTorun.Droid
{
    public class GraphCustomBinding : MvxConvertingTargetBinding
    {
        public static string Name = "GraphCustom";

        public GraphCustomBinding(GraphView target) : base(target)
        {

        }

        public override Type TargetType
        {
            get { return typeof(GraphView); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            // A non-null value of any other type makes this cast throw InvalidCastException.
            GraphModel model = (GraphModel)value;
            GraphView view = (GraphView)target;
            if (model == null) return;
            view.Time = model.Time;
            view.Model = model;
        }
    }
}
