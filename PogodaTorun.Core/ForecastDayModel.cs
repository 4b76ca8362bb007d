using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    /// <summary>
    /// Display strings for one forecast day; each value comes with its own label text, so the view
    /// needs no translation of its own.
    /// </summary>
    public class ForecastDayModel
    {
        /// <summary>
        /// Pictogram describing the weather
        /// </summary>
        public string Pictogram { get; set; }

        /// <summary>
        /// Date
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Day of the week
        /// </summary>
        public string Weekday { get; set; }

        /// <summary>
        /// Temperature - Minimum and maximum
        /// </summary>
        public string TempMinMax { get; set; }

        /// <summary>
        /// Pressure - Minimum and maximum
        /// </summary>
        public string AirPressure { get; set; }

        /// <summary>
        /// Wind - Minimum and maximum
        /// </summary>
        public string Wind { get; set; }
        
        /// <summary>
        /// Precipitation - Minimum and maximum
        /// </summary>
        public string Precipitation { get; set; }

        /// <summary>
        /// Atmospheric phenomena
        /// </summary>
        public string Phenomena { get; set; }

        /// <summary>
        /// Min and max temperature label
        /// </summary>
        public string TempMinMaxLabel { get; set; }

        /// <summary>
        /// Label for min / max pressure
        /// </summary>
        public string AirPressureLabel { get; set; }

        /// <summary>
        /// Label for min / max wind
        /// </summary>
        public string WindLabel { get; set; }

        /// <summary>
        /// Label for min / max precipitation
        /// </summary>
        public string PrecipitationLabel { get; set; }

        /// <summary>
        /// Label for Atmospheric phenomena
        /// </summary>
        public string PhenomenaLabel { get; set; }
    }
}
