using System;
using System.Collections.Generic;
using System.ServiceModel;

using BelveNex.Constructs.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The WCF side of the Management Server: keeps the open sessions and opens and closes the service hosts
    /// </summary>
    public class BPAManagementServerWCFServer
    {
        #region Variables

        /// <summary>
        /// Keys compare ignoring case, so "ab" and "AB" are one session. Every access locks on this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<String, BPAManagementServerSession> m_Sessions = new Dictionary<String, BPAManagementServerSession>(StringComparer.OrdinalIgnoreCase);

        #endregion Variables

        #region Accessors

        /// <summary>
        /// the host of the net.tcp endpoint
        /// </summary>
        public ServiceHost TCPServiceHost { get; set; }

        /// <summary>
        /// the host of the HTTP endpoint
        /// </summary>
        public ServiceHost HTTPServiceHost { get; set; }

        /// <summary>
        /// the host of the REST endpoint (set by BPAManagementService_REST.Init, opened by it, closed with the others)
        /// </summary>
        public ServiceHost RESTServiceHost { get; set; }

        #endregion Accessors

        #region Hosts

        /// <summary>
        /// opens the net.tcp and HTTP service hosts
        /// </summary>
        public void Open()
        {
            // TCP opens first, and if it fails, HTTP is not opened. The REST host is opened by
            // BPAManagementService_REST.Open.
            TCPServiceHost.Open();
            HTTPServiceHost.Open();
        }

        /// <summary>
        /// closes the service hosts and ends the sessions
        /// </summary>
        public void Close()
        {
            // RESTServiceHost stays null until BPAManagementService_REST.Init runs, and nulls are
            // skipped below.
            foreach (ServiceHost aHost in new ServiceHost[] { TCPServiceHost, HTTPServiceHost, RESTServiceHost })
            {
                if (aHost == null)
                    continue;
                // Close throws on a host that is not Opened, above all a Faulted one; Abort ends a
                // host in any state.
                if (aHost.State == CommunicationState.Opened)
                    aHost.Close();
                else
                    aHost.Abort();
            }

            // The keys are copied under the lock because RemoveSession changes the dictionary,
            // which would break an enumeration of it.
            List<String> aSessionIDs;
            lock (m_Sessions)
            {
                aSessionIDs = new List<String>(m_Sessions.Keys);
            }
            foreach (String aSessionID in aSessionIDs)
                RemoveSession(aSessionID);
        }

        #endregion Hosts

        #region Sessions

        /// <summary>
        /// registers an opened session
        /// </summary>
        public void AddSession(BPAManagementServerSession theSession)
        {
            lock (m_Sessions)
            {
                // The indexer replaces a session of the same ID instead of throwing as Add would.
                m_Sessions[theSession.SessionID] = theSession;
            }
        }

        /// <summary>
        /// ends a session: forgets it and stops its idle timer
        /// </summary>
        public void RemoveSession(String SessionID)
        {
            BPAManagementServerSession aSession;
            lock (m_Sessions)
            {
                // An unknown or already removed ID does nothing, so Close may follow CloseSession.
                if (!m_Sessions.TryGetValue(SessionID, out aSession))
                    return;
                m_Sessions.Remove(SessionID);
            }

            System.Threading.Timer aTimer = aSession.TimeoutTimer;
            if (aTimer != null)
            {
                // The timer is disposed and cleared under its own lock, so whatever also locks on
                // it sees both steps or neither.
                lock (aTimer)
                {
                    aTimer.Dispose();
                    aSession.TimeoutTimer = null;
                }
            }
        }

        /// <summary>
        /// the session with the ID, or null
        /// </summary>
        public BPAManagementServerSession GetSessionFromSessionID(String SessionID)
        {
            BPAManagementServerSession aSession = null;
            // TryGetValue throws on a null key, so null is answered before it.
            if (SessionID == null)
                return null;
            lock (m_Sessions)
            {
                m_Sessions.TryGetValue(SessionID, out aSession);
            }
            return aSession;
        }

        /// <summary>
        /// the sessions of one kind of client (a new list)
        /// </summary>
        public List<BPAManagementServerSession> GetSessionsFromClientType(ClientType theClientType)
        {
            // This is a new list, so callers may walk it without the lock; the sessions in it are
            // the shared objects.
            List<BPAManagementServerSession> aSessions = new List<BPAManagementServerSession>();
            lock (m_Sessions)
            {
                foreach (BPAManagementServerSession aSession in m_Sessions.Values)
                {
                    if (aSession.ClientType == theClientType)
                        aSessions.Add(aSession);
                }
            }
            return aSessions;
        }

        #endregion Sessions
    }
}
