using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

using BelveNex.Messages.WCF;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The service behind <see cref="IBPAManagementService"/>: one instance serves every endpoint;
    /// each operation finds the request's session and hands the request to the Management Server's handler
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class BPAManagementService : IBPAManagementService
    {
        #region Variables

        private readonly IBPAManagementServer m_Server;
        private readonly BPAManagementServerWCFServer m_WCFServer;

        #endregion Variables

        #region Initialization

        /// <summary>
        /// creates the service for the server's handlers and the sessions of the WCF server
        /// </summary>
        public BPAManagementService(IBPAManagementServer Server, BPAManagementServerWCFServer WCFServer)
        {
            m_Server = Server;
            m_WCFServer = WCFServer;
        }

        #endregion Initialization

        #region Operations

        /// <summary>
        /// logs a client on; the response carries the SessionID of the new session.
        /// A refused login whose user was not accepted leaves no session behind.
        /// </summary>
        public OpenSessionResponseMessage OpenSession(OpenSessionRequestMessage Request)
        {
            BPAManagementServerSession aSession = new BPAManagementServerSession();
            aSession.ClientType = Request.ClientType;
            aSession.ClientHostname = Request.ClientName;
            aSession.ClientIP = GetClientIP();

            //the handler locks the WCF server too: counting the sessions and adding this one happen as one step
            lock (m_WCFServer)
            {
                OpenSessionResponseMessage aResponse = m_Server.OpenSessionRequest(Request, ref aSession);
                if (aSession.User != null)
                {
                    m_WCFServer.AddSession(aSession);
                    aResponse.SessionID = aSession.SessionID;
                }
                return aResponse;
            }
        }

        /// <summary>
        /// ends the session Request.SessionID
        /// </summary>
        public void CloseSession(CloseSessionRequestMessage Request)
        {
            BPAManagementServerSession aSession = m_WCFServer.GetSessionFromSessionID(Request.SessionID);
            if (aSession == null)
                return;
            m_Server.CloseSessionRequest(aSession);
            m_WCFServer.RemoveSession(aSession.SessionID);
        }

        #endregion Operations

        #region Helpers

        /// <summary>
        /// the address the current request came from
        /// </summary>
        private static String GetClientIP()
        {
            OperationContext aContext = OperationContext.Current;
            object anEndpoint = null;
            if (aContext != null && aContext.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out anEndpoint))
                return ((RemoteEndpointMessageProperty)anEndpoint).Address;
            return String.Empty;
        }

        #endregion Helpers
    }
}
