using System;
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    /// <summary>
    /// Chart items cached for offline display, together with the time they were fetched, in UTC.
    /// </summary>
    public class OfflineGraphData
    {
        /// <summary>
        /// Stored graphs
        /// </summary>
        public MvxObservableCollection<DayGraphItemModel> DayGraphsItems { get; set; }
        
        /// <summary>
        /// UTC date
        /// </summary>
        public DateTime RefreshTime { get; set; }
    }
}
