/*
 * Keeps managed memory in bounds by telling registered ILaxCache instances to release objects when
 * the heap grows too large. All instances of one closed generic type share a static cache list,
 * and Singleton is the instance built at type initialization with a default size. A one-shot
 * System.Timers.Timer calls PurgeTestTimerElapsed, which compares GC.GetTotalMemory against two
 * byte thresholds and then re-arms itself. Crossing the upper threshold starts a release phase
 * whose per-tick counts grow until the heap falls to the lower threshold, when the caches are told
 * to hold released objects again. Thresholds are bytes in memory but megabytes in saved
 * configuration.
 */
using log4net;
using VELNENEX.Core.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Timers;

using GS = System.GC;

namespace VELNENEX.Core
{
    /// <summary>
    /// Enabled, Valid, the thresholds and the timer belong to each instance, yet m_Caches is
    /// static, so every instance of the same TKey and TValue purges every cache registered through
    /// any of them.
    /// </summary>
    public class LaxCacheController<TKey, TValue>
        where TValue : class
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Built by the parameterless constructor when the type initializes, so its timer is
        /// already running before any cache registers or any configuration loads.
        /// </summary>
        private static LaxCacheController<TKey, TValue> m_Singleton = new LaxCacheController<TKey, TValue>();
        /// <summary>
        /// Registration order is the order in which caches are asked to release objects.
        /// </summary>
        private static List<ILaxCache<TKey, TValue>> m_Caches = new List<ILaxCache<TKey, TValue>>(16);

        private const long Kilo = 1L << 10;
        private const long MB = 1L << 20;
        /// <summary>
        /// Shifting by 20 multiplies or divides by MB; thresholds are saved and shown in megabytes,
        /// e.g. 4096 &lt;&lt; 20 = 4294967296 bytes.
        /// </summary>
        public const int Shift1M = 20;

        /// <summary>
        /// The timer must exist before PurgeIntervall is assigned, since that setter writes its
        /// Interval and enables it. Upper is set first, so Valid compares against a lower of 0 and
        /// then against 75% of upper; it ends true for any nonzero size and stays false for 0,
        /// because neither setter sees a change.
        /// </summary>
        private LaxCacheController(ulong maxCacheSize, TimeSpan purgeTestDelta)
        {
            UpperCacheThreshold = maxCacheSize;
            LowerCacheThreshold = (ulong) (maxCacheSize*0.75);
            m_PurgeIntervallTimer = new System.Timers.Timer();
            m_PurgeIntervallTimer.Elapsed += PurgeTestTimerElapsed;
            m_PurgeIntervallTimer.AutoReset = false; 
            PurgeIntervall = purgeTestDelta;
            Enabled = true;
            m_PurgeIntervallTimer.Start();
            FirstTimerLog = true;
        }
        /// <summary>
        /// The purge interval defaults to 10 seconds.
        /// </summary>
        public LaxCacheController(ulong maxCacheSize) : this(maxCacheSize, TimeSpan.FromSeconds(10))
        {
        }
        /// <summary>
        /// Installed memory is read as megabytes and three quarters of it turned into bytes: 16384
        /// MB gives 12288 MB, i.e. 12884901888 bytes, and the lower threshold is then 75% of that.
        /// </summary>
        public LaxCacheController() : this(Core.SystemHelper.PhysicallyInstalledSystemMemory*3/4*MB)
        {
        }

        public static LaxCacheController<TKey, TValue> Singleton
        {
            get { return m_Singleton; }
        }

        /// <summary>
        /// A null cache is ignored. Duplicates are not checked, so a cache registered twice is
        /// asked to release twice and counted twice in the totals. Registering also enables the
        /// cache.
        /// </summary>
        public void Register(ILaxCache<TKey, TValue> cache)
        {
            if (cache != null)
            {
                m_Caches.Add(cache);
                cache.Enabled = true;
            }
        }

        //-------------------------------------------------------------------------
        // General
        //-------------------------------------------------------------------------

