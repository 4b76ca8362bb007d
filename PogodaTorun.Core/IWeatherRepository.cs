/*
 * Declares asynchronous retrieval of current conditions, daily graph observations, forecast,
 * comment text, info-bar text and a comment audio URL.
 */
using System.Threading.Tasks;

namespace PogodaTorun.Core
{
    public interface IWeatherRepository
    {
        Task<CurrentConditionsModel> GetCurrentConditionsAsync();

        Task<DayGraphObservationsModel> GetDayGraphData();

        Task<ForecastModel> GetForecast();

        Task<string> GetComment();

        Task<string> GetInfoBarText(bool isFacultyInfo = false);

        Task<string> GetCommentMp3Url();
    }
}
