/*
 * Holds four string values (Country, Location, Machine, GonioVersion) and one ObjectID (LaborID)
 * as fields of a ComplexValue. Each value lives in an IValueProperty that its accessor creates on
 * first read through base._CreateProperty, keyed by one of the static field GUIDs, and then caches
 * in a private backing field. The plain properties such as Country read and write the Value of
 * that property object, so touching one creates it if needed. The two CopyFrom overloads fill all
 * five values, from a Measurement or from another instance, by going through those plain setters.
 */
using Tools.Math;
using System;
using System.Linq;
using VELNENEX.Core;
using Tools.General;
using Tools.Lighting;
using VELNENEX.Forms;
using System.Windows.Forms;
using VELNENEX.IO;
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.Datatypes
{
    public class MeasurementLaboratoryMetadata : ComplexValue
    {
        /// <summary>
        /// Holds the same text as _ClassID below; the two must be changed together.
        /// </summary>
        public const string _ClassIDString = "dc8aba56-e0b9-47d2-b245-4d27f82845c9";
        /// <summary>
        /// Declared new so that code naming this type gets this ID instead of an inherited
        /// _ClassID.
        /// </summary>
        public static new readonly ObjectID _ClassID = new ObjectID("dc8aba56-e0b9-47d2-b245-4d27f82845c9");
        /// <summary>
        /// Each of these GUIDs is the key handed to base._CreateProperty for one value; every
        /// accessor below uses its matching entry.
        /// </summary>
        public static readonly Guid _fieldID_Country = new Guid("ae33ff1c-8ec6-4b0b-ae8e-e8d010c4960f");
        public static readonly Guid _fieldID_Location = new Guid("0f75772e-d4eb-4507-875c-d467ee38a235");
        public static readonly Guid _fieldID_Machine = new Guid("191070a2-2661-4331-9eac-43d4a28049a6");
        public static readonly Guid _fieldID_GonioVersion = new Guid("220a28b1-d5ac-4b3a-9020-7425def8557e");
        public static readonly Guid _fieldID_LaborID = new Guid("edecdf3f-81c2-47d7-90a7-4ec367259998");
        // IMPLEMENTATION

        #region Field _prop_Country

        private IValueProperty<string> _m_prop_Country = null;
        /// <summary>
        /// Virtual, so a derived type can supply the property object differently; Country and both
        /// CopyFrom methods go through this accessor and pick up any override.
        /// </summary>
        public virtual IValueProperty<string> _prop_Country
        {
            get
            {
                // Lazy creation: the first read calls base._CreateProperty with the backing field
                // passed by ref so it is filled in place, and later reads return the cached object
                // without calling the base again.
                if (_m_prop_Country == null)
                {
                    base._CreateProperty(_fieldID_Country, ref _m_prop_Country);
                }

                return _m_prop_Country;
            }
            set
            {
                // Replacing the property object redirects Country to the new one; assigning null
                // makes the next read create a fresh one through _CreateProperty.
                _m_prop_Country = value;
            }
        }
        /// <summary>
        /// Reads and writes go through _prop_Country, so even a first read of Country creates the
        /// property object.
        /// </summary>
        public string Country
        {
            get
            {
                return _prop_Country.Value;
            }
            set
            {
                _prop_Country.Value = value;
            }
        }

        #endregion

        #region Field _prop_Location

        private IValueProperty<string> _m_prop_Location = null;
        /// <summary>
        /// Same lazy pattern as _prop_Country, keyed by _fieldID_Location; Machine and GonioVersion
        /// below follow it too.
        /// </summary>
        public virtual IValueProperty<string> _prop_Location
        {
            get
            {
                if (_m_prop_Location == null)
                {
                    base._CreateProperty(_fieldID_Location, ref _m_prop_Location);
                }

                return _m_prop_Location;
            }
            set
            {
                _m_prop_Location = value;
            }
        }
        public string Location
        {
            get
            {
                return _prop_Location.Value;
            }
            set
            {
                _prop_Location.Value = value;
            }
        }

        #endregion

        #region Field _prop_Machine

        private IValueProperty<string> _m_prop_Machine = null;
        public virtual IValueProperty<string> _prop_Machine
        {
            get
            {
                if (_m_prop_Machine == null)
                {
                    base._CreateProperty(_fieldID_Machine, ref _m_prop_Machine);
                }

                return _m_prop_Machine;
            }
            set
            {
                _m_prop_Machine = value;
            }
        }
        public string Machine
        {
            get
            {
                return _prop_Machine.Value;
            }
            set
            {
                _prop_Machine.Value = value;
            }
        }

        #endregion

        #region Field _prop_GonioVersion

        private IValueProperty<string> _m_prop_GonioVersion = null;
        public virtual IValueProperty<string> _prop_GonioVersion
        {
            get
            {
                if (_m_prop_GonioVersion == null)
                {
                    base._CreateProperty(_fieldID_GonioVersion, ref _m_prop_GonioVersion);
                }

                return _m_prop_GonioVersion;
            }
            set
            {
                _m_prop_GonioVersion = value;
            }
        }
        public string GonioVersion
        {
            get
            {
                return _prop_GonioVersion.Value;
            }
            set
            {
                _prop_GonioVersion.Value = value;
            }
        }

        #endregion

        #region Field _prop_LaborID

        /// <summary>
        /// Same lazy pattern, but typed ObjectID rather than string, so LaborID holds an identifier
        /// value instead of text.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_LaborID = null;
        public virtual IValueProperty<ObjectID> _prop_LaborID
        {
            get
            {
                if (_m_prop_LaborID == null)
                {
                    base._CreateProperty(_fieldID_LaborID, ref _m_prop_LaborID);
                }

                return _m_prop_LaborID;
            }
            set
            {
                _m_prop_LaborID = value;
            }
        }
        public ObjectID LaborID
        {
            get
            {
                return _prop_LaborID.Value;
            }
            set
            {
                _prop_LaborID.Value = value;
            }
        }

        #endregion

        // CONSTRUCTION
        public MeasurementLaboratoryMetadata(IComplexProperty parent) : base(parent)
        {
        }
        #region Copy-Functions
        /// <summary> Fill this instance from another instance. </summary>
        public void CopyFrom(Measurement measurement)
        {
            // Copies field by field through the public setters, so each value is written through
            // this instance's own IValueProperty rather than by taking over the source's property
            // objects.
            Country = measurement.Country;
            Location = measurement.Location;
            Machine = measurement.Machine;
            GonioVersion = measurement.GonioVersion;
            LaborID = measurement.LaborID;
        }

        /// <summary> Fill this instance from another instance. </summary>
        public void CopyFrom(MeasurementLaboratoryMetadata metadata)
        {
            // Same five assignments as the Measurement overload; this instance keeps its own
            // property objects and only their values change.
            Country = metadata.Country;
            Location = metadata.Location;
            Machine = metadata.Machine;
            GonioVersion = metadata.GonioVersion;
            LaborID = metadata.LaborID;
        }
        #endregion
    }
}
