/*
 * Holds 21 stored values on top of Bulb: six strings, ten floats, one bool, one ObjectID, one
 * BlobData and two TimeSpans. Each public property reads and writes through an IValueProperty
 * wrapper. Its _prop_ accessor builds that wrapper on first use by passing a fixed field id to
 * _CreateProperty, then keeps it in the matching private m_prop_ field. Because every value access
 * goes through that accessor, the first read or write of a value is what creates its wrapper. The
 * class adds no checks, defaults or links between values; callers decide what each value means and
 * how values relate.
 */
using System;
using VELNENEX.Core;
using VELNENEX.Core.UsageHints;
using static VELNENEX.Core.Types.Blob;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Withe base class Bulb
    /// </summary>
    public class StandardBulb
        : Bulb
    {
        /// <summary>
        /// All fields below use the same lazy pattern: the wrapper is built from its field id on
        /// first access and cached in the matching m_prop field.
        /// </summary>
        public StandardBulb(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// The assignment only swaps the cached wrapper; later reads of Application go through
        /// whatever wrapper was set here.
        /// </summary>
        public virtual IValueProperty<string> _prop_Application
        {
            // Only this getter creates a wrapper. It tests the cached field and calls
            // _CreateProperty only while that field is null, relying on the call to fill the field
            // through the ref argument. The field is then returned, so the wrapper is built once
            // per instance rather than on every access.
            get
            {
                // No type argument is written here, unlike the calls in ScanLRShift and StepList.
                // C# infers it from the ref argument, so the declared type of m_prop_Application,
                // IValueProperty<string>, fixes the wrapper type that is asked for.
                if (null == m_prop_Application)
                    _CreateProperty(_fieldID_Application, ref m_prop_Application);
                // The field itself is returned, so a wrapper placed earlier through the setter
                // comes back as is, without any call to _CreateProperty.
                return m_prop_Application;
            }
            set
            {
                m_prop_Application = value;
            }
        }
        /// <summary>
        /// This id is the only thing the getter passes to _CreateProperty, so it alone ties
        /// Application to its stored field. As a static readonly value it is assigned before any
        /// instance getter can run.
        /// </summary>
        public static readonly System.Guid _fieldID_Application = new System.Guid("aa36ac01-e8aa-4dd4-8155-1a831c9703e4");
        /// <summary>
        /// Both accessors go through _prop_Application rather than the backing field, so reading
        /// Application on a fresh instance is enough to create its wrapper.
        /// </summary>
        public string Application
        {
            get
            {
                return _prop_Application.Value;
            }
            set
            {
                _prop_Application.Value = value;
            }
        }

        public virtual IValueProperty<string> _prop_Ballast
        {
            get
            {
                if (null == m_prop_Ballast)
                    _CreateProperty(_fieldID_Ballast, ref m_prop_Ballast);
                return m_prop_Ballast;
            }
            // Setting null clears the cache, so the next get builds a fresh wrapper from
            // _fieldID_Ballast. Setting a non-null wrapper sends later Ballast reads and writes to
            // that wrapper instead.
            set
            {
                m_prop_Ballast = value;
            }
        }
        public static readonly System.Guid _fieldID_Ballast = new System.Guid("58866c9c-6dde-489f-ab21-b03dde66c47e");
        public string Ballast
        {
            get
            {
                return _prop_Ballast.Value;
            }
            set
            {
                _prop_Ballast.Value = value;
            }
        }

        /// <summary>
        /// BulbGroup is a free string. This class passes whatever text it is given straight to the
        /// wrapper and does not compare it with any list of groups.
        /// </summary>
        public virtual IValueProperty<string> _prop_BulbGroup
        {
            get
            {
                if (null == m_prop_BulbGroup)
                    _CreateProperty(_fieldID_BulbGroup, ref m_prop_BulbGroup);
                return m_prop_BulbGroup;
            }
            set
            {
                m_prop_BulbGroup = value;
            }
        }
        public static readonly System.Guid _fieldID_BulbGroup = new System.Guid("d8c733ae-98c0-4a0b-a5d4-5673390dce14");
        public string BulbGroup
        {
            get
            {
                return _prop_BulbGroup.Value;
            }
            set
            {
                _prop_BulbGroup.Value = value;
            }
        }

        /// <summary>
        /// ColorT, ColorX and ColorY are three independent floats, each with its own wrapper and
        /// field id. Nothing here keeps them consistent with one another, so a caller that changes
        /// one must set the others itself.
        /// </summary>
        public virtual IValueProperty<float> _prop_ColorT
        {
            get
            {
                if (null == m_prop_ColorT)
                    _CreateProperty(_fieldID_ColorT, ref m_prop_ColorT);
                return m_prop_ColorT;
            }
            set
            {
                m_prop_ColorT = value;
            }
        }
        /// <summary>
        /// Each field id is its own static readonly Guid and is not derived from the property name,
        /// so renaming a property still passes the same id to _CreateProperty.
        /// </summary>
        public static readonly System.Guid _fieldID_ColorT = new System.Guid("30f3b7fc-97e4-4dbe-aa1b-46246617574a");
        public float ColorT
        {
            get
            {
                return _prop_ColorT.Value;
            }
            set
            {
                _prop_ColorT.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_ColorX
        {
            get
            {
                if (null == m_prop_ColorX)
                    _CreateProperty(_fieldID_ColorX, ref m_prop_ColorX);
                return m_prop_ColorX;
            }
            set
            {
                m_prop_ColorX = value;
            }
        }
        public static readonly System.Guid _fieldID_ColorX = new System.Guid("cd562588-f67b-4787-a6eb-905c7e5ed356");
        /// <summary>
        /// ColorX and ColorY are written by separate setter calls. Between those two calls, the
        /// stored pair holds one new coordinate and one old one.
        /// </summary>
        public float ColorX
        {
            get
            {
                return _prop_ColorX.Value;
            }
            set
            {
                _prop_ColorX.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_ColorY
        {
            get
            {
                if (null == m_prop_ColorY)
                    _CreateProperty(_fieldID_ColorY, ref m_prop_ColorY);
                return m_prop_ColorY;
            }
            set
            {
                m_prop_ColorY = value;
            }
        }
        public static readonly System.Guid _fieldID_ColorY = new System.Guid("2e01e1e1-6b1d-41e1-ac3f-915308963070");
        public float ColorY
        {
            get
            {
                return _prop_ColorY.Value;
            }
            set
            {
                _prop_ColorY.Value = value;
            }
        }

        public virtual IValueProperty<string> _prop_Comment
        {
            get
            {
                if (null == m_prop_Comment)
                    _CreateProperty(_fieldID_Comment, ref m_prop_Comment);
                return m_prop_Comment;
            }
            set
            {
                m_prop_Comment = value;
            }
        }
        public static readonly System.Guid _fieldID_Comment = new System.Guid("3ea7d2f8-c24c-4221-af1a-6c7e9732cb67");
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
        /// This is a stored flag; nothing in this class reads it or acts on it.
        /// </summary>
        public virtual IValueProperty<bool> _prop_correctFlux
        {
            get
            {
                if (null == m_prop_correctFlux)
                    _CreateProperty(_fieldID_correctFlux, ref m_prop_correctFlux);
                return m_prop_correctFlux;
            }
            set
            {
                m_prop_correctFlux = value;
            }
        }
        public static readonly System.Guid _fieldID_correctFlux = new System.Guid("a31bb088-1096-4221-87d7-d8bb4e4b0f9f");
        public bool correctFlux
        {
            // The value returned is whatever the wrapper reports. This class sets no default for
            // the flag and never reads it.
            get
            {
                return _prop_correctFlux.Value;
            }
            set
            {
                _prop_correctFlux.Value = value;
            }
        }

        /// <summary>
        /// Holds an object id, so the referenced object has to be resolved separately through the
        /// repository.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_ElectricCharge
        {
            get
            {
                if (null == m_prop_ElectricCharge)
                    _CreateProperty(_fieldID_ElectricCharge, ref m_prop_ElectricCharge);
                return m_prop_ElectricCharge;
            }
            // Assigning a wrapper here changes where ElectricCharge reads its id from. The id held
            // by the old wrapper is not carried over to the new one.
            set
            {
                m_prop_ElectricCharge = value;
            }
        }
        public static readonly System.Guid _fieldID_ElectricCharge = new System.Guid("e268583a-9c74-4dcc-a46a-a035d6b844a6");
        /// <summary>
        /// The getter returns the stored id as it is. This class neither resolves the id nor checks
        /// that it names an existing object.
        /// </summary>
        public ObjectID ElectricCharge
        {
            get
            {
                return _prop_ElectricCharge.Value;
            }
            set
            {
                _prop_ElectricCharge.Value = value;
            }
        }

        public virtual IValueProperty<string> _prop_Filament
        {
            get
            {
                if (null == m_prop_Filament)
                    _CreateProperty(_fieldID_Filament, ref m_prop_Filament);
                return m_prop_Filament;
            }
            set
            {
                m_prop_Filament = value;
            }
        }
        public static readonly System.Guid _fieldID_Filament = new System.Guid("eb99beb4-571e-40f8-ba32-47372263f06d");
        public string Filament
        {
            get
            {
                return _prop_Filament.Value;
            }
            set
            {
                _prop_Filament.Value = value;
            }
        }

        /// <summary>
        /// The image is stored as blob data through the same property mechanism as the plain
        /// values.
        /// </summary>
        public virtual IValueProperty<BlobData> _prop_Image
        {
            get
            {
                if (null == m_prop_Image)
                    _CreateProperty(_fieldID_Image, ref m_prop_Image);
                return m_prop_Image;
            }
            set
            {
                m_prop_Image = value;
            }
        }
        public static readonly System.Guid _fieldID_Image = new System.Guid("967313c3-7bee-48b0-95d7-5c0d3edcc28f");
        /// <summary>
        /// BlobData is in scope through the using static import of VELNENEX.Core.Types.Blob, which
        /// brings that type's nested types into scope. The value goes to and from the wrapper like
        /// any plain value.
        /// </summary>
        public BlobData Image
        {
            get
            {
                return _prop_Image.Value;
            }
            set
            {
                _prop_Image.Value = value;
            }
        }


        public virtual IValueProperty<float> _prop_lastFlux
        {
            get
            {
                if (null == m_prop_lastFlux)
                    _CreateProperty(_fieldID_lastFlux, ref m_prop_lastFlux);
                return m_prop_lastFlux;
            }
            set
            {
                m_prop_lastFlux = value;
            }
        }
        public static readonly System.Guid _fieldID_lastFlux = new System.Guid("0ae66667-1aef-40cf-86a8-5ffa2b201a1f");
        /// <summary>
        /// lastFlux is stored separately from correctFlux. Setting the flag does not change this
        /// value, and writing this value does not touch the flag.
        /// </summary>
        public float lastFlux
        {
            get
            {
                return _prop_lastFlux.Value;
            }
            set
            {
                _prop_lastFlux.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_PowerFactor
        {
            get
            {
                if (null == m_prop_PowerFactor)
                    _CreateProperty(_fieldID_PowerFactor, ref m_prop_PowerFactor);
                return m_prop_PowerFactor;
            }
            set
            {
                m_prop_PowerFactor = value;
            }
        }
        public static readonly System.Guid _fieldID_PowerFactor = new System.Guid("a9d7d418-0a5a-4687-a274-9c23ed9fa285");
        /// <summary>
        /// Any float is accepted here, including negative values and NaN; this class enforces no
        /// range.
        /// </summary>
        public float PowerFactor
        {
            get
            {
                return _prop_PowerFactor.Value;
            }
            set
            {
                _prop_PowerFactor.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_Ra
        {
            get
            {
                if (null == m_prop_Ra)
                    _CreateProperty(_fieldID_Ra, ref m_prop_Ra);
                return m_prop_Ra;
            }
            set
            {
                m_prop_Ra = value;
            }
        }
        public static readonly System.Guid _fieldID_Ra = new System.Guid("2231f65f-9ffc-45de-bb77-b7d471066cc1");
        /// <summary>
        /// Like the other floats, the value passes through its wrapper unchanged, with no range,
        /// unit or precision hint applied here.
        /// </summary>
        public float Ra
        {
            get
            {
                return _prop_Ra.Value;
            }
            set
            {
                _prop_Ra.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_Reading
        {
            get
            {
                if (null == m_prop_Reading)
                    _CreateProperty(_fieldID_Reading, ref m_prop_Reading);
                return m_prop_Reading;
            }
            set
            {
                m_prop_Reading = value;
            }
        }
        public static readonly System.Guid _fieldID_Reading = new System.Guid("fc2d5a61-e92a-4000-90a7-1d9ae6f11f38");
        /// <summary>
        /// Reading, like lastFlux, is only a stored float. This class never updates it from
        /// anything else, so it changes only when a caller sets it.
        /// </summary>
        public float Reading
        {
            get
            {
                return _prop_Reading.Value;
            }
            set
            {
                _prop_Reading.Value = value;
            }
        }

        public virtual IValueProperty<string> _prop_Socket
        {
            get
            {
                if (null == m_prop_Socket)
                    _CreateProperty(_fieldID_Socket, ref m_prop_Socket);
                return m_prop_Socket;
            }
            set
            {
                m_prop_Socket = value;
            }
        }
        /// <summary>
        /// This field id must stay distinct from every other id in the class, since each property
        /// is looked up by its id.
        /// </summary>
        public static readonly System.Guid _fieldID_Socket = new System.Guid("eb99beb4-571e-40f8-ba32-47372263e05c");
        public string Socket
        {
            get
            {
                return _prop_Socket.Value;
            }
            set
            {
                _prop_Socket.Value = value;
            }
        }

        /// <summary>
        /// Stored as a TimeSpan value; this class does not use it for any timing of its own.
        /// </summary>
        public virtual IValueProperty<TimeSpan> _prop_stabilizationTime
        {
            get
            {
                if (null == m_prop_stabilizationTime)
                    _CreateProperty(_fieldID_stabilizationTime, ref m_prop_stabilizationTime);
                return m_prop_stabilizationTime;
            }
            set
            {
                m_prop_stabilizationTime = value;
            }
        }
        public static readonly System.Guid _fieldID_stabilizationTime = new System.Guid("3853e290-3b53-498a-ab01-8f9c0986b219");
        public TimeSpan stabilizationTime
        {
            // The wrapper's TimeSpan is returned as it is; this class does not reject a zero or
            // negative span.
            get
            {
                return _prop_stabilizationTime.Value;
            }
            set
            {
                _prop_stabilizationTime.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_Temperature
        {
            get
            {
                if (null == m_prop_Temperature)
                    _CreateProperty(_fieldID_Temperature, ref m_prop_Temperature);
                return m_prop_Temperature;
            }
            set
            {
                m_prop_Temperature = value;
            }
        }
        public static readonly System.Guid _fieldID_Temperature = new System.Guid("4b161067-a40e-4976-8db5-858d58c3e301");
        /// <summary>
        /// The value is stored with no unit and no precision hint, unlike the range fields of
        /// ScanLRShift, which carry NumericPrecision.
        /// </summary>
        public float Temperature
        {
            get
            {
                return _prop_Temperature.Value;
            }
            set
            {
                _prop_Temperature.Value = value;
            }
        }

        /// <summary>
        /// Like toleranceTime, this is a stored setting only; its use is left to callers such as
        /// code that builds a ToleranceChecker.
        /// </summary>
        public virtual IValueProperty<float> _prop_tolerancePerc
        {
            get
            {
                if (null == m_prop_tolerancePerc)
                    _CreateProperty(_fieldID_tolerancePerc, ref m_prop_tolerancePerc);
                return m_prop_tolerancePerc;
            }
            set
            {
                m_prop_tolerancePerc = value;
            }
        }
        public static readonly System.Guid _fieldID_tolerancePerc = new System.Guid("f39c12b1-a0d4-4088-b6ff-7f60dac24f72");
        /// <summary>
        /// If this value is used as a ToleranceChecker tolerance, 5 accepts readings of 95 and 100.
        /// There Check computes (100 - 95) / 100 * 100 = 5, and 5 is not above 5, so the readings
        /// pass. A reading of 94 would give 6 and fail.
        /// </summary>
        public float tolerancePerc
        {
            get
            {
                return _prop_tolerancePerc.Value;
            }
            set
            {
                _prop_tolerancePerc.Value = value;
            }
        }

        public virtual IValueProperty<TimeSpan> _prop_toleranceTime
        {
            get
            {
                if (null == m_prop_toleranceTime)
                    _CreateProperty(_fieldID_toleranceTime, ref m_prop_toleranceTime);
                return m_prop_toleranceTime;
            }
            set
            {
                m_prop_toleranceTime = value;
            }
        }
        public static readonly System.Guid _fieldID_toleranceTime = new System.Guid("684826c7-6d0c-4890-9781-037e51f4e498");
        /// <summary>
        /// ToleranceChecker's constructor takes a count, a float and a sliding flag, never a
        /// TimeSpan. A caller that wants to use this value there has to turn it into a reading
        /// count itself.
        /// </summary>
        public TimeSpan toleranceTime
        {
            get
            {
                return _prop_toleranceTime.Value;
            }
            set
            {
                _prop_toleranceTime.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_TotalPower
        {
            get
            {
                if (null == m_prop_TotalPower)
                    _CreateProperty(_fieldID_TotalPower, ref m_prop_TotalPower);
                return m_prop_TotalPower;
            }
            set
            {
                m_prop_TotalPower = value;
            }
        }
        public static readonly System.Guid _fieldID_TotalPower = new System.Guid("295668f8-03f7-4e8a-8fba-a737e1dd1c68");
        /// <summary>
        /// TotalPower is not computed from PowerFactor or any other field here; each value is set
        /// on its own.
        /// </summary>
        public float TotalPower
        {
            get
            {
                return _prop_TotalPower.Value;
            }
            set
            {
                _prop_TotalPower.Value = value;
            }
        }

        #region static members

        /// <summary>
        /// Class identity for this stored type; unlike the other types here, no string constant is
        /// declared alongside it.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("685a0998-f358-4d0b-b8a2-8173874866fc");

        #endregion
        #region privates
        /// <summary>
        /// Every backing field starts null, the C# default for reference fields, and no constructor
        /// assigns them. That null state is what each getter tests to decide whether to create its
        /// wrapper.
        /// </summary>
        private IValueProperty<string> m_prop_Application;
        private IValueProperty<string> m_prop_Ballast;
        private IValueProperty<string> m_prop_BulbGroup;
        private IValueProperty<float> m_prop_ColorT;
        private IValueProperty<float> m_prop_ColorX;
        private IValueProperty<float> m_prop_ColorY;
        private IValueProperty<string> m_prop_Comment;
        private IValueProperty<bool> m_prop_correctFlux;
        private IValueProperty<ObjectID> m_prop_ElectricCharge;
        private IValueProperty<string> m_prop_Filament;
        private IValueProperty<BlobData> m_prop_Image;
        private IValueProperty<float> m_prop_lastFlux;
        private IValueProperty<float> m_prop_PowerFactor;
        private IValueProperty<float> m_prop_Ra;
        private IValueProperty<float> m_prop_Reading;
        private IValueProperty<string> m_prop_Socket;
        private IValueProperty<TimeSpan> m_prop_stabilizationTime;
        private IValueProperty<float> m_prop_Temperature;
        private IValueProperty<float> m_prop_tolerancePerc;
        private IValueProperty<TimeSpan> m_prop_toleranceTime;
        private IValueProperty<float> m_prop_TotalPower;
        #endregion
    }
}
