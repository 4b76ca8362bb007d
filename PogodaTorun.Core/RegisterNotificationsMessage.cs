/*
 * Messenger payload asking for notification registration with a token, or unregistration when the
 * flag is set.
 */
using MvvmCross.Plugin.Messenger;

namespace PogodaTorun.Core
{
    public class RegisterNotificationsMessage : MvxMessage
    {
        public bool Unregister { get; private set; }
        public string Token { get; set; }

        public RegisterNotificationsMessage( object sender, string token, bool unregister = false ) : base( sender )
        {
            Unregister = unregister;
            Token = token;
        }
    }
}
