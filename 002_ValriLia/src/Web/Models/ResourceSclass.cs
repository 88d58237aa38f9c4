/*
 * Client-side RIA Services entity that belongs to one ResourceBclass through BclassID and owns the
 * ResourceData entities joined to it on SclassID. The ResourceBclass setter keeps the upper link
 * two-way: it copies the parent's BclassID into the foreign key and moves this entity between the
 * parents' ResourceSclasses collections. ResourceDatas is built lazily, and its attach and detach
 * callbacks set or clear each item's ResourceSclass. SclassID is the key returned by GetIdentity,
 * and ID returns it unless OrderID is -1.
 */
namespace ValriLia.Web.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;


    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class ResourceSclass : Entity
    {
        private int _bclassID;
        private int _orderID;
        private EntityRef<ResourceBclass> _resourceBclass;
        private EntityCollection<ResourceData> _resourceDatas;
        private int _sclassID;
        private string _sclassName;
        /// <summary>
        /// With OrderID -1 the result is -1; with OrderID 4 and SclassID 15 it is 15.
        /// </summary>
        public int ID
        {
            get
            {
                if (this.OrderID == -1)
                {
                    return -1;
                }
                
                return this.SclassID;
            }
        }
        public ResourceSclass()
        {
        }

        [DataMember()]
        public int BclassID
        {
            get
            {
                return this._bclassID;
            }
            set
            {
                if ((this._bclassID != value))
                {
                    // Setting BclassID only stores the value; the ResourceBclass reference is
                    // changed through its own setter.
                    this.RaiseDataMemberChanging("BclassID");
                    this.ValidateProperty("BclassID", value);
                    this._bclassID = value;
                    this.RaiseDataMemberChanged("BclassID");
                }
            }
        }

        [DataMember()]
        public int OrderID
        {
            get
            {
                return this._orderID;
            }
            set
            {
                if ((this._orderID != value))
                {
                    this.RaiseDataMemberChanging("OrderID");
                    this.ValidateProperty("OrderID", value);
                    this._orderID = value;
                    this.RaiseDataMemberChanged("OrderID");
                }
            }
        }

        [Association("ResourceBclass_ResourceSclass", "BclassID", "BclassID", IsForeignKey=true)]
        [XmlIgnore()]
        public ResourceBclass ResourceBclass
        {
            get
            {
                if ((this._resourceBclass == null))
                {
                    // Created lazily. FilterResourceBclass resolves the parent by matching
                    // BclassID.
                    this._resourceBclass = new EntityRef<ResourceBclass>(this, "ResourceBclass", this.FilterResourceBclass);
                }
                return this._resourceBclass.Entity;
            }
            set
            {
                // Reading through the getter ensures the EntityRef field exists before it is
                // dereferenced below.
                var previous = this.ResourceBclass;
                // Assigning the current parent again is a no-op: there is no validation, no
                // collection change and no notification.
                if ((previous != value))
                {
                    this.ValidateProperty("ResourceBclass", value);
                    if ((previous != null))
                    {
                        // The reference is cleared before the old parent's ResourceSclasses
                        // collection removes this entity.
                        this._resourceBclass.Entity = null;
                        previous.ResourceSclasses.Remove(this);
                    }
                    if ((value != null))
                    {
                        // The foreign key follows the new parent so that the filter matches it. A
                        // parent with BclassID 2 leaves 2 here, and null leaves 0.
                        this.BclassID = value.BclassID;
                    }
                    else
                    {
                        this.BclassID = default(int);
                    }
                    this._resourceBclass.Entity = value;
                    if ((value != null))
                    {
                        // Adding to the new parent's ResourceSclasses collection completes the
                        // two-way link.
                        value.ResourceSclasses.Add(this);
                    }
                    this.RaisePropertyChanged("ResourceBclass");
                }
            }
        }

        [Association("ResourceSclass_ResourceData", "SclassID", "SclassID")]
        [XmlIgnore()]
        public EntityCollection<ResourceData> ResourceDatas
        {
            get
            {
                if ((this._resourceDatas == null))
                {
                    // The members are the ResourceData entities whose SclassID equals this key.
                    // Add and Remove run the callbacks below.
                    this._resourceDatas = new EntityCollection<ResourceData>(this, "ResourceDatas", this.FilterResourceDatas, this.AttachResourceDatas, this.DetachResourceDatas);
                }
                return this._resourceDatas;
            }
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        public int SclassID
        {
            get
            {
                return this._sclassID;
            }
            set
            {
                if ((this._sclassID != value))
                {
                    // Key changes raise PropertyChanged only. Validation applies the Editable
                    // rule, which allows only an initial value.
                    this.ValidateProperty("SclassID", value);
                    this._sclassID = value;
                    this.RaisePropertyChanged("SclassID");
                }
            }
        }

        [DataMember()]
        [Required()]
        [StringLength(30)]
        public string SclassName
        {
            get
            {
                return this._sclassName;
            }
            set
            {
                if ((this._sclassName != value))
                {
                    this.RaiseDataMemberChanging("SclassName");
                    // Validation enforces Required and the 30-character StringLength before the
                    // field is assigned.
                    this.ValidateProperty("SclassName", value);
                    this._sclassName = value;
                    this.RaiseDataMemberChanged("SclassName");
                }
            }
        }

        private bool FilterResourceBclass(ResourceBclass entity)
        {
            return (entity.BclassID == this.BclassID);
        }

        private void AttachResourceDatas(ResourceData entity)
        {
            // Assigning the back reference links the ResourceData to this entity.
            entity.ResourceSclass = this;
        }

        private void DetachResourceDatas(ResourceData entity)
        {
            entity.ResourceSclass = null;
        }

        private bool FilterResourceDatas(ResourceData entity)
        {
            return (entity.SclassID == this.SclassID);
        }
        public override object GetIdentity()
        {
            return _sclassID;
        }
    }
}
