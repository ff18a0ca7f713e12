using System.Threading;
using BelveNex.BPAServer.DataManager;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Utilities.v11;

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// Background thread that periodically queries the database to keep the connection alive
    /// </summary>
    public class DatabaseKeepAliveThread : ThreadBase
    {
        #region Variables

        public IBPAServerDataManager DataManager = null;

        #endregion

        #region Initialization

        /// <summary>
        /// default constructor
        /// </summary>
        public DatabaseKeepAliveThread()
        {
            this.m_ThreadName = "Database Keep-Alive Thread";
            this.m_ThreadPriority = ThreadPriority.Lowest;
        }

        #endregion

        /// <summary>
        /// where the work for this thread is performed
        /// </summary>
        protected override void DoWorkHere()
        {
            // 3600 one-second waits make about an hour between queries, yet a stop request is
            // still noticed within about a second.
            int second_Interval = 3600; //if we want to change this its 1 hour by default.
            // The result is unused; only the round trip to the data store matters here.
            DataManager.GetBPASystemConstruct();
            for (int i = 0; i < second_Interval; i++)
            {
                if (m_Terminated)
                    return;
                Thread.Sleep(1 * 1000);//thread will exit gracefully as soon as this is true.
            }
        }
    }
}
