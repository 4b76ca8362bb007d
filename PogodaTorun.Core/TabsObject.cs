/*
 * Stores a tab path as integers joined by '_' and lets callers read it all at once (IDs) or
 * consume it from the front (PopId). PopId mutates TabId, so the two views change as ids are
 * popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PogodaTorun.Core
{
    public class TabsObject
    {
        public const char SEPARATOR = '_';

        public string TabId { get; private set; }

        /// <summary>
        /// Parses on each access; for example "2_5" gives [2, 5].
        /// </summary>
        public List<int> IDs => TabId.Split( SEPARATOR ).Select( x => int.Parse( x ) ).ToList();

        public TabsObject( params int[] ids )
        {
            // For example, ids {2, 5} give "2_5".
            TabId = string.Join( new string(SEPARATOR, 1), ids );
        }

        public TabsObject( string ids )
        {
            TabId = ids;
        }

        public bool IsCombinedTabs()
        {
            if( string.IsNullOrEmpty( TabId ) )
                return false;
            return TabId.Contains( new string(SEPARATOR, 1) );
        }

        /// <summary>
        /// Consumes from the front: "2_5_7" returns 2 and leaves "5_7", then 5 and "7", then 7 and
        /// an empty TabId, after which it returns null.
        /// </summary>
        public int? PopId()
        {
            if( string.IsNullOrEmpty( TabId ) )
                return null;
            if( IsCombinedTabs() )
            {
                int index = TabId.IndexOf( SEPARATOR );
                int id = int.Parse( TabId.Substring( 0, index ) );
                TabId = TabId.Substring( index + 1 );
                return id;
            }
            else
            {
                int id = int.Parse( TabId );
                TabId = string.Empty;
                return id;
            }
        }
    }
}
