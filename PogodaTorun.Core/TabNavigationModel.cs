/*
 * Navigation parameter carrying the tab MainViewModel should open.
 */
namespace PogodaTorun.Core
{
    public class TabNavigationModel
    {
        public PageTab? Tab { get; set; }

        public TabNavigationModel( PageTab tab )
        {
            Tab = tab;
        }
    }
}
