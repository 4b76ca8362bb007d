/*
 * Caches one PropertyChangedEventArgs per bindable property name, so setters such as
 * MainViewModel's hand a shared instance to RaisePropertyChanged instead of allocating a new one
 * on every change. Each field is named exactly like the string it wraps, and that string is what
 * bindings match against. The fields are static readonly, created once when the class is first
 * used and never replaced. A setter that affects other properties raises their entries too, so one
 * assignment can announce several names.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

[StructLayout (LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class PropertyChangedArgs
{
    /// <summary>
    /// MainViewModel's AboutApp setter raises this entry together with AboutAppCommand; RateApp and
    /// ShareApp follow the same pairing with their commands.
    /// </summary>
    internal static readonly PropertyChangedEventArgs AboutApp = new PropertyChangedEventArgs ("AboutApp");
    internal static readonly PropertyChangedEventArgs AboutAppCommand = new PropertyChangedEventArgs ("AboutAppCommand");
    internal static readonly PropertyChangedEventArgs AirPressure = new PropertyChangedEventArgs ("AirPressure");
    /// <summary>
    /// Raised by both IsNotificationsEnabled and IsFlyoutMenuVisible, the two values the switch
    /// command reads.
    /// </summary>
    internal static readonly PropertyChangedEventArgs CheckedChangedCommand = new PropertyChangedEventArgs ("CheckedChangedCommand");
    internal static readonly PropertyChangedEventArgs Comment = new PropertyChangedEventArgs ("Comment");
    internal static readonly PropertyChangedEventArgs CommentCommand = new PropertyChangedEventArgs ("CommentCommand");
    internal static readonly PropertyChangedEventArgs CurrentConditions = new PropertyChangedEventArgs ("CurrentConditions");
    /// <summary>
    /// CurrentConditionsCommand, DayGraphsCommand, ForecastCommand and CommentCommand are all
    /// raised by every SelectedTab change.
    /// </summary>
    internal static readonly PropertyChangedEventArgs CurrentConditionsCommand = new PropertyChangedEventArgs ("CurrentConditionsCommand");
    internal static readonly PropertyChangedEventArgs DataRefreshTime = new PropertyChangedEventArgs ("DataRefreshTime");
    internal static readonly PropertyChangedEventArgs DayGraphsCommand = new PropertyChangedEventArgs ("DayGraphsCommand");
    internal static readonly PropertyChangedEventArgs DayGraphsItems = new PropertyChangedEventArgs ("DayGraphsItems");
    internal static readonly PropertyChangedEventArgs Days = new PropertyChangedEventArgs ("Days");
    /// <summary>
    /// Raised whenever IsFlyoutMenuVisible changes, alongside CheckedChangedCommand.
    /// </summary>
    internal static readonly PropertyChangedEventArgs FlyoutMenuCommand = new PropertyChangedEventArgs ("FlyoutMenuCommand");
    internal static readonly PropertyChangedEventArgs Forecast = new PropertyChangedEventArgs ("Forecast");
    internal static readonly PropertyChangedEventArgs ForecastCommand = new PropertyChangedEventArgs ("ForecastCommand");
    /// <summary>
    /// Raised together with PogodaWToruniuPlCommand and DalsavioPlCommand whenever OpenBrowser is
    /// replaced, since all three commands invoke it.
    /// </summary>
    internal static readonly PropertyChangedEventArgs GeoAlvavikPlCommand = new PropertyChangedEventArgs ("GeoAlvavikPlCommand");
    internal static readonly PropertyChangedEventArgs Humidity = new PropertyChangedEventArgs ("Humidity");
    internal static readonly PropertyChangedEventArgs Id = new PropertyChangedEventArgs ("Id");
    /// <summary>
    /// InfoBarText has no setter; SelectedTab, InfoBarTextExternal and InfoBarTextFaculty raise it
    /// instead, because its getter reads all three.
    /// </summary>
    internal static readonly PropertyChangedEventArgs InfoBarText = new PropertyChangedEventArgs ("InfoBarText");
    internal static readonly PropertyChangedEventArgs InfoBarTextExternal = new PropertyChangedEventArgs ("InfoBarTextExternal");
    internal static readonly PropertyChangedEventArgs InfoBarTextFaculty = new PropertyChangedEventArgs ("InfoBarTextFaculty");
    internal static readonly PropertyChangedEventArgs IsFlyoutMenuVisible = new PropertyChangedEventArgs ("IsFlyoutMenuVisible");
    internal static readonly PropertyChangedEventArgs IsNotificationsEnabled = new PropertyChangedEventArgs ("IsNotificationsEnabled");
    internal static readonly PropertyChangedEventArgs IsShown = new PropertyChangedEventArgs ("IsShown");
    /// <summary>
    /// IsSoundPlaying is raised only when the flag actually flips from true to false or back.
    /// </summary>
    internal static readonly PropertyChangedEventArgs IsSoundPlaying = new PropertyChangedEventArgs ("IsSoundPlaying");
    internal static readonly PropertyChangedEventArgs LastUpdateInfo = new PropertyChangedEventArgs ("LastUpdateInfo");
    internal static readonly PropertyChangedEventArgs Model = new PropertyChangedEventArgs ("Model");
    internal static readonly PropertyChangedEventArgs NavigationService = new PropertyChangedEventArgs ("NavigationService");
    internal static readonly PropertyChangedEventArgs OpenBrowser = new PropertyChangedEventArgs ("OpenBrowser");
    internal static readonly PropertyChangedEventArgs Parameters = new PropertyChangedEventArgs ("Parameters");
    internal static readonly PropertyChangedEventArgs PogodaWToruniuPlCommand = new PropertyChangedEventArgs ("PogodaWToruniuPlCommand");
    internal static readonly PropertyChangedEventArgs Precipitation = new PropertyChangedEventArgs ("Precipitation");
    internal static readonly PropertyChangedEventArgs ProgressView = new PropertyChangedEventArgs ("ProgressView");
    internal static readonly PropertyChangedEventArgs DalsavioPlCommand = new PropertyChangedEventArgs ("DalsavioPlCommand");
    internal static readonly PropertyChangedEventArgs RateApp = new PropertyChangedEventArgs ("RateApp");
    internal static readonly PropertyChangedEventArgs RateAppCommand = new PropertyChangedEventArgs ("RateAppCommand");
    internal static readonly PropertyChangedEventArgs RefreshAvailable = new PropertyChangedEventArgs ("RefreshAvailable");
    internal static readonly PropertyChangedEventArgs RefreshInfo = new PropertyChangedEventArgs ("RefreshInfo");
    /// <summary>
    /// The SelectedTab setter raises this last, after the dependent InfoBarText and tab command
    /// entries.
    /// </summary>
    internal static readonly PropertyChangedEventArgs SelectedTab = new PropertyChangedEventArgs ("SelectedTab");
    internal static readonly PropertyChangedEventArgs ShareApp = new PropertyChangedEventArgs ("ShareApp");
    internal static readonly PropertyChangedEventArgs ShareAppCommand = new PropertyChangedEventArgs ("ShareAppCommand");
    internal static readonly PropertyChangedEventArgs SolarRadiation = new PropertyChangedEventArgs ("SolarRadiation");
    /// <summary>
    /// Raised when LoadData stores a different sound URL; an equal string raises nothing.
    /// </summary>
    internal static readonly PropertyChangedEventArgs SoundUrl = new PropertyChangedEventArgs ("SoundUrl");
    internal static readonly PropertyChangedEventArgs SourceInfo = new PropertyChangedEventArgs ("SourceInfo");
    /// <summary>
    /// Raised by each LoadTabs call, since the setter compares lists by reference and LoadTabs
    /// always builds a new one.
    /// </summary>
    internal static readonly PropertyChangedEventArgs Tabs = new PropertyChangedEventArgs ("Tabs");
    internal static readonly PropertyChangedEventArgs Temperature = new PropertyChangedEventArgs ("Temperature");
    internal static readonly PropertyChangedEventArgs TextSource = new PropertyChangedEventArgs ("TextSource");
    internal static readonly PropertyChangedEventArgs Time = new PropertyChangedEventArgs ("Time");
    internal static readonly PropertyChangedEventArgs Times = new PropertyChangedEventArgs ("Times");
    internal static readonly PropertyChangedEventArgs Title = new PropertyChangedEventArgs ("Title");
    internal static readonly PropertyChangedEventArgs Values = new PropertyChangedEventArgs ("Values");
    internal static readonly PropertyChangedEventArgs Wind = new PropertyChangedEventArgs ("Wind");
}
