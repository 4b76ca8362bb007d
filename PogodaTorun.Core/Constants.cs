/*
 * Holds the core project's shared constants: service addresses, JSON filenames, tab image names,
 * event names and settings keys, which MainViewModel reads for the push notification choice and
 * the tab to open.
 */
namespace PogodaTorun.Core
{
    /// <summary>
    /// Settings keys and resource names used across the core project.
    /// </summary>
    public static class Constants
    {
        public const int NumberOfDailyGraphs = 6;
        public const string RootFolderForResources = "BabelResources/Text";
        public const string GeneralNamespace = "PogodaTorun";

        // Urls
        public const string UrlCurrentConditions = "https://developer.example/~weather/vaisala/wynik.php?v=";
        /// <summary>
        /// Like the other service addresses, this one ends with an empty v query parameter, so any
        /// text placed right after the constant becomes that parameter's value.
        /// </summary>
        public const string UrlGraphData = "https://developer.example/~weather/vaisala/graphsPogodaTorun-result.php?v=";
        public const string UrlForecastData = "https://developer.example/~weather/vaisala/wynik-prognoza-new.php?v=";
        public const string UrlCommentData = "https://developer.example/~weather/vaisala/wynik-komentarz.php?v=";
        public const string UrlCommentMp3 = "https://developer.example/~weather/vaisala/wynik-adresmp3.php?v=";
        public const string UrlInformationBar = "https://developer.example/~weather/vaisala/wynik-ostrzezenie.php?v=";
        public const string UrlInformationBarFaculty = "https://developer.example/~weather/vaisala/wynik-pasek-wydzial.php?v=";
        /// <summary>
        /// The domain has no trailing slash and UrlNotificationsRegistration starts with one, so a
        /// plain concatenation of the two gives exactly one slash between them.
        /// </summary>
        public const string UrlNotificationsDomain = "https://developer.example";
        /// <summary>
        /// A path that is joined to UrlNotificationsDomain.
        /// </summary>
        public const string UrlNotificationsRegistration = "/~weather/vaisala/notification-2/register.php";

        // Json filenames
        public const string JsonGraphsFilename = "graphs.json";
        public const string JsonCurrentConditionsFilename = "current.json";
        public const string JsonForecastFilename = "forecast.json";
        public const string JsonCommentFilename = "comment.json";

        // Various
        public const double Epsilon = 0.0001;
        
        // Image sources (farther extension is selected runtime)
        public const string CurrentConditionsTabImageFilename = "tab-now";
        public const string GraphsTabImageFilename = "tab-graphs";
        public const string ForecastTabImageFilename = "tab-forecast";
        public const string CommentTabImageFilename = "tab-comment";

        public const string EventPushRegistered = "Push_Registered";
        public const string EventPushUnregistered = "Push_Unregistered";
        public const string EventPushCaughtOutsideAppWhenAppNotInBcknd = "Push_CaughtOutsideAppWhenAppNotInBcknd";
        public const string EventPushCaughtOutsideAppWhenAppInBcknd = "Push_CaughtOutsideAppWhenAppInBcknd";
        public const string EventSoundOn = "SoundOn";

        /// <summary>
        /// The settings key OpenTab reads and then deletes.
        /// </summary>
        public const string PageToOpen = "PageToOpen";

        /// <summary>
        /// Settings keys of the push notifications choice.
        /// </summary>
        public const string NotificationsEnabled = "NotificationsEnabled";
        /// <summary>
        /// MainViewModel.ViewAppeared reads this with a default of false, and while it is false
        /// notifications count as enabled whatever NotificationsEnabled holds. Both opt-out paths,
        /// the menu switch and the unregister message, write it as true so a refusal sticks. The
        /// opt-in message path sets only NotificationsEnabled.
        /// </summary>
        public const string NotificationsEverDecided = "NotificationsEverDecided";
    }
}
