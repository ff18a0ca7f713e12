using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;

namespace BelveNex.Messages.WCF
{
    #region Session Messages

    /// <summary>
    /// Asks to open a session for a user.
    /// </summary>
    public class OpenSessionRequestMessage : RequestMessageBase
    {
        /// <summary>The kind of client asking.</summary>
        public ClientType ClientType { get; set; }

        /// <summary>The version of the client.</summary>
        public String ClientVersion { get; set; }

        /// <summary>The name of the client (its machine).</summary>
        public String ClientName { get; set; }

        /// <summary>The operating system user running the client.</summary>
        public String OSUser { get; set; }

        /// <summary>The user name to log in with.</summary>
        public String Username { get; set; }

        /// <summary>The password of the user.</summary>
        public String Password { get; set; }
    }

    /// <summary>
    /// Answers an open session request.
    /// </summary>
    public class OpenSessionResponseMessage : ResponseMessageBase
    {
        /// <summary>The ID of the opened session, to be given in every later request.</summary>
        public String SessionID { get; set; }

        /// <summary>Why the session was refused (NoConnectionRefusal when it was opened).</summary>
        public ConnectionRefusedReason ConnectionRefusedReason { get; set; }

        /// <summary>The outcome of the authentication.</summary>
        public AuthenticationResult AuthenticationResultCode { get; set; }

        /// <summary>The number of designer licences.</summary>
        public Int32 TotalAccessLicenses { get; set; }

        /// <summary>The number of designer licences in use.</summary>
        public Int32 UsedAccessLicenses { get; set; }
    }

    /// <summary>
    /// Tells a client that the server closes its session.
    /// </summary>
    public class CloseSessionRequestMessage : RequestMessageBase
    {
    }

    #endregion Session Messages

    #region Notification Messages

    /// <summary>
    /// Tells clients that a general (audit) event was logged.
    /// </summary>
    public class NotifyOfGeneralEventLoggedRequestMessage : RequestMessageBase
    {
        /// <summary>The event logged.</summary>
        public GeneralEventConstruct GeneralEvent { get; set; }
    }

    /// <summary>
    /// Tells clients that an execution event was logged.
    /// </summary>
    public class NotifyOfExecutionEventLoggedRequestMessage : RequestMessageBase
    {
        /// <summary>The workflow item instance the event is about.</summary>
        public RunningWorkflowItemInstanceInfo Info { get; set; }
    }

    /// <summary>
    /// Tells clients the latest metrics of a server.
    /// </summary>
    public class NotifyOfMetricsReportedRequestMessage : RequestMessageBase
    {
        /// <summary>Which server reported the metrics.</summary>
        public MetricsSource MetricsSource { get; set; }

        /// <summary>The metrics reported.</summary>
        public ManagementServerMetrics Metrics { get; set; }
    }

    /// <summary>
    /// The messages queued for a client, by kind.
    /// </summary>
    public class QueryMessageQueueResponseMessage : ResponseMessageBase
    {
        /// <summary>Metrics reported.</summary>
        public List<NotifyOfMetricsReportedRequestMessage> NotifyOfMetricsReportedMessages { get; set; } = new List<NotifyOfMetricsReportedRequestMessage>();

        /// <summary>Execution events logged.</summary>
        public List<NotifyOfExecutionEventLoggedRequestMessage> NotifyOfExecutionEventLoggedMessages { get; set; } = new List<NotifyOfExecutionEventLoggedRequestMessage>();

        /// <summary>General events logged.</summary>
        public List<NotifyOfGeneralEventLoggedRequestMessage> NotifyOfGeneralEventLoggedMessages { get; set; } = new List<NotifyOfGeneralEventLoggedRequestMessage>();

        /// <summary>Variables changed.</summary>
        public List<MessageBase> NotifyOfVariablesChangedMessages { get; set; } = new List<MessageBase>();

        /// <summary>Agent events.</summary>
        public List<MessageBase> NotifyOfAgentEventMessages { get; set; } = new List<MessageBase>();

        /// <summary>Licence changes.</summary>
        public List<MessageBase> NotifyOfLicenseChangedMessages { get; set; } = new List<MessageBase>();
    }

    #endregion Notification Messages
}
