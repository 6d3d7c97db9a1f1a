/*
 * Holds fifteen descriptive values of a measurement as named sub-properties of a ComplexValue
 * whose parent is passed in at construction: ten ObjectID references and five strings. Each value
 * has a fixed Guid field ID, a private backing IValueProperty that starts null, and an overridable
 * _prop_ accessor. That accessor creates the backing on first use through the base class's
 * _CreateProperty. A plain typed property reads or writes the backing's Value through the
 * accessor, so the first read or write of any value creates its sub-property, and values that are
 * never touched keep a null backing. The two CopyFrom overloads fill all fifteen values at once,
 * either from a Measurement or from another instance of this class.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// The Guid field IDs below are static, so all instances look up a given value under the same
    /// ID. Only the private backing fields belong to each instance.
    /// </summary>
    public class MeasurementContextMetadata : ComplexValue
    {
        /// General Complex Property ID
        public const string _ClassIDString = "b36c5b3f-b746-4d05-afb0-839828f31dd2";

        /// Customer ObjectID
        public static readonly Guid _fieldID_Customer = new Guid("5a8647d4-94b6-4ddf-aa6a-620489348ef0");

        /// <summary>
        /// Backing for the Customer sub-property, null until _prop_Customer is first read. The same
        /// pattern of a static Guid followed by a null backing field repeats for the fourteen other
        /// values below.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_Customer = null;

        /// Product Type ObjectID
        public static readonly Guid _fieldID_ProductType = new Guid("e1a69f8f-9792-4196-8136-e2a1c7cfea1a");

        private IValueProperty<ObjectID> _m_prop_ProductType = null;

        /// Project ObjectID
        public static readonly Guid _fieldID_Project = new Guid("0b6d8551-f7ad-466e-ba27-ce7eb084be1b");

        private IValueProperty<ObjectID> _m_prop_Project = null;

        /// Subproject ObjectID
        public static readonly Guid _fieldID_SubProject = new Guid("0a96edb7-8b8e-428e-b9a2-fbd5dbc0dc89");

        private IValueProperty<ObjectID> _m_prop_SubProject = null;

        /// Version ObjectID
        public static readonly Guid _fieldID_Version = new Guid("437fdf05-4554-4735-9cd4-4997e6fba47f");

        private IValueProperty<ObjectID> _m_prop_Version = null;

        /// Ambit ObjectID
        public static readonly Guid _fieldID_Ambit = new Guid("fa718fb8-1e4a-4152-a9b5-ef040691542c");

        private IValueProperty<ObjectID> _m_prop_Ambit = null;

        /// Part number
        public static readonly Guid _fieldID_PartNr = new Guid("1d768bce-2d34-4460-a668-2c76652460cd");

        /// <summary>
        /// First of the five string-typed values: PartNr, Lens, ApprovalMark, Aperture and
        /// SampleIdent. The other ten values are held as ObjectID.
        /// </summary>
        private IValueProperty<string> _m_prop_PartNr = null;

        /// Lens
        public static readonly Guid _fieldID_Lens = new Guid("ef829068-e334-43c2-8f8b-69d059785c7e");

        private IValueProperty<string> _m_prop_Lens = null;

        /// Approval Mark
        public static readonly Guid _fieldID_ApprovalMark = new Guid("18cd83b6-eada-4bf8-875d-f817542846fb");

        private IValueProperty<string> _m_prop_ApprovalMark = null;

        /// Aperture
        public static readonly Guid _fieldID_Aperture = new Guid("f0b8165f-f65d-456f-a35f-265e19292e79");

        private IValueProperty<string> _m_prop_Aperture = null;

        /// Traffic ObjectID
        public static readonly Guid _fieldID_Traffic = new Guid("874aed12-c917-44a3-aff0-b5adf535031a");

        private IValueProperty<ObjectID> _m_prop_Traffic = null;

        /// Mounting ObjectID
        public static readonly Guid _fieldID_Mounting = new Guid("c6962e15-4774-4650-929a-f86c1c0c1e46");

        private IValueProperty<ObjectID> _m_prop_Mounting = null;

        /// Sample Type ObjectID
        public static readonly Guid _fieldID_SampleType = new Guid("969ee953-1fce-4176-b6b8-55c07433fb42");

        private IValueProperty<ObjectID> _m_prop_SampleType = null;

        /// Sample Identification
        public static readonly Guid _fieldID_SampleIdent = new Guid("bf847705-3241-490c-b6d5-e233b7186d0a");

        private IValueProperty<string> _m_prop_SampleIdent = null;

        /// Light Function ObjectID
        public static readonly Guid _fieldID_LightFunction = new Guid("f85578f1-0e7c-483c-ae5b-5a084bb52a59");

        /// <summary>
        /// Last of the fifteen values. Adding a value needs its own Guid here, a backing field,
        /// both accessors and one line in each CopyFrom overload; without those lines the copies
        /// leave the new value unchanged.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_LightFunction = null;

        /// Special ObjectID for this complex property class
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Only hands the parent to ComplexValue and creates no sub-property, so a new instance
        /// starts with fifteen null backing fields until its values are accessed.
        /// </summary>
        public MeasurementContextMetadata(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Copies the fifteen context values from a measurement by reading each same-named member
        /// and assigning it through this class's public setter. Each assignment goes through a
        /// _prop_ accessor, so all fifteen sub-properties exist after the call. A null measurement
        /// throws at the first read, before anything is written. An exception from a later setter
        /// leaves the earlier values already overwritten.
        /// </summary>
        public void CopyFrom(Measurement measurement)
        {
            this.Customer = measurement.Customer;
            this.ProductType = measurement.ProductType;
            this.Project = measurement.Project;
            this.SubProject = measurement.SubProject;
            this.Version = measurement.Version;
            this.Ambit = measurement.Ambit;
            // Assigning a string copies only the reference, and strings are immutable, so the
            // source and this instance share no changeable state through these five values.
            this.PartNr = measurement.PartNr;
            this.Lens = measurement.Lens;
            this.ApprovalMark = measurement.ApprovalMark;
            this.Aperture = measurement.Aperture;
            this.Traffic = measurement.Traffic;
            this.Mounting = measurement.Mounting;
            this.SampleType = measurement.SampleType;
            this.SampleIdent = measurement.SampleIdent;
            this.LightFunction = measurement.LightFunction;
        }

        /// <summary>
        /// Performs the same field-by-field copy from another instance, reading through that
        /// instance's accessors. With the accessors shown here, any sub-property the source has not
        /// yet created is created on the source as well as on this instance. Passing this instance
        /// to itself reassigns each value with its own current value. A null argument throws on the
        /// first read.
        /// </summary>
        public void CopyFrom(MeasurementContextMetadata metadata)
        {
            this.Customer = metadata.Customer;
            this.ProductType = metadata.ProductType;
            this.Project = metadata.Project;
            this.SubProject = metadata.SubProject;
            this.Version = metadata.Version;
            this.Ambit = metadata.Ambit;
            this.PartNr = metadata.PartNr;
            this.Lens = metadata.Lens;
            this.ApprovalMark = metadata.ApprovalMark;
            this.Aperture = metadata.Aperture;
            this.Traffic = metadata.Traffic;
            this.Mounting = metadata.Mounting;
            this.SampleType = metadata.SampleType;
            this.SampleIdent = metadata.SampleIdent;
            this.LightFunction = metadata.LightFunction;
        }


        /// Customer property internal use
        public virtual IValueProperty<ObjectID> _prop_Customer
        {
            // Lazy creation happens here. On the first get the field is null, so _CreateProperty
            // is called with the Customer Guid and the field by ref. The getter then returns
            // whatever the field holds. Later gets skip the call and return the same object.
            get
            {
                if (this._m_prop_Customer == null)
                {
                    // Passing the field by ref lets _CreateProperty assign the private field
                    // directly, so the null check above sees the result on each later access.
                    _CreateProperty(_fieldID_Customer, ref this._m_prop_Customer);
                }
                return this._m_prop_Customer;
            }
            // Replaces the backing sub-property outright without calling _CreateProperty.
            // Assigning null makes the next get create a new one under _fieldID_Customer.
            set
            {
                this._m_prop_Customer = value;
            }
        }

        /// Customer public access for reading property value
        public ObjectID Customer
        {
            // Reading alone is enough to create the sub-property. For example, on a new instance
            // the first read of Customer calls _CreateProperty once and returns that object's
            // Value. A second read finds the field set and returns Value directly.
            get
            {
                return _prop_Customer.Value;
            }
            set
            {
                // Writes into the Value of the existing or newly created sub-property. Unlike the
                // _prop_Customer setter, it never swaps the sub-property object itself.
                _prop_Customer.Value = value;
            }
        }

        /// Product Type property internal use
        public virtual IValueProperty<ObjectID> _prop_ProductType
        {
            // Follows the same lazy pattern as _prop_Customer, keyed by _fieldID_ProductType.
            // Because the accessor is virtual, an override replaces both the lazy creation and the
            // object that ProductType reads from and writes to.
            get
            {
                if (this._m_prop_ProductType == null)
                {
                    _CreateProperty(_fieldID_ProductType, ref this._m_prop_ProductType);
                }
                return this._m_prop_ProductType;
            }
            set
            {
                this._m_prop_ProductType = value;
            }
        }

        /// Product Type public access for reading property value
        public ObjectID ProductType
        {
            get
            {
                return _prop_ProductType.Value;
            }
            set
            {
                _prop_ProductType.Value = value;
            }
        }

        /// Project property internal use
        public virtual IValueProperty<ObjectID> _prop_Project
        {
            get
            {
                if (this._m_prop_Project == null)
                {
                    _CreateProperty(_fieldID_Project, ref this._m_prop_Project);
                }
                return this._m_prop_Project;
            }
            set
            {
                this._m_prop_Project = value;
            }
        }

        /// Project public access for reading property value
        public ObjectID Project
        {
            get
            {
                return _prop_Project.Value;
            }
            set
            {
                _prop_Project.Value = value;
            }
        }

        /// Subproject property internal use
        public virtual IValueProperty<ObjectID> _prop_SubProject
        {
            get
            {
                // The null check is per field, so creating the SubProject sub-property leaves the
                // other backing fields as they were.
                if (this._m_prop_SubProject == null)
                {
                    _CreateProperty(_fieldID_SubProject, ref this._m_prop_SubProject);
                }
                return this._m_prop_SubProject;
            }
            set
            {
                this._m_prop_SubProject = value;
            }
        }

        /// Subproject public access for reading property value
        public ObjectID SubProject
        {
            get
            {
                return _prop_SubProject.Value;
            }
            set
            {
                _prop_SubProject.Value = value;
            }
        }

        /// Version property internal use
        public virtual IValueProperty<ObjectID> _prop_Version
        {
            get
            {
                if (this._m_prop_Version == null)
                {
                    _CreateProperty(_fieldID_Version, ref this._m_prop_Version);
                }
                return this._m_prop_Version;
            }
            set
            {
                this._m_prop_Version = value;
            }
        }

        /// Version public access for reading property value
        public ObjectID Version
        {
            get
            {
                return _prop_Version.Value;
            }
            set
            {
                _prop_Version.Value = value;
            }
        }

        /// Ambit property internal use
        public virtual IValueProperty<ObjectID> _prop_Ambit
        {
            get
            {
                if (this._m_prop_Ambit == null)
                {
                    // Keyed by _fieldID_Ambit. Passing a different Guid here would store Ambit
                    // under another field's ID.
                    _CreateProperty(_fieldID_Ambit, ref this._m_prop_Ambit);
                }
                return this._m_prop_Ambit;
            }
            set
            {
                this._m_prop_Ambit = value;
            }
        }

        /// Ambit public access for reading property value
        public ObjectID Ambit
        {
            get
            {
                return _prop_Ambit.Value;
            }
            set
            {
                _prop_Ambit.Value = value;
            }
        }

        /// Part number property internal use
        public virtual IValueProperty<string> _prop_PartNr
        {
            get
            {
                if (this._m_prop_PartNr == null)
                {
                    _CreateProperty(_fieldID_PartNr, ref this._m_prop_PartNr);
                }
                return this._m_prop_PartNr;
            }
            set
            {
                this._m_prop_PartNr = value;
            }
        }

        /// Part number public access for reading property value
        public string PartNr
        {
            get
            {
                // Returns the string held by the sub-property exactly as stored. The getter adds
                // no default value or trimming of its own.
                return _prop_PartNr.Value;
            }
            set
            {
                _prop_PartNr.Value = value;
            }
        }

        /// Lens property internal use
        public virtual IValueProperty<string> _prop_Lens
        {
            get
            {
                if (this._m_prop_Lens == null)
                {
                    _CreateProperty(_fieldID_Lens, ref this._m_prop_Lens);
                }
                return this._m_prop_Lens;
            }
            set
            {
                this._m_prop_Lens = value;
            }
        }

        /// Lens public access for reading property value
        public string Lens
        {
            get
            {
                return _prop_Lens.Value;
            }
            set
            {
                _prop_Lens.Value = value;
            }
        }

        /// Approval Mark property internal use
        public virtual IValueProperty<string> _prop_ApprovalMark
        {
            get
            {
                if (this._m_prop_ApprovalMark == null)
                {
                    _CreateProperty(_fieldID_ApprovalMark, ref this._m_prop_ApprovalMark);
                }
                return this._m_prop_ApprovalMark;
            }
            set
            {
                this._m_prop_ApprovalMark = value;
            }
        }

        /// Approval Mark public access for reading property value
        public string ApprovalMark
        {
            get
            {
                return _prop_ApprovalMark.Value;
            }
            set
            {
                _prop_ApprovalMark.Value = value;
            }
        }

        /// Aperture property internal use
        public virtual IValueProperty<string> _prop_Aperture
        {
            get
            {
                if (this._m_prop_Aperture == null)
                {
                    _CreateProperty(_fieldID_Aperture, ref this._m_prop_Aperture);
                }
                return this._m_prop_Aperture;
            }
            set
            {
                this._m_prop_Aperture = value;
            }
        }

        /// Aperture public access for reading property value
        public string Aperture
        {
            get
            {
                return _prop_Aperture.Value;
            }
            set
            {
                _prop_Aperture.Value = value;
            }
        }

        /// Traffic property internal use
        public virtual IValueProperty<ObjectID> _prop_Traffic
        {
            get
            {
                if (this._m_prop_Traffic == null)
                {
                    _CreateProperty(_fieldID_Traffic, ref this._m_prop_Traffic);
                }
                return this._m_prop_Traffic;
            }
            set
            {
                // Swapping the backing for another IValueProperty<ObjectID> makes Traffic read
                // from and write to that object from then on.
                this._m_prop_Traffic = value;
            }
        }

        /// Traffic public access for reading property value
        public ObjectID Traffic
        {
            get
            {
                return _prop_Traffic.Value;
            }
            set
            {
                _prop_Traffic.Value = value;
            }
        }

        /// Mounting property internal use
        public virtual IValueProperty<ObjectID> _prop_Mounting
        {
            get
            {
                if (this._m_prop_Mounting == null)
                {
                    _CreateProperty(_fieldID_Mounting, ref this._m_prop_Mounting);
                }
                return this._m_prop_Mounting;
            }
            set
            {
                this._m_prop_Mounting = value;
            }
        }

        /// Mounting public access for reading property value
        public ObjectID Mounting
        {
            get
            {
                return _prop_Mounting.Value;
            }
            set
            {
                _prop_Mounting.Value = value;
            }
        }

        /// Sample Type property internal use
        public virtual IValueProperty<ObjectID> _prop_SampleType
        {
            get
            {
                if (this._m_prop_SampleType == null)
                {
                    _CreateProperty(_fieldID_SampleType, ref this._m_prop_SampleType);
                }
                return this._m_prop_SampleType;
            }
            set
            {
                this._m_prop_SampleType = value;
            }
        }

        /// Sample Type public access for reading property value
        public ObjectID SampleType
        {
            get
            {
                // Reads through _prop_SampleType, so a read on an untouched instance creates the
                // sub-property before returning its Value.
                return _prop_SampleType.Value;
            }
            set
            {
                _prop_SampleType.Value = value;
            }
        }

        /// Sample Identification property internal use
        public virtual IValueProperty<string> _prop_SampleIdent
        {
            get
            {
                if (this._m_prop_SampleIdent == null)
                {
                    _CreateProperty(_fieldID_SampleIdent, ref this._m_prop_SampleIdent);
                }
                return this._m_prop_SampleIdent;
            }
            set
            {
                this._m_prop_SampleIdent = value;
            }
        }

        /// Sample Identification public access for reading property value
        public string SampleIdent
        {
            get
            {
                return _prop_SampleIdent.Value;
            }
            set
            {
                _prop_SampleIdent.Value = value;
            }
        }

        /// Light Function property internal use
        public virtual IValueProperty<ObjectID> _prop_LightFunction
        {
            get
            {
                if (this._m_prop_LightFunction == null)
                {
                    // This is the last lazily created field. A value added below must follow the
                    // same check, create and return sequence, because its plain property
                    // dereferences the backing without a null check.
                    _CreateProperty(_fieldID_LightFunction, ref this._m_prop_LightFunction);
                }
                return this._m_prop_LightFunction;
            }
            set
            {
                this._m_prop_LightFunction = value;
            }
        }

        /// Light Function public access for reading property value
        public ObjectID LightFunction
        {
            get
            {
                return _prop_LightFunction.Value;
            }
            set
            {
                // Like the other setters, this writes only LightFunction and leaves the other
                // fourteen values untouched.
                _prop_LightFunction.Value = value;
            }
        }
    }
}
