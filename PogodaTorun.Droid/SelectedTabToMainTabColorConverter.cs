/*
 * Value converter that returns a color resource ID for a tab: the highlight color when the tab
 * number in the string parameter equals the selected PageTab's value, and the standard color
 * otherwise. For example, a parameter of "2" with a selected tab whose value is 2 gives the
 * highlight.
 */
using MvvmCross.Converters;
using PogodaTorun.Core;
using System;
using System.Globalization;

namespace PogodaTorun.Droid
{
    public class SelectedTabToMainTabColorConverter : MvxValueConverter<PageTab, int>
    {
        protected override int Convert(PageTab value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a numeric string; null or non-numeric text throws here.
            int tab = int.Parse((string)parameter);
            int pageTab = (int)value;
            int resource = 0;
            if (tab == pageTab)
            {
                resource = Resource.Color.rss_yellow;
            }
            else
            {
                resource = Resource.Color.standard_blue;
            }
            return resource;
        }
    }
}
