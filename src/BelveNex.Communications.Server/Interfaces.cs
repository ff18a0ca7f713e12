using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The request handlers of the Management Server that the WCF service calls (and, through <see cref="IServiceImplementor"/>,
    /// the entry points that take a request message alone)
    /// </summary>
    public interface IBPAManagementServer : IServiceImplementor
    {
        /// <summary>logs the client of theSession on</summary>
        OpenSessionResponseMessage OpenSessionRequest(OpenSessionRequestMessage Request, ref BPAManagementServerSession theSession);

        /// <summary>ends theSession</summary>
        void CloseSessionRequest(BPAManagementServerSession theSession);

        /// <summary>the messages queued for the session</summary>
        QueryMessageQueueResponseMessage QueryMessageQueueRequest(QueryMessageQueueRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the launches the schedules of workflows forecast for a period</summary>
        QueryScheduleForecastResponseMessage QueryScheduleForecastRequest(QueryScheduleForecastRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the licence key state</summary>
        GetLicenseKeyInfoResponseMessage GetLicenseKeyInfoRequest(GetLicenseKeyInfoRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>applies a licence key</summary>
        ApplyLicenseKeyResponseMessage ApplyLicenseKeyRequest(ApplyLicenseKeyRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>requests a trial licence key</summary>
        GetTrialLicenseKeyResponseMessage GetTrialLicenseKeyRequest(GetTrialLicenseKeyRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>whether the session's user holds a system permission</summary>
        ValidateSystemPermissionResponseMessage ValidateSystemPermissionRequest(ValidateSystemPermissionRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>whether the session's user may carry out an operation on an item</summary>
        ValidateItemPermissionResponseMessage ValidateItemPermissionRequest(ValidateItemPermissionRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>every agent</summary>
        GetAllAgentsResponseMessage GetAllAgentsRequest(GetAllAgentsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the connections of the connected agents</summary>
        GetAllConnectedAgentsResponseMessage GetAllConnectedAgentsRequest(GetAllConnectedAgentsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>every agent group</summary>
        GetAllAgentGroupsResponseMessage GetAllAgentGroupsRequest(GetAllAgentGroupsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>every user</summary>
        GetAllUsersResponseMessage GetAllUsersRequest(GetAllUsersRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>every user group</summary>
        GetAllUserGroupsResponseMessage GetAllUserGroupsRequest(GetAllUserGroupsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the folders, workflows, tasks, triggers and processes of the repository</summary>
        GetAllRepositoryContentsResponseMessage GetAllRepositoryContentsRequest(GetAllRepositoryContentsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the running workflow instances</summary>
        GetAllRunningWorkflowsResponseMessage GetAllRunningWorkflowsRequest(GetAllRunningWorkflowsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the running task instances</summary>
        GetAllRunningTasksResponseMessage GetAllRunningTasksRequest(GetAllRunningTasksRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the running process instances</summary>
        GetAllRunningProcessesResponseMessage GetAllRunningProcessesRequest(GetAllRunningProcessesRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>subscribes the session to a kind of event, or ends the subscription</summary>
        ModifyEventSubscriptionResponseMessage ModifyEventSubscriptionRequest(ModifyEventSubscriptionRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>a page of the server log</summary>
        GetLogEventsResponseMessage GetLogEventsRequest(GetLogEventsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>a page of the execution events</summary>
        GetExecutedConstructsEventsResponseMessage GetExecutedConstructsEventsRequest(GetExecutedConstructsEventsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>moves constructs into a folder</summary>
        MoveConstructsResponseMessage MoveConstructsRequest(MoveConstructsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>deletes constructs (a folder with everything in it)</summary>
        DeleteConstructsResponseMessage DeleteConstructsRequest(DeleteConstructsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>exports constructs as a package</summary>
        ExportConstructsResponseMessage ExportConstructsRequest(ExportConstructsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>imports packages into a folder</summary>
        ImportPackagesResponseMessage ImportPackagesRequest(ImportPackagesRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>whether an object of a name exists</summary>
        QueryDoesObjectExistResponseMessage QueryDoesObjectExistRequest(QueryDoesObjectExistRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the report on a user</summary>
        GetReportForUserResponseMessage GetReportForUserRequest(GetReportForUserRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the report on a task</summary>
        GetReportForTaskResponseMessage GetReportForTaskRequest(GetReportForTaskRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the differences between two revisions</summary>
        GetDifferenceReportResponseMessage GetDifferenceReportRequest(GetDifferenceReportRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>restores a revision, or a construct from the recycle bin</summary>
        RestoreSnapshotResponseMessage RestoreSnapshotRequest(RestoreSnapshotRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>empties a logging table</summary>
        TrimLoggingTableResponseMessage TrimLoggingTableRequest(TrimLoggingTableRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>whether a data store holds the server's tables</summary>
        QueryDoTablesExistResponseMessage QueryDoTablesExistRequest(QueryDoTablesExistRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>creates the server's tables in a data store</summary>
        CreateDatabaseTablesResponseMessage CreateDatabaseTablesRequest(CreateDatabaseTablesRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>copies the server's data from the previous data store to the current one</summary>
        MigrateFromPreviousToCurrentDataStoreResponseMessage MigrateFromPreviousToCurrentDataStoreRequest(MigrateFromPreviousToCurrentDataStoreRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>whether a data store can be connected to</summary>
        TestConnectionToDataStoreResponseMessage TestConnectionToDataStoreRequest(TestConnectionToDataStoreRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>upgrades an agent</summary>
        UpgradeAgentResponseMessage UpgradeAgentRequest(UpgradeAgentRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>resumes paused workflow items</summary>
        ResumeWorkflowItemsResponseMessage ResumeWorkflowItemsRequest(ResumeWorkflowItemsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>runs the next item of a workflow instance stopped at a breakpoint</summary>
        StepWorkflowItemResponseMessage StepWorkflowItemRequest(StepWorkflowItemRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>sets a breakpoint in a workflow instance</summary>
        AddWorkflowBreakpointResponseMessage AddWorkflowBreakpointRequest(AddWorkflowBreakpointRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>removes a breakpoint from a workflow instance</summary>
        RemoveWorkflowBreakpointResponseMessage RemoveWorkflowBreakpointRequest(RemoveWorkflowBreakpointRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>resumes a failed workflow</summary>
        ResumeFailedWorkflowResponseMessage ResumeFailedWorkflowRequest(ResumeFailedWorkflowRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>copies constructs into a folder with new IDs</summary>
        CopyConstructsResponseMessage CopyConstructsRequest(CopyConstructsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the revisions of a construct</summary>
        GetSnapshotInfosResponseMessage GetSnapshotInfosRequest(GetSnapshotInfosRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>a revision with its package</summary>
        GetSnapshotResponseMessage GetSnapshotRequest(GetSnapshotRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>deletes revisions of a construct, or a construct from the recycle bin for good</summary>
        DeleteSnapshotResponseMessage DeleteSnapshotRequest(DeleteSnapshotRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>deletes entries of the recycle bin</summary>
        DeleteSnapshotsResponseMessage DeleteSnapshotsRequest(DeleteSnapshotsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the entries of the recycle bin</summary>
        GetRecycleBinContentsResponseMessage GetRecycleBinContentsRequest(GetRecycleBinContentsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>trims the revisions of every construct</summary>
        TrimRevisionResponseMessage TrimRevisionRequest(TrimRevisionRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>changes the comments of a revision</summary>
        UpdateRevisionResponseMessage UpdateRevisionRequest(UpdateRevisionRequestMessage Request, BPAManagementServerSession theSession);
    }

    /// <summary>
    /// What the Management Server does for the communication bridge and the logging manager: passing messages on to its clients;
    /// and the entry points that take a request message alone, finding its session by Request.SessionID
    /// </summary>
    public interface IServiceImplementor
    {
        /// <summary>reads, adds, deletes or changes a folder</summary>
        ModifyFolderResponseMessage ModifyFolderRequested(ModifyFolderRequestMessage Request);

        /// <summary>changes the server properties</summary>
        void ModifyServerPropertiesRequested(ModifyServerPropertiesRequestMessage Request);

        /// <summary>takes note that the licence changed</summary>
        void NotifyOfLicenseChangedRequested(NotifyOfLicenseChangedRequestMessage Request);

        /// <summary>passes a logged general event on to the sessions subscribed to it</summary>
        void SendGeneralEventLoggedMessageRequested(GeneralEventConstruct GeneralEvent, EventTypes theEventType, string ConnectionID);

        /// <summary>passes a logged execution event on to the sessions subscribed to it</summary>
        void SendExecutionEventLoggedMessageRequested(RunningWorkflowItemInstanceInfo ItemInstanceInfo, string ConnectionID);

        /// <summary>queues Message for every session of a kind of client</summary>
        void SendMessageToAllClientsOfTypeRequested(MessageBase Message, ClientType AgentType);

        /// <summary>queues Message for one session</summary>
        void SendMessageToSpecificClientRequested(MessageBase Message, string SessionID);
    }

    /// <summary>
    /// The public methods of the Management Server that other parts call (none of the compiled parts calls them through it yet)
    /// </summary>
    public interface IManagementServer
    {
    }
}
