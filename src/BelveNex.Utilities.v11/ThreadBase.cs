using System;
using System.Threading;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// A background thread that calls DoWorkHere over and over until Stop is called
    /// </summary>
    public abstract class ThreadBase
    {
        #region Variables

        private const int STOP_TIMEOUT = 30 * 1000;
        private const int RETRY_DELAY = 5; //seconds

        protected string m_ThreadName = String.Empty;
        protected ThreadPriority m_ThreadPriority = ThreadPriority.Normal;
        protected volatile bool m_Terminated = false;
        private Thread m_Thread = null;

        #endregion

        #region Thread Management

        /// <summary>
        /// starts the background thread
        /// </summary>
        public void Start()
        {
            m_Terminated = false;
            m_Thread = new Thread(Run);
            m_Thread.Name = m_ThreadName;
            m_Thread.Priority = m_ThreadPriority;
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        /// <summary>
        /// asks the thread to end and waits for it (at most 30 seconds)
        /// </summary>
        public void Stop()
        {
            m_Terminated = true;
            if (m_Thread != null && m_Thread != Thread.CurrentThread)
                m_Thread.Join(STOP_TIMEOUT);
        }

        /// <summary>
        /// one round of the thread's work; it should return soon after m_Terminated is set
        /// </summary>
        protected abstract void DoWorkHere();

        private void Run()
        {
            while (!m_Terminated)
            {
                try
                {
                    DoWorkHere();
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleServerException(m_ThreadName, ex);
                    //wait a little before the next round, so that a lasting fault is not reported many times a second
                    for (int i = 0; i < RETRY_DELAY && !m_Terminated; i++)
                        Thread.Sleep(1000);
                }
            }
        }

        #endregion
    }
}
