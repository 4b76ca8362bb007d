using System;
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    /// <summary>
    /// Comment text cached for offline display, with its fetch time.
    /// </summary>
    public class OfflineCommentModel
    {
        /// <summary>
        /// Stored comment
        /// </summary>
        public string Comment { get; set; }
        
        /// <summary>
        /// UTC date
        /// </summary>
        public DateTime RefreshTime { get; set; }
    }
}
