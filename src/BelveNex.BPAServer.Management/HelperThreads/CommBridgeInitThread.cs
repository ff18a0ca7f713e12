/*
 * Keeps a communication bridge connected. While the bridge reports itself disconnected, the loop
 * checks it once a second and calls Connect then InitConnection every five seconds. A disconnected
 * spell is written to the event log once: as information before the first success, and as an error
 * after it. Each success is also logged and raises OnConnected.
 */
using System;
using System.Threading;
using System.Diagnostics;

using BelveNex.Utilities.v11;

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// Background thread to listen for the CommunicationsBridge to initialize connection
    /// </summary>
    public class CommBridgeInitThread : ThreadBase
    {
        #region Variables

        /// <summary>
        /// Seconds between reconnect attempts. RetryPeriod grows by one per one-second sleep, and
        /// an attempt fires once it reaches this value.
        /// </summary>
        private const int RETRY_PERIOD = 5;
        private CommunicationBridgeBase m_CommBridge = null;
        #endregion

        #region Accessors

        /// <summary>
        /// communications bridge to monitor
        /// </summary>
        public CommunicationBridgeBase CommBridge
        {
            set
            {
                m_CommBridge = value;
            }
        }
        #endregion

        #region Delegates

        /// <summary>
        /// triggered when the Communication Bridge connects to the CTF
        /// </summary>
        public event OnConnectedEvent OnConnected = null;
        public delegate void OnConnectedEvent();

        #endregion
        
        /// <summary>
        /// default constructor
        /// </summary>
        public CommBridgeInitThread()
        {
            this.m_ThreadName = "Communication Bridge Initialization Thread";
            this.m_ThreadPriority = ThreadPriority.Lowest;
        }

        protected override void DoWorkHere()
        {
            // count is zero only at the start of a disconnected spell, so only one log entry is
            // written per spell. first stays true until the first successful connect and decides
            // which message that entry uses.
            int count = 0;
            // RetryPeriod keeps counting while connected, so after a long connected stretch the
            // first disconnected pass retries at once. At startup the first attempt waits until
            // RetryPeriod reaches 5.
            int RetryPeriod = 0;
            bool first = true;
            while (!m_Terminated)
            {
                if (m_CommBridge != null && !m_CommBridge.Connected)
                {
                    if (count == 0)
                    {
                        //write to event log cause it could potnetially be caused by something else.
                        if (!first)
                            StringManager.GuardedWriteToEventLog("Belvenex Management Server 2022", Properties.Resources.ManagementServerConnectionToExecutionServerLost, EventLogEntryType.Error);
                        else
                            StringManager.GuardedWriteToEventLog("Belvenex Management Server 2022", Properties.Resources.ManagementServerNotConnectedToExecutionServer, EventLogEntryType.Information);
                        count++;
                    }

                    if (RetryPeriod >= CommBridgeInitThread.RETRY_PERIOD)
                    {
                        count++;

                        try
                        {
                            m_CommBridge.Connect();
                            m_CommBridge.InitConnection();

                            // Success is judged by Connected after both calls, not by the calls
                            // returning. If Connected is still false, count stays nonzero and
                            // later attempts log nothing.
                            if (m_CommBridge.Connected)
                            {
                                StringManager.GuardedWriteToEventLog("Belvenex Management Server 2022", Properties.Resources.ManagementServerConnectionToExecutionServerEstablished, EventLogEntryType.Information);

                                count = 0; //reset count
                                first = false;

                                // The handler runs inside the try, so an exception it throws is
                                // caught below and disconnects the bridge.
                                if (OnConnected != null)
                                {
                                    OnConnected();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            m_CommBridge.Disconnect();
                        }

                        // Reset after every attempt, whether it worked or not, so the next attempt
                        // waits another five seconds.
                        RetryPeriod = 0;
                    }
                }

                //sleep a second
                RetryPeriod++;
                Thread.Sleep(1 * 1000);
            }
        }
    }
}
