/*
 * Fetches weather data from the station server over HTTP and hands the text to StringHelper for
 * parsing. Every endpoint is built from Host plus a path and a query value from the current UTC
 * time. Each call creates and disposes its own HttpClient. Failures reach the caller as
 * exceptions. Parsed current conditions, graph data and forecast come back as bindable models; the
 * comment, banner text and audio URL come back as strings.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace PogodaTorun.Core
{
    public class WeatherRepository : IWeatherRepository
    {
        /// <summary>
        /// One parser instance, created in the constructor, is shared by all fetch methods.
        /// </summary>
        private StringHelper stringHelper;

        public WeatherRepository()
        {
            stringHelper = new StringHelper();
        }

        /// <summary>
        /// The POGODA_STATION_URL environment variable, when set, takes the place of the given host.
        /// </summary>
        internal static string Host(string host)
        {
            var url = Environment.GetEnvironmentVariable("POGODA_STATION_URL");
            // Trailing slashes are removed so paths starting with '/' join cleanly: a variable
            // ending in "/" yields the value without it.
            return string.IsNullOrEmpty(url) ? host : url.TrimEnd('/');
        }

        public async Task<CurrentConditionsModel> GetCurrentConditionsAsync()
        {
            // The current UTC time in the query string makes each URL unique so cached replies are
            // not reused. Any failure is thrown to the caller.
            var currCondUri = new Uri(Host("https://weatherdata.example") + "/~station/vaisala/wynik.php?v=" + DateTime.UtcNow.ToString(), UriKind.Absolute);
            try
            {
                using var httpClient = new HttpClient();
                var currCondHtml = await httpClient.GetStringAsync(currCondUri);
                return stringHelper.ParseCurrentConditions( currCondHtml );
            }
            catch(Exception e)
            {
                throw;
            }
        }

        public async Task<DayGraphObservationsModel> GetDayGraphData()
        {
            var uri = new Uri(Host("https://weatherdata.example") + "/~station/vaisala/graphsPogodaTorun-result.php?v=" + DateTime.UtcNow.ToString(), UriKind.Absolute);
            try
            {
                using var httpClient = new HttpClient();
                var graphData = await httpClient.GetStringAsync(uri);
                // Unlike the other parsers, graph parsing is asynchronous and is awaited here.
                return await stringHelper.ParseGraphsData( graphData );
            }
            catch(Exception e)
            {
                throw;
            }
        }

        public async Task<ForecastModel> GetForecast()
        {
            var uri = new Uri(Host("https://weatherdata.example") + "/~station/vaisala/wynik-prognoza-new.php?v=" + DateTime.UtcNow.ToString(), UriKind.Absolute);
            try
            {
                using var httpClient = new HttpClient();
                var forecastHtml = await httpClient.GetStringAsync(uri);
                return stringHelper.ParseForcastData( forecastHtml );
            }
            catch(Exception e)
            {
                throw;
            }
        }

        public async Task<string> GetComment()
        {
            var uri = new Uri(Host("https://weatherdata.example") + "/~station/vaisala/wynik-komentarz.php?v=" + DateTime.UtcNow.ToString(), UriKind.Absolute);
            try
            {
                using var httpClient = new HttpClient();
                var comment = await httpClient.GetStringAsync(uri);
                // Order matters: each newline first becomes a blank line plus a five-space indent.
                // Then runs of ten spaces shrink to four. Last, the indent is removed before the
                // two listed line starts. For example, "a\nb" becomes "a\n\n     b".
                return comment.Replace( "\n", "\n\n     " ).Replace( "          ", "    " ).Replace( "     Aktualizacja", "Aktualizacja" ).Replace( "     Orientacyjna", "Orientacyjna" );
            }
            catch(Exception e)
            {
                throw;
            }
        }

        public async Task<string> GetInfoBarText( bool isFacultyInfo = false )
        {
            // The flag chooses between two endpoints; both get the same time-based query value.
            var uri = new Uri((isFacultyInfo ? Host("https://weatherdata.example") + "/~station/vaisala/wynik-pasek-wydzial.php?v=" : Host("https://weatherdata.example") + "/~station/vaisala/wynik-ostrzezenie.php?v=") + DateTime.UtcNow.ToString(), UriKind.Absolute);
            try
            {
                using var httpClient = new HttpClient();
                var text = await httpClient.GetStringAsync(uri);
                // The prefix visually separates the banner text.
                return "   *** " + text;
            }
            catch(Exception e)
            {
                throw;
            }
        }

        public async Task<string> GetCommentMp3Url()
        {
            var uri = new Uri(Host("https://weatherdata.example") + "/~station/vaisala/wynik-adresmp3.php?v=" + DateTime.UtcNow.ToString(), UriKind.Absolute);
            try
            {
                using var httpClient = new HttpClient();
                var mp3Path = await httpClient.GetStringAsync(uri);
                // Newlines are removed from the returned path before it is appended to a second
                // host. When the environment variable is set, Host returns it for both hosts.
                return Host("https://weatherportal.example") + mp3Path.Replace("\n", string.Empty);
            }
            catch(Exception e)
            {
                throw;
            }
        }
    }
}
