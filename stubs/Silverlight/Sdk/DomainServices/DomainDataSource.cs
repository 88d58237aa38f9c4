// Stands in for WCF RIA Services' DomainDataSource (System.Windows.Controls.DomainServices; no registry serves it): a control
// that runs a query of its DomainContext (QueryName, with QueryParameters matched to the query method's parameters by name),
// offers the entities as Data, and submits or rejects the context's changes.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel.DomainServices.Client;

namespace System.Windows.Controls
{
    public class Parameter : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(Parameter), new PropertyMetadata(null, OnValueChanged));
        public string ParameterName { get; set; }
        public object Value { get { return GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (Parameter)d;
            var owner = p.Owner as DomainDataSource;
            if (owner != null) owner.ParametersChanged();
        }
    }

    public class ParameterCollection : ObservableCollection<Parameter>
    {
        readonly DomainDataSource owner;
        internal ParameterCollection(DomainDataSource owner) { this.owner = owner; }

        protected override void InsertItem(int index, Parameter item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
            owner.ParametersChanged();
        }
    }

    public class LoadedDataEventArgs : EventArgs
    {
        internal LoadedDataEventArgs(LoadOperation op)
        {
            Entities = op.Entities; AllEntities = op.AllEntities; TotalEntityCount = op.TotalEntityCount;
            Error = op.Error; Cancelled = op.IsCanceled;
        }
        public IEnumerable<Entity> Entities { get; private set; }
        public IEnumerable<Entity> AllEntities { get; private set; }
        public int TotalEntityCount { get; private set; }
        public Exception Error { get; private set; }
        public bool HasError { get { return Error != null; } }
        public bool Cancelled { get; private set; }
        public bool IsErrorHandled { get; private set; }
        public void MarkErrorAsHandled() { IsErrorHandled = true; }
    }

    public class SubmittedChangesEventArgs : EventArgs
    {
        internal SubmittedChangesEventArgs(SubmitOperation op) { ChangeSet = op.ChangeSet; Error = op.Error; Cancelled = op.IsCanceled; EntitiesInError = op.EntitiesInError; }
        public EntityChangeSet ChangeSet { get; private set; }
        public IEnumerable<Entity> EntitiesInError { get; private set; }
        public Exception Error { get; private set; }
        public bool HasError { get { return Error != null; } }
        public bool Cancelled { get; private set; }
        public bool IsErrorHandled { get; private set; }
        public void MarkErrorAsHandled() { IsErrorHandled = true; }
    }

    public class LoadingDataEventArgs : CancelEventArgs
    {
        internal LoadingDataEventArgs(EntityQuery query) { Query = query; }
        public EntityQuery Query { get; set; }
        public LoadBehavior LoadBehavior { get; set; }
    }

    /// <summary>The entities of the last load, in the order the service sent them.</summary>
    public class DomainDataSourceView : IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// This view only enumerates and indexes the entities of the last successful load. RIA
        /// Services' DomainDataSourceView is an ICollectionView that also keeps a current item and
        /// supports paging and editing.
        /// </summary>
        List<Entity> items = new List<Entity>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Count { get { return items.Count; } }
        public int TotalItemCount { get; private set; }
        public bool IsEmpty { get { return items.Count == 0; } }
        public object this[int index] { get { return items[index]; } }
        public int IndexOf(object item) { return items.IndexOf(item as Entity); }
        public IEnumerator GetEnumerator() { return items.ToList().GetEnumerator(); }

        internal void Reset(IEnumerable<Entity> entities, int total)
        {
            items = entities.ToList();
            TotalItemCount = total;
            var h = CollectionChanged;
            if (h != null) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            var p = PropertyChanged;
            if (p != null) { p(this, new PropertyChangedEventArgs("Count")); p(this, new PropertyChangedEventArgs("TotalItemCount")); }
        }
    }

    public class DomainDataSource : Control
    {
        public static readonly DependencyProperty DomainContextProperty = DependencyProperty.Register("DomainContext", typeof(DomainContext), typeof(DomainDataSource), new PropertyMetadata(null, OnAutoLoadInputChanged));
        public static readonly DependencyProperty QueryNameProperty = DependencyProperty.Register("QueryName", typeof(string), typeof(DomainDataSource), null);
        public static readonly DependencyProperty AutoLoadProperty = DependencyProperty.Register("AutoLoad", typeof(bool), typeof(DomainDataSource), new PropertyMetadata(false, OnAutoLoadInputChanged));
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(IEnumerable), typeof(DomainDataSource), null);
        /// <summary>
        /// LoadSize, PageSize, LoadInterval and LoadDelay are only stored and never read. This stub
        /// loads every entity in one query, pages nothing, never reloads on a timer and starts an
        /// auto-load at once. RIA Services' control uses these values to load in chunks, page the
        /// view, reload at intervals and wait before an auto-load.
        /// </summary>
        public static readonly DependencyProperty LoadSizeProperty = DependencyProperty.Register("LoadSize", typeof(int), typeof(DomainDataSource), null);
        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register("PageSize", typeof(int), typeof(DomainDataSource), null);
        public static readonly DependencyProperty LoadIntervalProperty = DependencyProperty.Register("LoadInterval", typeof(TimeSpan), typeof(DomainDataSource), null);
        public static readonly DependencyProperty LoadDelayProperty = DependencyProperty.Register("LoadDelay", typeof(TimeSpan), typeof(DomainDataSource), null);

        readonly DomainDataSourceView view = new DomainDataSourceView();
        LoadOperation loading;
        bool submitting;

        public DomainDataSource()
        {
            QueryParameters = new ParameterCollection(this);
            SetValue(DataProperty, view);
        }

        public DomainContext DomainContext { get { return (DomainContext)GetValue(DomainContextProperty); } set { SetValue(DomainContextProperty, value); } }
        public string QueryName { get { return (string)GetValue(QueryNameProperty); } set { SetValue(QueryNameProperty, value); } }
        public bool AutoLoad { get { return (bool)GetValue(AutoLoadProperty); } set { SetValue(AutoLoadProperty, value); } }
        public int LoadSize { get { return (int)GetValue(LoadSizeProperty); } set { SetValue(LoadSizeProperty, value); } }
        public int PageSize { get { return (int)GetValue(PageSizeProperty); } set { SetValue(PageSizeProperty, value); } }
        public TimeSpan LoadInterval { get { return (TimeSpan)GetValue(LoadIntervalProperty); } set { SetValue(LoadIntervalProperty, value); } }
        public TimeSpan LoadDelay { get { return (TimeSpan)GetValue(LoadDelayProperty); } set { SetValue(LoadDelayProperty, value); } }
        public ParameterCollection QueryParameters { get; private set; }
        public IEnumerable Data { get { return (IEnumerable)GetValue(DataProperty); } }
        public DomainDataSourceView DataView { get { return view; } }
        public bool IsLoadingData { get { return loading != null; } }
        public bool IsSubmittingChanges { get { return submitting; } }
        public bool IsBusy { get { return IsLoadingData || submitting; } }
        public bool HasChanges { get { return DomainContext != null && DomainContext.HasChanges; } }
        public bool CanLoad { get { return !HasChanges && !submitting; } }

        public event EventHandler<LoadingDataEventArgs> LoadingData;
        public event EventHandler<LoadedDataEventArgs> LoadedData;
        public event EventHandler<SubmittedChangesEventArgs> SubmittedChanges;

        /// <summary>Runs the query; LoadedData follows on the dispatcher.</summary>
        public void Load()
        {
            if (DomainContext == null) throw new InvalidOperationException("The DomainDataSource has no DomainContext.");
            if (!CanLoad) throw new InvalidOperationException("The DomainDataSource cannot load while it has changes.");
            var query = Query();
            if (query == null) throw new InvalidOperationException("The DomainContext has no query " + QueryName + " with the parameters " + string.Join(", ", QueryParameters.Select(p => p.ParameterName)) + ".");
            var loadingArgs = new LoadingDataEventArgs(query);
            if (LoadingData != null) LoadingData(this, loadingArgs);
            if (loadingArgs.Cancel) return;
            if (loading != null && loading.CanCancel) loading.Cancel();
            LoadOperation op = null;
            op = DomainContext.Load(loadingArgs.Query, loadingArgs.LoadBehavior, o =>
            {
                if (o.HasError) o.MarkErrorAsHandled();
                if (loading == o) loading = null;
                if (o.IsCanceled) return;
                if (!o.HasError) view.Reset(o.Entities, o.TotalEntityCount);
                var args = new LoadedDataEventArgs(o);
                if (LoadedData != null) LoadedData(this, args);
                if (args.HasError && !args.IsErrorHandled) throw args.Error;
            }, null);
            if (!op.IsComplete) loading = op;
        }

        public void SubmitChanges()
        {
            if (DomainContext == null) throw new InvalidOperationException("The DomainDataSource has no DomainContext.");
            submitting = true;
            DomainContext.SubmitChanges(o =>
            {
                submitting = false;
                if (o.HasError) o.MarkErrorAsHandled();
                var args = new SubmittedChangesEventArgs(o);
                if (SubmittedChanges != null) SubmittedChanges(this, args);
                if (args.HasError && !args.IsErrorHandled) throw args.Error;
            }, null);
        }

        public void RejectChanges()
        {
            if (DomainContext != null) DomainContext.RejectChanges();
        }

        public void CancelLoad()
        {
            if (loading != null && loading.CanCancel) loading.Cancel();
            loading = null;
        }

        /// <summary>The query method of the context named QueryName (or QueryName + "Query"), called with the parameters of the same names;
        /// null while the parameters do not fit it.</summary>
        EntityQuery Query()
        {
            var methods = DomainContext.GetType().GetMethods().Where(m => typeof(EntityQuery).IsAssignableFrom(m.ReturnType) && (m.Name == QueryName || m.Name == QueryName + "Query")).ToList();
            var byName = QueryParameters.ToDictionary(p => p.ParameterName, p => p.Value, StringComparer.OrdinalIgnoreCase);
            var method = methods.OrderByDescending(m => m.GetParameters().Count(p => byName.ContainsKey(p.Name)))
                .FirstOrDefault(m => m.GetParameters().All(p => byName.ContainsKey(p.Name)));
            if (method == null) return null;
            var args = method.GetParameters().Select(p => Convert(byName[p.Name], p.ParameterType)).ToArray();
            return (EntityQuery)method.Invoke(DomainContext, args);
        }

        bool HasQuery()
        {
            var names = new HashSet<string>(QueryParameters.Select(p => p.ParameterName), StringComparer.OrdinalIgnoreCase);
            return DomainContext.GetType().GetMethods().Any(m => typeof(EntityQuery).IsAssignableFrom(m.ReturnType) && (m.Name == QueryName || m.Name == QueryName + "Query")
                && m.GetParameters().All(p => names.Contains(p.Name)));
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum) return value is string ? Enum.Parse(t, (string)value, true) : Enum.ToObject(t, value);
            return System.Convert.ChangeType(value, t, System.Globalization.CultureInfo.CurrentCulture);
        }

        bool ready;

        static void OnAutoLoadInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((DomainDataSource)d).TryAutoLoad(); }

        internal void ParametersChanged() { TryAutoLoad(); }

        internal override void OnJoinedTree()
        {
            base.OnJoinedTree();
            // the parameters' bindings find the elements they name once the data source is in its view's tree
            foreach (var p in QueryParameters)
                if (p.Bindings != null) foreach (var b in p.Bindings.ToArray()) b.Refresh();
            ready = true;
            TryAutoLoad();
        }

        /// <summary>AutoLoad: the query runs once the control is shown and has its context, and again when a parameter changes.</summary>
        void TryAutoLoad()
        {
            if (ready && AutoLoad && DomainContext != null && !string.IsNullOrEmpty(QueryName) && CanLoad && HasQuery()) Load();
        }
    }
}
