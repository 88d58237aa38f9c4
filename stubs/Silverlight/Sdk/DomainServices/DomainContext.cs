// Stands in for WCF RIA Services' DomainContext, EntityQuery and the load/submit/invoke operations (System.ServiceModel.DomainServices.Client; no registry serves it).
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace System.ServiceModel.DomainServices.Client
{
    public enum LoadBehavior { KeepCurrent, MergeIntoCurrent, RefreshCurrent }

    public abstract class EntityQuery
    {
        internal EntityQuery(DomainClient client, string queryName, Type entityType, IDictionary<string, object> parameters, bool hasSideEffects, bool isComposable)
        {
            DomainClient = client; QueryName = queryName; EntityType = entityType;
            Parameters = parameters ?? new Dictionary<string, object>();
            HasSideEffects = hasSideEffects; IsComposable = isComposable;
        }
        public DomainClient DomainClient { get; private set; }
        public string QueryName { get; private set; }
        public Type EntityType { get; private set; }
        public IDictionary<string, object> Parameters { get; private set; }
        public bool HasSideEffects { get; private set; }
        public bool IsComposable { get; private set; }
        public bool IncludeTotalCount { get; set; }
    }

    public sealed class EntityQuery<TEntity> : EntityQuery where TEntity : Entity
    {
        internal EntityQuery(DomainClient client, string queryName, IDictionary<string, object> parameters, bool hasSideEffects, bool isComposable)
            : base(client, queryName, typeof(TEntity), parameters, hasSideEffects, isComposable) { }
    }

    /// <summary>An asynchronous call to the service; it completes on the dispatcher, where its callback and Completed run.</summary>
    public abstract class OperationBase : INotifyPropertyChanged
    {
        internal OperationBase(object userState) { UserState = userState; }

        public object UserState { get; private set; }
        public Exception Error { get; private set; }
        public bool HasError { get { return Error != null; } }
        public bool IsComplete { get; private set; }
        public bool IsCanceled { get; private set; }
        public bool IsErrorHandled { get; private set; }
        /// <summary>
        /// In this stub every operation that is still running can be canceled. In RIA Services
        /// CanCancel also needs the operation, and for loads and submits its DomainClient, to
        /// support cancellation.
        /// </summary>
        public virtual bool CanCancel { get { return !IsComplete; } }

        public event EventHandler Completed;
        public event PropertyChangedEventHandler PropertyChanged;

        public void MarkErrorAsHandled()
        {
            if (Error == null) throw new InvalidOperationException("The operation has no error to handle.");
            IsErrorHandled = true;
        }

        public void Cancel()
        {
            if (!CanCancel) throw new InvalidOperationException("The operation cannot be canceled.");
            IsCanceled = true;
            Finish(null);
        }

        internal abstract void InvokeCallback();

        /// <summary>Ends the operation: callback, Completed, and, for an error nobody handled, the exception, as Silverlight threw it.</summary>
        internal void Finish(Exception error)
        {
            if (IsComplete) return;
            IsComplete = true;
            Error = error;
            InvokeCallback();
            var h = Completed;
            if (h != null) h(this, EventArgs.Empty);
            var p = PropertyChanged;
            if (p != null) p(this, new PropertyChangedEventArgs("IsComplete"));
            if (error != null && !IsErrorHandled) throw error;
        }
    }

    public abstract class LoadOperation : OperationBase
    {
        internal LoadOperation(EntityQuery query, LoadBehavior loadBehavior, object userState) : base(userState)
        {
            EntityQuery = query; LoadBehavior = loadBehavior;
            Entities = new Entity[0];
        }
        public EntityQuery EntityQuery { get; private set; }
        public LoadBehavior LoadBehavior { get; private set; }
        public IEnumerable<Entity> Entities { get; internal set; }
        /// <summary>The entities of the query and those the answer included with them.</summary>
        public IEnumerable<Entity> AllEntities { get { return Entities.Concat(IncludedEntities); } }
        internal IEnumerable<Entity> IncludedEntities = new Entity[0];
        public int TotalEntityCount { get; internal set; }
    }

    public sealed class LoadOperation<TEntity> : LoadOperation where TEntity : Entity
    {
        readonly Action<LoadOperation<TEntity>> callback;

        internal LoadOperation(EntityQuery<TEntity> query, LoadBehavior loadBehavior, Action<LoadOperation<TEntity>> callback, object userState)
            : base(query, loadBehavior, userState) { this.callback = callback; }

        public new EntityQuery<TEntity> EntityQuery { get { return (EntityQuery<TEntity>)base.EntityQuery; } }
        public new IEnumerable<TEntity> Entities { get { return base.Entities.Cast<TEntity>(); } }

        internal override void InvokeCallback() { if (callback != null) callback(this); }
    }

    public sealed class SubmitOperation : OperationBase
    {
        readonly Action<SubmitOperation> callback;

        internal SubmitOperation(EntityChangeSet changeSet, Action<SubmitOperation> callback, object userState) : base(userState)
        {
            ChangeSet = changeSet; this.callback = callback;
            EntitiesInError = new Entity[0];
        }
        public EntityChangeSet ChangeSet { get; private set; }
        public IEnumerable<Entity> EntitiesInError { get; internal set; }
        internal override void InvokeCallback() { if (callback != null) callback(this); }
    }

    public class InvokeOperation : OperationBase
    {
        readonly Action<InvokeOperation> callback;

        internal InvokeOperation(string operationName, IDictionary<string, object> parameters, Action<InvokeOperation> callback, object userState) : base(userState)
        {
            OperationName = operationName; Parameters = parameters; this.callback = callback;
        }
        public string OperationName { get; private set; }
        public IDictionary<string, object> Parameters { get; private set; }
        public object Value { get; internal set; }
        /// <summary>
        /// This is always empty in this stub. In RIA Services it holds the validation errors the
        /// server returned for the call.
        /// </summary>
        public IEnumerable<ValidationResult> ValidationErrors { get { return new ValidationResult[0]; } }
        internal override void InvokeCallback() { if (callback != null) callback(this); }
    }

    public sealed class InvokeOperation<TValue> : InvokeOperation
    {
        readonly Action<InvokeOperation<TValue>> callback;

        internal InvokeOperation(string operationName, IDictionary<string, object> parameters, Action<InvokeOperation<TValue>> callback, object userState)
            : base(operationName, parameters, null, userState) { this.callback = callback; }

        public new TValue Value { get { return base.Value == null ? default(TValue) : (TValue)base.Value; } }
        internal override void InvokeCallback() { if (callback != null) callback(this); }
    }

    /// <summary>The client side of a domain service: its entities, and the loads, submits and invokes that go to the service.</summary>
    public abstract class DomainContext : INotifyPropertyChanged
    {
        EntityContainer container;
        int loading, submitting;

        protected DomainContext(DomainClient domainClient)
        {
            if (domainClient == null) throw new ArgumentNullException("domainClient");
            DomainClient = domainClient;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DomainClient DomainClient { get; private set; }
        public EntityContainer EntityContainer { get { return container ?? (container = CreateEntityContainer()); } }
        public bool HasChanges { get { return EntityContainer.HasChanges; } }
        public bool IsLoading { get { return loading > 0; } }
        public bool IsSubmitting { get { return submitting > 0; } }

        protected abstract EntityContainer CreateEntityContainer();

        public EntityQuery<TEntity> CreateQuery<TEntity>(string queryName, IDictionary<string, object> parameters, bool hasSideEffects, bool isComposable) where TEntity : Entity
        {
            return new EntityQuery<TEntity>(DomainClient, queryName, parameters, hasSideEffects, isComposable);
        }

        /// <summary>Checks the parameter values against the validation attributes of this context's method of that name.</summary>
        protected void ValidateMethod(string methodName, IDictionary<string, object> parameters)
        {
            if (parameters == null) return;
            var method = GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => parameters.ContainsKey(p.Name)) == parameters.Count);
            if (method == null) return;
            foreach (var p in method.GetParameters())
            {
                if (!parameters.ContainsKey(p.Name)) continue;
                var context = new ValidationContext(this, null, null) { MemberName = p.Name };
                Validator.ValidateValue(parameters[p.Name], context, p.GetCustomAttributes(typeof(ValidationAttribute), true).Cast<ValidationAttribute>());
            }
        }

        public LoadOperation<TEntity> Load<TEntity>(EntityQuery<TEntity> query) where TEntity : Entity
        {
            return Load(query, LoadBehavior.KeepCurrent, (Action<LoadOperation<TEntity>>)null, null);
        }

        public LoadOperation<TEntity> Load<TEntity>(EntityQuery<TEntity> query, bool throwOnError) where TEntity : Entity
        {
            return Load(query, LoadBehavior.KeepCurrent, throwOnError ? null : (Action<LoadOperation<TEntity>>)(op => { if (op.HasError) op.MarkErrorAsHandled(); }), null);
        }

        public LoadOperation<TEntity> Load<TEntity>(EntityQuery<TEntity> query, Action<LoadOperation<TEntity>> callback, object userState) where TEntity : Entity
        {
            return Load(query, LoadBehavior.KeepCurrent, callback, userState);
        }

        public LoadOperation<TEntity> Load<TEntity>(EntityQuery<TEntity> query, LoadBehavior loadBehavior, Action<LoadOperation<TEntity>> callback, object userState) where TEntity : Entity
        {
            var op = new LoadOperation<TEntity>(query, loadBehavior, callback, userState);
            Busy(ref loading, 1, "IsLoading");
            System.Windows.Threading.Dispatcher.Main.BeginInvoke(() =>
            {
                Exception error = null;
                if (!op.IsCanceled)
                {
                    try
                    {
                        XElement answer = Call(query.QueryName, "{\"Parameters\":" + Json.Object(query.Parameters) + "}");
                        var set = EntityContainer.GetEntitySet(typeof(TEntity));
                        var loaded = new List<Entity>();
                        var items = answer.Element("Entities");
                        if (items != null)
                            foreach (var item in items.Elements()) loaded.Add(LoadInto(set, typeof(TEntity), item, loadBehavior));
                        // The associated entities sent along (e.g. the Products of Favarites), each into the set of its type.
                        var included = new List<Entity>();
                        var includedItems = answer.Element("IncludedEntities");
                        if (includedItems != null)
                            foreach (var item in includedItems.Elements())
                            {
                                string typeName = (string)item.Element("EntityType");
                                var includedSet = EntityContainer.EntitySets.FirstOrDefault(s => s.EntityType.Name == typeName || s.EntityType.FullName == typeName);
                                if (includedSet == null) throw new InvalidOperationException("This EntityContainer holds no EntitySet for " + typeName + ".");
                                included.Add(LoadInto(includedSet, includedSet.EntityType, item.Element("Entity"), loadBehavior));
                            }
                        ((LoadOperation)op).Entities = loaded;
                        op.IncludedEntities = included;
                        var count = answer.Element("TotalCount");
                        op.TotalEntityCount = count != null ? (int)count : loaded.Count;
                    }
                    catch (Exception ex) { error = Wrap("Load operation failed for query '" + query.QueryName + "'. ", ex); }
                }
                Busy(ref loading, -1, "IsLoading");
                if (!op.IsComplete) op.Finish(error);
            });
            return op;
        }

        /// <summary>Puts the entity read from the answer into the set, or merges it into the one held there as the load behavior says.</summary>
        static Entity LoadInto(EntitySet set, Type entityType, XElement item, LoadBehavior loadBehavior)
        {
            var entity = (Entity)Json.Read(entityType, item);
            var held = set.Load(entity);
            // Here MergeIntoCurrent copies the loaded values only onto an entity with no pending
            // changes and leaves a changed one wholly as it is. RIA Services instead merges
            // property by property, updating only the unmodified properties.
            if (held != entity && loadBehavior != LoadBehavior.KeepCurrent && (loadBehavior == LoadBehavior.RefreshCurrent || !held.HasChanges))
                held.CopyFrom(entity.Snapshot());
            return held;
        }

        /// <summary>The non-generic load that DomainDataSource uses.</summary>
        public LoadOperation Load(EntityQuery query, LoadBehavior loadBehavior, Action<LoadOperation> callback, object userState)
        {
            var method = GetType().GetMethods().First(m => m.Name == "Load" && m.IsGenericMethod && m.GetParameters().Length == 4 && m.GetParameters()[1].ParameterType == typeof(LoadBehavior));
            var cbType = typeof(Action<>).MakeGenericType(typeof(LoadOperation<>).MakeGenericType(query.EntityType));
            Delegate cb = callback == null ? null : Delegate.CreateDelegate(cbType, callback.Target, callback.Method);
            return (LoadOperation)method.MakeGenericMethod(query.EntityType).Invoke(this, new object[] { query, loadBehavior, cb, userState });
        }

        public SubmitOperation SubmitChanges() { return SubmitChanges(null, null); }

        /// <summary>
        /// Nothing here stops a second submit while one is still running. RIA Services throws
        /// InvalidOperationException when SubmitChanges is called during a submit.
        /// </summary>
        public virtual SubmitOperation SubmitChanges(Action<SubmitOperation> callback, object userState)
        {
            var changes = EntityContainer.GetChanges();
            var op = new SubmitOperation(changes, callback, userState);
            Busy(ref submitting, 1, "IsSubmitting");
            System.Windows.Threading.Dispatcher.Main.BeginInvoke(() =>
            {
                Exception error = null;
                if (!op.IsCanceled && !changes.IsEmpty)
                {
                    var entries = changes.AddedEntities.Select(e => new { e, op = "Insert" })
                        .Concat(changes.ModifiedEntities.Select(e => new { e, op = "Update" }))
                        .Concat(changes.RemovedEntities.Select(e => new { e, op = "Delete" })).ToList();
                    try
                    {
                        var body = new StringBuilder("{\"ChangeSet\":[");
                        for (int i = 0; i < entries.Count; i++)
                        {
                            if (i > 0) body.Append(',');
                            var original = entries[i].op == "Update" ? entries[i].e.GetOriginal() : null;
                            body.Append("{\"Id\":" + i + ",\"Operation\":\"" + entries[i].op + "\",\"EntityType\":" + Json.Write(entries[i].e.GetType().Name)
                                + ",\"Entity\":" + Json.Write(entries[i].e) + ",\"OriginalEntity\":" + Json.Write(original) + "}");
                        }
                        body.Append("]}");
                        XElement answer = Call("SubmitChanges", body.ToString());
                        var results = answer.Element("ChangeSet");
                        if (results != null)
                            foreach (var item in results.Elements())
                            {
                                int id = (int)item.Element("Id");
                                var entityElement = item.Element("Entity");
                                if (id < 0 || id >= entries.Count || entityElement == null || (string)entityElement.Attribute("type") != "object") continue;
                                var stored = (Entity)Json.Read(entries[id].e.GetType(), entityElement);
                                entries[id].e.CopyFrom(stored.Snapshot());
                            }
                        EntityContainer.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        error = Wrap("Submit operation failed. ", ex);
                        op.EntitiesInError = entries.Select(x => x.e).Where(e => e.HasValidationErrors).ToList();
                    }
                }
                Busy(ref submitting, -1, "IsSubmitting");
                if (!op.IsComplete) op.Finish(error);
            });
            return op;
        }

        public void RejectChanges()
        {
            EntityContainer.RejectChanges();
            Raise("HasChanges");
        }

        /// <summary>
        /// hasSideEffects is ignored here and in the untyped overload below. RIA Services passes it
        /// on to the DomainClient with the invoke.
        /// </summary>
        public InvokeOperation<TValue> InvokeOperation<TValue>(string operationName, Type returnType, IDictionary<string, object> parameters, bool hasSideEffects, Action<InvokeOperation<TValue>> callback, object userState)
        {
            var op = new InvokeOperation<TValue>(operationName, parameters, callback, userState);
            Start(op, returnType);
            return op;
        }

        public InvokeOperation InvokeOperation(string operationName, Type returnType, IDictionary<string, object> parameters, bool hasSideEffects, Action<InvokeOperation> callback, object userState)
        {
            InvokeOperation op;
            if (returnType == null || returnType == typeof(void)) op = new InvokeOperation(operationName, parameters, callback, userState);
            else
            {
                var t = typeof(InvokeOperation<>).MakeGenericType(returnType);
                op = (InvokeOperation)Activator.CreateInstance(t, Reflection.BindingFlags.NonPublic | Reflection.BindingFlags.Instance, null,
                    new object[] { operationName, parameters, null, userState }, null);
                if (callback != null) op.Completed += (s, e) => callback(op);
            }
            Start(op, returnType);
            return op;
        }

        void Start(InvokeOperation op, Type returnType)
        {
            System.Windows.Threading.Dispatcher.Main.BeginInvoke(() =>
            {
                Exception error = null;
                if (!op.IsCanceled)
                {
                    try
                    {
                        XElement answer = Call(op.OperationName, "{\"Parameters\":" + Json.Object(op.Parameters) + "}");
                        var value = answer.Element("Value");
                        if (value != null && returnType != null && returnType != typeof(void) && (string)value.Attribute("type") != "null")
                            op.Value = Json.Read(returnType, value);
                    }
                    catch (Exception ex) { error = Wrap("Invoke operation '" + op.OperationName + "' failed. ", ex); }
                }
                if (!op.IsComplete) op.Finish(error);
            });
        }

        XElement Call(string operation, string body)
        {
            string text = DomainClient.Invoke(operation, body);
            XElement answer = Json.Parse(text);
            var error = answer.Element("Error");
            if (error != null && (string)error.Attribute("type") != "null") throw new DomainOperationException((string)error);
            return answer;
        }

        static Exception Wrap(string prefix, Exception ex)
        {
            return new DomainOperationException(prefix + ex.Message, ex);
        }

        void Busy(ref int counter, int delta, string property)
        {
            counter += delta;
            Raise(property);
        }

        void Raise(string property)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(property));
        }
    }

    /// <summary>JSON as DataContractJsonSerializer writes it, read through its XML mapping.</summary>
    internal static class Json
    {
        public static string Write(object value)
        {
            if (value == null) return "null";
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(ms, value);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static string Object(IDictionary<string, object> values)
        {
            var sb = new StringBuilder("{");
            foreach (var kv in values ?? new Dictionary<string, object>())
            {
                if (sb.Length > 1) sb.Append(',');
                sb.Append(Write(kv.Key)).Append(':').Append(Write(kv.Value));
            }
            return sb.Append('}').ToString();
        }

        public static XElement Parse(string text)
        {
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(text), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader);
        }

        public static object Read(Type type, XElement element)
        {
            var copy = new XElement(element) { Name = "root" };
            using (var reader = copy.CreateReader())
                return new DataContractJsonSerializer(type).ReadObject(reader, false);
        }
    }
}
