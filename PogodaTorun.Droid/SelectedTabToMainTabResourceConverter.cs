/*
 * Value converter that maps a tab number, passed as a string parameter, to that tab's icon: the
 * blue variant when it matches the selected PageTab and the white variant otherwise. Each of the
 * four listed tabs has its own pair of icons. The selected value is used only for the match test.
 */
using MvvmCross.Converters;
using PogodaTorun.Core;
using System;
using System.Globalization;

namespace PogodaTorun.Droid
{
    public class SelectedTabToMainTabResourceConverter : MvxValueConverter<PageTab, int>
    {
        protected override int Convert(PageTab value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter string must parse as an int; null or non-numeric text throws before
            // any mapping.
            int tab = int.Parse((string)parameter);
            int pageTab = (int)value;
            // Tabs not listed below, such as None, yield 0, which SrcResBinding skips, so the
            // image stays unchanged.
            int resource = 0;
            if (tab == pageTab)
            {
                // Here the tab equals the selected value, so the switch picks the blue icon; for
                // example, the Forecast parameter with Forecast selected gives the blue warning
                // icon.
                switch (tab)
                {
                    case (int)PageTab.Forecast:
                        resource = Resource.Drawable.piktogram_warning_blue;
                        break;
                    case (int)PageTab.CurrentConditions:
                        resource = Resource.Drawable.piktogram_summary_blue;
                        break;
                    case (int)PageTab.DayGraphs:
                        resource = Resource.Drawable.piktogram_table_blue;
                        break;
                    case (int)PageTab.Comment:
                        resource = Resource.Drawable.piktogram_stations_blue;
                        break;
                }
            }
            else
            {
                // Not selected: the same tab number maps to its white icon, so the Forecast
                // parameter while another tab is selected gives the white warning icon.
                switch (tab)
                {
                    case (int)PageTab.Forecast:
                        resource = Resource.Drawable.piktogram_warning_white;
                        break;
                    case (int)PageTab.CurrentConditions:
                        resource = Resource.Drawable.piktogram_summary_white;
                        break;
                    case (int)PageTab.DayGraphs:
                        resource = Resource.Drawable.piktogram_table_white;
                        break;
                    case (int)PageTab.Comment:
                        resource = Resource.Drawable.piktogram_stations_white;
                        break;
                }
            }
            return resource;
        }
    }
}
