// Stands in for WCF RIA Services' client EntitySet, EntityContainer, EntityCollection and EntityRef (System.ServiceModel.DomainServices.Client; no registry serves it).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace System.ServiceModel.DomainServices.Client
{
    [Flags]
    public enum EntitySetOperations { None = 0, Add = 1, Edit = 2, Remove = 4, All = 7 }

    public class EntityCollectionChangedEventArgs<TEntity> : EventArgs where TEntity : Entity
    {
        public EntityCollectionChangedEventArgs(TEntity entity) { Entity = entity; }
        public TEntity Entity { get; private set; }
    }

    /// <summary>The entities of one type that a DomainContext holds, with the ones added and removed since the last submit.</summary>
    public abstract class EntitySet : IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged
    {
        internal readonly List<Entity> list = new List<Entity>();
        internal readonly List<Entity> removed = new List<Entity>();

        protected EntitySet(Type entityType) { EntityType = entityType; }

        public Type EntityType { get; private set; }
        public EntityContainer EntityContainer { get; internal set; }
        public EntitySetOperations SupportedOperations { get; internal set; }
        public int Count { get { return list.Count; } }
        public bool HasChanges { get { return removed.Count > 0 || list.Any(e => e.HasChanges); } }
        public bool CanAdd { get { return (SupportedOperations & EntitySetOperations.Add) != 0; } }
        public bool CanEdit { get { return (SupportedOperations & EntitySetOperations.Edit) != 0; } }
        public bool CanRemove { get { return (SupportedOperations & EntitySetOperations.Remove) != 0; } }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Add and Remove never check SupportedOperations, so they succeed even when CanAdd or
        /// CanRemove is false, whereas RIA Services throws NotSupportedException for an operation
        /// the set does not support.
        /// </summary>
        public void Add(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            if (list.Contains(entity)) return;
            if (removed.Remove(entity)) { entity.RejectChanges(); Insert(entity, entity.EntityState); return; }
            if (entity.EntitySet != null) throw new InvalidOperationException("The entity is already in an EntitySet.");
            Insert(entity, EntityState.New);
            // The entities its associations reach that no set holds yet are added to their own sets of the container.
            foreach (var p in entity.GetType().GetProperties().Where(a => a.IsDefined(typeof(AssociationAttribute), true)))
            {
                var value = p.GetValue(entity, null);
                foreach (var e in (value as IEnumerable ?? new[] { value }).OfType<Entity>().Where(x => x.EntitySet == null).ToList())
                {
                    var set = EntityContainer == null ? null : EntityContainer.TryGetEntitySet(e.GetType());
                    if (set != null) set.Add(e);
                }
            }
        }

        public void Attach(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            if (entity.EntitySet != null) throw new InvalidOperationException("The entity is already attached.");
            Insert(entity, EntityState.Unmodified);
        }

        public void Remove(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            if (!list.Remove(entity)) throw new InvalidOperationException("The entity is not in this EntitySet.");
            if (entity.EntityState == EntityState.New) entity.Track(null, EntityState.Detached);
            else { removed.Add(entity); entity.MarkDeleted(); }
            Changed(NotifyCollectionChangedAction.Remove, entity);
        }

        public void Detach(Entity entity)
        {
            if (!list.Remove(entity) && !removed.Remove(entity)) throw new InvalidOperationException("The entity is not in this EntitySet.");
            entity.Track(null, EntityState.Detached);
            Changed(NotifyCollectionChangedAction.Remove, entity);
        }

        public void Clear()
        {
            foreach (var e in list.Concat(removed).ToList()) e.Track(null, EntityState.Detached);
            list.Clear();
            removed.Clear();
            var h = CollectionChanged;
            if (h != null) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        IEnumerator IEnumerable.GetEnumerator() { return list.ToList().GetEnumerator(); }

        internal Entity Find(object identity)
        {
            return list.Concat(removed).FirstOrDefault(e => Equals(e.IdentityOrSelf(), identity));
        }

        /// <summary>Takes in a loaded entity; an entity already held under the same key stays as it is and is returned instead.</summary>
        internal Entity Load(Entity entity)
        {
            var held = Find(entity.IdentityOrSelf());
            if (held != null) return held;
            Insert(entity, EntityState.Unmodified);
            return entity;
        }

        internal void AcceptChanges()
        {
            foreach (var e in removed) e.AcceptChanges();
            removed.Clear();
            foreach (var e in list) e.AcceptChanges();
        }

        internal void RejectChanges()
        {
            foreach (var e in list.Where(x => x.EntityState == EntityState.New).ToList())
            {
                list.Remove(e);
                e.Track(null, EntityState.Detached);
                Changed(NotifyCollectionChangedAction.Remove, e);
            }
            foreach (var e in removed)
            {
                list.Add(e);
                Changed(NotifyCollectionChangedAction.Add, e);
            }
            removed.Clear();
            foreach (var e in list) e.RejectChanges();
        }

        void Insert(Entity entity, EntityState state)
        {
            entity.Track(this, state);
            list.Add(entity);
            Changed(NotifyCollectionChangedAction.Add, entity);
        }

        void Changed(NotifyCollectionChangedAction action, Entity entity)
        {
            OnChanged(action, entity);
            var h = CollectionChanged;
            if (h != null)
            {
                // Every removal is raised here as Reset, with no item or index, unlike RIA
                // Services, which raises Remove with the entity; a listener that needs the removed
                // entity must use EntityRemoved instead.
                if (action == NotifyCollectionChangedAction.Add) h(this, new NotifyCollectionChangedEventArgs(action, entity, list.IndexOf(entity)));
                else h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            var p = PropertyChanged;
            if (p != null) p(this, new PropertyChangedEventArgs("Count"));
        }

        internal virtual void OnChanged(NotifyCollectionChangedAction action, Entity entity) { }
    }

    public sealed class EntitySet<TEntity> : EntitySet, IEnumerable<TEntity> where TEntity : Entity
    {
        public EntitySet() : base(typeof(TEntity)) { }

        public event EventHandler<EntityCollectionChangedEventArgs<TEntity>> EntityAdded;
        public event EventHandler<EntityCollectionChangedEventArgs<TEntity>> EntityRemoved;

        public void Add(TEntity entity) { base.Add(entity); }
        public void Attach(TEntity entity) { base.Attach(entity); }
        public void Remove(TEntity entity) { base.Remove(entity); }
        public void Detach(TEntity entity) { base.Detach(entity); }

        public IEnumerator<TEntity> GetEnumerator() { return list.Cast<TEntity>().ToList().GetEnumerator(); }

        internal override void OnChanged(NotifyCollectionChangedAction action, Entity entity)
        {
            var h = action == NotifyCollectionChangedAction.Add ? EntityAdded : EntityRemoved;
            if (h != null) h(this, new EntityCollectionChangedEventArgs<TEntity>((TEntity)entity));
        }
    }

    /// <summary>The EntitySets of a DomainContext, one per entity type.</summary>
    public abstract class EntityContainer
    {
        readonly Dictionary<Type, EntitySet> sets = new Dictionary<Type, EntitySet>();

        public IEnumerable<EntitySet> EntitySets { get { return sets.Values; } }
        public bool HasChanges { get { return sets.Values.Any(s => s.HasChanges); } }

        protected void CreateEntitySet<TEntity>() where TEntity : Entity { CreateEntitySet<TEntity>(EntitySetOperations.None); }

        protected void CreateEntitySet<TEntity>(EntitySetOperations supportedOperations) where TEntity : Entity
        {
            sets[typeof(TEntity)] = new EntitySet<TEntity> { EntityContainer = this, SupportedOperations = supportedOperations };
        }

        public EntitySet<TEntity> GetEntitySet<TEntity>() where TEntity : Entity
        {
            return (EntitySet<TEntity>)GetEntitySet(typeof(TEntity));
        }

        public EntitySet GetEntitySet(Type entityType)
        {
            EntitySet s;
            for (var t = entityType; t != null; t = t.BaseType)
                if (sets.TryGetValue(t, out s)) return s;
            throw new InvalidOperationException("This EntityContainer holds no EntitySet for " + entityType.Name + ".");
        }

        internal EntitySet TryGetEntitySet(Type entityType)
        {
            EntitySet s;
            return sets.TryGetValue(entityType, out s) ? s : null;
        }

        /// <summary>The added, modified and removed entities of every set.</summary>
        public EntityChangeSet GetChanges()
        {
            var all = sets.Values.SelectMany(s => s.list).ToList();
            return new EntityChangeSet(
                new ReadOnlyCollection<Entity>(all.Where(e => e.EntityState == EntityState.New).ToList()),
                new ReadOnlyCollection<Entity>(all.Where(e => e.EntityState == EntityState.Modified).ToList()),
                new ReadOnlyCollection<Entity>(sets.Values.SelectMany(s => s.removed).ToList()));
        }

        public void AcceptChanges() { foreach (var s in sets.Values) s.AcceptChanges(); }
        public void RejectChanges() { foreach (var s in sets.Values) s.RejectChanges(); }
        public void Clear() { foreach (var s in sets.Values) s.Clear(); }
    }

    public sealed class EntityChangeSet
    {
        internal EntityChangeSet(ReadOnlyCollection<Entity> added, ReadOnlyCollection<Entity> modified, ReadOnlyCollection<Entity> removed)
        {
            AddedEntities = added; ModifiedEntities = modified; RemovedEntities = removed;
        }
        public ReadOnlyCollection<Entity> AddedEntities { get; private set; }
        public ReadOnlyCollection<Entity> ModifiedEntities { get; private set; }
        public ReadOnlyCollection<Entity> RemovedEntities { get; private set; }
        public bool IsEmpty { get { return AddedEntities.Count + ModifiedEntities.Count + RemovedEntities.Count == 0; } }
    }

    /// <summary>The entities at the other end of an association: those of the parent's context that the filter accepts, and those added here.</summary>
    public sealed class EntityCollection<TEntity> : IEnumerable<TEntity>, INotifyCollectionChanged where TEntity : Entity
    {
        readonly Entity parent;
        readonly Func<TEntity, bool> filter;
        readonly Action<TEntity> attach, detach;
        readonly List<TEntity> added = new List<TEntity>();

        public EntityCollection(Entity parent, string memberName, Func<TEntity, bool> entityPredicate)
            : this(parent, memberName, entityPredicate, null, null) { }

        public EntityCollection(Entity parent, string memberName, Func<TEntity, bool> entityPredicate, Action<TEntity> attachAction, Action<TEntity> detachAction)
        {
            this.parent = parent; filter = entityPredicate; attach = attachAction; detach = detachAction;
        }

        public event EventHandler<EntityCollectionChangedEventArgs<TEntity>> EntityAdded;
        public event EventHandler<EntityCollectionChangedEventArgs<TEntity>> EntityRemoved;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count { get { return Items().Count; } }

        public void Add(TEntity entity)
        {
            if (Items().Contains(entity)) return;
            added.Add(entity);
            if (attach != null) attach(entity);
            var set = Set();
            if (set != null && entity.EntitySet == null) set.Add(entity);
            Raise(EntityAdded, entity);
        }

        public void Remove(TEntity entity)
        {
            if (!Items().Contains(entity)) return;
            added.Remove(entity);
            if (detach != null) detach(entity);
            Raise(EntityRemoved, entity);
        }

        public IEnumerator<TEntity> GetEnumerator() { return Items().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        List<TEntity> Items()
        {
            var items = added.Where(e => e.EntityState != EntityState.Deleted).ToList();
            var set = Set();
            if (set != null)
                foreach (TEntity e in set)
                    if (!items.Contains(e) && filter(e)) items.Add(e);
            return items;
        }

        EntitySet Set()
        {
            return parent.EntitySet == null || parent.EntitySet.EntityContainer == null ? null : parent.EntitySet.EntityContainer.TryGetEntitySet(typeof(TEntity));
        }

        void Raise(EventHandler<EntityCollectionChangedEventArgs<TEntity>> h, TEntity entity)
        {
            if (h != null) h(this, new EntityCollectionChangedEventArgs<TEntity>(entity));
            var c = CollectionChanged;
            if (c != null) c(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>The entity at the single end of an association: the one set here, or else the first of the parent's context that the filter accepts.</summary>
    public sealed class EntityRef<TEntity> where TEntity : Entity
    {
        readonly Entity parent;
        readonly Func<TEntity, bool> filter;
        TEntity entity;
        bool isSet;

        public EntityRef(Entity parent, string memberName, Func<TEntity, bool> entityPredicate)
        {
            this.parent = parent; filter = entityPredicate;
        }

        public TEntity Entity
        {
            get
            {
                if (isSet && (entity == null || filter(entity))) return entity;
                var set = parent.EntitySet == null || parent.EntitySet.EntityContainer == null ? null : parent.EntitySet.EntityContainer.TryGetEntitySet(typeof(TEntity));
                return set == null ? entity : set.Cast<TEntity>().FirstOrDefault(filter);
            }
            set { entity = value; isSet = value != null; }
        }

        public bool HasValue { get { return Entity != null; } }
    }
}
