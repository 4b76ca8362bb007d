// Replacement for MvvmCross's bindable list (MvvmCross.Platforms.Android.Binding.Views): a ListView whose
// ItemsSource is shown through an adapter that inflates the item template bound to each item.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public interface IMvxAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
    }

    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        private readonly Context _context;
        private IEnumerable _itemsSource;

        public MvxAdapter(Context context)
        {
            _context = context;
        }

        public int ItemTemplateId { get; set; }

        /// <summary>
        /// A collection that reports its changes refreshes the list each time it changes.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnCollectionChanged;
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged changing)
                    changing.CollectionChanged += OnCollectionChanged;
                NotifyDataSetChanged();
            }
        }

        public override int Count => _itemsSource?.Cast<object>().Count() ?? 0;

        public override object GetItem(int position) => _itemsSource.Cast<object>().ElementAt(position);

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return GetBindableView(convertView, GetItem(position), parent, ItemTemplateId);
        }

        /// <summary>
        /// convertView is ignored, so every call inflates and binds a new view for the row;
        /// MvvmCross's adapter reuses a recycled list item view and only swaps its data context.
        /// </summary>
        protected virtual View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            return new MvxAndroidBindingContext(_context, dataContext).BindingInflate(templateId, null);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Application.SynchronizationContext.Post(_ => NotifyDataSetChanged(), null);
        }
    }

    public class MvxAdapterWithChangedEvent : MvxAdapter
    {
        public MvxAdapterWithChangedEvent(Context context) : base(context)
        {
        }
    }

    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context))
        {
        }

        /// <summary>
        /// The item template comes from local:MvxItemTemplate.
        /// </summary>
        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            var template = attrs.GetAttributeValue("http://schemas.android.com/apk/res-auto", "MvxItemTemplate");
            adapter.ItemTemplateId = context.Resources.GetIdentifier(template.TrimStart('@'), "layout", context.PackageName);
            Adapter = (BaseAdapter)adapter;
        }

        public IEnumerable ItemsSource
        {
            get => ((IMvxAdapter)Adapter).ItemsSource;
            set => ((IMvxAdapter)Adapter).ItemsSource = value;
        }
    }
}
