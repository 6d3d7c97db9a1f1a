/*
 * Stores scan shift values per speed as a repository-backed complex value: each entry links a
 * speed object ID to four float shifts, horizontal and vertical, for a low and a high range. Every
 * field is reached through an IValueProperty created on first access from the field's own Guid,
 * and the plain properties read and write that property's Value. The static _SaveScanShiftData
 * finds or appends the entry for one speed inside a container property. It then writes one of the
 * four shifts, synchronizes the repository and logs the change.
 */
using System;
using VELNENEX.Core;
using VELNENEX.Core.UsageHints;

namespace TORDAVAN.UserClient.Data
{
    [SealedType(null)]
    public class ScanLRShift
        : ComplexValue
    {
        /// <summary>
        /// The same GUID text is kept as an ObjectID and as a const string, and `new` hides a
        /// same-named base member, so both values must be changed together.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("cf6d6b58-3ca0-4070-a1fd-73e844a6abfe");
        public new const string _ClassIDString = "cf6d6b58-3ca0-4070-a1fd-73e844a6abfe";

        public ScanLRShift(IComplexProperty parent)
            : base(parent)
        {
        }

        #region static methods

        /// <summary>
        /// Returns false when any of repository, parent or propScanShift is null, when the
        /// container's property type is not a Container, or when its component type does not
        /// resolve to a Type; otherwise it writes one shift and returns true. parent is read only
        /// for the null check and the log message.
        /// </summary>
        public static bool _SaveScanShiftData(IRepository repository, VELNENEX.Core.Object parent, IContainerValueProperty<ScanLRShift> propScanShift, ObjectID speedID, float shift, bool vertical, bool lowestRange)
        {
            if ((null == repository) || (null == parent) || (null == propScanShift))
                return false;
            ScanLRShift shiftdata = null;
            // Fallback name, used only in the log line, when the speed ID does not resolve to an
            // object.
            string speedname = "???";
            {
                VELNENEX.Core.Object speedobj = repository.TryGetObject(speedID)?.ObjectValue;
                if (null != speedobj)
                    speedname = speedobj.Name;
            }
            // Linear search for the entry with this speed; the first match wins, so a later
            // duplicate for the same speed is never updated.
            foreach (ScanLRShift x in propScanShift)
                if (x.Speed.Equals(speedID))
                {
                    shiftdata = x;
                    break;
                }
            if (null == shiftdata)
            {
                // Appending needs the container's element type: the Container's ComponentType ID
                // is looked up in the repository to get the Type passed to Extend.
                if (!(propScanShift.PropertyType is VELNENEX.Core.Types.Container cont))
                    return false;
                VELNENEX.Core.Types.Type type = repository.TryGetObject(cont.ComponentType)?.ObjectValue as VELNENEX.Core.Types.Type;
                if (null == type)
                    return false;
                // After synchronizing, the code takes the last element as the new entry and sets
                // its Speed, so the next call for this speed finds it in the search loop.
                propScanShift.Extend(type.ObjectID);
                repository._Synchronize();
                shiftdata = propScanShift[propScanShift.Count - 1];
                shiftdata.Speed = speedID;
            }
            // The two flags pick exactly one field; for example, vertical=true and
            // lowestRange=false writes VerticalHighRange. The other three shifts keep their
            // values, and the last branch is reached only when both flags are false.
            if (lowestRange && vertical)
                shiftdata.VerticalLowRange = shift;
            else if (lowestRange && !vertical)
                shiftdata.HorizontalLowRange = shift;
            else if (!lowestRange && vertical)
                shiftdata.VerticalHighRange = shift;
            else if (!lowestRange && !vertical)
                shiftdata.HorizontalHighRange = shift;
            repository._Synchronize();
            // parent supplies the type name and the dot-separated path; speedname is the resolved
            // object name or the fallback.
            Log.InfoFormat("Saved scanshift {0} to {1}[{2}] speed={3} lowest={4}", shift, parent._ComplexType.Name, parent._FullPath('.'), speedname, lowestRange);
            return true;
        }
        #endregion
        #region publics

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// On the first get, _CreateProperty is called with _fieldID_Speed and m_prop_Speed by
        /// reference, and that field is returned. The setter replaces the property, and assigning
        /// null makes the next get create it again.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Speed
        {
            get
            {
                if (null == m_prop_Speed)
                    _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Speed, ref m_prop_Speed);
                return m_prop_Speed;
            }
            set
            {
                m_prop_Speed = value;
            }
        }
        /// <summary>
        /// Identifies the Speed field when its property is created; each field has its own Guid.
        /// </summary>
        public static readonly System.Guid _fieldID_Speed = new System.Guid("3e216775-87e4-4477-ba89-490ccd831fe4");
        /// <summary>
        /// Holds the ObjectID of a speed object; _SaveScanShiftData matches entries against it with
        /// Equals.
        /// </summary>
        public VELNENEX.Core.ObjectID Speed
        {
            get
            {
                return _prop_Speed.Value;
            }
            set
            {
                _prop_Speed.Value = value;
            }
        }

