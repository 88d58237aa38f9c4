// Stands in for WCF RIA Services' client Entity, EntityState and EntityKey (System.ServiceModel.DomainServices.Client; no registry serves it).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace System.ServiceModel.DomainServices.Client
{
    public enum EntityState { Detached, Unmodified, Modified, New, Deleted }

    /// <summary>A client entity: property change tracking against the values it was loaded with, and validation.</summary>
    [DataContract(Namespace = "DomainServices")]
    public abstract class Entity : INotifyPropertyChanged
    {
        Dictionary<string, object> original;
        ObservableCollection<ValidationResult> validationErrors;
        bool deserializing;
        EntityState state;

        public event PropertyChangedEventHandler PropertyChanged;

        public EntityState EntityState
        {
            get { return EntitySet == null && state != EntityState.Deleted ? EntityState.Detached : state; }
            private set { if (state != value) { state = value; RaisePropertyChanged("EntityState"); RaisePropertyChanged("HasChanges"); } }
        }

        public EntitySet EntitySet { get; internal set; }

        public bool HasChanges { get { return EntityState == EntityState.Modified || EntityState == EntityState.New || EntityState == EntityState.Deleted; } }

        public ICollection<ValidationResult> ValidationErrors
        {
            get { return validationErrors ?? (validationErrors = new ObservableCollection<ValidationResult>()); }
        }

        public bool HasValidationErrors { get { return validationErrors != null && validationErrors.Count > 0; } }

        /// <summary>The key that tells two instances of one entity apart; the generated entities override it.</summary>
        public virtual object GetIdentity() { return null; }

        /// <summary>The values this entity had when it was loaded or last accepted, or null when it is unchanged.</summary>
        public Entity GetOriginal()
        {
            if (original == null) return null;
            var copy = (Entity)FormatterServices.GetUninitializedObject(GetType());
            copy.deserializing = true;
            foreach (var p in DataMembers(GetType())) p.SetValue(copy, original[p.Name], null);
            copy.deserializing = false;
            return copy;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var h = PropertyChanged;
            if (h != null) h(this, e);
        }

        protected void RaiseDataMemberChanging(string propertyName)
        {
            if (deserializing) return;
            if (original == null && state == EntityState.Unmodified && EntitySet != null) original = Snapshot();
        }

        protected void RaiseDataMemberChanged(string propertyName)
        {
            if (!deserializing && state == EntityState.Unmodified && EntitySet != null) EntityState = EntityState.Modified;
            RaisePropertyChanged(propertyName);
        }

        /// <summary>Checks the value against the property's validation attributes; the results replace the member's entries in ValidationErrors.</summary>
        protected void ValidateProperty(string propertyName, object value)
        {
            if (deserializing) return;
            var context = new ValidationContext(this, null, null) { MemberName = propertyName };
            ValidateProperty(context, value);
        }

        protected virtual void ValidateProperty(ValidationContext validationContext, object value)
        {
            var prop = GetType().GetProperty(validationContext.MemberName);
            if (prop == null) return;
            var results = new List<ValidationResult>();
            Validator.TryValidateValue(value, validationContext, results, prop.GetCustomAttributes(typeof(ValidationAttribute), true).Cast<ValidationAttribute>());
            foreach (var old in ValidationErrors.Where(r => r.MemberNames.Contains(validationContext.MemberName)).ToList()) ValidationErrors.Remove(old);
            foreach (var r in results) ValidationErrors.Add(r);
        }

        internal void Track(EntitySet set, EntityState newState)
        {
            EntitySet = set;
            state = newState;
        }

        internal void MarkDeleted() { EntityState = EntityState.Deleted; }

        internal void AcceptChanges()
        {
            original = null;
            if (state == EntityState.Deleted) { state = EntityState.Detached; EntitySet = null; }
            else EntityState = EntityState.Unmodified;
        }

        internal void RejectChanges()
        {
            if (original != null) CopyFrom(original);
            original = null;
            if (validationErrors != null) validationErrors.Clear();
            if (state == EntityState.Modified || state == EntityState.Deleted) EntityState = EntityState.Unmodified;
        }

        /// <summary>Sets the data members from the given values without change tracking (a load or a submit's answer).</summary>
        internal void CopyFrom(Dictionary<string, object> values)
        {
            deserializing = true;
            try
            {
                foreach (var p in DataMembers(GetType()))
                {
                    object v;
                    if (values.TryGetValue(p.Name, out v)) p.SetValue(this, v, null);
                }
            }
            finally { deserializing = false; }
        }

        internal Dictionary<string, object> Snapshot()
        {
            var d = new Dictionary<string, object>();
            foreach (var p in DataMembers(GetType())) d[p.Name] = p.GetValue(this, null);
            return d;
        }

        internal static IEnumerable<PropertyInfo> DataMembers(Type t)
        {
            return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(DataMemberAttribute), true));
        }

        internal object IdentityOrSelf() { return GetIdentity() ?? this; }

        [OnDeserializing]
        void OnDeserializing(StreamingContext c) { deserializing = true; }

        [OnDeserialized]
        void OnDeserialized(StreamingContext c) { deserializing = false; }
    }

    /// <summary>A composite key: equal when all parts are equal.</summary>
    public sealed class EntityKey
    {
        readonly object[] parts;
        EntityKey(object[] parts) { this.parts = parts; }

        public static object Create(params object[] keyValues) { return new EntityKey(keyValues); }
        public static object Create<T1, T2>(T1 v1, T2 v2) { return new EntityKey(new object[] { v1, v2 }); }

        public override bool Equals(object obj)
        {
            var o = obj as EntityKey;
            return o != null && o.parts.Length == parts.Length && parts.Zip(o.parts, (a, b) => Equals(a, b)).All(x => x);
        }

        public override int GetHashCode()
        {
            int h = 17;
            foreach (var p in parts) h = h * 31 + (p == null ? 0 : p.GetHashCode());
            return h;
        }

        public override string ToString() { return string.Join(",", parts.Select(p => Convert.ToString(p))); }
    }
}
