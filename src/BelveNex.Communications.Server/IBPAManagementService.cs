using System;
using System.ServiceModel;

using BelveNex.Messages.WCF;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The one WCF service contract of the Management Server: an operation a handler.
    /// Served over net.tcp, HTTP (SOAP) and REST (JSON, POST to the operation's name).
    /// Every request after OpenSession names its session by the SessionID that OpenSession returned; a request naming no open
    /// session is refused (ResponseResultType Unauthorized; a fault for the operations that answer nothing).
    /// </summary>
    [ServiceContract(Namespace = "http://belvenex.com/BPAManagementService")]
    public interface IBPAManagementService
    {
        /// <summary>
        /// logs a client on; the response carries the SessionID of the new session
        /// </summary>
        [OperationContract]
        OpenSessionResponseMessage OpenSession(OpenSessionRequestMessage Request);

        /// <summary>
        /// ends the session Request.SessionID
        /// </summary>
        [OperationContract]
        void CloseSession(CloseSessionRequestMessage Request);

        /// <summary>the messages queued for the session</summary>
        [OperationContract]
        QueryMessageQueueResponseMessage QueryMessageQueue(QueryMessageQueueRequestMessage Request);

        /// <summary>the launches the schedules of workflows forecast for a period</summary>
        [OperationContract]
        QueryScheduleForecastResponseMessage QueryScheduleForecast(QueryScheduleForecastRequestMessage Request);

        /// <summary>the licence key state</summary>
        [OperationContract]
        GetLicenseKeyInfoResponseMessage GetLicenseKeyInfo(GetLicenseKeyInfoRequestMessage Request);

        /// <summary>applies a licence key</summary>
        [OperationContract]
        ApplyLicenseKeyResponseMessage ApplyLicenseKey(ApplyLicenseKeyRequestMessage Request);

        /// <summary>requests a trial licence key</summary>
        [OperationContract]
        GetTrialLicenseKeyResponseMessage GetTrialLicenseKey(GetTrialLicenseKeyRequestMessage Request);

        /// <summary>whether the session's user holds a system permission</summary>
        [OperationContract]
        ValidateSystemPermissionResponseMessage ValidateSystemPermission(ValidateSystemPermissionRequestMessage Request);

        /// <summary>whether the session's user may carry out an operation on an item</summary>
        [OperationContract]
        ValidateItemPermissionResponseMessage ValidateItemPermission(ValidateItemPermissionRequestMessage Request);

        /// <summary>every agent</summary>
        [OperationContract]
        GetAllAgentsResponseMessage GetAllAgents(GetAllAgentsRequestMessage Request);

        /// <summary>the connections of the connected agents</summary>
        [OperationContract]
        GetAllConnectedAgentsResponseMessage GetAllConnectedAgents(GetAllConnectedAgentsRequestMessage Request);

        /// <summary>every agent group</summary>
        [OperationContract]
        GetAllAgentGroupsResponseMessage GetAllAgentGroups(GetAllAgentGroupsRequestMessage Request);

        /// <summary>every user</summary>
        [OperationContract]
        GetAllUsersResponseMessage GetAllUsers(GetAllUsersRequestMessage Request);

        /// <summary>every user group</summary>
        [OperationContract]
        GetAllUserGroupsResponseMessage GetAllUserGroups(GetAllUserGroupsRequestMessage Request);

        /// <summary>the folders, workflows, tasks, triggers and processes of the repository</summary>
        [OperationContract]
        GetAllRepositoryContentsResponseMessage GetAllRepositoryContents(GetAllRepositoryContentsRequestMessage Request);

        /// <summary>the running workflow instances</summary>
        [OperationContract]
        GetAllRunningWorkflowsResponseMessage GetAllRunningWorkflows(GetAllRunningWorkflowsRequestMessage Request);

        /// <summary>the running task instances</summary>
        [OperationContract]
        GetAllRunningTasksResponseMessage GetAllRunningTasks(GetAllRunningTasksRequestMessage Request);

        /// <summary>the running process instances</summary>
        [OperationContract]
        GetAllRunningProcessesResponseMessage GetAllRunningProcesses(GetAllRunningProcessesRequestMessage Request);

        /// <summary>subscribes the session to a kind of event, or ends the subscription</summary>
        [OperationContract]
        ModifyEventSubscriptionResponseMessage ModifyEventSubscription(ModifyEventSubscriptionRequestMessage Request);

        /// <summary>a page of the server log</summary>
        [OperationContract]
        GetLogEventsResponseMessage GetLogEvents(GetLogEventsRequestMessage Request);

        /// <summary>a page of the execution events</summary>
        [OperationContract]
        GetExecutedConstructsEventsResponseMessage GetExecutedConstructsEvents(GetExecutedConstructsEventsRequestMessage Request);

        /// <summary>moves constructs into a folder</summary>
        [OperationContract]
        MoveConstructsResponseMessage MoveConstructs(MoveConstructsRequestMessage Request);

        /// <summary>deletes constructs (a folder with everything in it)</summary>
        [OperationContract]
        DeleteConstructsResponseMessage DeleteConstructs(DeleteConstructsRequestMessage Request);

        /// <summary>exports constructs as a package</summary>
        [OperationContract]
        ExportConstructsResponseMessage ExportConstructs(ExportConstructsRequestMessage Request);

        /// <summary>imports packages into a folder</summary>
        [OperationContract]
        ImportPackagesResponseMessage ImportPackages(ImportPackagesRequestMessage Request);

        /// <summary>whether an object of a name exists</summary>
        [OperationContract]
        QueryDoesObjectExistResponseMessage QueryDoesObjectExist(QueryDoesObjectExistRequestMessage Request);

        /// <summary>the report on a user</summary>
        [OperationContract]
        GetReportForUserResponseMessage GetReportForUser(GetReportForUserRequestMessage Request);

        /// <summary>the report on a task</summary>
        [OperationContract]
        GetReportForTaskResponseMessage GetReportForTask(GetReportForTaskRequestMessage Request);

        /// <summary>the differences between two revisions</summary>
        [OperationContract]
        GetDifferenceReportResponseMessage GetDifferenceReport(GetDifferenceReportRequestMessage Request);

        /// <summary>restores a revision, or a construct from the recycle bin</summary>
        [OperationContract]
        RestoreSnapshotResponseMessage RestoreSnapshot(RestoreSnapshotRequestMessage Request);

        /// <summary>empties a logging table</summary>
        [OperationContract]
        TrimLoggingTableResponseMessage TrimLoggingTable(TrimLoggingTableRequestMessage Request);

        /// <summary>whether a data store holds the server's tables</summary>
        [OperationContract]
        QueryDoTablesExistResponseMessage QueryDoTablesExist(QueryDoTablesExistRequestMessage Request);

        /// <summary>creates the server's tables in a data store</summary>
        [OperationContract]
        CreateDatabaseTablesResponseMessage CreateDatabaseTables(CreateDatabaseTablesRequestMessage Request);

        /// <summary>copies the server's data from the previous data store to the current one</summary>
        [OperationContract]
        MigrateFromPreviousToCurrentDataStoreResponseMessage MigrateFromPreviousToCurrentDataStore(MigrateFromPreviousToCurrentDataStoreRequestMessage Request);

        /// <summary>whether a data store can be connected to</summary>
        [OperationContract]
        TestConnectionToDataStoreResponseMessage TestConnectionToDataStore(TestConnectionToDataStoreRequestMessage Request);

        /// <summary>upgrades an agent</summary>
        [OperationContract]
        UpgradeAgentResponseMessage UpgradeAgent(UpgradeAgentRequestMessage Request);

        /// <summary>resumes paused workflow items</summary>
        [OperationContract]
        ResumeWorkflowItemsResponseMessage ResumeWorkflowItems(ResumeWorkflowItemsRequestMessage Request);

        /// <summary>runs the next item of a workflow instance stopped at a breakpoint</summary>
        [OperationContract]
        StepWorkflowItemResponseMessage StepWorkflowItem(StepWorkflowItemRequestMessage Request);

        /// <summary>sets a breakpoint in a workflow instance</summary>
        [OperationContract]
        AddWorkflowBreakpointResponseMessage AddWorkflowBreakpoint(AddWorkflowBreakpointRequestMessage Request);

        /// <summary>removes a breakpoint from a workflow instance</summary>
        [OperationContract]
        RemoveWorkflowBreakpointResponseMessage RemoveWorkflowBreakpoint(RemoveWorkflowBreakpointRequestMessage Request);

        /// <summary>resumes a failed workflow</summary>
        [OperationContract]
        ResumeFailedWorkflowResponseMessage ResumeFailedWorkflow(ResumeFailedWorkflowRequestMessage Request);

        /// <summary>reads, adds, deletes or changes a folder</summary>
        [OperationContract]
        ModifyFolderResponseMessage ModifyFolder(ModifyFolderRequestMessage Request);

        /// <summary>changes the server properties</summary>
        [OperationContract]
        void ModifyServerProperties(ModifyServerPropertiesRequestMessage Request);

        /// <summary>tells the server that the licence changed</summary>
        [OperationContract]
        void NotifyOfLicenseChanged(NotifyOfLicenseChangedRequestMessage Request);

        /// <summary>copies constructs into a folder with new IDs</summary>
        [OperationContract]
        CopyConstructsResponseMessage CopyConstructs(CopyConstructsRequestMessage Request);

        /// <summary>the revisions of a construct</summary>
        [OperationContract]
        GetSnapshotInfosResponseMessage GetSnapshotInfos(GetSnapshotInfosRequestMessage Request);

        /// <summary>a revision with its package</summary>
        [OperationContract]
        GetSnapshotResponseMessage GetSnapshot(GetSnapshotRequestMessage Request);

        /// <summary>deletes revisions of a construct, or a construct from the recycle bin for good</summary>
        [OperationContract]
        DeleteSnapshotResponseMessage DeleteSnapshot(DeleteSnapshotRequestMessage Request);

        /// <summary>deletes entries of the recycle bin</summary>
        [OperationContract]
        DeleteSnapshotsResponseMessage DeleteSnapshots(DeleteSnapshotsRequestMessage Request);

        /// <summary>the entries of the recycle bin</summary>
        [OperationContract]
        GetRecycleBinContentsResponseMessage GetRecycleBinContents(GetRecycleBinContentsRequestMessage Request);

        /// <summary>trims the revisions of every construct</summary>
        [OperationContract]
        TrimRevisionResponseMessage TrimRevision(TrimRevisionRequestMessage Request);

        /// <summary>changes the comments of a revision</summary>
        [OperationContract]
        UpdateRevisionResponseMessage UpdateRevision(UpdateRevisionRequestMessage Request);
    }
}
