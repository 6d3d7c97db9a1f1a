/*
 * Wraps a Tools.Lighting.SignalProcessing.BlinkSignal for COM clients and runs the blink analysis
 * on it. The wrapped signal lives in m_WrappedObject, and X, Y, Z, T and the rate properties read
 * through to it. Analyze splits the signal into cycles and keeps them, wrapped as BlinkCycle
 * objects, in a private array that GetBlinkCycle indexes. Analyze must therefore run first, and
 * each later call replaces the earlier cycles. SamplingRateConversion leaves this object untouched
 * and returns a new wrapper.
 */
using ZALDEDEX.Logging;
using System;
using Tools.Lighting.SignalProcessing;

namespace SYREREX
{
    /// <summary>
    /// Load and Process Blink-Signal
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IAOBase), typeof(IBlinkSignal))]
    [System.Runtime.InteropServices.Guid("74467A9C-D1E9-4CDE-950E-D4A45764F185")]
    public sealed class BlinkSignal : AOBase, IBlinkSignal
    {
        internal Tools.Lighting.SignalProcessing.BlinkSignal _BlinkSignal
        {
            get
            {
                return (Tools.Lighting.SignalProcessing.BlinkSignal)m_WrappedObject;
            }
            set
            {
                m_WrappedObject = value;
            }
        }

        internal BlinkSignal(Tools.Lighting.SignalProcessing.BlinkSignal blinkSignal)
        {
            _BlinkSignal = blinkSignal;
        }

        public double OnTrigger
        {
            get
            {
                return _BlinkSignal.OnTrigger;
            }
        }

        public double SamplingRateHz
        {
            get
            {
                return _BlinkSignal.SamplingRateHz;
            }
        }

        public double[] X 
        { 
            get 
            { 
                return _BlinkSignal.X; 
            } 
        }

        public double[] Y
        {
            get
            {
                return _BlinkSignal.Y;
            }
        }

        public double[] Z
        {
            get
            {
                return _BlinkSignal.Z;
            }
        }

        public double[] T
        {
            get
            {
                return _BlinkSignal.T;
            }
        }

        /// <summary>
        /// Null until Analyze succeeds, so GetBlinkCycle throws NullReferenceException before that.
        /// </summary>
        BlinkCycle[] BlinkCycles;

        public BlinkSignal SamplingRateConversion(double newSamplingRateHz)
        {
            return new BlinkSignal(_BlinkSignal.SamplingRateConversion(newSamplingRateHz));
        }

        /// <summary>
        /// Returns the cycle count so the caller knows the valid index range for GetBlinkCycle; for
        /// example, 5 cycles means indices 0 to 4.
        /// </summary>
        public int Analyze(double upperBlinkFrequencyLimit_Hz)
        {
            try
            {
                var blinkCycles = BlinkAnalysis.Analyze(_BlinkSignal, upperBlinkFrequencyLimit_Hz);
                Logger.Log.Info(String.Format(@"BlinkSignal.Analyze({0}) -> {1} cycles", upperBlinkFrequencyLimit_Hz, blinkCycles.Length));
                // Assigned only after BlinkAnalysis.Analyze has returned, so a failed analysis
                // leaves the previously stored cycles in place.
                BlinkCycles = new BlinkCycle[blinkCycles.Length];

                for (int i = 0; i < blinkCycles.Length; i++)
                {
                    BlinkCycles[i] = new BlinkCycle(blinkCycles[i]);
                }

                return BlinkCycles.Length;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(@"BlinkSignal.Analyze " + ex.GetType().Name + @" - " + ex.Message);
                // The exception is logged with its type name and message, then rethrown with its
                // original stack trace.
                throw;
            }
        }

        /// <summary>
        /// There is no range check here: an index outside 0 to count minus 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public BlinkCycle GetBlinkCycle(int index)
        {
            return BlinkCycles[index];
        }
    }
}
