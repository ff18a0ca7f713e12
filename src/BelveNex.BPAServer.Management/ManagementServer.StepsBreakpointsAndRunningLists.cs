/*
 * Handles management-client requests that control running workflow items (resume, single-step, add
 * or remove breakpoints, resume a failed workflow), list running workflows, tasks and processes,
 * change a session's event subscription, and assemble a report for one task. Each handler calls
 * WCFDebuggingFunnel first, builds its response and fills defaults through
 * SetDefaultResponseMessage; the control, subscription and report handlers then check the license
 * before doing any work. Control actions go to m_CommBridge, record reads go through
 * m_DataManager, and subscription changes go to m_LoggingManager. Comm bridge exceptions are
 * written into the response as Failed with the exception text, while other exceptions go to
 * ExceptionManager.HandleServerException under m_EventLogSourceName. The task report combines
 * folders, agents, execution events and where-used results into info constructs for the client.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.ServiceModel;
using BelveNex.Constructs.v11;
using BelveNex.Communications.Server;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using BelveNex.Licensing;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Migration.v11;
#pragma warning disable 618

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// Allows BPA clients to track workflow instances, access reporting data, and manage users on the server
    /// </summary>
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        /// <summary>
        /// Resumes one running item instance. Only the first entry of WorkflowInstanceIDs and of
        /// WorkflowItemInstanceIDs is used, and the user must hold Stop permission on the construct
        /// behind the matching running task or process.
        /// </summary>
        public ResumeWorkflowItemsResponseMessage ResumeWorkflowItemsRequest(ResumeWorkflowItemsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            // Runs before the license check, so it takes effect even for requests that are
            // rejected below.
            ResetSessionTimeout(theSession);
            ResumeWorkflowItemsResponseMessage ResponseMessage = new ResumeWorkflowItemsResponseMessage();
            // Every early return below relies on these defaults for any field it does not set
            // itself.
            SetDefaultResponseMessage(Request, ResponseMessage);

            // This outer try reports anything unexpected as UnhandledException with the exception
            // text, separate from the comm bridge failures handled in the inner try.
            try
            {
                //Check to see if we have a valid, existing license--remember GetSessionInformation is allowed prior to licensing!
                if (!IsValidLicense())
                    return ResponseMessage;

                // An empty list leaves the ID as the empty string. With IDs ["a", "b"], only "a"
                // is used and "b" is ignored.
                string WFInstanceID = string.Empty;
                if (Request.WorkflowInstanceIDs.Count > 0)
                    WFInstanceID = Request.WorkflowInstanceIDs[0];
                string WFItemInstanceID = string.Empty;
                if (Request.WorkflowItemInstanceIDs.Count > 0)
                    WFItemInstanceID = Request.WorkflowItemInstanceIDs[0];

                //Get the logged in user
                UserConstruct LoggedInUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                // The session's user ID is looked up again, so an account removed after login
                // fails here with GeneralError.
                if (LoggedInUser == null)
                {
                    ResponseMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.GeneralError;
                    return ResponseMessage;
                }

                //Then we need to make sure the user has enough rights on the running item
                AutomationConstruct SelectedItem = null;
                // Running task instances come first, then running process instances; the list from
                // RunningWorkflowInstancesRequested is not searched here.
                List<RunningWorkflowItemInstanceInfo> RunningItems = new List<RunningWorkflowItemInstanceInfo>(m_CommBridge.RunningTaskInstancesRequested());
                RunningItems.AddRange(m_CommBridge.RunningProcessInstancesRequested());
                // The loop does not stop at the first match, so if several entries share the item
                // instance ID, the construct of the last one is used, and each match triggers its
                // own GetRecord lookup.
                foreach (RunningWorkflowItemInstanceInfo RunningItem in RunningItems)
                {
                    if (RunningItem.WorkflowItemInstanceID == WFItemInstanceID)
                        SelectedItem = m_DataManager.GetRecord(RunningItem.ConstructID, RunningItem.ConstructType);
                }
                // When no running item matched, SelectedItem is still null and is passed to
                // ValidateOperation as it is, so the outcome then depends on how ValidateOperation
                // treats a null item.
                if (!ValidateOperation(SelectedItem, LoggedInUser.ID, ItemPermissionType.Stop))
                {
                    ResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToCompleteThisAction;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRights;
                    ResponseMessage.ResponseResult = false;
                    return ResponseMessage;
                }
                // This inner try keeps comm bridge errors reported as Failed, distinct from the
                // UnhandledException set by the outer catch.
                try
                {
                    // Receives the first IDs picked above, which are empty strings if either list
                    // was empty.
                    m_CommBridge.ResumeWorkflowItemInstanceRequested(WFInstanceID, WFItemInstanceID);
                }
                catch (System.Exception CommBridgeException)
                {
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.Failed;
                    ResponseMessage.ResponseErrorText = CommBridgeException.Message;
                }
            }
            catch (Exception Ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, Ex);
                ResponseMessage.ResponseResult = false;
                ResponseMessage.ResponseResultType = ResponseResultTypes.UnhandledException;
                ResponseMessage.ResponseErrorText = Ex.Message;
            }

            // On success nothing beyond the defaults from SetDefaultResponseMessage is set on the
            // response.
            return ResponseMessage;
        }

        /// <summary>
        /// Forwards a single-step request for one item. Unlike ResumeWorkflowItemsRequest, it loads
        /// no user and checks no permissions, only the license.
        /// </summary>
        public StepWorkflowItemResponseMessage StepWorkflowItemRequest(StepWorkflowItemRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            StepWorkflowItemResponseMessage ResponseMessage = new StepWorkflowItemResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);

            try
            {
                //Check to see if we have a valid, existing license--remember GetSessionInformation is allowed prior to licensing!
                if (!IsValidLicense())
                {
                    // Only the result type is set here; ResponseResult keeps whatever value
                    // SetDefaultResponseMessage gave it.
                    ResponseMessage.ResponseResultType = ResponseResultTypes.UnlicensedServer;
                    return ResponseMessage;
                }

                string WFInstanceID = Request.WorkflowInstanceID;
                // The request's WorkflowItemID is passed as the item instance argument without any
                // lookup.
                string WFItemInstanceID = Request.WorkflowItemID;

                try
                {
                    m_CommBridge.StepWorkflowItemRequested(WFInstanceID, WFItemInstanceID);
                }
                catch (System.Exception CommBridgeException)
                {
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.Failed;
                    ResponseMessage.ResponseErrorText = CommBridgeException.Message;
                }
            }
            catch (Exception Ex)
            {
                // This catch only logs, so the client receives the default response fields.
                ExceptionManager.HandleServerException(m_EventLogSourceName, Ex);
            }

            return ResponseMessage;
        }

        /// <summary>
        /// Sets a breakpoint of the requested type on one item of one workflow instance, through
        /// either the async or the sync comm bridge call.
        /// </summary>
        public AddWorkflowBreakpointResponseMessage AddWorkflowBreakpointRequest(AddWorkflowBreakpointRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            AddWorkflowBreakpointResponseMessage ResponseMessage = new AddWorkflowBreakpointResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);

            try
            {
                //Check to see if we have a valid, existing license--remember GetSessionInformation is allowed prior to licensing!
                if (!IsValidLicense())
                {
                    ResponseMessage.ResponseResultType = ResponseResultTypes.UnlicensedServer;
                    return ResponseMessage;
                }

                try
                {
                    // The same flag also switches RemoveWorkflowBreakpointRequest, so adding and
                    // removing always use the same variant.
                    if(USE_ASYNC_COMMBRIDGE)
                    {
                        // The async call's return value, if any, is discarded; only exceptions
                        // thrown by the call itself reach the catch below.
                        m_CommBridge.AddWorkflowBreakpointRequestedAsync(Request.WorkflowInstanceID, Request.WorkflowItemID, Request.BreakpointType);
                    }
                    else
                    {
                        // The breakpoint type is sent only when adding; removal identifies the
                        // breakpoint by the two IDs alone.
                        m_CommBridge.AddWorkflowBreakpointRequested(Request.WorkflowInstanceID, Request.WorkflowItemID, Request.BreakpointType);
                    }
                }
                catch (System.Exception CommBridgeException)
                {
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.Failed;
                    ResponseMessage.ResponseErrorText = CommBridgeException.Message;
                }
            }
            catch (Exception Ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, Ex);
            }

            return ResponseMessage;
        }

        /// <summary>
        /// Works like AddWorkflowBreakpointRequest and removes the breakpoint identified by
        /// WorkflowInstanceID and WorkflowItemID.
        /// </summary>
        public RemoveWorkflowBreakpointResponseMessage RemoveWorkflowBreakpointRequest(RemoveWorkflowBreakpointRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            RemoveWorkflowBreakpointResponseMessage ResponseMessage = new RemoveWorkflowBreakpointResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);

            try
            {
                //Check to see if we have a valid, existing license--remember GetSessionInformation is allowed prior to licensing!
                if (!IsValidLicense())
                {
                    ResponseMessage.ResponseResultType = ResponseResultTypes.UnlicensedServer;
                    return ResponseMessage;
                }

                try
                {
                    // Uses the same flag as the add path.
                    if(USE_ASYNC_COMMBRIDGE)
                    {
                        m_CommBridge.RemoveWorkflowBreakpointRequestedAsync(Request.WorkflowInstanceID, Request.WorkflowItemID);
                    }
                    else
                    {
                        m_CommBridge.RemoveWorkflowBreakpointRequested(Request.WorkflowInstanceID, Request.WorkflowItemID);
                    }
                }
                catch (System.Exception CommBridgeException)
                {
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.Failed;
                    ResponseMessage.ResponseErrorText = CommBridgeException.Message;
                }
            }
            catch (Exception Ex)
            {
                // As with the other breakpoint handler, the catch only logs and the default
                // response is returned.
                ExceptionManager.HandleServerException(m_EventLogSourceName, Ex);
            }

            return ResponseMessage;
        }

        //Resumes a failed workflow via a commbridge call
        public ResumeFailedWorkflowResponseMessage ResumeFailedWorkflowRequest(ResumeFailedWorkflowRequestMessage Request, BPAManagementServerSession theSession)
        {
            // Unlike the other control handlers, permission here is checked against the stored
            // workflow definition rather than against a running item.
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            ResumeFailedWorkflowResponseMessage ResponseMessage = new ResumeFailedWorkflowResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);

            try
            {
                //Check to see if we have a valid, existing license--remember GetSessionInformation is allowed prior to licensing!
                if (!IsValidLicense())
                {
                    ResponseMessage.ResponseResultType = ResponseResultTypes.UnlicensedServer;
                    return ResponseMessage;
                }

                //Get the logged in user
                UserConstruct LoggedInUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                // A user deleted after login is rejected with GeneralError before any permission
                // check.
                if (LoggedInUser == null)
                {
                    ResponseMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.GeneralError;
                    return ResponseMessage;
                }

                //Get the workflow object
                WorkFlowConstruct SelectedWorkflow = (WorkFlowConstruct)m_DataManager.GetRecord(Request.WorkflowID, ConstructType.WorkFlow);

                //Then we need to make sure the user has enough rights to resume the given workflow
                if (!ValidateOperation(SelectedWorkflow, LoggedInUser.ID, ItemPermissionType.FullControl))
                {
                    // Resuming a failed workflow requires FullControl, a stronger right than the
                    // Stop right required for resuming items.
                    ResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToResumeThisWorkflow;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRights;
                    ResponseMessage.ResponseResult = false;
                    return ResponseMessage;
                }
                try
                {
                    // Only the workflow ID is sent; the comm bridge works out which failed run to
                    // resume.
                    m_CommBridge.ResumeFailedWorkflowRequested(Request.WorkflowID);
                }
                catch (Exception CommBridgeException)
                {
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.Failed;
                    ResponseMessage.ResponseErrorText = CommBridgeException.Message;
                }
            }
            catch(Exception Ex)
            {
                // The response keeps its defaults after a logged exception.
                ExceptionManager.HandleServerException(m_EventLogSourceName, Ex);
            }

            return ResponseMessage;
        }

        /// <summary>
        /// Returns the running workflow instances reported by the comm bridge. This handler neither
        /// resets the session timeout nor checks the license.
        /// </summary>
        public GetAllRunningWorkflowsResponseMessage GetAllRunningWorkflowsRequest(GetAllRunningWorkflowsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            GetAllRunningWorkflowsResponseMessage ResponseMessage = new GetAllRunningWorkflowsResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);

            // This empty list is what the client receives when the comm bridge call throws, and no
            // error is flagged in that case.
            List<RunningWorkflowItemInstanceInfo> RunningWorkflows = new List<RunningWorkflowItemInstanceInfo>();

            try
            {
                // The returned list replaces the default, so a null result reaches the client as
                // null rather than as an empty list.
                RunningWorkflows = m_CommBridge.RunningWorkflowInstancesRequested();
            }
            catch (System.Exception CommBridgeException) { }

            ResponseMessage.RunningWorkflows = RunningWorkflows;

            return ResponseMessage;
        }

        /// <summary>
        /// Same pattern as GetAllRunningWorkflowsRequest, for running task instances.
        /// </summary>
        public GetAllRunningTasksResponseMessage GetAllRunningTasksRequest(GetAllRunningTasksRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            GetAllRunningTasksResponseMessage ResponseMessage = new GetAllRunningTasksResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);

            List<RunningWorkflowItemInstanceInfo> RunningTasks = new List<RunningWorkflowItemInstanceInfo>();

            try
            {
                // An exception here is swallowed, and the empty default list is returned.
                RunningTasks = m_CommBridge.RunningTaskInstancesRequested();
            }
            catch (System.Exception CommBridgeException) { }

            ResponseMessage.RunningTasks = RunningTasks;

            return ResponseMessage;
        }

        /// <summary>
        /// Same pattern as GetAllRunningWorkflowsRequest, for running process instances.
        /// </summary>
        public GetAllRunningProcessesResponseMessage GetAllRunningProcessesRequest(GetAllRunningProcessesRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            GetAllRunningProcessesResponseMessage ResponseMessage = new GetAllRunningProcessesResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);

            List<RunningWorkflowItemInstanceInfo> RunningProcesses = new List<RunningWorkflowItemInstanceInfo>();

            try
            {
                // This is the same call that ResumeWorkflowItemsRequest uses to find items to
                // resume.
                RunningProcesses = m_CommBridge.RunningProcessInstancesRequested();
            }
            catch (System.Exception CommBridgeException) { }

            ResponseMessage.RunningProcesses = RunningProcesses;

            return ResponseMessage;
        }

        /// <summary>
        /// Changes one event subscription for the calling session. It checks the license but does
        /// not reset the session timeout.
        /// </summary>
        public ModifyEventSubscriptionResponseMessage ModifyEventSubscriptionRequest(ModifyEventSubscriptionRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ModifyEventSubscriptionResponseMessage ResponseMessage = new ModifyEventSubscriptionResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);

            try
            {
                if (!IsValidLicense())
                {
                    ResponseMessage.ResponseResultType = ResponseResultTypes.UnlicensedServer;
                    return ResponseMessage;
                }

                EventTypes EventType = Request.EventType;
                EventSubscriptionTypes SubscriptionType = Request.SubscriptionType;

                // Subscriptions are keyed by SessionID, so each session keeps its own set and a
                // change affects only this session.
                m_LoggingManager.ModifySubscription(theSession.SessionID, EventType, SubscriptionType);
            }
            catch (Exception Ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, Ex);
            }

            return ResponseMessage;
        }

        ///<summary>
        ///	Pulls everything that is needed for a report for a given Task - WorkflowInfos, AgentInfos, AgentGroupInfos, FoldersInTaskPath, LatestAgentInfo, LatestEvent, and Task
        ///</summary>
        public GetReportForTaskResponseMessage GetReportForTaskRequest(GetReportForTaskRequestMessage Request, BPAManagementServerSession theSession)
        {
            // The report covers one task, which is loaded first; every later step depends on it.
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            GetReportForTaskResponseMessage ResponseMessage = new GetReportForTaskResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);

            try
            {
                //Check to see if we have a valid, existing license--remember GetSessionInformation is allowed prior to licensing!
                if (!IsValidLicense())
                {
                    ResponseMessage.ResponseResultType = ResponseResultTypes.UnlicensedServer;
                    return ResponseMessage;
                }

                //First we collect all the needed constructs and dictionaries

                string TaskID = Request.TaskID;  //Single ID that we will pull off of the request message
                // If no task has this ID, the result is null and the use of its ID further down
                // throws, which the outer catch reports as UnhandledException.
                TaskConstruct RetrievedTaskConstruct = (TaskConstruct)m_DataManager.GetRecord(TaskID, ConstructType.Task);                              //Retrieve the task construct for the given Task ID
                // This ID-indexed table of every folder is what the parent walk below uses to
                // climb from the task to the root.
                Dictionary<string, FolderConstruct> AllFolders = new Dictionary<string, FolderConstruct>();                                             //Build a dictionary of all folders
                ConstructCollection FolderCollection = m_DataManager.GetAllConstructs(ConstructType.Folder);
                if (FolderCollection != null)
                {
                    for (int FolderIndex = 0; FolderIndex < FolderCollection.Count; FolderIndex++)
                    {
                        FolderConstruct AFolder = (FolderConstruct)FolderCollection[FolderIndex];
                        // Dictionary.Add throws on a duplicate ID, which fails the whole report as
                        // UnhandledException.
                        AllFolders.Add(AFolder.ID, AFolder);                                                                       //Fill the folder collection
                    }
                }
                // All agents are indexed by ID; the table is passed to GetWhereConstructIsUsed and
                // also used to resolve the agent of the latest event.
                Dictionary<string, AgentConstruct> AllAgents = new Dictionary<string, AgentConstruct>();
                ConstructCollection AgentCollection = m_DataManager.GetAllConstructs(ConstructType.Agent);
                if (AgentCollection != null)
                {
                    for (int AgentIndex = 0; AgentIndex < AgentCollection.Count; AgentIndex++)
                    {
                        AgentConstruct AAgent = (AgentConstruct)AgentCollection[AgentIndex];
                        AllAgents.Add(AAgent.ID, AAgent);  //This is a dictionary of all agents registered with the server currently indexed by ID
                    }
                }

                // Single quotes in the ID are doubled before it is placed inside the quoted
                // literal, so an ID of ab'c becomes 'ab''c'. The column name is double-quoted.
                string TaskWhere = string.Format("\"ConstructID\" = '{0}'", RetrievedTaskConstruct.ID.Replace("'", "''")); //Formatted string describing all event instances for the given task
                // May return null; the latest-event search below checks for that.
                ConstructCollection TaskEventCollection = m_DataManager.GetConstructsWithWhereClause(ConstructType.ExecutionEvent, TaskWhere);  //All event instances for the given task

                // Each collection is keyed by construct ID, so an object appears at most once in
                // it.
                Dictionary<string, AutomationObjectInfoConstruct> UsedWorkflowsForTask = new Dictionary<string, AutomationObjectInfoConstruct>();  //We will store all workflows used in the task here (unfortunate duplicate of the below collection...)
                Dictionary<string, AutomationObjectInfoConstruct> UsedAgentsForTask = new Dictionary<string, AutomationObjectInfoConstruct>();     //All used Agents used in the task
                Dictionary<string, AutomationObjectInfoConstruct> UsedAgentGroupsForTask = new Dictionary<string, AutomationObjectInfoConstruct>();//All used Agent Groups used in the task

                //Next we build the Workflows, Agents, and Agent groups that are used in the selected task - this recursively accesses all of the objects, sometimes called Where Used
                List<Dictionary<string, AutomationConstruct>> AllUsedAutomationObjects = GetWhereConstructIsUsed(RetrievedTaskConstruct.ID, AllAgents);

                //Build the collection and fill it
                foreach (AutomationConstruct AutomationConstructSample in AllUsedAutomationObjects[0].Values)
                    UsedWorkflowsForTask.Add(AutomationConstructSample.ID, new AutomationObjectInfoConstruct(AutomationConstructSample));   //Fill all used workflows

                // Index 0 holds workflows, index 1 agents and index 2 agent groups. A result with
                // fewer than three entries throws, and the outer catch handles it.
                foreach (AutomationConstruct AutomationConstructSample in AllUsedAutomationObjects[1].Values)
                    UsedAgentsForTask.Add(AutomationConstructSample.ID, new AutomationObjectInfoConstruct(AutomationConstructSample));   //Fill all used agents

                foreach (AutomationConstruct AutomationConstructSample in AllUsedAutomationObjects[2].Values)
                    UsedAgentGroupsForTask.Add(AutomationConstructSample.ID, new AutomationObjectInfoConstruct(AutomationConstructSample));   //Fill all used agent groups

                //Now we build the task path for the selected task
                List<AutomationObjectInfoConstruct> FolderContainingThisTask = new List<AutomationObjectInfoConstruct>();
                // The walk starts at the task, so the first entry added is the task's direct
                // parent folder and the list runs from the nearest folder up to the root.
                AutomationConstruct CurrentAutomation = RetrievedTaskConstruct;

                // The loop stops at an empty ParentID, at the tasks root, or at a parent that is
                // neither a known folder nor the tasks root. Example: task T in F2, F2 in F1, F1
                // in the tasks root gives [F2, F1, tasks folder, repository root].
                while (CurrentAutomation != null && !string.IsNullOrEmpty(CurrentAutomation.ParentID))
                {
                    // Known folders are checked first, so the tasks-root branch is reached only
                    // when its ID is not among the stored folders.
                    if(AllFolders.ContainsKey(CurrentAutomation.ParentID))
                    {
                        FolderConstruct CurrentParentFolder = AllFolders[CurrentAutomation.ParentID];

                        //Add the current folder to our collection and set this up for the next search if necessary
                        FolderContainingThisTask.Add(new AutomationObjectInfoConstruct(CurrentParentFolder));
                        CurrentAutomation = CurrentParentFolder;
                    }
                    else if(CurrentAutomation.ParentID.ToLower() == ItemFactory.TasksRootFolderID.ToLower())
                    { //This is the task root node GUID - this is hackish getting this directly, but this is consistent with GetFolders
                        // The two top entries are built here rather than loaded; the comparison
                        // above is case-insensitive because both IDs are lower-cased.
                        AutomationObjectInfoConstruct RepositoryRootNode = null;
                        RepositoryRootNode = new AutomationObjectInfoConstruct();
                        RepositoryRootNode.ID = ServerConstants.c_DefaultFolderForPlan;
                        RepositoryRootNode.ParentID = string.Empty;
                        RepositoryRootNode.Name = StringManager.REPOSITORY_ROOTNODE_CAPTION;
                        RepositoryRootNode.AutomationObjectType = ConstructType.Folder;
                        RepositoryRootNode.CreatedBy = ServerConstants.c_BuiltInHLUser;

                        AutomationObjectInfoConstruct TasksFolder = null;
                        TasksFolder = new AutomationObjectInfoConstruct();
                        TasksFolder.ID = ItemFactory.TasksRootFolderID;
                        // Links the tasks folder under the repository root entry built just above,
                        // matching the order the entries are added in.
                        TasksFolder.ParentID = ServerConstants.c_DefaultFolderForPlan;
                        TasksFolder.Name = StringManager.TASK_ROOTNODE_CAPTION;
                        TasksFolder.AutomationObjectType = ConstructType.Folder;
                        // This CreatedBy is a fixed literal, while the repository root entry uses
                        // c_BuiltInHLUser.
                        TasksFolder.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

                        // The tasks folder is added before the repository root so the path keeps
                        // its nearest-first order.
                        FolderContainingThisTask.Add(TasksFolder);
                        FolderContainingThisTask.Add(RepositoryRootNode);

                        // Clearing the current item ends the loop, because the loop condition
                        // checks for null.
                        CurrentAutomation = null; //Stop the search
                    }
                    else
                    {
                        //Here we don't know about this parent - the construct is busted?
                        CurrentAutomation = null;
                    }
                }

                //Now we build the values for the most recent event
                ExecutionEventConstruct LatestEvent = null; //Default this to no event
                // Remains null if there are no events or if the event's agent is no longer
                // registered.
                AgentConstruct EventAgent = null;           //Default this to nothing

                if(TaskEventCollection != null)
                {
                    for (int Counter = 0; Counter < TaskEventCollection.Count; Counter++)
                    {
                        ExecutionEventConstruct ExecutionEvent = (ExecutionEventConstruct)TaskEventCollection[Counter];

                        // The strict greater-than keeps the earlier event when end times tie. With
                        // end times 10:00, 12:00, 12:00, the first 12:00 event is chosen.
                        if ((LatestEvent == null) || (ExecutionEvent.EndDateTime > LatestEvent.EndDateTime))
                            LatestEvent = ExecutionEvent; //Swap to the latest event

                    }

                    // An agent ID missing from AllAgents leaves EventAgent null, so the client
                    // gets the event without agent details.
                    if (LatestEvent != null && AllAgents.ContainsKey(LatestEvent.AgentID))
                        EventAgent = AllAgents[LatestEvent.AgentID];


                }

                //Finally, fill in all of the return variables and send the message back
                ResponseMessage.Task = RetrievedTaskConstruct;
                ResponseMessage.FoldersInTaskPath = FolderContainingThisTask; //We start adding to this collection from the task itself.
                ResponseMessage.LatestEvent = LatestEvent;

                // A null agent is sent as a null LatestAgentInfo rather than as an empty info
                // construct.
                if (EventAgent != null)
                    ResponseMessage.LatestAgentInfo = new AutomationObjectInfoConstruct(EventAgent);
                else
                    ResponseMessage.LatestAgentInfo = null;

                // The dictionaries are copied into lists for the response; the order follows the
                // dictionary's enumeration order, with no explicit sort.
                List<AutomationObjectInfoConstruct> AllUsedWorkflows = new List<AutomationObjectInfoConstruct>();

                foreach (AutomationObjectInfoConstruct UsedWorkflow in UsedWorkflowsForTask.Values)
                    AllUsedWorkflows.Add(UsedWorkflow);

                ResponseMessage.WorkflowInfos = AllUsedWorkflows;

                List<AutomationObjectInfoConstruct> AllUsedAgents = new List<AutomationObjectInfoConstruct>();

                foreach (AutomationObjectInfoConstruct UsedAgent in UsedAgentsForTask.Values)
                    AllUsedAgents.Add(UsedAgent);

                // Holds the agents returned by the where-used search, not the agent of the latest
                // event, which goes in LatestAgentInfo.
                ResponseMessage.AgentInfos = AllUsedAgents;

                List<AutomationObjectInfoConstruct> AllUsedAgentGroups = new List<AutomationObjectInfoConstruct>();

                foreach (AutomationObjectInfoConstruct UsedAgentGroup in UsedAgentGroupsForTask.Values)
                    AllUsedAgentGroups.Add(UsedAgentGroup);

                // Agent groups are filled the same way as workflows and agents.
                ResponseMessage.AgentGroupInfos = AllUsedAgentGroups;

            }
            catch(Exception Ex)
            {
                // Any failure during the report, including a missing task or a duplicate folder or
                // agent ID, ends up here, and the response may already hold some of the fields set
                // above.
                ExceptionManager.HandleServerException(m_EventLogSourceName, Ex);
                ResponseMessage.ResponseResult = false;
                ResponseMessage.ResponseResultType = ResponseResultTypes.UnhandledException;
                ResponseMessage.ResponseErrorText = Ex.Message;
            }
            // Single exit for both the success path and the exception path; only the license check
            // returns earlier.
            return ResponseMessage;
        }
    }
}
