using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The one WCF service contract of the Management Server: an operation for each handler.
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

        /// <summary>reads the server properties (AddRecord) or stores changed ones (Modify)</summary>
        [OperationContract]
        ModifyServerPropertiesResponseMessage ModifyServerProperties(ModifyServerPropertiesRequestMessage Request);

        /// <summary>tells the server that the licence changed</summary>
        [OperationContract]
        void NotifyOfLicenseChanged(NotifyOfLicenseChangedRequestMessage Request);

        /// <summary>runs a workflow: the client's copy, or a stored one named by ID, by name or by path</summary>
        [OperationContract]
        RunWorkflowResponseMessage RunWorkflow(RunWorkflowRequestMessage Request);

        /// <summary>runs tasks on agents or agent groups</summary>
        [OperationContract]
        RunTasksResponseMessage RunTasks(RunTasksRequestMessage Request);

        /// <summary>runs processes on agents or agent groups</summary>
        [OperationContract]
        RunProcessesResponseMessage RunProcesses(RunProcessesRequestMessage Request);

        /// <summary>stops workflow instances</summary>
        [OperationContract]
        StopWorkflowsResponseMessage StopWorkflows(StopWorkflowsRequestMessage Request);

        /// <summary>stops every running workflow instance</summary>
        [OperationContract]
        StopAllWorkflowsResponseMessage StopAllWorkflows(StopAllWorkflowsRequestMessage Request);

        /// <summary>stops workflow item instances</summary>
        [OperationContract]
        StopWorkflowItemsResponseMessage StopWorkflowItems(StopWorkflowItemsRequestMessage Request);

        /// <summary>pauses a workflow instance</summary>
        [OperationContract]
        PauseWorkflowResponseMessage PauseWorkflow(PauseWorkflowRequestMessage Request);

        /// <summary>pauses a workflow item instance</summary>
        [OperationContract]
        PauseWorkflowItemsResponseMessage PauseWorkflowItems(PauseWorkflowItemsRequestMessage Request);

        /// <summary>resumes a paused workflow instance</summary>
        [OperationContract]
        ResumeWorkflowResponseMessage ResumeWorkflow(ResumeWorkflowRequestMessage Request);

        /// <summary>the objects whose properties hold the words and quoted phrases of a query</summary>
        [OperationContract]
        SearchResponseMessage Search(SearchRequestMessage Request);

        /// <summary>the report on a process</summary>
        [OperationContract]
        GetReportForProcessResponseMessage GetReportForProcess(GetReportForProcessRequestMessage Request);

        /// <summary>the report on a workflow</summary>
        [OperationContract]
        GetReportForWorkflowResponseMessage GetReportForWorkflow(GetReportForWorkflowRequestMessage Request);

        /// <summary>the report on a trigger</summary>
        [OperationContract]
        GetReportForTriggerResponseMessage GetReportForTrigger(GetReportForTriggerRequestMessage Request);

        /// <summary>the report on an agent</summary>
        [OperationContract]
        GetReportForAgentResponseMessage GetReportForAgent(GetReportForAgentRequestMessage Request);

        /// <summary>the report on an agent group</summary>
        [OperationContract]
        GetReportForAgentGroupResponseMessage GetReportForAgentGroup(GetReportForAgentGroupRequestMessage Request);

        /// <summary>lists, reads, adds, deletes or changes credentials</summary>
        [OperationContract]
        ModifyCredentialsResponseMessage ModifyCredentials(ModifyCredentialsRequestMessage Request);

        /// <summary>lists, reads, adds, deletes or changes vault connections</summary>
        [OperationContract]
        ModifyVaultConnectionsResponseMessage ModifyVaultConnections(ModifyVaultConnectionsRequestMessage Request);

        /// <summary>reads, adds, deletes or changes a workflow</summary>
        [OperationContract]
        ModifyWorkflowResponseMessage ModifyWorkflow(ModifyWorkflowRequestMessage Request);

        /// <summary>reads, adds, deletes or changes a process</summary>
        [OperationContract]
        ModifyProcessResponseMessage ModifyProcess(ModifyProcessRequestMessage Request);

        /// <summary>reads (Extended), adds, deletes or changes a task</summary>
        [OperationContract]
        ModifyTaskResponseMessage ModifyTask(ModifyTaskRequestMessage Request);

        /// <summary>reads (Extended), adds, deletes or changes a trigger (condition)</summary>
        [OperationContract]
        ModifyTriggerResponseMessage ModifyTrigger(ModifyTriggerRequestMessage Request);

        /// <summary>reads, adds, deletes or changes a user</summary>
        [OperationContract]
        ModifyUserResponseMessage ModifyUser(ModifyUserRequestMessage Request);

        /// <summary>reads, adds, deletes or changes a user group</summary>
        [OperationContract]
        ModifyUserGroupResponseMessage ModifyUserGroup(ModifyUserGroupRequestMessage Request);

        /// <summary>reads, adds, deletes or changes an agent</summary>
        [OperationContract]
        ModifyAgentResponseMessage ModifyAgent(ModifyAgentRequestMessage Request);

        /// <summary>reads, adds, deletes or changes an agent group</summary>
        [OperationContract]
        ModifyAgentGroupResponseMessage ModifyAgentGroup(ModifyAgentGroupRequestMessage Request);

        /// <summary>renames an item</summary>
        [OperationContract]
        RenameConstructResponseMessage RenameConstruct(RenameConstructRequestMessage Request);

        /// <summary>reads or changes the infos (name, folder, staging, notes, lock, enabled) of items</summary>
        [OperationContract]
        ModifyConstructInfosResponseMessage ModifyConstructInfos(ModifyConstructInfosRequestMessage Request);

        /// <summary>deletes items</summary>
        [OperationContract]
        ModifyConstructsResponseMessage ModifyConstructs(ModifyConstructsRequestMessage Request);

        /// <summary>stores changed server properties and re-saves the triggers that use a changed server constant</summary>
        [OperationContract]
        void ModifyServerPropertiesRequested(ModifyServerPropertiesRequestMessage Request);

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

        /// <summary>reads the composite properties of a workflow, or adds, changes or deletes a workflow's or the server's default workflow properties</summary>
        [OperationContract]
        ModifyWorkflowPropertiesResponseMessage ModifyWorkflowProperties(ModifyWorkflowPropertiesRequestMessage Request);

        /// <summary>reads the composite properties of a task, or adds, changes or deletes a task's or the server's default task properties</summary>
        [OperationContract]
        ModifyTaskPropertiesResponseMessage ModifyTaskProperties(ModifyTaskPropertiesRequestMessage Request);

        /// <summary>reads the composite properties of an agent, or adds, changes or deletes an agent's or the server's default agent properties</summary>
        [OperationContract]
        ModifyAgentPropertiesResponseMessage ModifyAgentProperties(ModifyAgentPropertiesRequestMessage Request);

        /// <summary>reads the composite properties of a workflow item, or adds, changes or deletes them</summary>
        [OperationContract]
        ModifyWorkflowItemPropertiesResponseMessage ModifyWorkflowItemProperties(ModifyWorkflowItemPropertiesRequestMessage Request);

        /// <summary>reads, adds, changes or deletes the permissions on items</summary>
        [OperationContract]
        ModifyItemPermissionsResponseMessage ModifyItemPermissions(ModifyItemPermissionsRequestMessage Request);

        /// <summary>reads, adds, changes or deletes system permissions</summary>
        [OperationContract]
        ModifySystemPermissionsResponseMessage ModifySystemPermissions(ModifySystemPermissionsRequestMessage Request);

        /// <summary>reads, adds, changes or deletes API permissions</summary>
        [OperationContract]
        ModifyApiPermissionsResponseMessage ModifyApiPermissions(ModifyApiPermissionsRequestMessage Request);

        /// <summary>reads the exclusion periods in force for an item, or adds, changes or deletes exclusion periods</summary>
        [OperationContract]
        ModifyItemExclusionsResponseMessage ModifyItemExclusions(ModifyItemExclusionsRequestMessage Request);

        /// <summary>every folder</summary>
        [OperationContract]
        GetAllFoldersResponseMessage GetAllFolders(GetAllFoldersRequestMessage Request);

        /// <summary>what a folder holds</summary>
        [OperationContract]
        GetFolderContentsResponseMessage GetFolderContents(GetFolderContentsRequestMessage Request);

        #region IManagementServer Operations
        // each calls the IManagementServer method (with the same parameters after the SessionID) documented there;
        // a request naming no open session, and a method that throws, give the client a fault with the message

        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<CalendarEventConstruct> QueryCalendar(String SessionID, DateTime BeginPeriod, DateTime EndPeriod, String FolderID, String theScheduleType);

        /// <summary>
        /// From here on, operations take plain parameters instead of a request message. Under
        /// WrappedRequest a REST body is one JSON object whose members are named exactly as the
        /// parameters, e.g. {"SessionID":"…","FolderID":"…","RangeStart":…,"RangeEnd":…}. Renaming
        /// a parameter therefore breaks REST clients even though the C# callers still compile.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<InstanceConstruct> GetInstances(String SessionID, String FolderID, DateTime RangeStart, DateTime RangeEnd);

        /// <summary>GetInstances of a construct</summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<InstanceConstruct> GetInstancesOfConstruct(String SessionID, String ConstructID, String FolderID, DateTime RangeStart, DateTime RangeEnd);

        /// <summary>GetInstances of transactions</summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<InstanceConstruct> GetInstancesOfTransactions(String SessionID, List<String> TransactionIDs);

        /// <summary>
        /// A contract may not hold two operations of one name, so a variant with other parameters
        /// needs a name of its own, as GetInstancesOfConstruct has. Over REST, RangeStart and
        /// RangeEnd use the JSON date form "\/Date(ms)\/", counting milliseconds from the Unix
        /// epoch in UTC; \/Date(3600000)\/ is one hour after it.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<InstanceConstruct> GetQueuedInstances(String SessionID, String FolderID, DateTime RangeStart, DateTime RangeEnd);

        /// <summary>
        /// Even with one parameter besides SessionID the body is an object:
        /// {"SessionID":"…","AgentID":"…"}.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<InstanceConstruct> GetAgentInstances(String SessionID, String AgentID);

        /// <summary>
        /// Only SessionID is taken, yet under WrappedRequest the REST body must still be the object
        /// {"SessionID":"…"}, not a bare string.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<AgentMetrics> GetMetricsForAllAgents(String SessionID);

        /// <summary>
        /// The response is bare: the AgentMetrics object itself is the JSON body, with no member
        /// around it, as the Bare default set in BPAManagementService_REST.Init leaves it for
        /// WrappedRequest.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        AgentMetrics GetMetricsForAgent(String SessionID, String AgentID);

        /// <summary>
        /// A fault declared with String detail reaches a SOAP client as
        /// FaultException&lt;String&gt; whose Detail holds the message.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ExecutionServerMetrics GetMetricsFromExecutionServer(String SessionID);

        /// <summary>
        /// WebInvoke defaults to POST, and its URI template to the method name, so this becomes
        /// POST to …/GetMetricsFromManagementServer on the REST port.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ManagementServerMetrics GetMetricsFromManagementServer(String SessionID);

        /// <summary>
        /// Wrapped, not WrappedRequest: WebHttpBehavior refuses an operation with an out parameter
        /// unless the response is wrapped as well, since a bare body holds only one value. The JSON
        /// answer is {"GetOutputMessagesResult":[…],"LastIndexReturned":n}. StartIndex and PageSize
        /// are UInt32, so a negative JSON number fails to deserialize before the operation runs.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<OutputLineItem> GetOutputMessages(String SessionID, UInt32 StartIndex, UInt32 PageSize, Boolean ErrorsOnly, out UInt32 LastIndexReturned);

        /// <summary>
        /// A Dictionary goes over JSON as an array of {"Key":…,"Value":…} objects, not as one JSON
        /// object. Each element of the returned list is therefore such an array.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<Dictionary<String, AutomationConstruct>> GetWhereConstructIsUsed(String SessionID, String ConstructID);

        /// <summary>
        /// The member is "ConditionID" here, not "ConstructID" as in GetWhereConstructIsUsed.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<Dictionary<String, AutomationConstruct>> GetWhereTriggerIsUsed(String SessionID, String ConditionID);

        /// <summary>
        /// This returns the trigger constructs themselves, where GetWhereTriggerIsUsed returns
        /// dictionaries, so the two answers differ in JSON shape.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<TriggerConstruct> GetWhereTriggerIsUsedByAgent(String SessionID, String AgentID);

        /// <summary>
        /// The REST path and the SOAP action both come from the method name, so this operation is
        /// reached as GetUserRequest. Renaming the method moves both.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        UserConstruct GetUserRequest(String SessionID, String Username);

        /// <summary>
        /// The answer is a bare JSON array of strings.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<String> GetListOfSubfolderIDs(String SessionID, String FolderID);

        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<AutomationObjectInfoConstruct> GetObjectInfosOfFolderContents(String SessionID, String FolderID);

        /// <summary>
        /// Enum parameters go over JSON as numbers, not names, so "theType" carries the numeric
        /// value of ConstructType. Renumbering or reordering the members of ConstructType changes
        /// what REST clients must send.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<AutomationConstruct> GetAllConstructsOfAType(String SessionID, ConstructType theType);

        /// <summary>
        /// ConstructType is both the parameter's name and its type. The JSON member is
        /// "ConstructType" here but "theType" in GetAllConstructsOfAType.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        String FindLocallyUniqueName(String SessionID, String FolderID, String ConstructName, ConstructType ConstructType);

        /// <summary>
        /// Parameter names are mixed: "userID" here, "theUserID" in the Authorize operations below.
        /// JSON member names must match them exactly, case included.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        Boolean AuthorizeAction(String SessionID, String userID, ConstructType theType, ActionType theAction);

        /// <summary>AuthorizeAction with a system and an item permission</summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        Boolean AuthorizeSystemAndItemAction(String SessionID, String theUserID, String theConstructID, ConstructType theConstructType, SystemPermissionType theSystemPermissionType, ItemPermissionType thePermissionType);

        /// <summary>AuthorizeAction with a system permission</summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        Boolean AuthorizeSystemAction(String SessionID, String theUserID, SystemPermissionType theSystemPermissionType);

        /// <summary>AuthorizeAction with an item permission</summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        Boolean AuthorizeItemAction(String SessionID, String theUserID, String theConstructID, ConstructType theConstructType, ItemPermissionType thePermissionType);

        /// <summary>AuthorizeAction with an API permission</summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        Boolean AuthorizeApiAction(String SessionID, String theUserID, ApiPermissionType theApiPermissionType);

        /// <summary>
        /// A request naming no open session ends in a fault, not in false, so false only ever
        /// answers the question asked.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        Boolean APIEnabled(String SessionID);

        /// <summary>
        /// Besides SessionID the member is "userName", starting in lower case.
        /// </summary>
        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        Boolean IsValidAPIUser(String SessionID, String userName);

        [OperationContract, FaultContract(typeof(String)), WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        Boolean IsValidAPILicense(String SessionID);

        #endregion IManagementServer Operations
    }
}
