/*
 * Exposes the Management Server's operations over WCF through one shared service object: each
 * operation looks up the caller's session by SessionID in the WCF server's session table and, when
 * found, forwards the request to the matching method of the server. In this class only OpenSession
 * adds to that table and only CloseSession removes from it; every other operation requires an
 * entry to exist already. Message-style operations go through Call, which answers an unknown
 * SessionID with an Unauthorized response of the operation's own type, while the void operations
 * use CheckSession and the parameter-style ones use Reach, both of which throw a FaultException
 * instead. The instance is a singleton with ConcurrencyMode.Multiple, so calls run concurrently on
 * it and it keeps no per-call state beyond its two readonly references.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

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

        /// <summary>
        /// The same text is used by all three refusal paths: the Unauthorized response built in
        /// Call, the plain FaultException of CheckSession and the FaultException&lt;String&gt; of
        /// Reach, where it serves as both reason and detail.
        /// </summary>
        private const String NO_SESSION = "No open session has this SessionID: open a session first.";

        /// <summary>
        /// The handlers and server methods every operation forwards to; set once in the constructor
        /// and never reassigned, so concurrent calls read the same reference.
        /// </summary>
        private readonly IBPAManagementServer m_Server;
        /// <summary>
        /// Holds the session table: GetSessionFromSessionID, AddSession and RemoveSession go
        /// through it, and OpenSession also uses this object as its lock.
        /// </summary>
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
            // The session receives its new SessionID here, before the login is checked; whether it
            // is kept is decided after the handler returns.
            BPAManagementServerSession aSession = new BPAManagementServerSession();
            aSession.ClientType = Request.ClientType;
            aSession.ClientHostname = Request.ClientName;
            // Read from the OperationContext of the current call, so this has to run on the WCF
            // request thread; outside a call it yields an empty string.
            aSession.ClientIP = GetClientIP();

            //the handler locks the WCF server too: counting the sessions and adding this one happen as one step
            lock (m_WCFServer)
            {
                // The session is passed by ref, so the handler may replace it; the User check and
                // AddSession below apply to whatever object the handler leaves in aSession, and
                // that is the one registered.
                OpenSessionResponseMessage aResponse = m_Server.OpenSessionRequest(Request, ref aSession);
                // A non-null User marks an accepted login; with null the session is never added,
                // so nothing refers to it afterwards and no cleanup is needed.
                if (aSession.User != null)
                {
                    m_WCFServer.AddSession(aSession);
                    // Only an accepted session's ID is written into the response; on refusal the
                    // response keeps whatever SessionID the handler returned it with.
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
            // An unknown or already removed SessionID returns silently rather than refusing, so a
            // second close of the same session does nothing here.
            BPAManagementServerSession aSession = m_WCFServer.GetSessionFromSessionID(Request.SessionID);
            if (aSession == null)
                return;
            // The handler runs before the session leaves the table, so lookups of this SessionID
            // made while it runs still find the session.
            m_Server.CloseSessionRequest(aSession);
            m_WCFServer.RemoveSession(aSession.SessionID);
        }

        #endregion Operations

        #region Operations Calling A Handler
        // each is documented on IBPAManagementService

        public QueryMessageQueueResponseMessage QueryMessageQueue(QueryMessageQueueRequestMessage Request)
        {
            // Like every message operation in this region, Call looks the session up and passes it
            // with the request to the handler; the handler's return type fixes TResponse, which is
            // also the type a refusal is built as.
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
            // ModifyFolderRequested takes the request alone, so the lambda adapts it to Call's
            // two-argument shape and drops the session; Call still refuses an unknown SessionID
            // before the handler is reached.
            return Call(Request, (aRequest, aSession) => m_Server.ModifyFolderRequested(aRequest));
        }

        public ModifyServerPropertiesResponseMessage ModifyServerProperties(ModifyServerPropertiesRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyServerPropertiesRequest);
        }

        /// <summary>
        /// Returns void, so there is no response object to carry a refusal; CheckSession reports an
        /// unknown session by throwing instead.
        /// </summary>
        public void NotifyOfLicenseChanged(NotifyOfLicenseChangedRequestMessage Request)
        {
            CheckSession(Request);
            // Reached only when CheckSession found the session; the session itself is not passed
            // on, only the request.
            m_Server.NotifyOfLicenseChangedRequested(Request);
        }

        public RunWorkflowResponseMessage RunWorkflow(RunWorkflowRequestMessage Request)
        {
            return Call(Request, m_Server.RunWorkflowRequest);
        }

        public RunTasksResponseMessage RunTasks(RunTasksRequestMessage Request)
        {
            return Call(Request, m_Server.RunTasksRequest);
        }

        public RunProcessesResponseMessage RunProcesses(RunProcessesRequestMessage Request)
        {
            return Call(Request, m_Server.RunProcessesRequest);
        }

        public StopWorkflowsResponseMessage StopWorkflows(StopWorkflowsRequestMessage Request)
        {
            return Call(Request, m_Server.StopWorkflowsRequest);
        }

        public StopAllWorkflowsResponseMessage StopAllWorkflows(StopAllWorkflowsRequestMessage Request)
        {
            return Call(Request, m_Server.StopAllWorkflowsRequest);
        }

        public StopWorkflowItemsResponseMessage StopWorkflowItems(StopWorkflowItemsRequestMessage Request)
        {
            return Call(Request, m_Server.StopWorkflowItemsRequest);
        }

        public PauseWorkflowResponseMessage PauseWorkflow(PauseWorkflowRequestMessage Request)
        {
            return Call(Request, m_Server.PauseWorkflowRequest);
        }

        public PauseWorkflowItemsResponseMessage PauseWorkflowItems(PauseWorkflowItemsRequestMessage Request)
        {
            return Call(Request, m_Server.PauseWorkflowItemsRequest);
        }

        public ResumeWorkflowResponseMessage ResumeWorkflow(ResumeWorkflowRequestMessage Request)
        {
            return Call(Request, m_Server.ResumeWorkflowRequest);
        }

        public SearchResponseMessage Search(SearchRequestMessage Request)
        {
            return Call(Request, m_Server.SearchRequest);
        }

        public GetReportForProcessResponseMessage GetReportForProcess(GetReportForProcessRequestMessage Request)
        {
            return Call(Request, m_Server.GetReportForProcessRequest);
        }

        public GetReportForWorkflowResponseMessage GetReportForWorkflow(GetReportForWorkflowRequestMessage Request)
        {
            return Call(Request, m_Server.GetReportForWorkflowRequest);
        }

        public GetReportForTriggerResponseMessage GetReportForTrigger(GetReportForTriggerRequestMessage Request)
        {
            return Call(Request, m_Server.GetReportForTriggerRequest);
        }

        public GetReportForAgentResponseMessage GetReportForAgent(GetReportForAgentRequestMessage Request)
        {
            return Call(Request, m_Server.GetReportForAgentRequest);
        }

        public GetReportForAgentGroupResponseMessage GetReportForAgentGroup(GetReportForAgentGroupRequestMessage Request)
        {
            return Call(Request, m_Server.GetReportForAgentGroupRequest);
        }

        public ModifyCredentialsResponseMessage ModifyCredentials(ModifyCredentialsRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyCredentialsRequest);
        }

        public ModifyVaultConnectionsResponseMessage ModifyVaultConnections(ModifyVaultConnectionsRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyVaultConnectionsRequest);
        }

        public ModifyWorkflowResponseMessage ModifyWorkflow(ModifyWorkflowRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyWorkflowRequest);
        }

        public ModifyProcessResponseMessage ModifyProcess(ModifyProcessRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyProcessRequest);
        }

        public ModifyTaskResponseMessage ModifyTask(ModifyTaskRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyTaskRequest);
        }

        public ModifyTriggerResponseMessage ModifyTrigger(ModifyTriggerRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyTriggerRequest);
        }

        public ModifyUserResponseMessage ModifyUser(ModifyUserRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyUserRequest);
        }

        public ModifyUserGroupResponseMessage ModifyUserGroup(ModifyUserGroupRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyUserGroupRequest);
        }

        public ModifyAgentResponseMessage ModifyAgent(ModifyAgentRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyAgentRequest);
        }

        public ModifyAgentGroupResponseMessage ModifyAgentGroup(ModifyAgentGroupRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyAgentGroupRequest);
        }

        public RenameConstructResponseMessage RenameConstruct(RenameConstructRequestMessage Request)
        {
            return Call(Request, m_Server.RenameConstructRequest);
        }

        public ModifyConstructInfosResponseMessage ModifyConstructInfos(ModifyConstructInfosRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyConstructInfosRequest);
        }

        public ModifyConstructsResponseMessage ModifyConstructs(ModifyConstructsRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyConstructsRequest);
        }

        /// <summary>
        /// Same pattern as NotifyOfLicenseChanged; it is separate from ModifyServerProperties
        /// above, which reports an unknown session through a response returned by Call.
        /// </summary>
        public void ModifyServerPropertiesRequested(ModifyServerPropertiesRequestMessage Request)
        {
            CheckSession(Request);
            m_Server.ModifyServerPropertiesRequested(Request);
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

        public ModifyWorkflowPropertiesResponseMessage ModifyWorkflowProperties(ModifyWorkflowPropertiesRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyWorkflowPropertiesRequest);
        }

        public ModifyTaskPropertiesResponseMessage ModifyTaskProperties(ModifyTaskPropertiesRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyTaskPropertiesRequest);
        }

        public ModifyAgentPropertiesResponseMessage ModifyAgentProperties(ModifyAgentPropertiesRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyAgentPropertiesRequest);
        }

        public ModifyWorkflowItemPropertiesResponseMessage ModifyWorkflowItemProperties(ModifyWorkflowItemPropertiesRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyWorkflowItemPropertiesRequest);
        }

        public ModifyItemPermissionsResponseMessage ModifyItemPermissions(ModifyItemPermissionsRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyItemPermissionsRequest);
        }

        public ModifySystemPermissionsResponseMessage ModifySystemPermissions(ModifySystemPermissionsRequestMessage Request)
        {
            return Call(Request, m_Server.ModifySystemPermissionsRequest);
        }

        public ModifyApiPermissionsResponseMessage ModifyApiPermissions(ModifyApiPermissionsRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyApiPermissionsRequest);
        }

        public ModifyItemExclusionsResponseMessage ModifyItemExclusions(ModifyItemExclusionsRequestMessage Request)
        {
            return Call(Request, m_Server.ModifyItemExclusionsRequest);
        }

        public GetAllFoldersResponseMessage GetAllFolders(GetAllFoldersRequestMessage Request)
        {
            return Call(Request, m_Server.GetAllFoldersRequest);
        }

        public GetFolderContentsResponseMessage GetFolderContents(GetFolderContentsRequestMessage Request)
        {
            // Last message operation; from here on the operations take SessionID as an argument
            // and go through Reach.
            return Call(Request, m_Server.GetFolderContentsRequest);
        }

        #endregion Operations Calling A Handler

        #region IManagementServer Operations
        // each is documented on IManagementServer

        public List<CalendarEventConstruct> QueryCalendar(String SessionID, DateTime BeginPeriod, DateTime EndPeriod, String FolderID, String theScheduleType)
        {
            // The lambda captures the arguments and the server method receives no session object;
            // the session lookup in Reach only decides whether the call proceeds.
            return Reach(SessionID, () => m_Server.QueryCalendar(BeginPeriod, EndPeriod, FolderID, theScheduleType));
        }

        public List<InstanceConstruct> GetInstances(String SessionID, String FolderID, DateTime RangeStart, DateTime RangeEnd)
        {
            return Reach(SessionID, () => m_Server.GetInstances(FolderID, RangeStart, RangeEnd));
        }

        public List<InstanceConstruct> GetInstancesOfConstruct(String SessionID, String ConstructID, String FolderID, DateTime RangeStart, DateTime RangeEnd)
        {
            // Calls the GetInstances overload that also takes ConstructID; GetInstances above and
            // GetInstancesOfTransactions below pick other overloads of the same server method by
            // their argument lists.
            return Reach(SessionID, () => m_Server.GetInstances(ConstructID, FolderID, RangeStart, RangeEnd));
        }

        public List<InstanceConstruct> GetInstancesOfTransactions(String SessionID, List<String> TransactionIDs)
        {
            return Reach(SessionID, () => m_Server.GetInstances(TransactionIDs));
        }

        public List<InstanceConstruct> GetQueuedInstances(String SessionID, String FolderID, DateTime RangeStart, DateTime RangeEnd)
        {
            return Reach(SessionID, () => m_Server.GetQueuedInstances(FolderID, RangeStart, RangeEnd));
        }

        public List<InstanceConstruct> GetAgentInstances(String SessionID, String AgentID)
        {
            return Reach(SessionID, () => m_Server.GetAgentInstances(AgentID));
        }

        public List<AgentMetrics> GetMetricsForAllAgents(String SessionID)
        {
            return Reach(SessionID, () => m_Server.GetMetricsForAllAgents());
        }

        public AgentMetrics GetMetricsForAgent(String SessionID, String AgentID)
        {
            return Reach(SessionID, () => m_Server.GetMetricsForAgent(AgentID));
        }

        public ExecutionServerMetrics GetMetricsFromExecutionServer(String SessionID)
        {
            return Reach(SessionID, () => m_Server.GetMetricsFromExecutionServer());
        }

        public ManagementServerMetrics GetMetricsFromManagementServer(String SessionID)
        {
            return Reach(SessionID, () => m_Server.GetMetricsFromManagementServer());
        }

        public List<OutputLineItem> GetOutputMessages(String SessionID, UInt32 StartIndex, UInt32 PageSize, Boolean ErrorsOnly, out UInt32 LastIndexReturned)
        {
            // An out parameter cannot be used inside a lambda, so the server writes into this
            // local, which the lambda captures, and the value is copied to LastIndexReturned after
            // Reach returns.
            UInt32 aLastIndex = 0;
            List<OutputLineItem> aLines = Reach(SessionID, () => m_Server.GetOutputMessages(StartIndex, PageSize, ErrorsOnly, out aLastIndex));
            // Reached only when Reach returned normally; if it throws, the method leaves by
            // exception and C# does not require the out value to be assigned.
            LastIndexReturned = aLastIndex;
            return aLines;
        }

        public List<Dictionary<String, AutomationConstruct>> GetWhereConstructIsUsed(String SessionID, String ConstructID)
        {
            return Reach(SessionID, () => m_Server.GetWhereConstructIsUsed(ConstructID));
        }

        public List<Dictionary<String, AutomationConstruct>> GetWhereTriggerIsUsed(String SessionID, String ConditionID)
        {
            return Reach(SessionID, () => m_Server.GetWhereTriggerIsUsed(ConditionID));
        }

        public List<TriggerConstruct> GetWhereTriggerIsUsedByAgent(String SessionID, String AgentID)
        {
            return Reach(SessionID, () => m_Server.GetWhereTriggerIsUsedByAgent(AgentID));
        }

        public UserConstruct GetUserRequest(String SessionID, String Username)
        {
            // Only Username goes to the server; the user of the caller's own session is not
            // consulted, the open session only has to exist.
            return Reach(SessionID, () => m_Server.GetUserRequest(Username));
        }

        public List<String> GetListOfSubfolderIDs(String SessionID, String FolderID)
        {
            return Reach(SessionID, () => m_Server.GetListOfSubfolderIDs(FolderID));
        }

        public List<AutomationObjectInfoConstruct> GetObjectInfosOfFolderContents(String SessionID, String FolderID)
        {
            return Reach(SessionID, () => m_Server.GetObjectInfosOfFolderContents(FolderID));
        }

        public List<AutomationConstruct> GetAllConstructsOfAType(String SessionID, ConstructType theType)
        {
            return Reach(SessionID, () => m_Server.GetAllConstructsOfAType(theType));
        }

        public String FindLocallyUniqueName(String SessionID, String FolderID, String ConstructName, ConstructType ConstructType)
        {
            return Reach(SessionID, () => m_Server.FindLocallyUniqueName(FolderID, ConstructName, ConstructType));
        }

        public Boolean AuthorizeAction(String SessionID, String userID, ConstructType theType, ActionType theAction)
        {
            // AuthorizeAction is overloaded on the server and the argument list picks which check
            // runs: this one takes a ConstructType and an ActionType, the next passes a construct
            // ID with both a SystemPermissionType and an ItemPermissionType.
            return Reach(SessionID, () => m_Server.AuthorizeAction(userID, theType, theAction));
        }

        public Boolean AuthorizeSystemAndItemAction(String SessionID, String theUserID, String theConstructID, ConstructType theConstructType, SystemPermissionType theSystemPermissionType, ItemPermissionType thePermissionType)
        {
            return Reach(SessionID, () => m_Server.AuthorizeAction(theUserID, theConstructID, theConstructType, theSystemPermissionType, thePermissionType));
        }

        public Boolean AuthorizeSystemAction(String SessionID, String theUserID, SystemPermissionType theSystemPermissionType)
        {
            // The system-permission overload: user ID and SystemPermissionType only, with no
            // construct involved.
            return Reach(SessionID, () => m_Server.AuthorizeAction(theUserID, theSystemPermissionType));
        }

        public Boolean AuthorizeItemAction(String SessionID, String theUserID, String theConstructID, ConstructType theConstructType, ItemPermissionType thePermissionType)
        {
            return Reach(SessionID, () => m_Server.AuthorizeAction(theUserID, theConstructID, theConstructType, thePermissionType));
        }

        public Boolean AuthorizeApiAction(String SessionID, String theUserID, ApiPermissionType theApiPermissionType)
        {
            // The API-permission overload; like the others, the user is named by theUserID, which
            // need not be the user of the session SessionID.
            return Reach(SessionID, () => m_Server.AuthorizeAction(theUserID, theApiPermissionType));
        }

        public Boolean APIEnabled(String SessionID)
        {
            // Even these argument-free queries check the session, so they fail with a fault when
            // no session is open.
            return Reach(SessionID, () => m_Server.APIEnabled());
        }

        public Boolean IsValidAPIUser(String SessionID, String userName)
        {
            return Reach(SessionID, () => m_Server.IsValidAPIUser(userName));
        }

        public Boolean IsValidAPILicense(String SessionID)
        {
            return Reach(SessionID, () => m_Server.IsValidAPILicense());
        }

        #endregion IManagementServer Operations

        #region Helpers

        /// <summary>
        /// hands the request to the handler with its session; a request naming no open session is refused
        /// </summary>
        private TResponse Call<TRequest, TResponse>(TRequest Request, Func<TRequest, BPAManagementServerSession, TResponse> Handler)
            where TRequest : RequestMessageBase
            where TResponse : ResponseMessageBase, new()
        {
            // Call treats a null result as no open session for Request.SessionID; the request then
            // takes the refusal path and never reaches the handler.
            BPAManagementServerSession aSession = m_WCFServer.GetSessionFromSessionID(Request.SessionID);
            if (aSession != null)
                return Handler(Request, aSession);

            // The new() constraint lets Call build the operation's own response type, so the
            // client receives the type it expects rather than an exception; for example, an
            // unknown session on GetAllAgents returns a GetAllAgentsResponseMessage with
            // ResponseResult false.
            TResponse aRefusal = new TResponse();
            // MessageID and ConnectionID are copied from the request so the refusal carries the
            // same identifiers as the message it answers.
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
            // Throws a plain FaultException, unlike Reach's FaultException<String>, so clients of
            // the void operations receive the text only as the fault reason, with no typed detail.
            if (m_WCFServer.GetSessionFromSessionID(Request.SessionID) == null)
                throw new FaultException(NO_SESSION);
        }

        /// <summary>
        /// calls a method of the server for the session SessionID; a request naming no open session, and a method that throws,
        /// give the client a fault with the message
        /// </summary>
        private T Reach<T>(String SessionID, Func<T> Method)
        {
            // The session check sits outside the try, so this fault reaches the client as thrown
            // and is not caught and rewrapped by the handler below.
            if (m_WCFServer.GetSessionFromSessionID(SessionID) == null)
                throw new FaultException<String>(NO_SESSION, NO_SESSION);
            try
            {
                // Method is the caller's closure over its arguments; it runs only after the
                // session has been found.
                return Method();
            }
            catch (Exception ex)
            {
                // Any exception, a FaultException from the server method included, is replaced by
                // a FaultException<String> whose reason and detail are both the message; the
                // exception's type and stack trace do not reach the client.
                throw new FaultException<String>(ex.Message, ex.Message);
            }
        }

        /// <summary>
        /// the address the current request came from
        /// </summary>
        private static String GetClientIP()
        {
            // Current is null when this runs outside a WCF operation, which falls through to the
            // empty string below.
            OperationContext aContext = OperationContext.Current;
            object anEndpoint = null;
            // TryGetValue fills anEndpoint only when the incoming message carries the remote
            // endpoint property; the cast is to the type stored under that property name.
            if (aContext != null && aContext.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out anEndpoint))
                return ((RemoteEndpointMessageProperty)anEndpoint).Address;
            // An empty string rather than null, so a ClientIP set from here is never null.
            return String.Empty;
        }

        #endregion Helpers
    }
}
