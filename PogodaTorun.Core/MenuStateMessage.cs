/*
 * Messenger payload that reports whether the menu is open, fixed at construction.
 */
using MvvmCross.Plugin.Messenger;

namespace PogodaTorun.Core
{
    public class MenuStateMessage : MvxMessage
    {
        public bool IsOpen { get; private set; }

        public MenuStateMessage( object sender, bool isOpen ) : base( sender )
        {
            IsOpen = isOpen;
        }
    }
}
