/*
 * Declares an asynchronous contract for registering and unregistering notification delivery.
 */
using System.Threading.Tasks;

namespace PogodaTorun.Core
{
    public interface INotificationHub
    {
        Task Register();
        Task Unregister();
    }
}
