/*
 * Extends the support TabLayout so that a bound list of strings drives its tabs and a bound
 * command receives tab selections. Assigning Tabs rewrites the tab set in place: existing tabs are
 * retitled, missing ones are appended and surplus ones are removed from the end. Each constructor
 * hooks TabSelected. The handler forwards the selected position to TabChangeCommand, except for
 * the first selection event, which it swallows; adding the first tab to an empty TabLayout raises
 * such an event.
 */
using Android.Content;
using Android.Support.Design.Widget;
using Android.Util;
using System.Collections.Generic;
using System.Windows.Input;

namespace PogodaTorun.Droid
{
    public class BindableTabLayout : TabLayout
    {
        private Context context;

        private List<string> tabs;

        private ICommand tabChangeCommand;

        public List<string> Tabs
        {
            get { return tabs; }
            set
            {
                tabs = value;
                SetTabs();
            }
        }

        public ICommand TabChangeCommand
        {
            get { return tabChangeCommand; }
            set
            {
                // A null assignment is ignored, so once a command is bound it can be replaced but
                // not cleared.
                if (value != null)
                {
                    tabChangeCommand = value;
                }
            }
        }

        /// <summary>
        /// Starts true and is cleared by the first TabSelected event, which is therefore never
        /// passed to the command.
        /// </summary>
        private bool firstSelection = true;

        public BindableTabLayout(Context context) : base(context)
        {
            this.context = context;
            Initialize();
        }

        public BindableTabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.context = context;
            Initialize();
        }

        public BindableTabLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            this.context = context;
            Initialize();
        }

        private void OnTabSelected(object sender, TabLayout.TabSelectedEventArgs args)
        {

            if (firstSelection)
            {
                firstSelection = false;
            }
            else
            {
                // Passes the zero-based tab position as the command parameter; with no command
                // bound, the selection is dropped.
                TabChangeCommand?.Execute(args.Tab.Position);
            }
        }

        private void Initialize()
        {
            this.TabSelected += OnTabSelected;
        }

        private void SetTabs()
        {
            if (tabs != null && tabs.Count > 0)
            {
                for (int i = 0; i < tabs.Count; i++)
                {
                    // Existing tabs are reused by index before new ones are created, so a 3-item
                    // list over 2 current tabs retitles 2 and adds 1.
                    if (i < TabCount)
                    {
                        GetTabAt(i).SetText(tabs[i]);
                    }
                    else
                    {
                        Android.Support.Design.Widget.TabLayout.Tab newTab = NewTab();
                        newTab.SetText(tabs[i]);
                        AddTab(newTab);
                    }
                }
            }

            // A null list counts as zero, so every tab is removed.
            int targetTabCount = tabs == null ? 0 : tabs.Count;
            if (targetTabCount < TabCount)
            {
                // Removing from the highest index down keeps the lower indices valid during
                // deletion; for example, 5 tabs with a 2-item list removes indices 4, 3 and 2.
                for (int i = TabCount - 1; i >= targetTabCount; i--)
                {
                    RemoveTab(GetTabAt(i));
                }
            }
        }
    }
}
