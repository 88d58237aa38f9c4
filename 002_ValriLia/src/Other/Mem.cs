/*
 * Reports how much memory the current process uses by calling psapi's GetProcessMemoryInfo, and
 * also exposes kernel32's SetProcessWorkingSetSize. GetMemory calls GetAllMem, which returns
 * PagefileUsage in bytes, and converts the result to whole megabytes. GetAllMem returns 1 when the
 * call throws, and GetMemory treats that as a failure marker: it sets the static exint flag, and
 * every later call then returns 1 without querying again.
 */
using System;
using System.Runtime.InteropServices;

namespace ValriLia.Other
{
    public static class Mem
    {
        /// <summary>
        /// The layout uses pointer-sized size fields, matching the native struct in both 32-bit
        /// and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_MEMORY_COUNTERS
        {
            public uint cb;
            public uint PageFaultCount;
            /// <summary>
            /// UIntPtr matches SIZE_T, so these fields are 4 bytes wide in a 32-bit process and 8
            /// bytes wide in a 64-bit one.
            /// </summary>
            public UIntPtr PeakWorkingSetSize;
            public UIntPtr WorkingSetSize;
            public UIntPtr QuotaPeakPagedPoolUsage;
            public UIntPtr QuotaPagedPoolUsage;
            public UIntPtr QuotaPeakNonPagedPoolUsage;
            public UIntPtr QuotaNonPagedPoolUsage;
            public UIntPtr PagefileUsage;  // 经常会变的东西就是这个PagefileUsage
            public UIntPtr PeakPagefileUsage;
        }
        /// <summary>
        /// GetCurrentProcess returns a pseudo-handle for the calling process, and that handle does
        /// not need to be closed.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetCurrentProcess", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();
        [DllImport("psapi.dll", EntryPoint = "GetProcessMemoryInfo", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool GetProcessMemoryInfo(IntPtr hProcess, out PROCESS_MEMORY_COUNTERS Memcounters, uint size);

        /// <summary>
        /// 设置软件使用的的最大内存。
        /// </summary>
        /// <param name="proc"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);
        /// <summary>
        /// exint is static and process-wide; once it is set to 1 it is never reset, so the failure
        /// marker holds for the rest of the process's life.
        /// </summary>
        static uint exint = 0;
        /// <summary>
        /// 得到进程使用M
        /// </summary>
        /// <returns></returns>
        public static double GetMemory()
        {
            if (exint == 1)
            {
                return 1;
            }
               
            uint ml = GetAllMem();
            if (ml == 1)
                exint = 1;
            // For example, 157286400 bytes / 1048576 = 150 MB; the result is rounded to 0 decimal
            // places.
            return Math.Round(ml / 1048576.0, 0);
        }
        private static uint GetAllMem()
        {
            PROCESS_MEMORY_COUNTERS pmc;
            try
            {
                //这就是任务管理器显示的内存信息的数据来源。
                pmc = new PROCESS_MEMORY_COUNTERS();
                // GetCurrentProcess() can obtain the process ASAP.
                IntPtr intPr = GetCurrentProcess();
                // The size argument is the managed struct size, which matches the native struct
                // because the field widths follow the pointer size.
                GetProcessMemoryInfo(intPr, out pmc, (uint)Marshal.SizeOf(typeof(PROCESS_MEMORY_COUNTERS)));
                return (uint)pmc.PagefileUsage.ToUInt64();
            }
            catch (Exception ex)
            {
                // The value 1 is the marker that GetMemory checks for to stop querying.
                return 1;
            }
        }

    }
}
