using System;
using System.Diagnostics;
using System.IO;

namespace ELVIFEN.Tools.Sys
{
    /// <summary>
    /// Memory figures of the machine, used to decide whether large image buffers can be kept.
    /// </summary>
    public static class PerformanceInfo
    {
        /// <summary>
        /// Physical memory that is available for new allocations, in MiB. On Linux it is read
        /// from /proc/meminfo (MemAvailable), elsewhere from the "Memory\Available MBytes" counter.
        /// </summary>
        public static long GetPhysicalAvailableMemoryInMiB()
        {
            const string meminfo = "/proc/meminfo";
            if (File.Exists(meminfo))
            {
                foreach (string line in File.ReadAllLines(meminfo))
                {
                    if (line.StartsWith("MemAvailable:", StringComparison.Ordinal))
                    {
                        string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        // the value is given in kB
                        return long.Parse(parts[1]) / 1024;
                    }
                }
            }
            using (PerformanceCounter counter = new PerformanceCounter("Memory", "Available MBytes"))
            {
                return (long)counter.NextValue();
            }
        }
    }
}
