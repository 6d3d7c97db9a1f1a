/*
 * Publishes the memory figures and cache settings of the LaxCacheController singleton for ObjectID
 * and IObjectProperty as properties, and writes edits of those settings back to the controller and
 * its configuration. In a server application or with a standalone repository, _InitPhase2 copies
 * the current settings, arms a one-shot System.Threading.Timer and subscribes to changes of the
 * editable properties. Each timer tick hands _Activate to the application through BeginInvoke and
 * re-arms the timer, so the figures refresh about once a second. Memory sizes and thresholds are
 * shown in megabytes, while the controller keeps bytes.
 */
using System;
using System.Diagnostics;
using System.Threading;
using log4net;
using System.Reflection;

using GS = System.GC;

namespace VELNENEX.Core
{
    public class MemoryInfo : Object
    {
        /// <summary>
        /// The timer is created unarmed; nothing ticks until _Start is called.
        /// </summary>
        public MemoryInfo(IComplexProperty parent) : base(parent)
        {
            m_Timer = new Timer(TimerCallback);
        }

        /// <summary>
        /// Setup runs only when an application exists and it is a server application or the base
        /// repository is a StandaloneRepository. Otherwise the timer stays unarmed and the
        /// properties are not filled.
        /// </summary>
        public override void _InitPhase2()
        {
            base._InitPhase2();
            Log.Info("Init MemoryInfo");

            if (_Application != null)
            {
                if (_Application._IsServerApplication || (_Repository.BaseRepository is StandaloneRepository))
                {
                    // start deferred update
                    _Start();

                    var cache = LaxCacheController<ObjectID, IObjectProperty>.Singleton;

                    // These settings are assigned before _InitPropertyChanges subscribes, so the
                    // assignments do not flow back into the controller or the saved configuration.
                    PhysicalMemory = SystemHelper.PhysicallyInstalledSystemMemory;
                    CacheEnabled = cache.Enabled;
                    // Bytes become megabytes by shifting right 20 bits, e.g. 4294967296 becomes
                    // 4096.
                    LowerCacheThreshold = cache.LowerCacheThreshold >> 20;
                    UpperCacheThreshold = cache.UpperCacheThreshold >> 20;
                    Intervall = cache.PurgeIntervall;

                    // values are in MB; shift 20 bits
                    _InitPropertyChanges();
                }
            }
        }

        /// <summary>
        /// A one-second due time with an infinite period gives a single tick. TimerCallback re-arms
        /// the timer, so ticks are spaced from each callback rather than on a fixed schedule.
        /// </summary>
        public void _Start()
        {
            var invokeIntervall = new TimeSpan(0, 0, 1);
            m_Timer.Change(invokeIntervall, m_InfiniteTimeSpan);
        }

