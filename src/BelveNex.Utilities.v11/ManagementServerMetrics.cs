using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// One sample of the Management Server's process and machine figures, reported every second
    /// </summary>
    public class ManagementServerMetrics
    {
        #region Variables

        private static readonly object m_Lock = new object();
        private static TimeSpan m_LastProcessorTime = TimeSpan.Zero;
        private static DateTime m_LastSampleTime = DateTime.MinValue;

        #endregion

        #region Accessors

        /// <summary>when the sample was taken (UTC)</summary>
        public DateTime TimeStamp { get; set; }
        /// <summary>time the server has been running, as d.hh:mm:ss</summary>
        public string Uptime { get; set; }
        /// <summary>percent of the machine's processor time in use</summary>
        public int TotalCPUPercentage { get; set; }
        /// <summary>free memory of the machine in KB</summary>
        public long FreeRAM { get; set; }
        /// <summary>percent of the machine's processor time this process used since the last sample</summary>
        public int CPUPercentage { get; set; }
        /// <summary>working set of the process in bytes</summary>
        public long WorkingSet { get; set; }
        /// <summary>private memory of the process in bytes</summary>
        public long PrivateMemory { get; set; }
        /// <summary>handles (file descriptors) the process holds</summary>
        public int HandleCount { get; set; }
        /// <summary>threads of the process</summary>
        public int ThreadCount { get; set; }
        /// <summary>clients connected to the server</summary>
        public int ConnectedClientsCount { get; set; }
        /// <summary>whether the link to the Execution Server is up</summary>
        public bool CommBridgeConnected { get; set; }

        /// <summary>counter of the machine's processor time (null where the system has none); not sent</summary>
        [XmlIgnore, IgnoreDataMember]
        public PerformanceCounter TotalCPUCounter { get; set; }
        /// <summary>counter of the machine's free memory (null where the system has none); not sent</summary>
        [XmlIgnore, IgnoreDataMember]
        public PerformanceCounter FreeRAMCounter { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// sets Uptime from a time span
        /// </summary>
        public void SetUptime(TimeSpan theUptime)
        {
            Uptime = theUptime.ToString(@"d\.hh\:mm\:ss");
        }

        /// <summary>
        /// fills the figures from the current process and the machine (counters where set, else /proc)
        /// </summary>
        public void GatherMetrics()
        {
            using (Process aProcess = Process.GetCurrentProcess())
            {
                WorkingSet = aProcess.WorkingSet64;
                PrivateMemory = aProcess.PrivateMemorySize64;
                ThreadCount = aProcess.Threads.Count;
                HandleCount = aProcess.HandleCount;
                if (HandleCount == 0 && Directory.Exists("/proc/self/fd"))
                    HandleCount = Directory.GetFileSystemEntries("/proc/self/fd").Length;

                DateTime aNow = DateTime.UtcNow;
                TimeSpan aProcessorTime = aProcess.TotalProcessorTime;
                lock (m_Lock)
                {
                    double anElapsed = (aNow - m_LastSampleTime).TotalMilliseconds * Environment.ProcessorCount;
                    if (m_LastSampleTime != DateTime.MinValue && anElapsed > 0)
                        CPUPercentage = (int)Math.Round(100.0 * (aProcessorTime - m_LastProcessorTime).TotalMilliseconds / anElapsed);
                    m_LastProcessorTime = aProcessorTime;
                    m_LastSampleTime = aNow;
                }
            }
            TotalCPUPercentage = MachineMetrics.GetTotalCPUPercentage(TotalCPUCounter);
            FreeRAM = MachineMetrics.GetFreeRAM(FreeRAMCounter);
        }

        /// <summary>
        /// lets go of the counters (they belong to the reporting thread, which keeps using them)
        /// </summary>
        public void CleanUp()
        {
            TotalCPUCounter = null;
            FreeRAMCounter = null;
        }

        #endregion
    }
}
