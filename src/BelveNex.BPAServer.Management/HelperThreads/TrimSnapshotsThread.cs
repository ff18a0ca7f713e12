using System.Threading;
using BelveNex.BPAServer.DataManager;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Utilities.v11;

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// Background thread that periodically trims the stored snapshots
    /// </summary>
    public class TrimSnapshotsThread : ThreadBase
    {
        #region Variables
        public IBPAServerDataManager DataManager = null;
        const int INTERVAL_IN_SECONDS = 600;
        #endregion

        #region Initialization

        /// <summary>
        /// default constructor
        /// </summary>
        public TrimSnapshotsThread()
        {
            this.m_ThreadName = "Snapshots trimming Thread";
            this.m_ThreadPriority = ThreadPriority.Lowest;
        }

        #endregion

        /// <summary>
        /// where the work for this thread is performed
        /// </summary>
        protected override void DoWorkHere()
        {
            // Trims with the data manager's own VersionTrimValue and behaviour. It then waits 600
            // seconds, ten minutes, in one-second steps, so a stop request ends the wait within a
            // second.
            DataManager.TrimSnapshots();
            for (int i = 0; i < INTERVAL_IN_SECONDS; i++)
            {
                if (m_Terminated)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(1 * 1000);
                }
            }
        }

    }
}
