/*
 * Holds the stored settings of one report item as typed values: four float edges, two ObjectID
 * references, two legend flags, a comment string and a container of scan ObjectIDs. Every value
 * follows one pattern. A private backing field caches a property object that a _prop_ getter
 * creates on first read through _CreateProperty, keyed by that value's Guid. A plain accessor then
 * reads or writes that object's Value. The class adds no logic beyond this, so any new field must
 * repeat the same three parts and have its own Guid.
 */
using System;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.InteropServices;

using log4net;

using TORDAVAN.General;
using TORDAVAN.UserClient.Data.Blocks;

using VELNENEX.Core;
using VELNENEX.Reports;

namespace TORDAVAN.UserClient.ICAO
{
    /// <summary>
    /// Passes the parent straight to ReportData and keeps no state other than the cached property
    /// objects below.
    /// </summary>
    public class Distribution : ReportData
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// _ClassIDString and _ClassID carry the same value, one as a compile-time string and one
        /// parsed once into an ObjectID when the type loads.
        /// </summary>
        public const string _ClassIDString = "5e5f380f-0bb5-40e9-8d6b-c3b413def83f";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        /// <summary>
        /// Each Guid is the only thing that tells _CreateProperty which field to build, so every
        /// _prop_ getter must pass its own Guid and no other.
        /// </summary>
        public static readonly Guid _fieldID_Left = new Guid("788c954b-0c02-4334-8c2a-d13836724b32");
        public static readonly Guid _fieldID_Right = new Guid("53f226ef-16be-4df1-80ea-e25547927d95");
        public static readonly Guid _fieldID_Top = new Guid("6bb1942d-6175-4f1f-adb4-0478b9faf0ef");
        public static readonly Guid _fieldID_Bottom = new Guid("cca861d7-066c-479d-8f6f-1633bd235847");
        public static readonly Guid _fieldID_Pattern = new Guid("9997d686-817b-4764-a6e9-8bea808543e2");
        public static readonly Guid _fieldID_ShowLegend = new Guid("58dc67bf-fd3a-44b0-9723-e6d7c54e9975");
        public static readonly Guid _fieldID_ShowLegendMax = new Guid("8bc02a53-b4a1-4c22-ba41-634342e4bdcb");
        public static readonly Guid _fieldID_Comment = new Guid("37bb79bb-0485-449b-94cc-8a2b07c95c69");
        public static readonly Guid _fieldID_Unit = new Guid("185579f4-e1af-488f-a370-8a273d7dd13b");
        public static readonly Guid _fieldID_Scans = new Guid("541620bb-e03c-4cce-a17b-e5e1309b421f");

