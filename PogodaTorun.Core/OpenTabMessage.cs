/*
 * Messenger payload asking a listener to open a tab; when no tab is given it carries PageTab.None.
 */
using MvvmCross.Plugin.Messenger;

namespace PogodaTorun.Core
{
    public class OpenTabMessage : MvxMessage
    {
        public OpenTabMessage( object sender, PageTab tabToOpen = PageTab.None ) : base( sender )
        {
            TabToOpen = tabToOpen;
        }

        public PageTab TabToOpen { get; private set; }
    }
}
