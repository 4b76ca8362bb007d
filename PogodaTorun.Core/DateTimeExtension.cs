/*
 * Extension that turns a Unix timestamp in seconds into a DateTime, as local time by default,
 * otherwise UTC.
 */
using System;

namespace PogodaTorun.Core
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// The extended DateTime is not read; for example, 86400 gives 1970-01-02 00:00 UTC before
        /// the optional local conversion.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime( this DateTime dateTime, double unixTimeStamp, bool convertToLocal = true )
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970,1,1,0,0,0,0,System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds( unixTimeStamp );
            if( convertToLocal )
                dtDateTime = dtDateTime.ToLocalTime();
            return dtDateTime;
        }
    }
}
