/*
 * Groups a measurement's descriptive data into one ComplexValue: three nested metadata values
 * (Laboratory, Context, Execution) plus a Comment string, a UserID and a DateTime. Every value
 * sits behind a lazily created IValueProperty, built on first access through base._CreateProperty
 * with the matching static field GUID and then cached. CopyFrom(Measurement) takes the comment and
 * user from a measurement, stamps the current time, and hands the same measurement to each nested
 * value's own CopyFrom. CopyFrom(MeasurementMetadata) copies all six fields from another instance
 * the same way, but keeps that instance's stored time.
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
    public class MeasurementMetadata : ComplexValue
    {
        /// <summary>
        /// Same text as _ClassID below; keep the two identical.
        /// </summary>
        public const string _ClassIDString = "dbcef26b-df4b-4365-ba92-debf62d614db";
        public static new readonly ObjectID _ClassID = new ObjectID("dbcef26b-df4b-4365-ba92-debf62d614db");
        /// <summary>
        /// Keys for base._CreateProperty; the first three address the nested metadata values, the
        /// rest the scalar fields.
        /// </summary>
        public static readonly Guid _fieldID_Laboratory = new Guid("c8b87dba-5d76-4545-aede-6ae2cae16f1b");
        public static readonly Guid _fieldID_Context = new Guid("d0ac5c77-9c60-4eb0-8660-502669f9b87c");
        public static readonly Guid _fieldID_Execution = new Guid("087f1397-15c7-4320-9a49-c2c08a065866");
        public static readonly Guid _fieldID_Comment = new Guid("df0959ec-a2c5-4ca9-a755-9d2d4d15fd8d");
        public static readonly Guid _fieldID_UserID = new Guid("5a605c2b-c2c8-45c1-a8ef-fcbd40b21d6d");
        public static readonly Guid _fieldID_DateTime = new Guid("85aeab1c-bf93-4874-a744-84ebfdcda71b");
        // IMPLEMENTATION

        #region Field _prop_Laboratory

        private IValueProperty<MeasurementLaboratoryMetadata> _m_prop_Laboratory = null;
        /// <summary>
        /// Holds a MeasurementLaboratoryMetadata, which both copy methods fill in place through its
        /// CopyFrom rather than replacing.
        /// </summary>
        public virtual IValueProperty<MeasurementLaboratoryMetadata> _prop_Laboratory
        {
            get
            {
                // First access creates and caches the property object; the same pattern repeats
                // for every field below.
                if (_m_prop_Laboratory == null)
                {
                    base._CreateProperty(_fieldID_Laboratory, ref _m_prop_Laboratory);
                }

                return _m_prop_Laboratory;
            }
            set
            {
                // Swapping the property object changes what Laboratory and both CopyFrom methods
                // read and write from then on.
                _m_prop_Laboratory = value;
            }
        }
        public MeasurementLaboratoryMetadata Laboratory
        {
            get
            {
                return _prop_Laboratory.Value;
            }
            set
            {
                _prop_Laboratory.Value = value;
            }
        }

        #endregion

        #region Field _prop_Context

        private IValueProperty<MeasurementContextMetadata> _m_prop_Context = null;
        public virtual IValueProperty<MeasurementContextMetadata> _prop_Context
        {
            get
            {
                if (_m_prop_Context == null)
                {
                    base._CreateProperty(_fieldID_Context, ref _m_prop_Context);
                }

                return _m_prop_Context;
            }
            set
            {
                _m_prop_Context = value;
            }
        }
        /// <summary>
        /// Context and Execution are used here only through CopyFrom, which their types accept both
        /// with a Measurement and with another instance of their own type.
        /// </summary>
        public MeasurementContextMetadata Context
        {
            get
            {
                return _prop_Context.Value;
            }
            set
            {
                _prop_Context.Value = value;
            }
        }

        #endregion

        #region Field _prop_Execution

        private IValueProperty<MeasurementExecutionMetadata> _m_prop_Execution = null;
        public virtual IValueProperty<MeasurementExecutionMetadata> _prop_Execution
        {
            get
            {
                if (_m_prop_Execution == null)
                {
                    base._CreateProperty(_fieldID_Execution, ref _m_prop_Execution);
                }

                return _m_prop_Execution;
            }
            set
            {
                _m_prop_Execution = value;
            }
        }
        public MeasurementExecutionMetadata Execution
        {
            get
            {
                return _prop_Execution.Value;
            }
            set
            {
                _prop_Execution.Value = value;
            }
        }

        #endregion

        #region Field _prop_Comment

        private IValueProperty<string> _m_prop_Comment = null;
        public virtual IValueProperty<string> _prop_Comment
        {
            get
            {
                if (_m_prop_Comment == null)
                {
                    base._CreateProperty(_fieldID_Comment, ref _m_prop_Comment);
                }

                return _m_prop_Comment;
            }
            set
            {
                _m_prop_Comment = value;
            }
        }
        public string Comment
        {
            get
            {
                return _prop_Comment.Value;
            }
            set
            {
                _prop_Comment.Value = value;
            }
        }

        #endregion

        #region Field _prop_UserID

        private IValueProperty<ObjectID> _m_prop_UserID = null;
        public virtual IValueProperty<ObjectID> _prop_UserID
        {
            get
            {
                if (_m_prop_UserID == null)
                {
                    base._CreateProperty(_fieldID_UserID, ref _m_prop_UserID);
                }

                return _m_prop_UserID;
            }
            set
            {
                _m_prop_UserID = value;
            }
        }
        public ObjectID UserID
        {
            get
            {
                return _prop_UserID.Value;
            }
            set
            {
                _prop_UserID.Value = value;
            }
        }

        #endregion

        #region Field _prop_DateTime

        private IValueProperty<DateTime> _m_prop_DateTime = null;
        public virtual IValueProperty<DateTime> _prop_DateTime
        {
            get
            {
                if (_m_prop_DateTime == null)
                {
                    base._CreateProperty(_fieldID_DateTime, ref _m_prop_DateTime);
                }

                return _m_prop_DateTime;
            }
            set
            {
                _m_prop_DateTime = value;
            }
        }
        /// <summary>
        /// Shares its name with System.DateTime; the qualified System.DateTime.Now in CopyFrom
        /// refers to the system clock, not to this property.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                return _prop_DateTime.Value;
            }
            set
            {
                _prop_DateTime.Value = value;
            }
        }

        #endregion

        // CONSTRUCTION
        public MeasurementMetadata(IComplexProperty parent) : base(parent)
        {
        }
        #region Copy-Functions
        /// <summary> Fill this instance from another instance. </summary>
        public void CopyFrom(Measurement measurement)
        {
            // Order: scalars first, then the time stamp, then the nested values. DateTime gets the
            // local clock time of this call, not a time taken from the measurement, so two copies
            // of one measurement made a second apart differ in DateTime.
            Comment = measurement.Comment;
            UserID = measurement.UserID;
            DateTime = System.DateTime.Now;
            // Each nested value reads its own fields from the same measurement; these calls
            // dereference whatever Laboratory, Context and Execution return, so those must hold
            // instances when CopyFrom runs.
            Laboratory.CopyFrom(measurement);
            Context.CopyFrom(measurement);
            Execution.CopyFrom(measurement);
        }

        /// <summary> Fill this instance from another instance. </summary>
        public void CopyFrom(MeasurementMetadata metadata)
        {
            // Unlike the Measurement overload, DateTime comes from the source, so a copy keeps the
            // original time stamp.
            Comment = metadata.Comment;
            UserID = metadata.UserID;
            DateTime = metadata.DateTime;
            // Nested values are filled field by field from the source's nested values, so this
            // instance keeps its own nested objects instead of sharing the source's.
            Laboratory.CopyFrom(metadata.Laboratory);
            Context.CopyFrom(metadata.Context);
            Execution.CopyFrom(metadata.Execution);
        }
        #endregion
    }
}
