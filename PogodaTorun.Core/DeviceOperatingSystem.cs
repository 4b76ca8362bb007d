/*
 * Enumerates two device platforms, with Ios numbered 1 and Android 2.
 */
namespace PogodaTorun.Core
{
    public enum DeviceOperatingSystem
    {
        Ios = 1,
        Android
    }
}
