using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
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
    /// Tells clients that variables changed.
    /// </summary>
    public class NotifyOfVariablesChangedRequestMessage : RequestMessageBase
    {
    }

    /// <summary>
    /// Tells clients of an event of an agent.
    /// </summary>
    public class NotifyOfAgentEventRequestMessage : RequestMessageBase
    {
    }

    /// <summary>
    /// Tells clients that the licence changed.
    /// </summary>
    public class NotifyOfLicenseChangedRequestMessage : RequestMessageBase
    {
        /// <summary>The licence now in force.</summary>
        public LicenseKeyInfo LicenseKeyInfo { get; set; }
    }

    /// <summary>
    /// Tells clients that triggering was switched on or off.
    /// </summary>
    public class NotifyOfTriggeringToggleRequestMessage : RequestMessageBase
    {
        /// <summary>Whether triggering is on now.</summary>
        public Boolean TriggeringEnabled { get; set; }
    }

    /// <summary>
    /// Asks for the messages queued for the session.
    /// </summary>
    public class QueryMessageQueueRequestMessage : RequestMessageBase
    {
        /// <summary>The ID of the last message the client received.</summary>
        public String LastMessageID { get; set; }
    }

    /// <summary>
    /// The messages queued for a client, by kind.
    /// </summary>
    [KnownType(typeof(QueryScheduleForecastResponseMessage))]
    [KnownType(typeof(ModifyFolderResponseMessage))]
    [KnownType(typeof(GetAllRepositoryContentsResponseMessage))]
    [KnownType(typeof(ExportConstructsResponseMessage))]
    [KnownType(typeof(ModifyCredentialsResponseMessage))]
    [KnownType(typeof(ModifyVaultConnectionsResponseMessage))]
    [KnownType(typeof(ImportPackagesResponseMessage))]
    public class QueryMessageQueueResponseMessage : ResponseMessageBase
    {
        /// <summary>The ID of the last message returned (the request's when none is).</summary>
        public String LastMessageID { get; set; } = String.Empty;

        /// <summary>Messages of no special kind (answers that took too long, among them).</summary>
        public List<MessageBase> Messages { get; set; } = new List<MessageBase>();

        /// <summary>Requests to close the session.</summary>
        public List<CloseSessionRequestMessage> CloseSessionMessages { get; set; } = new List<CloseSessionRequestMessage>();

        public List<NotifyOfMetricsReportedRequestMessage> NotifyOfMetricsReportedMessages { get; set; } = new List<NotifyOfMetricsReportedRequestMessage>();

        public List<NotifyOfExecutionEventLoggedRequestMessage> NotifyOfExecutionEventLoggedMessages { get; set; } = new List<NotifyOfExecutionEventLoggedRequestMessage>();

        public List<NotifyOfGeneralEventLoggedRequestMessage> NotifyOfGeneralEventLoggedMessages { get; set; } = new List<NotifyOfGeneralEventLoggedRequestMessage>();

        public List<NotifyOfVariablesChangedRequestMessage> NotifyOfVariablesChangedMessages { get; set; } = new List<NotifyOfVariablesChangedRequestMessage>();

        public List<NotifyOfAgentEventRequestMessage> NotifyOfAgentEventMessages { get; set; } = new List<NotifyOfAgentEventRequestMessage>();

        /// <summary>Licence changes.</summary>
        public List<NotifyOfLicenseChangedRequestMessage> NotifyOfLicenseChangedMessages { get; set; } = new List<NotifyOfLicenseChangedRequestMessage>();

        /// <summary>Triggering switched on or off.</summary>
        public List<NotifyOfTriggeringToggleRequestMessage> NotifyOfTriggeringToggleMessages { get; set; } = new List<NotifyOfTriggeringToggleRequestMessage>();
    }

    #endregion Notification Messages
}
