/*
 * Takes one sample of machine and process metrics per call and publishes it three ways. It becomes
 * LatestMetrics, it is sent as a NotifyOfMetricsReportedRequestMessage to every execution client
 * over CommBridge, and, while a marker file exists beside the executable, it is appended as a line
 * to a metrics log. The two performance counters are created once in the constructor and handed to
 * every new metrics object. When the working set is large, a pass also asks for a garbage
 * collection, at most once every two minutes. It then sleeps out the rest of one second.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using BelveNex.Utilities.v11;
using BelveNex.Constructs.v11;
using BelveNex.Communications.Server;
using BelveNex.Messages.WCF;

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// Background thread to write Metrics to the log every so often
    /// </summary>
    public class ManagementServerMetricReportingThread : ThreadBase
    {
        #region Variables

        private const string BPASMAN_METRICS_PROFILING_INPUTFILENAME = "BPASMAN_Debug_MetricsProfiling.xml";

        private const bool ENABLE_METRICS_LOGGING_DEFAULT = false;
        private const bool ENABLE_METRICSTHREAD_PROFILING_DEFAULT = false;
        private const string METRICS_LOGGING_FILENAME_DEFAULT = "[BPAS_MAN.exe - Metrics]";
        private const string METRICSTHREAD_PROFILING_FILENAME_DEFAULT = "[BPAS_MAN.exe - Metrics thread profile]";
        /// <summary>
        /// Presence of this file, checked on every pass, turns metrics logging on or off while the
        /// server runs.
        /// </summary>
        private string m_InputFile = string.Format("{0}{1}", InfoManager.GetExePath(), BPASMAN_METRICS_PROFILING_INPUTFILENAME);
        private string CONFIG_FILE = string.Format("{0}{1}", InfoManager.GetExePath(), "BPAS_MAN.debug.xml");
        private int m_CheckTagsCount = 0;
        private bool ENABLE_METRICS_LOGGING = false;
        private string METRICS_LOGGING_FILENAME = METRICS_LOGGING_FILENAME_DEFAULT;
        private bool ENABLE_METRICSTHREAD_PROFILING = false;
        private string METRICSTHREAD_PROFILING_FILENAME = METRICSTHREAD_PROFILING_FILENAME_DEFAULT;

        /// <summary>
        /// Seconds waited per pass. With 1, the wait loop below runs once, and only its shortened
        /// first sleep applies.
        /// </summary>
        private const int FREQUENCY = 1; //1 second

        private const string HEADER = "\r\n\r\n" +
                    "Date Time [Total CPU %, Free KB] [Process CPU %, Process Working Set KB, Process Private Working Set KB, Process Handles, Process Threads]\r\n\r\n";
      
        public CommunicationBridgeBase CommBridge = null;

        public string EventLogSourceName = string.Empty;

        DateTime m_StartTime = DateTime.UtcNow; //time the server is launched, so we can calculate Uptime.
        /// <summary>
        /// Moves forward only when more than a minute has passed, so the uptime column is written
        /// about once a minute.
        /// </summary>
        DateTime m_LastUpdate = DateTime.UtcNow; //last time the timestamp was printed
        Stopwatch theStopwatch = null;

        bool m_Logging_FirstLine = true;
        bool m_Profiling_FirstLine = true;
        PerformanceCounter m_TotalCPUCounter = null;
        PerformanceCounter m_FreeRAMCounter = null;

        #endregion

        #region Accessors

        /// <summary>
        /// Replaced as a whole each pass, and the previous object is cleaned up after the swap.
        /// </summary>
        public ManagementServerMetrics LatestMetrics = null; //latest metrics

        //because we now run as a 64-bit process, we no longer need to worry about GC,
        //but I still left this to profile garbage collections if anything.
        //we can tweak this as necessary.
        DateTime LastGC = DateTime.MinValue;
        /// <summary>
        /// Minimum minutes between requested collections. LastGC starts at DateTime.MinValue, so
        /// the first oversized pass always collects.
        /// </summary>
        const int GC_INTERVAL = 2; //minutes
        
        #endregion

        #region Initialization Methods

        public ManagementServerMetricReportingThread()
        {
            this.m_ThreadName = "Metric Reporting Thread";
            this.m_ThreadPriority = ThreadPriority.BelowNormal;
            theStopwatch = new Stopwatch();

            m_TotalCPUCounter = MachineMetrics.InitTotalCPUCounter();
            m_FreeRAMCounter = MachineMetrics.InitFreeRAMCounter();
        }

        #endregion

        #region Thread Management

        #region Interface

        #region Thread Management Methods

        protected override void DoWorkHere()
        {
            // 209715200 bytes is 200 × 1024 × 1024. The threshold is compared with
            // theMetrics.WorkingSet.
            long BiggestWorkingSet = 209715200;// 200 MB
            TimeSpan PrintTimestampInterval = new TimeSpan(0, 1, 0); //print timestamp every 1 minutes
            TimeSpan diff = TimeSpan.Zero;

            // Times the work of the pass, so the closing sleep can subtract it.
            theStopwatch.Restart();
            ManagementServerMetrics theMetrics = new ManagementServerMetrics();
            try
            {
                DateTime now = DateTime.UtcNow;
                theMetrics.TimeStamp = now;

                //update the Uptime of the server.
                TimeSpan uTime = now - m_StartTime;
                theMetrics.SetUptime(uTime);
                diff = now - m_LastUpdate;
                if (diff > PrintTimestampInterval)
                    m_LastUpdate = DateTime.UtcNow;

                theMetrics.FreeRAMCounter = m_FreeRAMCounter;
                theMetrics.TotalCPUCounter = m_TotalCPUCounter;
                theMetrics.GatherMetrics();

                theMetrics.ConnectedClientsCount = 0;

                //save the count of connected clients, normally also for agents but we don't have agents
                //clear out the old metrics.
                theMetrics.CommBridgeConnected = this.CommBridge.Connected;
                // New metrics are published before the old object is cleaned up, so LatestMetrics
                // never points at a cleaned-up instance.
                ManagementServerMetrics oldMetrics = LatestMetrics;
                LatestMetrics = theMetrics;
                if (oldMetrics != null)
                {
                    oldMetrics.CleanUp();
                    oldMetrics = null;
                }

                if (theMetrics.WorkingSet > BiggestWorkingSet)
                {
                    //if the GC is collecting too frequently, programs can experience performance issues.
                    //so throttle the GC.
                    if (DateTime.Now > LastGC.AddMinutes(GC_INTERVAL))
                    {
                        // The collection runs on a task, so the reporting pass does not wait for
                        // it.
                        Task.Factory.StartNew(() => GC.Collect());
                        LastGC = DateTime.Now;
                    }
                }

                ENABLE_METRICS_LOGGING = File.Exists(m_InputFile);
                if (ENABLE_METRICS_LOGGING)
                {
                    string timestamp = string.Empty;
                    if (diff > PrintTimestampInterval)
                        timestamp = "{0} [{1:D4}, {2:D7}] [{3:D4}, {4:D7}, {5:D7}, {6:D4}, {7:D3}] [{8}]\r\n"; //print the uptime every minute
                    else
                        timestamp = "{0} [{1:D4}, {2:D7}] [{3:D4}, {4:D7}, {5:D7}, {6:D4}, {7:D3}]\r\n";
                    string details = string.Format(timestamp,
                                    theMetrics.TimeStamp,
                                    theMetrics.TotalCPUPercentage, theMetrics.FreeRAM,
                                    theMetrics.CPUPercentage, theMetrics.WorkingSet,
                                    theMetrics.PrivateMemory, theMetrics.HandleCount,
                                    theMetrics.ThreadCount,
                                    theMetrics.Uptime);
                    // m_Logging_FirstLine is a field passed by ref. Whatever AppendLineToFile sets
                    // it to carries over to the next pass, together with HEADER.
                    InfoManager.AppendLineToFile(String.Format("{0}\\", InfoManager.ServerDatabaseFolder), METRICS_LOGGING_FILENAME, details, ref m_Logging_FirstLine, HEADER);
                }

                NotifyOfMetricsReportedRequestMessage theMessage = new NotifyOfMetricsReportedRequestMessage();
                theMessage.MetricsSource = MetricsSource.BPAManagementServer;
                theMessage.Metrics = theMetrics;
                this.CommBridge.SendMessageToAllClientsOfTypeRequested(theMessage, ClientType.Execution);

                // Cycles through 0 to 59, one step per successful pass.
                m_CheckTagsCount = (m_CheckTagsCount + 1) % 60;
            }
            catch (Exception ex)
            {
                // Errors from the handler itself are swallowed, so a failing pass never lets an
                // exception leave DoWorkHere.
                try //wrap in try-catch for garbage collection while shutting down
                {
                    ExceptionManager.HandleServerException(this.EventLogSourceName, ex);
                }
                catch {}
            }
            theStopwatch.Stop();

            for (int i = 0; i < FREQUENCY; i++)
            {
                if (m_Terminated)
                {
                    break;
                }
                else if (i == 0)
                {
                    // Sleeps whatever is left of one second. If the pass took 230 ms, it sleeps
                    // 770 ms. If it took 1500 ms, Math.Max gives 0 and there is no sleep.
                    int SleepInMilliseconds = Math.Max(0, (1000 - (int)theStopwatch.ElapsedMilliseconds));
                    Thread.Sleep(SleepInMilliseconds);
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
        }

        #endregion
        #endregion

        #endregion
    }
}