        /// <summary>
        /// Uses the same lazy creation as _prop_Speed, keyed by _fieldID_HorizontalHighRange.
        /// </summary>
        public virtual IValueProperty<float> _prop_HorizontalHighRange
        {
            get
            {
                if (null == m_prop_HorizontalHighRange)
                    _CreateProperty<IValueProperty<float>>(_fieldID_HorizontalHighRange, ref m_prop_HorizontalHighRange);
                return m_prop_HorizontalHighRange;
            }
            set
            {
                m_prop_HorizontalHighRange = value;
            }
        }
        public static readonly System.Guid _fieldID_HorizontalHighRange = new System.Guid("e06aa765-838b-4eca-b6c2-2daf56f677f4");
        /// <summary>
        /// _SaveScanShiftData writes this when both vertical and lowestRange are false.
        /// </summary>
        [NumericPrecision(0.01f, "F3")]
        public float HorizontalHighRange
        {
            get
            {
                return _prop_HorizontalHighRange.Value;
            }
            set
            {
                _prop_HorizontalHighRange.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_HorizontalLowRange
        {
            get
            {
                if (null == m_prop_HorizontalLowRange)
                    _CreateProperty<IValueProperty<float>>(_fieldID_HorizontalLowRange, ref m_prop_HorizontalLowRange);
                return m_prop_HorizontalLowRange;
            }
            set
            {
                m_prop_HorizontalLowRange = value;
            }
        }
        public static readonly System.Guid _fieldID_HorizontalLowRange = new System.Guid("0d667ffd-ff34-4a23-aa08-17f92fac1672");
        /// <summary>
        /// _SaveScanShiftData writes this when vertical is false and lowestRange is true.
        /// </summary>
        [NumericPrecision(0.01f, "F3")]
        public float HorizontalLowRange
        {
            get
            {
                return _prop_HorizontalLowRange.Value;
            }
            set
            {
                _prop_HorizontalLowRange.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_VerticalHighRange
        {
            get
            {
                if (null == m_prop_VerticalHighRange)
                    _CreateProperty<IValueProperty<float>>(_fieldID_VerticalHighRange, ref m_prop_VerticalHighRange);
                return m_prop_VerticalHighRange;
            }
            set
            {
                m_prop_VerticalHighRange = value;
            }
        }
        public static readonly System.Guid _fieldID_VerticalHighRange = new System.Guid("98ceff30-6029-44ee-955d-9faa231bd9ad");
        /// <summary>
        /// _SaveScanShiftData writes this when vertical is true and lowestRange is false.
        /// </summary>
        [NumericPrecision(0.01f, "F3")]
        public float VerticalHighRange
        {
            get
            {
                return _prop_VerticalHighRange.Value;
            }
            set
            {
                _prop_VerticalHighRange.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_VerticalLowRange
        {
            get
            {
                if (null == m_prop_VerticalLowRange)
                    _CreateProperty<IValueProperty<float>>(_fieldID_VerticalLowRange, ref m_prop_VerticalLowRange);
                return m_prop_VerticalLowRange;
            }
            set
            {
                m_prop_VerticalLowRange = value;
            }
        }
        public static readonly System.Guid _fieldID_VerticalLowRange = new System.Guid("6e110c2f-c32a-4e10-9134-177be0a08ee6");
        /// <summary>
        /// _SaveScanShiftData writes this when both vertical and lowestRange are true.
        /// </summary>
        [NumericPrecision(0.01f, "F3")]
        public float VerticalLowRange
        {
            get
            {
                return _prop_VerticalLowRange.Value;
            }
            set
            {
                _prop_VerticalLowRange.Value = value;
            }
        }
        #endregion
        #region privates
        /// <summary>
        /// Each backing field stays null until its matching _prop_ getter first runs.
        /// </summary>
        private IValueProperty<ObjectID> m_prop_Speed;
        private IValueProperty<float> m_prop_HorizontalHighRange;
        private IValueProperty<float> m_prop_HorizontalLowRange;
        private IValueProperty<float> m_prop_VerticalHighRange;
        private IValueProperty<float> m_prop_VerticalLowRange;
        #endregion
    }
}
