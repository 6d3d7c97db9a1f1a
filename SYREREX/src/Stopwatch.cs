/*
 * Wraps a System.Diagnostics.Stopwatch in m_WrappedObject so COM clients can time operations with
 * Start, Stop, Restart and ElapsedMilliseconds.
 */
using System;

namespace SYREREX
{
    /// <summary>
    /// Stopwatch 
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IStopwatch), typeof(IAOBase))]
    [System.Runtime.InteropServices.Guid("384AE751-0A50-4D13-83C5-2984B930E67A")]
    public class Stopwatch : AOBase, IStopwatch
    {
        private System.Diagnostics.Stopwatch SW
        {
            get
            {
                return (System.Diagnostics.Stopwatch)m_WrappedObject;
            }
        }

        public Stopwatch()
        {
            this.m_WrappedObject = new System.Diagnostics.Stopwatch();
        }

        public void Start()
        {
            // Start resumes from the time already accumulated; only Restart sets it back to zero.
            this.SW.Start();
        }

        public void Stop()
        {
            this.SW.Stop();
        }

        public void Restart()
        {
            this.SW.Restart();
        }

        public double ElapsedMilliseconds
        {
            get
            {
                // The whole-millisecond long count is converted to double, so the fraction is
                // lost: 1.7 ms elapsed reads as 1.
                return this.SW.ElapsedMilliseconds;
            }
        }
    }
}
