/*
 * Exposes one cycle found by the blink analysis to COM clients as a read-only object. The wrapped
 * Tools.Lighting.SignalProcessing.SingleBlinkCycle is kept in the base class field
 * m_WrappedObject. Each property reads straight through to it on every call, so nothing is cached
 * here. BlinkSignal.Analyze creates one of these per detected cycle.
 */
using ZALDEDEX.Logging;
using System;
using Tools.Lighting.SignalProcessing;

namespace SYREREX
{
    /// <summary>
    /// Single cycle of a Blink-Signal
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IAOBase), typeof(IBlinkCycle))]
    [System.Runtime.InteropServices.Guid("883E74AA-A6A3-4939-974A-20EE5FF36275")]
    public sealed class BlinkCycle : AOBase, IBlinkCycle
    {
        /// <summary>
        /// Typed view of m_WrappedObject. The getter casts on every read, so it throws
        /// InvalidCastException if the base field holds anything other than a SingleBlinkCycle.
        /// </summary>
        internal Tools.Lighting.SignalProcessing.SingleBlinkCycle _SingleBlinkCycle
        {
            get
            {
                return (Tools.Lighting.SignalProcessing.SingleBlinkCycle)m_WrappedObject;
            }
            set
            {
                m_WrappedObject = value;
            }
        }

        /// <summary>
        /// The constructor is internal, so COM clients cannot create a cycle themselves. They get
        /// one from BlinkSignal.GetBlinkCycle instead.
        /// </summary>
        internal BlinkCycle(Tools.Lighting.SignalProcessing.SingleBlinkCycle singleBlinkCycle)
        {
            _SingleBlinkCycle = singleBlinkCycle;
        }

        public double SamplingRate
        {
            get
            {
                return _SingleBlinkCycle.SamplingRate;
            }
        }

        public double RampUpTime_ms
        {
            get
            {
                return _SingleBlinkCycle.RampUpTime_ms;
            }
        }

        public double MaxLuminance
        {
            get
            {
                return _SingleBlinkCycle.MaxLuminance;
            }
        }

        public double[] Color
        {
            get
            {
                return _SingleBlinkCycle.Color;
            }
        }

        public double AverageLuminance
        {
            get
            {
                return _SingleBlinkCycle.AverageLuminance;
            }
        }

        public double OnTime
        {
            get
            {
                return _SingleBlinkCycle.OnTime;
            }
        }

        public double[] Time
        {
            get
            {
                return _SingleBlinkCycle.Time;
            }

        }

        public double Time5Percent_ms
        {
            get
            {
                return _SingleBlinkCycle.Time5Percent_ms;
            }

        }


        public double Time95Percent_ms
        {
            get
            {
                return _SingleBlinkCycle.Time95Percent_ms;
            }

        }

        /// <summary>
        /// Unlike the properties above, X, Y, Z and T go through the cycle's Signal member, so they
        /// throw NullReferenceException if Signal is null.
        /// </summary>
        public double[] X
        {
            get
            {
                return _SingleBlinkCycle.Signal.X;
            }
        }

        public double[] Y
        {
            get
            {
                return _SingleBlinkCycle.Signal.Y;
            }
        }

        public double[] Z
        {
            get
            {
                return _SingleBlinkCycle.Signal.Z;
            }
        }

        public double[] T
        {
            get
            {
                return _SingleBlinkCycle.Signal.T;
            }
        }
    }
}
