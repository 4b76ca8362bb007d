/*
 * Checks TabsObject, which parses an underscore-joined chain of tab ids. PopId takes ids from the
 * front and shortens TabId, and IsCombinedTabs is true with three ids and false once one is left.
 * Popping an empty chain gives null. BackToViewModelHint joins its trailing tab indexes the same
 * way.
 */
using PogodaTorun.Core;
using Xunit;

namespace PogodaTorun.Tests
{
    public class TabsObjectTests
    {
        [Fact]
        public void TabChainsArePoppedFromTheFront()
        {
            var tabs = new TabsObject("2_0_1");
            Assert.True(tabs.IsCombinedTabs());
            Assert.Equal(new[] { 2, 0, 1 }, tabs.IDs);
            Assert.Equal((2, "0_1"), (tabs.PopId(), tabs.TabId));
            Assert.Equal(0, tabs.PopId());
            Assert.False(tabs.IsCombinedTabs());
            Assert.Equal((1, ""), (tabs.PopId(), tabs.TabId));
            Assert.Null(tabs.PopId());
        }

        [Fact]
        public void BackHintsPackTheTabIndexes()
        {
            var hint = new BackToViewModelHint(typeof(CommentViewModel), typeof(MainViewModel), 1, 2);
            Assert.Equal((typeof(CommentViewModel), typeof(MainViewModel), "1_2"), (hint.ViewModelToClose, hint.ToViewModel, hint.TabsObject.TabId));
            Assert.Equal(new[] { 3 }, new BackToViewModelHint(typeof(GraphsViewModel), 3).TabsObject.IDs);
        }
    }
}