        /// <summary>
        /// An infinite due time and period disarm the timer.
        /// </summary>
        public void _Stop()
        {
            m_Timer.Change(m_InfiniteTimeSpan, m_InfiniteTimeSpan);
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// System.Threading.Timer reads -1 milliseconds as infinite, meaning never fire.
        /// </summary>
        private static readonly TimeSpan m_InfiniteTimeSpan = new TimeSpan(0, 0, 0, 0, -1);
        private Timer m_Timer;

        public const string _ClassIDString = "d6e9587a-3bef-4fb8-9fab-55fbf2f259db";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// The callback comes on a thread-pool thread, so the property update is handed to
        /// _Application.BeginInvoke instead of running here. The timer is then re-armed for the
        /// next second.
        /// </summary>
        private void TimerCallback(object stateinfo)
        {
            _Application.BeginInvoke(new Action(_Activate));
            _Start();
        }

        /// <summary>
        /// Sizes are shifted from bytes to megabytes, e.g. 3221225472 bytes show as 3072. The
        /// object counts stay raw sums over all registered caches. Private memory is the process
        /// figure; allocated memory is the managed heap, measured without forcing a collection.
        /// </summary>
        private void _Activate()
        {
            var cache = LaxCacheController<ObjectID, IObjectProperty>.Singleton;

            PrivateMemorySize = (ulong)Process.GetCurrentProcess().PrivateMemorySize64 >> 20;
            AllocatedMemory = (ulong)GS.GetTotalMemory(false) >> 20;
            TotalObjects = cache.TotalObjects;
            WeakObjects = cache.TotalWeakObjects;
            WeakCollected = cache.TotalCollectedObjects;
        }

        public static readonly Guid _fieldID_CacheEnabled = new Guid("29D6375A-5FC6-4E1B-9A73-5BE4F7DBF84C");
        public static readonly Guid _fieldID_PhysicalMemory = new Guid("681643fd-6137-4ce5-be8e-705aa8756f83");
        public static readonly Guid _fieldID_PrivateMemorySize = new Guid("ad1e391c-0f8e-4a63-bb78-6446399c4a65");
        public static readonly Guid _fieldID_AllocatedMemory = new Guid("E926C98E-839F-4867-859B-5FE8CC73F1A3");
        public static readonly Guid _fieldID_UpperCacheThreshold = new Guid("efdc6687-d5d0-4181-8a78-cea4cbb71c7d");
        public static readonly Guid _fieldID_LowerCacheThreshold = new Guid("97a47e8f-7988-457a-af95-da76486e7ca2");
        public static readonly Guid _fieldID_Intervall = new Guid("C507D974-B41E-458B-9A80-00693CC57B8A");
        public static readonly Guid _fieldID_TotalObjects = new Guid("0b903c2e-e5c1-4e2d-9e42-a5479b07e770");
        public static readonly Guid _fieldID_WeakObjects = new Guid("22eebb22-bd56-4711-9d1a-551866043597");
        public static readonly Guid _fieldID_WeakCollected = new Guid("61b7e7d9-e504-4273-b2f4-875fc3ee5bfa");

        private IValueProperty<Boolean> _m_prop_CacheEnabled;
        /// <summary>
        /// Each property object is created on first access from its field ID by _CreateProperty and
        /// kept in the backing field; the setter can replace it. The same pattern repeats for every
        /// field below.
        /// </summary>
        public virtual IValueProperty<Boolean> _prop_CacheEnabled
        {
            get { if (_m_prop_CacheEnabled == null) this._CreateProperty(_fieldID_CacheEnabled, ref _m_prop_CacheEnabled); return _m_prop_CacheEnabled; }
            set { _m_prop_CacheEnabled = value; }
        }
        public Boolean CacheEnabled 
        { 
            get { return _prop_CacheEnabled.Value; } 
            set { _prop_CacheEnabled.Value = value; } 
        }
        private IValueProperty<UInt64> _m_prop_PhysicalMemory;
        public virtual IValueProperty<UInt64> _prop_PhysicalMemory
        {
            get { if (_m_prop_PhysicalMemory == null) this._CreateProperty(_fieldID_PhysicalMemory, ref _m_prop_PhysicalMemory); return _m_prop_PhysicalMemory; }
            set { _m_prop_PhysicalMemory = value; }
        }
        public UInt64 PhysicalMemory
        {
            get { return _prop_PhysicalMemory.Value; }
            set { _prop_PhysicalMemory.Value = value; }
        }
        private IValueProperty<UInt64> _m_prop_PrivateMemorySize;
        public virtual IValueProperty<UInt64> _prop_PrivateMemorySize
        {
            get { if (_m_prop_PrivateMemorySize == null) this._CreateProperty(_fieldID_PrivateMemorySize, ref _m_prop_PrivateMemorySize); return _m_prop_PrivateMemorySize; }
            set { _m_prop_PrivateMemorySize = value; }
        }
        public UInt64 PrivateMemorySize
        {
            get { return _prop_PrivateMemorySize.Value; }
            set { _prop_PrivateMemorySize.Value = value; }
        }
        private IValueProperty<UInt64> _m_prop_AllocatedMemory;
        public virtual IValueProperty<UInt64> _prop_AllocatedMemory
        {
            get { if (_m_prop_AllocatedMemory == null) this._CreateProperty(_fieldID_AllocatedMemory, ref _m_prop_AllocatedMemory); return _m_prop_AllocatedMemory; }
            set { _m_prop_AllocatedMemory = value; }
        }
        public UInt64 AllocatedMemory
        {
            get { return _prop_AllocatedMemory.Value; }
            set { _prop_AllocatedMemory.Value = value; }
        }
        private IValueProperty<UInt64> _m_prop_UpperCacheThreshold;
        public virtual IValueProperty<UInt64> _prop_UpperCacheThreshold
        {
            get { if (_m_prop_UpperCacheThreshold == null) this._CreateProperty(_fieldID_UpperCacheThreshold, ref _m_prop_UpperCacheThreshold); return _m_prop_UpperCacheThreshold; }
            set { _m_prop_UpperCacheThreshold = value; }
        }
        /// <summary>
        /// Holds megabytes, not bytes, as LowerCacheThreshold, PhysicalMemory, PrivateMemorySize
        /// and AllocatedMemory also do.
        /// </summary>
        public UInt64 UpperCacheThreshold
        {
            get { return _prop_UpperCacheThreshold.Value; }
            set { _prop_UpperCacheThreshold.Value = value; }
        }
        private IValueProperty<UInt64> _m_prop_LowerCacheThreshold;
        public virtual IValueProperty<UInt64> _prop_LowerCacheThreshold
        {
            get { if (_m_prop_LowerCacheThreshold == null) this._CreateProperty(_fieldID_LowerCacheThreshold, ref _m_prop_LowerCacheThreshold); return _m_prop_LowerCacheThreshold; }
            set { _m_prop_LowerCacheThreshold = value; }
        }
        public UInt64 LowerCacheThreshold
        {
            get { return _prop_LowerCacheThreshold.Value; }
            set { _prop_LowerCacheThreshold.Value = value; }
        }
        private IValueProperty<TimeSpan> _m_prop_Intervall;
        public virtual IValueProperty<TimeSpan> _prop_Intervall
        {
            get { if (_m_prop_Intervall == null) this._CreateProperty(_fieldID_Intervall, ref _m_prop_Intervall); return _m_prop_Intervall; }
            set { _m_prop_Intervall = value; }
        }
        public TimeSpan Intervall
        {
            get { return _prop_Intervall.Value; }
            set { _prop_Intervall.Value = value; }
        }
        private IValueProperty<UInt64> _m_prop_TotalObjects;
        public virtual IValueProperty<UInt64> _prop_TotalObjects
        {
            get { if (_m_prop_TotalObjects == null) this._CreateProperty(_fieldID_TotalObjects, ref _m_prop_TotalObjects); return _m_prop_TotalObjects; }
            set { _m_prop_TotalObjects = value; }
        }
        /// <summary>
        /// A count of objects, not megabytes, refreshed by each tick.
        /// </summary>
        public UInt64 TotalObjects
        {
            get { return _prop_TotalObjects.Value; }
            set { _prop_TotalObjects.Value = value; }
        }
        private IValueProperty<UInt64> _m_prop_WeakObjects;
        public virtual IValueProperty<UInt64> _prop_WeakObjects
        {
            get { if (_m_prop_WeakObjects == null) this._CreateProperty(_fieldID_WeakObjects, ref _m_prop_WeakObjects); return _m_prop_WeakObjects; }
            set { _m_prop_WeakObjects = value; }
        }
        public UInt64 WeakObjects
        {
            get { return _prop_WeakObjects.Value; }
            set { _prop_WeakObjects.Value = value; }
        }
        private IValueProperty<UInt64> _m_prop_WeakCollected;
        public virtual IValueProperty<UInt64> _prop_WeakCollected
        {
            get { if (_m_prop_WeakCollected == null) this._CreateProperty(_fieldID_WeakCollected, ref _m_prop_WeakCollected); return _m_prop_WeakCollected; }
            set { _m_prop_WeakCollected = value; }
        }
        public UInt64 WeakCollected
        {
            get { return _prop_WeakCollected.Value; }
            set { _prop_WeakCollected.Value = value; }
        }

        /// <summary>
        /// Only the four editable settings are watched; the figures written by _Activate have no
        /// handlers.
        /// </summary>
        private void _InitPropertyChanges()
        {
            _prop_CacheEnabled.ValueChanged += _CacheEnabled_ValueChanged;
            _prop_LowerCacheThreshold.ValueChanged += _LowerCacheThreshold_ValueChanged;
            _prop_UpperCacheThreshold.ValueChanged += _UpperCacheThreshold_ValueChanged;
            _prop_Intervall.ValueChanged += _Intervall_ValueChanged;
        }

        /// <summary>
        /// A sender of any other type is ignored. The value is saved under the same path and key
        /// that LoadCacheConfiguration reads. CacheConfigurationRoot must already be set by
        /// LoadCacheConfiguration or SetCacheConfiguration, or the save dereferences null.
        /// </summary>
        private void _CacheEnabled_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            var valueProp = sender as IValueProperty<Boolean>;
            if (valueProp == null)
                return;

            var cache = LaxCacheController<ObjectID, IObjectProperty>.Singleton;
            cache.Enabled = valueProp.Value;
            cache.CacheConfigurationRoot.SaveBool("CacheEnabled", valueProp.Value, "Cache");
        }

