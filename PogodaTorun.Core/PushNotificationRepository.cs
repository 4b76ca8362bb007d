/*
 * Registers or unregisters a device for push notifications by posting a form to the station
 * server. The form carries the system as its integer enum value, the action, and for Ios and
 * Android the device id plus, when registering, the token. The result is true only when the reply
 * body contains "Success"; every other outcome returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace PogodaTorun.Core
{
    public class PushNotificationRepository : IPushNotificationRepository
    {
        public async Task<bool> RegisterDevice( string deviceId, string deviceToken, DeviceOperatingSystem system, bool unregister = false  )
        {
            try
            {
                using var httpClient = new HttpClient();
                // Host lets the environment override this base address, the same way it does for
                // WeatherRepository.
                httpClient.BaseAddress = new Uri( WeatherRepository.Host("https://weatherdata.example"));
                var request = new HttpRequestMessage()
                {
                    RequestUri = new Uri("/~station/vaisala/notification-2/register.php", UriKind.Relative),
                    Method = HttpMethod.Post,
                };
                var postData = new List<KeyValuePair<string, string>>();
                postData.Add(new KeyValuePair<string, string>("System", ((int)system).ToString()));
                string action = unregister ? "Unregister" : "Register";
                postData.Add(new KeyValuePair<string, string>("Action", action));
                // Both cases add the same fields; any other system value sends only System and
                // Action.
                switch( system )
			    {
				    case DeviceOperatingSystem.Ios:
                        if( !unregister )
                            postData.Add(new KeyValuePair<string, string>("DeviceToken", deviceToken));
                        postData.Add(new KeyValuePair<string, string>("DeviceId", deviceId));
                        break;
                    case DeviceOperatingSystem.Android:
                        if( !unregister )
                            postData.Add(new KeyValuePair<string, string>("DeviceToken", deviceToken));
                        postData.Add(new KeyValuePair<string, string>("DeviceId", deviceId));
                        break;
                }
                request.Content = new FormUrlEncodedContent(postData);
                using HttpResponseMessage response = await httpClient.SendAsync(request);
                using var reader = new System.IO.StreamReader(await response.Content.ReadAsStreamAsync());
                string retVal = reader.ReadToEnd();
                // The HTTP status code is not checked; a body without "Success" falls through to
                // false.
                if( retVal.Contains( "Success" ) )
                {
                    // The "*" substitution changes only the logged text; the value sent was
                    // already in the form.
                    deviceToken = string.IsNullOrEmpty(deviceToken) ? "*" : deviceToken;
                    Console.WriteLine("Succeeded to " + (unregister ? "un" : "") + "register api notifications: device " + deviceId + ", token " + deviceToken);
                    return true;
                }
            }
            catch( Exception e )
            {
                // Any exception, from the network, the URI or the reply read, is turned into
                // false.
                return false;
            }
            return false;
        }
    }
}
