using System;

namespace PogodaTorun.Core
{
    /// <summary>
    /// Forecast cached for offline display together with its fetch time in UTC.
    /// </summary>
    public class OfflineForcastModel
    {
        /// <summary>
        /// Stored forecast
        /// </summary>
        public ForecastModel Forecast { get; set; }
        
        /// <summary>
        /// UTC date
        /// </summary>
        public DateTime RefreshTime { get; set; }
    }
}
