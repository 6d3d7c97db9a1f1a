using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Tools.Windows
{
    /// <summary>
    /// Helpers for code that runs on a Windows Forms thread.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Waits milliseconds in slices of sliceMilliseconds, handling pending window messages
        /// between the slices so that the user interface stays responsive.
        /// </summary>
        public static void WaitAndSleep(int milliseconds, int sliceMilliseconds)
        {
            if (sliceMilliseconds < 1)
                sliceMilliseconds = 1;
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                long left = milliseconds - sw.ElapsedMilliseconds;
                if (left > 0)
                    Thread.Sleep((int)(left < sliceMilliseconds ? left : sliceMilliseconds));
            }
        }
    }
}
