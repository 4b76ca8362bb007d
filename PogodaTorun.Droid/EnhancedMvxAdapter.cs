/*
 * A list adapter for day graphs that inflates every row from the same graph layout and remembers
 * one GraphView per distinct item title. ClearData releases the data of those graph views and then
 * drops both lists. The owning list view calls ClearData when it leaves the window.
 */
using Android.Content;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;
using PogodaTorun.Core;
using System.Collections.Generic;

namespace PogodaTorun.Droid
{
    public class EnhancedMvxAdapter : MvxAdapterWithChangedEvent
    {
        private List<string> graphTitles;
        private List<GraphView> graphViews;

        public EnhancedMvxAdapter(Context context) : base(context)
        {
            graphTitles = new List<string>();
            graphViews = new List<GraphView>();
        }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            // The template passed in is replaced, so every row uses the graph item layout.
            templateId = GetTemplateId(dataContext);

            View view = base.GetBindableView(convertView, dataContext, parent, templateId);

            // Data contexts are expected to be DayGraphItemModel; any other type leaves item null,
            // and the Title access below then throws.
            DayGraphItemModel item = dataContext as DayGraphItemModel;

            GraphView graphView = view.FindViewById<GraphView>(Resource.Id.GraphView);

            // Only the first view seen for a title is kept, so a recycled row showing an already
            // recorded title adds nothing.
            if (!graphTitles.Contains(item.Title))
            {
                graphTitles.Add(item.Title);
                graphViews.Add(graphView);
            }

            return view;
        }

        public void ClearData()
        {
            foreach (GraphView graphView in graphViews)
            {
                graphView.ReleaseData();
            }

            // Dropping the lists removes the adapter's references to the released graph views.
            graphTitles = null;
            graphViews = null;
        }

        private int GetTemplateId(object data)
        {
            return Resource.Layout.listivew_item_graph;
        }
    }
}
