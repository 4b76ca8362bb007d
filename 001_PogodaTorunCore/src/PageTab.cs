namespace PogodaTorun.Core
{
    public enum PageTab
    {
        /// <summary>
        /// None is -1 so the remaining tabs count from 0.
        /// </summary>
        None = -1,
		Forecast,
		CurrentСonditions,
		Graphs,
        Comment
    }
}
