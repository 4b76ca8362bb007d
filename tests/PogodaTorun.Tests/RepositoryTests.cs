/*
 * Checks IPushNotificationRepository against the Station server. A call with a token adds the
 * device id to registrations.json, and a null token with true removes it. Removing an unknown
 * device returns false, and a call made after the server is stopped returns false.
 */
using System.IO;
using System.Threading.Tasks;
using MvvmCross;
using PogodaTorun.Core;
using Xunit;

namespace PogodaTorun.Tests
{
    public class RepositoryTests
    {
        [Fact]
        public async Task ThePhoneIsRegisteredAndUnregisteredAtTheStation()
        {
            using var station = new Station();
            new Phone();
            var repository = Mvx.IoCProvider.Resolve<IPushNotificationRepository>();
            var registrations = Path.Combine(station.Folder, "registrations.json");

            Assert.True(await repository.RegisterDevice("device-1", "token-1", DeviceOperatingSystem.Android));
            Assert.Contains("\"device-1\"", File.ReadAllText(registrations));
            Assert.True(await repository.RegisterDevice("device-1", null, DeviceOperatingSystem.Android, true));
            Assert.DoesNotContain("device-1", File.ReadAllText(registrations));

            Assert.False(await repository.RegisterDevice("device-2", null, DeviceOperatingSystem.Android, true));
            station.Server.Dispose();
            Assert.False(await repository.RegisterDevice("device-1", "token-1", DeviceOperatingSystem.Android));
        }
    }
}
