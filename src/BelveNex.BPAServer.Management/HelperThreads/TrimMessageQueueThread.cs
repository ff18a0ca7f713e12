/*
 * Keeps two shared message lists short. Once a minute it removes every entry whose Timestamp is
 * more than a minute before the current UTC time. The write-only properties store the caller's
 * list references, so entries are removed from the very lists other code uses. Each list is locked
 * on its own instance while trimmed, and a null list is skipped. The wait between passes checks
 * termination every second.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BelveNex.Utilities.v11;
using BelveNex.Messages.WCF;

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// Background thread that periodically removes messages older than a minute from the queues
    /// </summary>
    public class TrimMessageQueueThread : ThreadBase
    {
        #region Variables
        
        /// <summary>
        /// Other code must lock this same list instance while reading or changing it, so that it
        /// never overlaps a trim.
        /// </summary>
        List<MessageBase> m_Messages = null;
        List<KeyValuePair<uint, MessageBase>> m_OutputWindowMessages = null;
        const int INTERVAL_IN_SECONDS = 60 * 1;
        #endregion

        #region Accessors

        /// <summary>
        /// the message queue to trim
        /// </summary>
        public List<MessageBase> Messages
        {
            set
            {
                m_Messages = value;
            }
        }

        /// <summary>
        /// the Output Window messages queue to trim
        /// </summary>
        public List<KeyValuePair<uint, MessageBase>> OutputWindowMessages
        {
            set
            {
                m_OutputWindowMessages = value;
            }
        }
        #endregion

        #region Initialization

        /// <summary>
        /// default constructor
        /// </summary>
        public TrimMessageQueueThread()
        {
            this.m_ThreadName = "Message Queue trimming Thread";
            this.m_ThreadPriority = ThreadPriority.Lowest;
        }

        #endregion

        /// <summary>
        /// where the work for this thread is performed
        /// </summary>
        protected override void DoWorkHere()
        {
            while (!m_Terminated)
            {
                // The cutoff is taken once per pass and applied to both lists, so both are trimmed
                // against the same moment.
                DateTime minAge = DateTime.UtcNow.AddMinutes(-1);

                #region Messages Queue

                if (m_Messages != null)
                {
                    lock (m_Messages)
                    {
                        int i = 0;
                        // i moves forward only when an item is kept, because RemoveAt shifts later
                        // items down. For [old, old, new], index 0 is removed twice, then the new
                        // item is kept and i becomes 1.
                        while (i < m_Messages.Count)
                        {
                            MessageBase message = m_Messages[i];
                            DateTime timestamp = message.Timestamp;
                            if (timestamp < minAge)
                                m_Messages.RemoveAt(i);
                            else
                                i++;
                        }
                    }
                }

                #endregion

                #region Output Window Messages Queue

                if (m_OutputWindowMessages != null)
                {
                    lock (m_OutputWindowMessages)
                    {
                        int i = 0;
                        while (i < m_OutputWindowMessages.Count)
                        {
                            // Only the message in each pair is aged. The uint key plays no part in
                            // the decision.
                            MessageBase message = m_OutputWindowMessages[i].Value;
                            DateTime timestamp = message.Timestamp;
                            if (timestamp < minAge)
                                m_OutputWindowMessages.RemoveAt(i);
                            else
                                i++;
                        }
                    }
                }

                #endregion

                // Waits up to 60 one-second sleeps and stops early once m_Terminated is set.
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
}
