using log4net;
using TORDAVAN.General;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Aggregates several FlickerUnits and forwards every call only to the ones that opened
    /// successfully.
    /// </summary>
    public class MultiFlickerUnit : FlickerUnit
    {

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly FlickerUnit[] _flickerUnits;
        private FlickerUnit[] _openUnits;

        /// <summary>
        /// The composite has no adapter of its own. adapterNames must be at least as long as
        /// adapter, or the loop throws.
        /// </summary>
        public MultiFlickerUnit(SerialAdapter[] adapter, string[] adapterNames) : base(null, "MultiFlicker")
        {
            _flickerUnits = new FlickerUnit[adapter.Length];
            for (int i = 0; i < adapter.Length; i++)
            {
                _flickerUnits[i] = new FlickerUnit(adapter[i], adapterNames[i]);
            }
            this.m_HeadNr = 1;
            this.m_HeadSpeed = 0;
        }

        public override int DataFormat
        {
            get
            {
                // Returns -1 when no unit is open or when the open units disagree.
                if (_openUnits == null || _openUnits.Length < 1)
                {
                    return -1;
                }
                else
                {
                    int format = _openUnits[0].DataFormat;
                    for (int i = 1; i < _openUnits.Length; i++)
                    {
                        if (_openUnits[i].DataFormat != format)
                        {
                            return -1;
                        }
                    }
                    return format;
                }
            }
            set
            {
                // Before _Open or after _Close the new value is silently dropped. It is also never
                // applied to units that failed to open.
                if (_openUnits == null)
                {
                    return;
                }
                foreach (var unit in _openUnits)
                {
                    unit.DataFormat = value;
                }
            }
        }

        public override int Oversampling
        {
            get
            {
                if (_openUnits == null || _openUnits.Length < 1)
                {
                    return -1;
                }
                else
                {
                    int oversampl = _openUnits[0].Oversampling;
                    for (int i = 1; i < _openUnits.Length; i++)
                    {
                        if (_openUnits[i].Oversampling != oversampl)
                        {
                            return -1;
                        }
                    }
                    return oversampl;
                }
            }
            set
            {
                if (_openUnits == null)
                {
                    return;
                }
                foreach (var unit in _openUnits)
                {
                    unit.Oversampling = value;
                }
            }
        }

        public override int Range
        {
            get
            {
                if (_openUnits == null || _openUnits.Length < 1)
                {
                    return -1;
                }
                else
                {
                    int r = _openUnits[0].Range;
                    for (int i = 1; i < _openUnits.Length; i++)
                    {
                        // A mismatch counts only while the first unit's range is below 100. For
                        // example, ranges 120 and 80 give 120, while 50 and 80 give -1.
                        if (_openUnits[i].Range != r && r < 100)
                        {
                            return -1;
                        }
                    }
                    return r;
                }
            }
            set
            {
                if (_openUnits == null)
                {
                    return;
                }
                foreach (var unit in _openUnits)
                {
                    unit.Range = value;
                }
            }
        }

        public override int SamplingRate
        {
            get
            {
                if (_openUnits == null || _openUnits.Length < 1)
                {
                    return -1;
                }
                else
                {
                    int rate = _openUnits[0].SamplingRate;
                    for (int i = 1; i < _openUnits.Length; i++)
                    {
                        if (_openUnits[i].SamplingRate != rate)
                        {
                            return -1;
                        }
                    }
                    return rate;
                }
            }
            set
            {
                if (_openUnits == null)
                {
                    return;
                }
                foreach (var unit in _openUnits)
                {
                    unit.SamplingRate = value;
                }
            }
        }

        public override void _Close()
        {
            if (_openUnits == null)
            {
                Log.Info("Nothing to close. No open unit found.");
                return;
            }
            foreach (var unit in _openUnits)
            {
                if (unit == null)
                {
                    Log.Error("Flicker unit not found. Cannot close unit!");
                    continue;
                }
                unit._Close();
            }
            Log.Info("All flicker units closed.");
            // Clearing this makes the property setters no-ops and the getters return -1.
            _openUnits = null;
        }

        public override Result _GetResult(MeasureParameter measureParameter = null)
        {
            List<ResultFlicker> resFlickers = new List<ResultFlicker>();
            List<Task<ResultMultiFlicker>> tasks = new List<Task<ResultMultiFlicker>>();
            // Requires a prior _Open. After _Close, _openUnits is null and this loop throws.
            foreach (var unit in _openUnits)
            {
                // A result that is not a ResultMultiFlicker becomes null here and ends up as a
                // null slot.
                Task<ResultMultiFlicker> t = new Task<ResultMultiFlicker>(() => (unit._GetResult(measureParameter)) as ResultMultiFlicker);
                t.Start();
                tasks.Add(t);
            }
            // Polling with DoEvents keeps the Windows Forms message loop responsive, where a
            // blocking wait would freeze the UI. Each pass sleeps 50 ms per unfinished task.
            bool wait = false;
            while (!wait)
            {
                wait = true;
                foreach (var t in tasks)
                {
                    if (!t.IsCompleted)
                    {
                        wait = false;
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(50);
                    }
                }
            }
            foreach (var t in tasks)
            {
                // If a unit threw, Result rethrows its exception wrapped in an AggregateException.
                ResultMultiFlicker r = t.Result;
                // One slot per open unit, in _openUnits order, so indexes stay aligned even when a
                // unit delivers nothing.
                if (r?.Results != null && r.Results.Length == 1)
                {
                    resFlickers.Add(r.Results[0]);
                }
                else
                {
                    // Nicht komplett, aber sollte klappen
                    resFlickers.Add(null);
                }
            }
            // Wir haben hier ja nur ein Element je ResultFlicker, weil
            // von einer einzelnen Unit kommen.
            return new ResultMultiFlicker(0, resFlickers.ToArray());
        }

        /// <summary>
        /// Polls all flicker units. Marks their head nummers.
        /// </summary>
        public override bool _Initialize()
        {
            // Succeeds if at least one open unit responds; failures are only logged.
            int numberOk = 0;
            int numberFail = 0;
            foreach (var unit in _openUnits)
            {
                if (unit._Initialize())
                {
                    numberOk++;
                }
                else
                {
                    numberFail++;
                }
            }
            if (numberFail > 0)
            {
                if (numberOk > 0)
                {
                    Log.Warn($"Cannot initialize all flicker units. Only {numberOk} from {numberOk + numberFail} flicker units are responding!");
                }
                else
                {
                    Log.Error($"Cannot initialize flicker units. No flicker unit is responding.");
                }
            }
            else
            {
                Log.Info($"All flicker units initialized.");
            }
            return numberOk > 0;
        }

        public override bool _Open()
        {
            int numberOk = 0;
            int numberFail = 0;
            List<FlickerUnit> openUnits = new List<FlickerUnit>();
            // Every call rebuilds the open set, so units that fail now drop out even if they were
            // open before.
            foreach (var unit in _flickerUnits)
            {
                if (unit._Open())
                {
                    numberOk++;
                    openUnits.Add(unit);
                }
                else
                {
                    numberFail++;
                }
            }
            if (numberFail > 0)
            {
                if (numberOk > 0)
                {
                    Log.Warn($"Cannot open all flicker units. Only {numberOk} from {numberOk + numberFail} flicker units are responding!");
                }
                else
                {
                    Log.Error($"Cannot open flicker units. No flicker unit is responding.");
                }
            }
            // Assigned even when nothing opened, giving an empty array rather than null.
            _openUnits = openUnits.ToArray();
            return numberOk > 0;
        }

        public override void _SetAbort(bool abort)
        {
            foreach (var unit in _openUnits)
            {
                unit._SetAbort(abort);
            }
        }

        public override void Purge()
        {
            foreach (var unit in _openUnits)
            {
                unit.Purge();
            }
        }

        public override bool Ranging()
        {
            bool range = true;
            foreach (var unit in _openUnits)
            {
                // The non-short-circuit &= still calls every unit after a failure. The result is
                // true only if all units succeed.
                range &= unit.Ranging();
            }
            return range;
        }

        public override bool SetRange(int newRange)
        {
            bool range = true;
            foreach (var unit in _openUnits)
            {
                range &= unit.SetRange(newRange);
            }
            return range;
        }
    }
}
