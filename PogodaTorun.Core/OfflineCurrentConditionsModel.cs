using System;
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    /// <summary>
    /// Current conditions cached for offline display, with their fetch time in UTC.
    /// </summary>
    public class OfflineCurrentConditionsModel
    {
        /// <summary>
        /// Stored current conditions
        /// </summary>
        public CurrentConditionsModel CurrentConditions { get; set; }
        
        /// <summary>
        /// UTC date
        /// </summary>
        public DateTime RefreshTime { get; set; }
    }
}