        // Creation methods
        public Distribution(IComplexProperty parent) : base(parent)
        {
        }
        // Fields
        private IValueProperty<float> _m_prop_Left;
        /// <summary>
        /// The first read passes the null backing field by ref to _CreateProperty and returns what
        /// was stored there; later reads return the cached object without calling it again. The
        /// setter swaps the cached object outright, and assigning null makes the next read create
        /// it anew.
        /// </summary>
        public virtual IValueProperty<float> _prop_Left
        {
            get
            {
                if (_m_prop_Left == null)
                    _CreateProperty(_fieldID_Left, ref _m_prop_Left);
                return _m_prop_Left;
            }
            set
            {
                _m_prop_Left = value;
            }
        }
        /// <summary>
        /// Both directions go through _prop_Left.Value, so reading or writing Left also creates the
        /// property if needed. Right, Top and Bottom below work the same way, and nothing here
        /// checks their order against each other (for example that Left is below Right).
        /// </summary>
        public float Left
        {
            get
            {
                return _prop_Left.Value;
            }
            set
            {
                _prop_Left.Value = value;
            }
        }
        private IValueProperty<float> _m_prop_Right;
        public virtual IValueProperty<float> _prop_Right
        {
            get
            {
                if (_m_prop_Right == null)
                    _CreateProperty(_fieldID_Right, ref _m_prop_Right);
                return _m_prop_Right;
            }
            set
            {
                _m_prop_Right = value;
            }
        }
        public float Right
        {
            get
            {
                return _prop_Right.Value;
            }
            set
            {
                _prop_Right.Value = value;
            }
        }
        private IValueProperty<float> _m_prop_Top;
        public virtual IValueProperty<float> _prop_Top
        {
            get
            {
                if (_m_prop_Top == null)
                    _CreateProperty(_fieldID_Top, ref _m_prop_Top);
                return _m_prop_Top;
            }
            set
            {
                _m_prop_Top = value;
            }
        }
        public float Top
        {
            get
            {
                return _prop_Top.Value;
            }
            set
            {
                _prop_Top.Value = value;
            }
        }
        private IValueProperty<float> _m_prop_Bottom;
        public virtual IValueProperty<float> _prop_Bottom
        {
            get
            {
                if (_m_prop_Bottom == null)
                    _CreateProperty(_fieldID_Bottom, ref _m_prop_Bottom);
                return _m_prop_Bottom;
            }
            set
            {
                _m_prop_Bottom = value;
            }
        }
        public float Bottom
        {
            get
            {
                return _prop_Bottom.Value;
            }
            set
            {
                _prop_Bottom.Value = value;
            }
        }
        /// <summary>
        /// Only the ObjectID is kept; this class does no lookup or check on what it refers to.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_Pattern;
        public virtual IValueProperty<ObjectID> _prop_Pattern
        {
            get
            {
                if (_m_prop_Pattern == null)
                    _CreateProperty(_fieldID_Pattern, ref _m_prop_Pattern);
                return _m_prop_Pattern;
            }
            set
            {
                _m_prop_Pattern = value;
            }
        }
        public ObjectID Pattern
        {
            get
            {
                return _prop_Pattern.Value;
            }
            set
            {
                _prop_Pattern.Value = value;
            }
        }
        /// <summary>
        /// ShowLegend and ShowLegendMax are separate stored flags, and nothing in this class makes
        /// one depend on the other.
        /// </summary>
        private IValueProperty<bool> _m_prop_ShowLegend;
        public virtual IValueProperty<bool> _prop_ShowLegend
        {
            get
            {
                if (_m_prop_ShowLegend == null)
                    _CreateProperty(_fieldID_ShowLegend, ref _m_prop_ShowLegend);
                return _m_prop_ShowLegend;
            }
            set
            {
                _m_prop_ShowLegend = value;
            }
        }
        public bool ShowLegend
        {
            get
            {
                return _prop_ShowLegend.Value;
            }
            set
            {
                _prop_ShowLegend.Value = value;
            }
        }
        private IValueProperty<bool> _m_prop_ShowLegendMax;
        public virtual IValueProperty<bool> _prop_ShowLegendMax
        {
            get
            {
                if (_m_prop_ShowLegendMax == null)
                    _CreateProperty(_fieldID_ShowLegendMax, ref _m_prop_ShowLegendMax);
                return _m_prop_ShowLegendMax;
            }
            set
            {
                _m_prop_ShowLegendMax = value;
            }
        }
        public bool ShowLegendMax
        {
            get
            {
                return _prop_ShowLegendMax.Value;
            }
            set
            {
                _prop_ShowLegendMax.Value = value;
            }
        }
        /// <summary>
        /// The comment is stored as given, with no trimming or length check here.
        /// </summary>
        private IValueProperty<string> _m_prop_Comment;
        public virtual IValueProperty<string> _prop_Comment
        {
            get
            {
                if (_m_prop_Comment == null)
                    _CreateProperty(_fieldID_Comment, ref _m_prop_Comment);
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
        /// <summary>
        /// Like Pattern, the unit is held only as an ObjectID reference.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_Unit;
        public virtual IValueProperty<ObjectID> _prop_Unit
        {
            get
            {
                if (_m_prop_Unit == null)
                    _CreateProperty(_fieldID_Unit, ref _m_prop_Unit);
                return _m_prop_Unit;
            }
            set
            {
                _m_prop_Unit = value;
            }
        }
        public ObjectID Unit
        {
            get
            {
                return _prop_Unit.Value;
            }
            set
            {
                _prop_Unit.Value = value;
            }
        }
        /// <summary>
        /// Scans uses IContainerValueProperty rather than IValueProperty, because it holds a
        /// collection of scan ObjectIDs and not a single value.
        /// </summary>
        private IContainerValueProperty<ObjectID> _m_prop_Scans;
        public virtual IContainerValueProperty<ObjectID> _prop_Scans
        {
            get
            {
                if (_m_prop_Scans == null)
                    _CreateProperty(_fieldID_Scans, ref _m_prop_Scans);
                return _m_prop_Scans;
            }
            set
            {
                _m_prop_Scans = value;
            }
        }
        /// <summary>
        /// Unlike the other public accessors, Scans returns the container property object itself
        /// instead of a Value, so callers change the list through it. Setting Scans replaces the
        /// cached container, and setting it to null makes the next read create a fresh one through
        /// _CreateProperty.
        /// </summary>
        public IContainerValueProperty<ObjectID> Scans
        {
            get
            {
                return _prop_Scans;
            }
            set
            {
                _prop_Scans = value;
            }
        }
    }
}
