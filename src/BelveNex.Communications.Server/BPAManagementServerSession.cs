using System;
using System.Collections.Generic;
using System.Threading;

using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// A client session of a server, named by its SessionID
    /// </summary>
    public class Session
    {
        #region Initialization

        /// <summary>
        /// creates a session with a new SessionID
        /// </summary>
        public Session()
        {
            SessionID = InfoManager.NewGUID();
        }

        #endregion Initialization

        #region Accessors

        /// <summary>
        /// the ID the client names the session by
        /// </summary>
        public String SessionID { get; private set; }

        #endregion Accessors
    }

    /// <summary>
    /// A client session of the Management Server: opened by OpenSession, named by its SessionID in every later request
    /// </summary>
    public class BPAManagementServerSession : Session
    {
        #region Initialization

        /// <summary>
        /// creates a session with a new SessionID and an empty message queue
        /// </summary>
        public BPAManagementServerSession()
        {
            MessagesToClient = new List<MessageBase>();
        }

        #endregion Initialization

        #region Accessors

        /// <summary>
        /// the logged on user (null until the login is accepted)
        /// </summary>
        public UserConstruct User { get; set; }

        /// <summary>
        /// the kind of client
        /// </summary>
        public ClientType ClientType { get; set; }

        /// <summary>
        /// the IP address the client connected from
        /// </summary>
        public String ClientIP { get; set; }

        /// <summary>
        /// the name of the client's machine
        /// </summary>
        public String ClientHostname { get; set; }

        /// <summary>
        /// the agent of an agent session (null for other clients)
        /// </summary>
        public AgentConstruct Agent { get; set; }

        /// <summary>
        /// the idle timer closing the session (null when the session does not time out)
        /// </summary>
        public Timer TimeoutTimer { get; set; }

        /// <summary>
        /// set once a request has been handled for the session
        /// </summary>
        public Boolean Used { get; set; }

        /// <summary>
        /// messages waiting for the client to fetch them with QueryMessageQueue
        /// </summary>
        public List<MessageBase> MessagesToClient { get; private set; }

        #endregion Accessors
    }
}
