/*
 * Value converter that turns a text label into a drawable resource path. It lowercases the text,
 * removes spaces, hyphens, every "new" and every ">", then adds the drawable/piktogram_ prefix.
 * For example, "New Rain - Heavy" becomes drawable/piktogram_rainheavy. A null value throws.
 */
using Android.Content;
using MvvmCross.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PogodaTorun.Droid
{
    public class StringToPictogramConverter : MvxValueConverter<string, string>
    {
        private static Dictionary<string, string> _cache = new Dictionary<string, string>();

        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            value = value.ToLower().Replace(" ", "").Replace("-", "").Replace("new", "").Replace(">", "");
            return "drawable/piktogram_"+value;
        }



    }
}
