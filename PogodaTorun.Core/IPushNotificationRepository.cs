/*
 * Declares an asynchronous device registration call whose optional flag requests unregistration
 * instead.
 */
using System.Threading.Tasks;

namespace PogodaTorun.Core
{
    public interface IPushNotificationRepository
    {
        Task<bool> RegisterDevice(string deviceId, string deviceToken, DeviceOperatingSystem system, bool unregister = false);
    }
}
