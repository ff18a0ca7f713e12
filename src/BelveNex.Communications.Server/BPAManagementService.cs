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

        private const String NO_SESSION = "No open session has this SessionID: open a session first.";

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

        #region Operations Calling A Handler
        // each is documented on IBPAManagementService

        public QueryMessageQueueResponseMessage QueryMessageQueue(QueryMessageQueueRequestMessage Request)
        {
            return Call(Request, m_Server.QueryMessageQueueRequest);
        }

        public QueryScheduleForecastResponseMessage QueryScheduleForecast(QueryScheduleForecastRequestMessage Request)
        {
            return Call(Request, m_Server.QueryScheduleForecastRequest);
        }

        public GetLicenseKeyInfoResponseMessage GetLicenseKeyInfo(GetLicenseKeyInfoRequestMessage Request)
        {
            return Call(Request, m_Server.GetLicenseKeyInfoRequest);
        }

        public ApplyLicenseKeyResponseMessage ApplyLicenseKey(ApplyLicenseKeyRequestMessage Request)
        {
            return Call(Request, m_Server.ApplyLicenseKeyRequest);
        }

        public GetTrialLicenseKeyResponseMessage GetTrialLicenseKey(GetTrialLicenseKeyRequestMessage Request)
        {
            return Call(Request, m_Server.GetTrialLicenseKeyRequest);
        }

        public ValidateSystemPermissionResponseMessage ValidateSystemPermission(ValidateSystemPermissionRequestMessage Request)
        {
            return Call(Request, m_Server.ValidateSystemPermissionRequest);
        }

        public ValidateItemPermissionResponseMessage ValidateItemPermission(ValidateItemPermissionRequestMessage Request)
        {
            return Call(Request, m_Server.ValidateItemPermissionRequest);
        }

        public GetAllAgentsResponseMessage GetAllAgents(GetAllAgentsRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllAgentsRequest);
        }

        public GetAllConnectedAgentsResponseMessage GetAllConnectedAgents(GetAllConnectedAgentsRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllConnectedAgentsRequest);
        }

        public GetAllAgentGroupsResponseMessage GetAllAgentGroups(GetAllAgentGroupsRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllAgentGroupsRequest);
        }

        public GetAllUsersResponseMessage GetAllUsers(GetAllUsersRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllUsersRequest);
        }

        public GetAllUserGroupsResponseMessage GetAllUserGroups(GetAllUserGroupsRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllUserGroupsRequest);
        }

        public GetAllRepositoryContentsResponseMessage GetAllRepositoryContents(GetAllRepositoryContentsRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllRepositoryContentsRequest);
        }

        public GetAllRunningWorkflowsResponseMessage GetAllRunningWorkflows(GetAllRunningWorkflowsRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllRunningWorkflowsRequest);
        }

        public GetAllRunningTasksResponseMessage GetAllRunningTasks(GetAllRunningTasksRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllRunningTasksRequest);
        }

        public GetAllRunningProcessesResponseMessage GetAllRunningProcesses(GetAllRunningProcessesRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllRunningProcessesRequest);
        }

        public ModifyEventSubscriptionResponseMessage ModifyEventSubscription(ModifyEventSubscriptionRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyEventSubscriptionRequest);
        }

        public GetLogEventsResponseMessage GetLogEvents(GetLogEventsRequestMessage Request)
        {
            return Call(Request, m_Server.GetLogEventsRequest);
        }

        public GetExecutedConstructsEventsResponseMessage GetExecutedConstructsEvents(GetExecutedConstructsEventsRequestMessage Request)
        {
            return Call(Request, m_Server.GetExecutedConstructsEventsRequest);
        }

        public MoveConstructsResponseMessage MoveConstructs(MoveConstructsRequestMessage Request)
        {
            return Call(Request, m_Server.MoveConstructsRequest);
        }

        public DeleteConstructsResponseMessage DeleteConstructs(DeleteConstructsRequestMessage Request)
        {
            return Call(Request, m_Server.DeleteConstructsRequest);
        }

        public ExportConstructsResponseMessage ExportConstructs(ExportConstructsRequestMessage Request)
        {
            return Call(Request, m_Server.ExportConstructsRequest);
        }

        public ImportPackagesResponseMessage ImportPackages(ImportPackagesRequestMessage Request)
        {
            return Call(Request, m_Server.ImportPackagesRequest);
        }

        public QueryDoesObjectExistResponseMessage QueryDoesObjectExist(QueryDoesObjectExistRequestMessage Request)
        {
            return Call(Request, m_Server.QueryDoesObjectExistRequest);
        }

        public GetReportForUserResponseMessage GetReportForUser(GetReportForUserRequestMessage Request)
        {
            return Call(Request, m_Server.GetReportForUserRequest);
        }

        public GetReportForTaskResponseMessage GetReportForTask(GetReportForTaskRequestMessage Request)
        {
            return Call(Request, m_Server.GetReportForTaskRequest);
        }

        public GetDifferenceReportResponseMessage GetDifferenceReport(GetDifferenceReportRequestMessage Request)
        {
            return Call(Request, m_Server.GetDifferenceReportRequest);
        }

        public RestoreSnapshotResponseMessage RestoreSnapshot(RestoreSnapshotRequestMessage Request)
        {
            return Call(Request, m_Server.RestoreSnapshotRequest);
        }

        public TrimLoggingTableResponseMessage TrimLoggingTable(TrimLoggingTableRequestMessage Request)
        {
            return Call(Request, m_Server.TrimLoggingTableRequest);
        }

        public QueryDoTablesExistResponseMessage QueryDoTablesExist(QueryDoTablesExistRequestMessage Request)
        {
            return Call(Request, m_Server.QueryDoTablesExistRequest);
        }

        public CreateDatabaseTablesResponseMessage CreateDatabaseTables(CreateDatabaseTablesRequestMessage Request)
        {
            return Call(Request, m_Server.CreateDatabaseTablesRequest);
        }

        public MigrateFromPreviousToCurrentDataStoreResponseMessage MigrateFromPreviousToCurrentDataStore(MigrateFromPreviousToCurrentDataStoreRequestMessage Request)
        {
            return Call(Request, m_Server.MigrateFromPreviousToCurrentDataStoreRequest);
        }

        public TestConnectionToDataStoreResponseMessage TestConnectionToDataStore(TestConnectionToDataStoreRequestMessage Request)
        {
            return Call(Request, m_Server.TestConnectionToDataStoreRequest);
        }

        public UpgradeAgentResponseMessage UpgradeAgent(UpgradeAgentRequestMessage Request)
        {
            return Call(Request, m_Server.UpgradeAgentRequest);
        }

        public ResumeWorkflowItemsResponseMessage ResumeWorkflowItems(ResumeWorkflowItemsRequestMessage Request)
        {
            return Call(Request, m_Server.ResumeWorkflowItemsRequest);
        }

        public StepWorkflowItemResponseMessage StepWorkflowItem(StepWorkflowItemRequestMessage Request)
        {
            return Call(Request, m_Server.StepWorkflowItemRequest);
        }

        public AddWorkflowBreakpointResponseMessage AddWorkflowBreakpoint(AddWorkflowBreakpointRequestMessage Request)
        {
            return Call(Request, m_Server.AddWorkflowBreakpointRequest);
        }

        public RemoveWorkflowBreakpointResponseMessage RemoveWorkflowBreakpoint(RemoveWorkflowBreakpointRequestMessage Request)
        {
            return Call(Request, m_Server.RemoveWorkflowBreakpointRequest);
        }

        public ResumeFailedWorkflowResponseMessage ResumeFailedWorkflow(ResumeFailedWorkflowRequestMessage Request)
        {
            return Call(Request, m_Server.ResumeFailedWorkflowRequest);
        }

        public ModifyFolderResponseMessage ModifyFolder(ModifyFolderRequestMessage Request)
        {
            return Call(Request, (aRequest, aSession) => m_Server.ModifyFolderRequested(aRequest));
        }

        public void ModifyServerProperties(ModifyServerPropertiesRequestMessage Request)
        {
            CheckSession(Request);
            m_Server.ModifyServerPropertiesRequested(Request);
        }

        public void NotifyOfLicenseChanged(NotifyOfLicenseChangedRequestMessage Request)
        {
            CheckSession(Request);
            m_Server.NotifyOfLicenseChangedRequested(Request);
        }

        public CopyConstructsResponseMessage CopyConstructs(CopyConstructsRequestMessage Request)
        {
            return Call(Request, m_Server.CopyConstructsRequest);
        }

        public GetSnapshotInfosResponseMessage GetSnapshotInfos(GetSnapshotInfosRequestMessage Request)
        {
            return Call(Request, m_Server.GetSnapshotInfosRequest);
        }

        public GetSnapshotResponseMessage GetSnapshot(GetSnapshotRequestMessage Request)
        {
            return Call(Request, m_Server.GetSnapshotRequest);
        }

        public DeleteSnapshotResponseMessage DeleteSnapshot(DeleteSnapshotRequestMessage Request)
        {
            return Call(Request, m_Server.DeleteSnapshotRequest);
        }

        public DeleteSnapshotsResponseMessage DeleteSnapshots(DeleteSnapshotsRequestMessage Request)
        {
            return Call(Request, m_Server.DeleteSnapshotsRequest);
        }

        public GetRecycleBinContentsResponseMessage GetRecycleBinContents(GetRecycleBinContentsRequestMessage Request)
        {
            return Call(Request, m_Server.GetRecycleBinContentsRequest);
        }

        public TrimRevisionResponseMessage TrimRevision(TrimRevisionRequestMessage Request)
        {
            return Call(Request, m_Server.TrimRevisionRequest);
        }

        public UpdateRevisionResponseMessage UpdateRevision(UpdateRevisionRequestMessage Request)
        {
            return Call(Request, m_Server.UpdateRevisionRequest);
        }

        #endregion Operations Calling A Handler

        #region Helpers

        /// <summary>
        /// hands the request to the handler with its session; a request naming no open session is refused
        /// </summary>
        private TResponse Call<TRequest, TResponse>(TRequest Request, Func<TRequest, BPAManagementServerSession, TResponse> Handler)
            where TRequest : RequestMessageBase
            where TResponse : ResponseMessageBase, new()
        {
            BPAManagementServerSession aSession = m_WCFServer.GetSessionFromSessionID(Request.SessionID);
            if (aSession != null)
                return Handler(Request, aSession);

            TResponse aRefusal = new TResponse();
            aRefusal.MessageID = Request.MessageID;
            aRefusal.ConnectionID = Request.ConnectionID;
            aRefusal.ResponseResult = false;
            aRefusal.ResponseResultType = ResponseResultTypes.Unauthorized;
            aRefusal.ResponseErrorText = NO_SESSION;
            return aRefusal;
        }

        /// <summary>
        /// refuses, with a fault, a request that names no open session
        /// </summary>
        private void CheckSession(RequestMessageBase Request)
        {
            if (m_WCFServer.GetSessionFromSessionID(Request.SessionID) == null)
                throw new FaultException(NO_SESSION);
        }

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
