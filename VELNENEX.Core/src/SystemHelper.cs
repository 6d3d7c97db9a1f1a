/*
 * Reports the machine's physical memory in megabytes. It reads the Linux MemTotal entry first and
 * falls back to the Windows memory status call; it returns 0 when neither source gives a value.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace VELNENEX.Core
{
    /// <summary> facts about the machine the database runs on </summary>
    public static class SystemHelper
    {
        /// <summary>
        /// A managed copy of the Windows memory status structure. Sequential layout keeps the
        /// fields in the order kernel32 fills them, and because it is a class it is passed by
        /// reference, so the filled values come back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class MEMORYSTATUSEX
        {
            /// <summary>
            /// The call expects dwLength to hold the structure size beforehand, so the size is set
            /// when the object is built.
            /// </summary>
            public uint dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX buffer);

        /// <summary> physical memory of the machine in MB (MemTotal of /proc/meminfo, or the Windows memory status) </summary>
        public static ulong PhysicallyInstalledSystemMemory
        {
            get
            {
                const string meminfo = "/proc/meminfo";
                if (File.Exists(meminfo))
                {
                    foreach (string line in File.ReadAllLines(meminfo))
                    {
                        if (line.StartsWith("MemTotal:"))
                        {
                            // Example: "MemTotal:   16318480 kB" splits into three parts, and
                            // 16318480 kB / 1024 = 15936 MB. A line that does not parse falls
                            // through to the Windows path.
                            string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            ulong kb;
                            if (parts.Length >= 2 && ulong.TryParse(parts[1], out kb))
                                return kb / 1024;
                        }
                    }
                }
                MEMORYSTATUSEX status = new MEMORYSTATUSEX();
                // The platform is tested first, so kernel32 is only called on Windows.
                // ullTotalPhys is in bytes, and a right shift by 20 divides by 1048576 to give MB.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && GlobalMemoryStatusEx(status))
                    return status.ullTotalPhys >> 20;
                return 0;
            }
        }
    }
}
