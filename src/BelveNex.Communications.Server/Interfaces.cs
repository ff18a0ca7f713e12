using System;
using System.Collections.Generic;

using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The request handlers of the Management Server that the WCF service calls (and, through <see cref="IServiceImplementor"/>,
    /// the entry points that take a request message alone; through <see cref="IManagementServer"/>, the public methods that take no session)
    /// </summary>
    public interface IBPAManagementServer : IServiceImplementor, IManagementServer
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

        /// <summary>runs a workflow: the client's copy, or a stored one named by ID, by name or by path</summary>
        RunWorkflowResponseMessage RunWorkflowRequest(RunWorkflowRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>runs tasks on agents or agent groups</summary>
        RunTasksResponseMessage RunTasksRequest(RunTasksRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>runs processes on agents or agent groups</summary>
        RunProcessesResponseMessage RunProcessesRequest(RunProcessesRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>stops workflow instances</summary>
        StopWorkflowsResponseMessage StopWorkflowsRequest(StopWorkflowsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>stops every running workflow instance</summary>
        StopAllWorkflowsResponseMessage StopAllWorkflowsRequest(StopAllWorkflowsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>stops workflow item instances</summary>
        StopWorkflowItemsResponseMessage StopWorkflowItemsRequest(StopWorkflowItemsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>pauses a workflow instance</summary>
        PauseWorkflowResponseMessage PauseWorkflowRequest(PauseWorkflowRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>pauses a workflow item instance</summary>
        PauseWorkflowItemsResponseMessage PauseWorkflowItemsRequest(PauseWorkflowItemsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>resumes a paused workflow instance</summary>
        ResumeWorkflowResponseMessage ResumeWorkflowRequest(ResumeWorkflowRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the objects whose properties hold the words and quoted phrases of a query</summary>
        SearchResponseMessage SearchRequest(SearchRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the report on a process</summary>
        GetReportForProcessResponseMessage GetReportForProcessRequest(GetReportForProcessRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the report on a workflow</summary>
        GetReportForWorkflowResponseMessage GetReportForWorkflowRequest(GetReportForWorkflowRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the report on a trigger</summary>
        GetReportForTriggerResponseMessage GetReportForTriggerRequest(GetReportForTriggerRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the report on an agent</summary>
        GetReportForAgentResponseMessage GetReportForAgentRequest(GetReportForAgentRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>the report on an agent group</summary>
        GetReportForAgentGroupResponseMessage GetReportForAgentGroupRequest(GetReportForAgentGroupRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>lists, reads, adds, deletes or changes credentials</summary>
        ModifyCredentialsResponseMessage ModifyCredentialsRequest(ModifyCredentialsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>lists, reads, adds, deletes or changes vault connections</summary>
        ModifyVaultConnectionsResponseMessage ModifyVaultConnectionsRequest(ModifyVaultConnectionsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads, adds, deletes or changes a workflow</summary>
        ModifyWorkflowResponseMessage ModifyWorkflowRequest(ModifyWorkflowRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads, adds, deletes or changes a process</summary>
        ModifyProcessResponseMessage ModifyProcessRequest(ModifyProcessRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads (Extended), adds, deletes or changes a task</summary>
        ModifyTaskResponseMessage ModifyTaskRequest(ModifyTaskRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads (Extended), adds, deletes or changes a trigger (condition)</summary>
        ModifyTriggerResponseMessage ModifyTriggerRequest(ModifyTriggerRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads, adds, deletes or changes a user</summary>
        ModifyUserResponseMessage ModifyUserRequest(ModifyUserRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads, adds, deletes or changes a user group</summary>
        ModifyUserGroupResponseMessage ModifyUserGroupRequest(ModifyUserGroupRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads, adds, deletes or changes an agent</summary>
        ModifyAgentResponseMessage ModifyAgentRequest(ModifyAgentRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads, adds, deletes or changes an agent group</summary>
        ModifyAgentGroupResponseMessage ModifyAgentGroupRequest(ModifyAgentGroupRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>renames an item</summary>
        RenameConstructResponseMessage RenameConstructRequest(RenameConstructRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads or changes the infos (name, folder, staging, notes, lock, enabled) of items</summary>
        ModifyConstructInfosResponseMessage ModifyConstructInfosRequest(ModifyConstructInfosRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>deletes items</summary>
        ModifyConstructsResponseMessage ModifyConstructsRequest(ModifyConstructsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads the server properties (AddRecord) or stores changed ones (Modify)</summary>
        ModifyServerPropertiesResponseMessage ModifyServerPropertiesRequest(ModifyServerPropertiesRequestMessage Request, BPAManagementServerSession theSession);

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

        /// <summary>reads the composite properties of a workflow, or adds, changes or deletes a workflow's or the server's default workflow properties</summary>
        ModifyWorkflowPropertiesResponseMessage ModifyWorkflowPropertiesRequest(ModifyWorkflowPropertiesRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads the composite properties of a task, or adds, changes or deletes a task's or the server's default task properties</summary>
        ModifyTaskPropertiesResponseMessage ModifyTaskPropertiesRequest(ModifyTaskPropertiesRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads the composite properties of an agent, or adds, changes or deletes an agent's or the server's default agent properties</summary>
        ModifyAgentPropertiesResponseMessage ModifyAgentPropertiesRequest(ModifyAgentPropertiesRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads the composite properties of a workflow item, or adds, changes or deletes them</summary>
        ModifyWorkflowItemPropertiesResponseMessage ModifyWorkflowItemPropertiesRequest(ModifyWorkflowItemPropertiesRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads, adds, changes or deletes the permissions on items</summary>
        ModifyItemPermissionsResponseMessage ModifyItemPermissionsRequest(ModifyItemPermissionsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads, adds, changes or deletes system permissions</summary>
        ModifySystemPermissionsResponseMessage ModifySystemPermissionsRequest(ModifySystemPermissionsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads, adds, changes or deletes API permissions</summary>
        ModifyApiPermissionsResponseMessage ModifyApiPermissionsRequest(ModifyApiPermissionsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>reads the exclusion periods in force for an item, or adds, changes or deletes exclusion periods</summary>
        ModifyItemExclusionsResponseMessage ModifyItemExclusionsRequest(ModifyItemExclusionsRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>every folder</summary>
        GetAllFoldersResponseMessage GetAllFoldersRequest(GetAllFoldersRequestMessage Request, BPAManagementServerSession theSession);

        /// <summary>what a folder holds</summary>
        GetFolderContentsResponseMessage GetFolderContentsRequest(GetFolderContentsRequestMessage Request, BPAManagementServerSession theSession);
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
    /// The public methods of the Management Server that take no session; the WCF service reaches each through an operation of its own
    /// </summary>
    public interface IManagementServer
    {
        /// <summary>the launches the schedules of the workflows below FolderID bring in a period (theScheduleType: null for every kind)</summary>
        List<CalendarEventConstruct> QueryCalendar(DateTime BeginPeriod, DateTime EndPeriod, string FolderID, string theScheduleType);

        /// <summary>the instances of the workflows below FolderID that ran in a period</summary>
        List<InstanceConstruct> GetInstances(string FolderID, DateTime RangeStart, DateTime RangeEnd);

        /// <summary>the instances of one construct that ran in a period</summary>
        List<InstanceConstruct> GetInstances(string ConstructID, string FolderID, DateTime RangeStart, DateTime RangeEnd);

        /// <summary>the instances of the transactions</summary>
        List<InstanceConstruct> GetInstances(List<string> TransactionIDs);

        /// <summary>the instances of the workflows below FolderID that wait in the queue</summary>
        List<InstanceConstruct> GetQueuedInstances(string FolderID, DateTime RangeStart, DateTime RangeEnd);

        /// <summary>the instances running on an agent</summary>
        List<InstanceConstruct> GetAgentInstances(string AgentID);

        /// <summary>the figures of every agent</summary>
        List<AgentMetrics> GetMetricsForAllAgents();

        /// <summary>the figures of an agent (null when it reports none)</summary>
        AgentMetrics GetMetricsForAgent(string AgentID);

        /// <summary>the Execution Server's figures (null when it cannot be asked)</summary>
        ExecutionServerMetrics GetMetricsFromExecutionServer();

        /// <summary>the figures the reporting thread gathered last</summary>
        ManagementServerMetrics GetMetricsFromManagementServer();

        /// <summary>a page of the output window from StartIndex (PageSize 0: all); LastIndexReturned: the index of the last line</summary>
        List<OutputLineItem> GetOutputMessages(uint StartIndex, uint PageSize, bool ErrorsOnly, out uint LastIndexReturned);

        /// <summary>the workflows, agents, agent groups and schedules that use a construct</summary>
        List<Dictionary<string, AutomationConstruct>> GetWhereConstructIsUsed(string ConstructID);

        /// <summary>the workflows, agents, agent groups and triggers that use a trigger</summary>
        List<Dictionary<string, AutomationConstruct>> GetWhereTriggerIsUsed(string ConditionID);

        /// <summary>the triggers an agent monitors</summary>
        List<TriggerConstruct> GetWhereTriggerIsUsedByAgent(string AgentID);

        /// <summary>the user of a name</summary>
        UserConstruct GetUserRequest(string Username);

        /// <summary>a folder and every folder below it</summary>
        List<string> GetListOfSubfolderIDs(string FolderID);

        /// <summary>the infos of what a folder holds</summary>
        List<AutomationObjectInfoConstruct> GetObjectInfosOfFolderContents(String FolderID);

        /// <summary>every construct of a kind, with its path</summary>
        List<AutomationConstruct> GetAllConstructsOfAType(ConstructType theType);

        /// <summary>ConstructName, numbered where a folder already holds it</summary>
        String FindLocallyUniqueName(String FolderID, String ConstructName, ConstructType ConstructType);

        /// <summary>whether a user may carry out an action: the item permission it needs, on the user's (or user group's) own record</summary>
        bool AuthorizeAction(string userID, ConstructType theType, ActionType theAction);

        /// <summary>whether a user holds a system permission and an item permission on a construct</summary>
        bool AuthorizeAction(string theUserID, string theConstructID, ConstructType theConstructType, SystemPermissionType theSystemPermissionType, ItemPermissionType thePermissionType);

        /// <summary>whether a user holds a system permission</summary>
        bool AuthorizeAction(string theUserID, SystemPermissionType theSystemPermissionType);

        /// <summary>whether a user holds an item permission on a construct</summary>
        bool AuthorizeAction(string theUserID, string theConstructID, ConstructType theConstructType, ItemPermissionType thePermissionType);

        /// <summary>whether a user holds an API permission</summary>
        bool AuthorizeAction(string theUserID, ApiPermissionType theApiPermissionType);

        /// <summary>whether the licence enables the API</summary>
        bool APIEnabled();

        /// <summary>whether a user may use the API</summary>
        bool IsValidAPIUser(string userName);

        /// <summary>whether the licence is valid and enables the API</summary>
        bool IsValidAPILicense();
    }
}
