/*
 * A one-way MvvmCross target binding, exposing Name as its binding name, that turns a bound
 * boolean into opening or closing a DrawerLayout.
 */
using Android.Support.V4.Widget;
using MvvmCross.Binding.Bindings.Target;
using System;

namespace PogodaTorun.Droid
{
    public class DrawerLayoutShowHideBinding : MvxConvertingTargetBinding
    {
        public DrawerLayoutShowHideBinding(object target) : base(target)
        {
        }

        public override Type TargetType => typeof(DrawerLayout);

        public static string Name = "DrawerLayoutShowHide";

        protected override void SetValueImpl(object target, object value)
        {
            // The bound value must be a bool; null or any other type throws on this cast. True
            // opens the drawer at the start edge, and false closes every open drawer.
            bool showDrawer = (bool)value;
            DrawerLayout drawerLayout = (DrawerLayout)target;
            if(drawerLayout is not null)
                if (showDrawer)
                {
                    drawerLayout.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
                }
                else
                {
                    drawerLayout.CloseDrawers();
                }
        }
    }
}