        private TimeSpan m_PurgeIntervall = new TimeSpan(0, 0, 5);

        //-------------------------------------------------------------------------
        // Enabled
        //-------------------------------------------------------------------------
        public event Action<LaxCacheController<TKey, TValue>, Boolean> EnabledChanged;

        private bool m_Enabled;
        /// <summary>
        /// Reads false whenever the thresholds are invalid, even after being set to true. The
        /// setter compares only the stored flag; a real change fires EnabledChanged and re-arms the
        /// one-time log in the timer handler.
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled && Valid; }
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    FirstTimerLog = true;
                    if (EnabledChanged != null) EnabledChanged(this, value);
                }
            }
        }

        /// <summary>
        /// Recomputed only by a threshold setter that sees a changed value, as upper &gt; lower. It
        /// starts false, so a controller whose thresholds never change stays invalid.
        /// </summary>
        public bool Valid { get; private set; }

        //-------------------------------------------------------------------------
        // Configuration
        //-------------------------------------------------------------------------
        private ulong _m_UpperCacheThreshold;
        private ulong _m_LowerCacheThreshold;

        public event Action<LaxCacheController<TKey, TValue>, UInt64> UpperCacheThresholdChanged;
        public ulong UpperCacheThreshold
        {
            get { return _m_UpperCacheThreshold; }
            set
            {
                if (_m_UpperCacheThreshold != value)
                {
                    _m_UpperCacheThreshold = value;
                    Valid = (_m_UpperCacheThreshold > _m_LowerCacheThreshold);
                    if (UpperCacheThresholdChanged != null) UpperCacheThresholdChanged(this, value);
                }
            }
        }

        public event Action<LaxCacheController<TKey, TValue>, UInt64> LowerCacheThresholdChanged;
        public ulong LowerCacheThreshold
        {
            get { return _m_LowerCacheThreshold; }
            set
            {
                if (_m_LowerCacheThreshold != value)
                {
                    _m_LowerCacheThreshold = value;
                    Valid = (_m_LowerCacheThreshold < _m_UpperCacheThreshold);
                    if (LowerCacheThresholdChanged != null) LowerCacheThresholdChanged(this, value);
                }
            }
        }

        public event Action<LaxCacheController<TKey, TValue>, TimeSpan> PurgeIntervallChanged;
        public TimeSpan PurgeIntervall
        {
            get { return m_PurgeIntervall; }
            set
            {
                if (m_PurgeIntervall != value)
                {
                    m_PurgeIntervall = value;

                    // The stored interval keeps the requested value, but the timer gets it clamped
                    // to 1 to 60 seconds: 0 s runs every 1000 ms and 90 s every 60000 ms. Enabling
                    // the timer here restarts its countdown.
                    double delta = m_PurgeIntervall.TotalMilliseconds;
                    delta = Math.Max(delta, 1000);
                    delta = Math.Min(delta, 60000);

                    m_PurgeIntervallTimer.Interval = delta;
                    m_PurgeIntervallTimer.Enabled = true;
                    if (PurgeIntervallChanged != null) PurgeIntervallChanged(this, value);
                }
            }
        }

        //-------------------------------------------------------------------------
        // General Statistic
        //-------------------------------------------------------------------------
        public ulong TotalObjects
        {
            get
            {
                ulong result = 0;
                // Sums over the shared cache list each time it is read, so caches from every
                // instance count.
                foreach (var cache in m_Caches)
                    result += (UInt64) cache.Count;
                return result;
            }
        }
        public ulong TotalWeakObjects
        {
            get
            {
                ulong result = 0;
                foreach (var cache in m_Caches)
                    result += cache.TotalWeakObjects;
                return result;
            }
        }
        public ulong TotalCollectedObjects
        {
            get
            {
                ulong result = 0;
                foreach (var cache in m_Caches)
                    result += cache.TotalCollectedObjects;
                return result;
            }
        }

        public Tool CacheConfigurationRoot { get; set; }

        public const string ConfigurationPath = "Cache";
        public const string ResourceCacheEnabled = "CacheEnabled";
        public const string ResourceUpperCacheThreshold = "UpperCacheThreshold";
        public const string ResourceLowerCacheThreshold = "LowerCacheThreshold";
        public const string ResourcePurgeIntervall = "PurgeIntervall";
        /// <summary>
        /// Each missing setting is replaced by a default and written back, so the next load finds
        /// it. Upper must be loaded first because the default lower is two thirds of it: 8192 MB
        /// installed gives upper 4096 MB and lower 2730 MB as saved. With a null root nothing
        /// changes and only the current values are logged.
        /// </summary>
        public void LoadCacheConfiguration(Tool cacheConfigurationRoot)
        {
            CacheConfigurationRoot = cacheConfigurationRoot;

            var cfgRoot = cacheConfigurationRoot;

            Log.Info("Load Cache Configuration");
            var physicallyInstalledMemory = SystemHelper.PhysicallyInstalledSystemMemory;

            if (cfgRoot != null)
            {

                var rscCacheEnabled = cfgRoot.GetConfiguration<BoolValue>(ConfigurationPath, ResourceCacheEnabled);
                if (rscCacheEnabled != null)
                {
                    Enabled = rscCacheEnabled.Value;
                }
                else
                {
                    Enabled = true;
                    cfgRoot.SaveBool(ResourceCacheEnabled, Enabled, ConfigurationPath);
                }


                var rscUpperCacheThreshold = cfgRoot.GetConfiguration<UInt64Value>(ConfigurationPath, ResourceUpperCacheThreshold);
                if (rscUpperCacheThreshold != null)
                {
                    // Saved thresholds are megabytes; shifting left by 20 yields bytes.
                    UpperCacheThreshold = rscUpperCacheThreshold.Value << Shift1M;
                }
                else
                {
                    UpperCacheThreshold = physicallyInstalledMemory/2*MB;
                    cfgRoot.SaveUInt64(ResourceUpperCacheThreshold, UpperCacheThreshold >> Shift1M, ConfigurationPath);
                }

                var rscLowerCacheThreshold = cfgRoot.GetConfiguration<UInt64Value>(ConfigurationPath, ResourceLowerCacheThreshold);
                if (rscLowerCacheThreshold != null)
                {
                    LowerCacheThreshold = rscLowerCacheThreshold.Value << Shift1M;
                }
                else
                {
                    LowerCacheThreshold = (ulong) (UpperCacheThreshold*0.6666);
                    cfgRoot.SaveUInt64(ResourceLowerCacheThreshold, LowerCacheThreshold >> Shift1M, ConfigurationPath);
                }

                var rscPurgeIntervall = cfgRoot.GetConfiguration<TimeSpanValue>(ConfigurationPath, ResourcePurgeIntervall);
                if (rscPurgeIntervall != null)
                {
                    PurgeIntervall = rscPurgeIntervall.Value;
                }
                else
                {
                    PurgeIntervall = TimeSpan.FromSeconds(10);
                    cfgRoot.SaveTimeSpan(ResourcePurgeIntervall, PurgeIntervall, ConfigurationPath);
                }
            }

            Log.InfoFormat("physical memory: {0} MB", physicallyInstalledMemory);
            Log.InfoFormat("cache threshold  lower={0} MB  upper={1} MB", LowerCacheThreshold / MB, UpperCacheThreshold / MB);
            Log.InfoFormat("test delta={0}", PurgeIntervall);
            Log.InfoFormat("enabled={0}", Enabled);

            FirstTimerLog = true;
        }

        /// <summary>
        /// upperlimit is a fraction of installed memory, lowerlimit a fraction of the upper
        /// threshold and timerdelta a number of seconds. cacheConfigurationRoot must not be null,
        /// since the saves below dereference it. Example: 16384 MB with 0.5 and 0.75 gives upper
        /// 8192 MB and lower 6144 MB.
        /// </summary>
        public void SetCacheConfiguration(Tool cacheConfigurationRoot, float upperlimit, float lowerlimit, int timerdelta)
        {
            CacheConfigurationRoot = cacheConfigurationRoot;
            var cfgRoot = cacheConfigurationRoot;

            Log.Info("Set Cache Configuration");
            var physicallyInstalledMemory = SystemHelper.PhysicallyInstalledSystemMemory;

            // An upper fraction outside 0.01 to 1.0 or a zero delta turns caching off. Both
            // thresholds become 0, which leaves Valid false, and the 0 s interval still makes the
            // timer tick every second.
            if (upperlimit < 0.01 || 1.0 < upperlimit || timerdelta == 0)
            {
                // disable caching
                UpperCacheThreshold = 0;
                LowerCacheThreshold = 0;
                Enabled = false;
                PurgeIntervall = TimeSpan.FromSeconds(0);
            }
            else
            {
                // The megabyte product is truncated before scaling to bytes, so the upper
                // threshold is a whole number of megabytes.
                UpperCacheThreshold = (ulong) (physicallyInstalledMemory*upperlimit)*MB;
                LowerCacheThreshold = (ulong) (UpperCacheThreshold*lowerlimit);
                Enabled = true;
            }

            cfgRoot.SaveBool(ResourceCacheEnabled, Enabled, ConfigurationPath);
            cfgRoot.SaveUInt64(ResourceUpperCacheThreshold, UpperCacheThreshold >> Shift1M, ConfigurationPath);
            cfgRoot.SaveUInt64(ResourceLowerCacheThreshold, LowerCacheThreshold >> Shift1M, ConfigurationPath);

            // A negative delta keeps the current interval and leaves the saved one as it was.
            if (0 <= timerdelta)
            {
                PurgeIntervall = TimeSpan.FromSeconds(timerdelta);
                cfgRoot.SaveTimeSpan(ResourcePurgeIntervall, PurgeIntervall, ConfigurationPath);
            }

            Log.InfoFormat("physical memory: {0} MB", physicallyInstalledMemory);
            Log.InfoFormat("cache threshold  lower={0} MB  upper={1} MB", LowerCacheThreshold / MB, UpperCacheThreshold / MB);
            Log.InfoFormat("test delta={0}", PurgeIntervall);
            Log.InfoFormat("enabled={0}", Enabled);

            FirstTimerLog = true;
        }

        //-------------------------------------------------------------------------
        private bool FirstTimerLog;

        //-------------------------------------------------------------------------
        private void ActivateGC()
        {
        }

        //-------------------------------------------------------------------------
        public Func<TValue, Boolean> ReleaseSelector;

        /// <summary>
        /// True from the tick on which the heap passes the upper threshold until a tick finds it at
        /// or below the lower one. This gap keeps the controller from toggling around a single
        /// limit.
        /// </summary>
        private bool AdvanceLowerThreshold;
        /// <summary>
        /// Consecutive Fibonacci numbers: each tick of a release phase adds the previous count to
        /// the current one.
        /// </summary>
        private const UInt64 initialReleaseCount1 = 6765;
        private const UInt64 initialReleaseCount = 10946;
        private const UInt64 maxReleaseCount = 100000;

        /// <summary>
        /// Number of objects released by the previous call. It starts at 1, so the first call
        /// always logs.
        /// </summary>
        UInt64 m_LastCount = 1;
        UInt64 releaseCount1 = 6765;
        UInt64 releaseCount = 10946;
        /// <summary>
        /// The budget is spread over the caches in list order, and each cache is asked for what is
        /// left: with 10946, if the first cache releases 4000, the second is asked for 6946. The
        /// loop stops once the budget is met. The parameter hides the field of the same name.
        /// </summary>
        private void ReleaseSomeObjects(ulong releaseCount)
        {
            var totalWatch = new Stopwatch();
            totalWatch.Start();

            var totalObj = (UInt64)0;

            foreach (var cache in m_Caches)
            {
                if (totalObj >= releaseCount) break;
                totalObj += cache.ReleaseObjects(releaseCount - totalObj, ReleaseSelector);
            }

            ActivateGC();
            // Logs when this call or the previous one released anything, so a run of empty calls
            // logs only its first call.
            if ((totalObj > 0) || (m_LastCount > 0))
                Log.InfoFormat("ReleaseSomeObjects Heap:  {0},  {1} Objects released,  Runtime: {2} gccc2: {3}", GS.GetTotalMemory(false) >> Shift1M, totalObj, totalWatch.Elapsed, currCollectionCount);

            m_LastCount = totalObj;
        }

        /// <summary>
        /// Asks every cache to hold its released objects again and sums what they report. The
        /// caller ignores the returned count.
        /// </summary>
        private UInt64 HoldReleasedObjects()
        {
            var totalObj = (UInt64)0;

            foreach (var cache in m_Caches)
                totalObj += cache.HoldReleasedObjects();

            Log.InfoFormat("HoldReleasedObjects Heap:  {0},  {1} Objects on hold gccc2: {2}", GS.GetTotalMemory(false) >> Shift1M, totalObj, currCollectionCount);

            return totalObj;
        }

        private int m_PrevCollectionCount;
        private System.Timers.Timer m_PurgeIntervallTimer;
        private int currCollectionCount;
        /// <summary>
        /// Runs on a thread-pool thread because no synchronizing object is set. The finally block
        /// restarts the one-shot timer, so ticks never overlap and the timer keeps running while
        /// disabled or after the body throws.
        /// </summary>
        private void PurgeTestTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (FirstTimerLog)
                {
                    Log.InfoFormat("PurgeTestTimerElapsed enabled={0} Valid={1}", Enabled, Valid);
                    FirstTimerLog = false;
                }

                if (Enabled && Valid)
                {
                    // check for new Collection since last test
                    currCollectionCount = GS.CollectionCount(2);
                    // Counts generation-2 collections. currCollectionCount feeds the log lines of
                    // the release and hold calls.
                    int delta = currCollectionCount - m_PrevCollectionCount;
                    if (delta >= 0)
                        m_PrevCollectionCount = currCollectionCount;

                    // get Memory in use
                    var allocatedMemory = (UInt64)GS.GetTotalMemory(false);

                    // collect objects if needed
                    if (AdvanceLowerThreshold)
                    {
                        // Example with upper 8 GB and lower 6 GB: after a tick at 9 GB, each tick
                        // above 6 GB releases 17711, 28657, 46368, 75025 and then 100000. At 6 GB
                        // or below the phase ends and released objects are held.
                        if (allocatedMemory > LowerCacheThreshold)
                        {
                            if (releaseCount < maxReleaseCount)
                            {
                                var tmp = releaseCount1;
                                releaseCount1 = releaseCount;
                                releaseCount += tmp;

                                // The step after 75025 gives 121393, which is capped at 100000.
                                // Later ticks skip the growth because the count is no longer below
                                // the cap.
                                if (maxReleaseCount < releaseCount) releaseCount = maxReleaseCount;
                            }
                            ReleaseSomeObjects(releaseCount);
                        }
                        else
                        {
                            AdvanceLowerThreshold = false;
                            HoldReleasedObjects();
                        }
                    }
                    else
                    {
                        // Outside a release phase only the upper threshold matters; memory between
                        // the thresholds changes nothing.
                        if (allocatedMemory > UpperCacheThreshold)
                        {
                            // first release steps
                            releaseCount1 = initialReleaseCount1;
                            // Every phase restarts from the initial pair, so the first tick of a
                            // phase releases 10946.
                            releaseCount = initialReleaseCount;

                            AdvanceLowerThreshold = true;
                            ReleaseSomeObjects(releaseCount);
                        }
                    }
                }
            }
            finally {
                m_PurgeIntervallTimer.Start();
            }
        }
    }
}
