using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// Machine-wide figures: from performance counters where the system has them, else from /proc (Linux)
    /// </summary>
    public static class MachineMetrics
    {
        #region Variables

        private static readonly object m_Lock = new object();
        private static long m_LastCPUTotal = 0;
        private static long m_LastCPUIdle = 0;

        #endregion

        #region Counters

        /// <summary>
        /// the counter of the whole machine's processor time, or null where the system has none
        /// </summary>
        public static PerformanceCounter InitTotalCPUCounter()
        {
            return InitCounter("Processor", "% Processor Time", "_Total");
        }

        /// <summary>
        /// the counter of the machine's free memory in KB, or null where the system has none (as on Mono)
        /// </summary>
        public static PerformanceCounter InitFreeRAMCounter()
        {
            return InitCounter("Memory", "Available KBytes", String.Empty);
        }

        private static PerformanceCounter InitCounter(string Category, string Counter, string Instance)
        {
            try
            {
                PerformanceCounter aCounter = new PerformanceCounter(Category, Counter, Instance, true);
                aCounter.NextValue();
                //Mono answers counters it does not implement with 0; free memory or a processor counter whose raw value is 0 is not real
                if (aCounter.RawValue == 0)
                {
                    aCounter.Dispose();
                    return null;
                }
                return aCounter;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Figures

        /// <summary>
        /// percent of the machine's processor time in use since the last call (counter, else /proc/stat)
        /// </summary>
        public static int GetTotalCPUPercentage(PerformanceCounter TotalCPUCounter)
        {
            if (TotalCPUCounter != null)
                return (int)Math.Round(TotalCPUCounter.NextValue());
            if (!File.Exists("/proc/stat"))
                return 0;
            long[] aFields = File.ReadLines("/proc/stat").First().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
            long aTotal = aFields.Take(8).Sum();
            long anIdle = aFields[3] + (aFields.Length > 4 ? aFields[4] : 0);
            lock (m_Lock)
            {
                long aTotalDelta = aTotal - m_LastCPUTotal;
                long anIdleDelta = anIdle - m_LastCPUIdle;
                m_LastCPUTotal = aTotal;
                m_LastCPUIdle = anIdle;
                return aTotalDelta <= 0 ? 0 : (int)Math.Round(100.0 * (aTotalDelta - anIdleDelta) / aTotalDelta);
            }
        }

        /// <summary>
        /// the machine's free memory in KB (counter, else MemAvailable of /proc/meminfo)
        /// </summary>
        public static long GetFreeRAM(PerformanceCounter FreeRAMCounter)
        {
            if (FreeRAMCounter != null)
                return (long)FreeRAMCounter.NextValue();
            if (!File.Exists("/proc/meminfo"))
                return 0;
            string aLine = File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemAvailable:")) ?? File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemFree:"));
            return long.Parse(aLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
        }

        #endregion
    }
}