        /// <summary>
        /// The property holds megabytes, so the controller gets the value shifted left by 20 while
        /// the configuration stores it unshifted, e.g. 6144 becomes 6442450944 bytes. A lower value
        /// at or above the upper threshold makes the controller invalid, and purging stops until
        /// the values are corrected.
        /// </summary>
        private void _LowerCacheThreshold_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            var valueProp = sender as IValueProperty<UInt64>;
            if (valueProp == null)
                return;

            var cache = LaxCacheController<ObjectID, IObjectProperty>.Singleton;

            cache.LowerCacheThreshold = valueProp.Value << 20;
            cache.CacheConfigurationRoot.SaveUInt64("LowerCacheThreshold", valueProp.Value, "Cache");
        }

        /// <summary>
        /// Uses the same conversion as the lower threshold. An upper value at or below the lower
        /// one leaves the controller invalid.
        /// </summary>
        private void _UpperCacheThreshold_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            var valueProp = sender as IValueProperty<UInt64>;
            if (valueProp == null)
                return;

            var cache = LaxCacheController<ObjectID, IObjectProperty>.Singleton;

            cache.UpperCacheThreshold = valueProp.Value << 20;
            LaxCacheController<ObjectID, IObjectProperty>.Singleton.CacheConfigurationRoot.SaveUInt64("UpperCacheThreshold", valueProp.Value, "Cache");
        }

        /// <summary>
        /// The controller clamps its timer to 1 to 60 seconds, yet it keeps the unclamped value,
        /// and that value is also what gets saved.
        /// </summary>
        private void _Intervall_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            var valueProp = sender as IValueProperty<TimeSpan>;
            if (valueProp == null)
                return;

            var cache = LaxCacheController<ObjectID, IObjectProperty>.Singleton;

            cache.PurgeIntervall = valueProp.Value;
            LaxCacheController<ObjectID, IObjectProperty>.Singleton.CacheConfigurationRoot.SaveTimeSpan("PurgeIntervall", valueProp.Value, "Cache");
        }
    }
}
