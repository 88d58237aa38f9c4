/*
 * Client-side RIA Services entity for a user that is also its own IIdentity and IPrincipal. Most
 * data members share one setter pattern: do nothing if unchanged, else raise DataMemberChanging,
 * validate, store and raise DataMemberChanged. Name and Roles are marked not editable and raise
 * only plain PropertyChanged. Authentication is derived only from Name being non-empty, and Name
 * is also the entity key returned by GetIdentity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel.DomainServices.Client;
using System.Runtime.Serialization;
using System.Security.Principal;



namespace ValriLia.Web
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValriLia.Web")]
    public sealed class User : Entity, IIdentity, IPrincipal
    {
        #region Primitive Properties

        private string _friendlyName;

        [DataMember]
        public string FriendlyName
        {
            get
            {
                return this._friendlyName;
            }
            set
            {
                if (this._friendlyName != value)
                {
                    this.RaiseDataMemberChanging("FriendlyName");
                    this.ValidateProperty("FriendlyName", value);
                    this._friendlyName = value;
                    this.RaiseDataMemberChanged("FriendlyName");
                }
            }
        }

        private int _gain;

        [DataMember]
        public int Gain
        {
            get
            {
                return this._gain;
            }
            set
            {
                if (this._gain != value)
                {
                    this.RaiseDataMemberChanging("Gain");
                    this.ValidateProperty("Gain", value);
                    this._gain = value;
                    this.RaiseDataMemberChanged("Gain");
                }
            }
        }

        /// <summary>
        /// Starts empty rather than null, so a new instance reports IsAuthenticated false and
        /// DisplayName shows the fallback text.
        /// </summary>
        private string _name = string.Empty;

        [DataMember]
        [Editable(false, AllowInitialValue = true)]
        [Key]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if (this._name != value)
                {
                    this.ValidateProperty("Name", value);
                    this._name = value;
                    this.RaisePropertyChanged("Name");
                    // IsAuthenticated is derived from Name, so its notification is raised with
                    // every Name change.
                    this.RaisePropertyChanged("IsAuthenticated");
                }
            }
        }

        private string _qq;

        [DataMember]
        public string QQ
        {
            get
            {
                return this._qq;
            }
            set
            {
                if (this._qq != value)
                {
                    this.RaiseDataMemberChanging("QQ");
                    this.ValidateProperty("QQ", value);
                    this._qq = value;
                    this.RaiseDataMemberChanged("QQ");
                }
            }
        }

        private IEnumerable<string> _roles;

        [DataMember]
        [Editable(false)]
        public IEnumerable<string> Roles
        {
            get
            {
                return this._roles;
            }
            set
            {
                // Compared by reference, so assigning an equal but different collection still
                // validates and notifies.
                if (this._roles != value)
                {
                    this.ValidateProperty("Roles", value);
                    this._roles = value;
                    this.RaisePropertyChanged("Roles");
                }
            }
        }

        private string _wangWang;

        [DataMember]
        public string WangWang
        {
            get
            {
                return this._wangWang;
            }
            set
            {
                if (this._wangWang != value)
                {
                    this.RaiseDataMemberChanging("WangWang");
                    this.ValidateProperty("WangWang", value);
                    this._wangWang = value;
                    this.RaiseDataMemberChanged("WangWang");
                }
            }
        }

        #endregion

        string IIdentity.AuthenticationType
        {
            // Always empty, whatever the sign-in.
            get { return string.Empty; }
        }

        public bool IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(Name); }
        }

        string IIdentity.Name
        {
            get { return Name; }
        }

        IIdentity IPrincipal.Identity
        {
            // The principal hands back itself as the identity.
            get { return this; }
        }

        public override object GetIdentity()
        {
            // Returns the key field, the same value as Name.
            return _name;
        }

        public bool IsInRole(string role)
        {
            // Null Roles means no role; otherwise the LINQ Contains uses default string equality,
            // which is case-sensitive.
            if (this.Roles == null)
            {
                return false;
            }
            return this.Roles.Contains(role);
        }

        public string DisplayName
        {
            get
            {
                // Null or empty names fall back to a fixed placeholder string.
                return string.IsNullOrEmpty(this.Name) ? "匿名" : this.Name;
            }
        }

        /// <summary>
        /// Called when a property value has changed locally.
        /// </summary>
        /// <param name="e">Information about the property that changed.</param>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            base.OnPropertyChanged(e);

            // A FriendlyName change also raises a Name notification, so anything bound to Name
            // refreshes too.
            if (e.PropertyName == "FriendlyName")
            {
                this.RaisePropertyChanged("Name");
            }
        }
    }
}
