/*
 * Builds report responses that tell a management client what targets one agent or one agent group:
 * the workflows, tasks and triggers aimed at it and the chain of folders above it. For an agent
 * the report also lists the groups that contain it and the most recent task and trigger execution
 * events. Both methods load every folder, task and trigger into dictionaries keyed by ID. They
 * scan every workflow for entries whose AgentID matches the target, ignoring case, and store the
 * matches in dictionaries so each object is reported once. They then walk ParentID links up to a
 * root folder, and any exception inside the try block becomes an UnhandledException response.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using BelveNex.Communications.Server;

using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Messages.WCF;

using BelveNex.BPAServer.DataManager.v11;

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// The primary management server
    /// </summary>
    #region ManagementServer
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {

        #region GetReportForAgentRequest
        /// <summary>
        /// Implements the GetReportForAgentRequest method
        /// </summary>
        public GetReportForAgentResponseMessage GetReportForAgentRequest(GetReportForAgentRequestMessage Request, BPAManagementServerSession theSession)
        {
            // Both calls run before the try block, so an exception thrown by either one leaves the
            // method instead of becoming an error response.
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            GetReportForAgentResponseMessage theResponse = new GetReportForAgentResponseMessage();
            // The response is given its defaults from the request before any work starts, so both
            // the early licence return and the catch path return a message that already has them.
            base.SetDefaultResponseMessage(Request, theResponse);

            try
            {
                // On an invalid licence the method returns at once with UnhandledException as the
                // result type and none of the report fields filled.
                if (IsValidLicense() == false)
                {
                    theResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
                    return theResponse;
                }

                String strID = Request.AgentID;
                // Every later step reads theAgent.ID; if that read or a ToLower call on it throws,
                // the catch block below reports the exception.
                AgentConstruct theAgent = (AgentConstruct)m_DataManager.GetRecord(strID, ConstructType.Agent);


                // Folders are indexed by ID so the parent walk below can resolve each ParentID
                // with one lookup. Dictionary.Add throws on a repeated ID, which ends the request
                // in the catch block. These keys are compared case-sensitively, unlike the ToLower
                // comparisons used elsewhere.
                Dictionary<String, FolderConstruct> dFolderDictionary = new Dictionary<string, FolderConstruct>();
                ConstructCollection colFolders = m_DataManager.GetAllConstructs(ConstructType.Folder);
                if (colFolders != null) { for (int q = 0; q < colFolders.Count; q++) { FolderConstruct theFolder = (FolderConstruct)colFolders[q]; dFolderDictionary.Add(theFolder.ID, theFolder); } }


                // The task index is used twice: to confirm that a workflow item's task exists
                // before it is reported, and to decide whether an execution event belongs to a
                // task.
                Dictionary<String, TaskConstruct> dTaskDictionary = new Dictionary<string, TaskConstruct>();
                ConstructCollection colTasks = m_DataManager.GetAllConstructs(ConstructType.Task);
                if (colTasks != null) { for (int q = 0; q < colTasks.Count; q++) { TaskConstruct theTask = (TaskConstruct)colTasks[q]; dTaskDictionary.Add(theTask.ID, theTask); } }



                // The trigger index is used in the same two ways, for workflow trigger entries and
                // for classifying execution events.
                Dictionary<String, TriggerConstruct> dTriggerDictionary = new Dictionary<string, TriggerConstruct>();
                ConstructCollection colTriggers = m_DataManager.GetAllConstructs(ConstructType.Trigger);
                if (colTriggers != null) { for (int q = 0; q < colTriggers.Count; q++) { TriggerConstruct theTrigger = (TriggerConstruct)colTriggers[q]; dTriggerDictionary.Add(theTrigger.ID, theTrigger); } }


                // Agent groups are loaded alongside workflows because a workflow can target this
                // agent indirectly, through a group that contains it.
                ConstructCollection colWorkflows = m_DataManager.GetAllWorkflows(false);
                ConstructCollection colAgentGroups = m_DataManager.GetAllConstructs(ConstructType.AgentGroup);

                // The agent ID is placed inside a quoted literal with each single quote doubled,
                // so the value cannot end the literal early; an ID of a'b gives "AgentID" =
                // 'a''b'. A null ID becomes an empty literal, and only events recorded for this
                // agent are loaded.
                String strWhereClause = String.Format(@"""AgentID"" = '{0}'", (theAgent.ID ?? String.Empty).Replace("'", "''"));
                ConstructCollection colEvents = m_DataManager.GetConstructsWithWhereClause(ConstructType.ExecutionEvent, strWhereClause);

                // Keying these collections by construct ID means a workflow, task or trigger that
                // is reached through several items or groups is still reported only once.
                Dictionary<String, AutomationObjectInfoConstruct> dTaskInfoDictionary = new Dictionary<string, AutomationObjectInfoConstruct>();
                Dictionary<String, AutomationObjectInfoConstruct> dTriggerInfoDictionary = new Dictionary<string, AutomationObjectInfoConstruct>();
                Dictionary<String, AutomationObjectInfoConstruct> dWorkflowInfoDictionary = new Dictionary<string, AutomationObjectInfoConstruct>();
                List<AutomationObjectInfoConstruct> colAgentGroupInfos = new List<AutomationObjectInfoConstruct>();

                // The parent walk fills this list from the agent's own folder outward to the root.
                List<AutomationObjectInfoConstruct> colFoldersInAgentPath = new List<AutomationObjectInfoConstruct>();


                if (colAgentGroups != null)
                {
                    // A group counts if its AgentIDs contain the agent's ID, compared after
                    // ToLower. The break stops at the first hit, so a group that lists the agent
                    // twice is still added only once.
                    for (int q = 0; q < colAgentGroups.Count; q++)
                    {
                        AgentGroupConstruct theAgentGroup = (AgentGroupConstruct)colAgentGroups[q];

                        foreach (string strAgentGroupAgentID in theAgentGroup.AgentIDs)
                        {
                            if (theAgent.ID.ToLower() == strAgentGroupAgentID.ToLower())
                            { colAgentGroupInfos.Add(new AutomationObjectInfoConstruct(theAgentGroup)); break; }
                        }
                    }
                }


                //Find tasks & triggers scheduled to run on the agent
                if (colWorkflows != null)
                {
                    // This scan must come after the group loop, because the else branches below
                    // compare AgentIDs against colAgentGroupInfos.
                    for (int q = 0; q < colWorkflows.Count; q++)
                    {
                        WorkFlowConstruct theWorkflow = (WorkFlowConstruct)colWorkflows[q];
                        //workflows store taskIDs (as construct IDs) in "Items"
                        foreach (WorkFlowItemConstruct theWorkflowItem in theWorkflow.Items)
                        {
                            // Only task items are considered; items of other construct types in a
                            // workflow are skipped in this report.
                            if (theWorkflowItem.ConstructType == ConstructType.Task)
                            {
                                String strTaskConstructID = theWorkflowItem.ConstructID;
                                if (theWorkflowItem.AgentID.ToLower() == theAgent.ID.ToLower())
                                {
                                    // The workflow is recorded as soon as one of its items targets
                                    // the agent, even when the referenced task is absent from
                                    // dTaskDictionary and so is not reported.
                                    if (dWorkflowInfoDictionary.ContainsKey(theWorkflow.ID) == false) { dWorkflowInfoDictionary.Add(theWorkflow.ID, new AutomationObjectInfoConstruct(theWorkflow)); }
                                    if (dTaskInfoDictionary.ContainsKey(strTaskConstructID) == false)
                                    { if (dTaskDictionary.ContainsKey(strTaskConstructID)) { TaskConstruct theTask = dTaskDictionary[strTaskConstructID]; dTaskInfoDictionary.Add(theTask.ID, new AutomationObjectInfoConstruct(theTask)); } }
                                }
                                else
                                {
                                    // An item that does not name the agent still counts if it
                                    // names any group the agent belongs to. After the first
                                    // matching group, the break skips the remaining groups.
                                    for (int n = 0; n < colAgentGroupInfos.Count; n++)
                                    {
                                        if (theWorkflowItem.AgentID.ToLower() == colAgentGroupInfos[n].ID.ToLower())
                                        {
                                            if (dWorkflowInfoDictionary.ContainsKey(theWorkflow.ID) == false) { dWorkflowInfoDictionary.Add(theWorkflow.ID, new AutomationObjectInfoConstruct(theWorkflow)); }
                                            if (dTaskInfoDictionary.ContainsKey(strTaskConstructID) == false)
                                            { if (dTaskDictionary.ContainsKey(strTaskConstructID)) { TaskConstruct theTask = dTaskDictionary[strTaskConstructID]; dTaskInfoDictionary.Add(theTask.ID, new AutomationObjectInfoConstruct(theTask)); } }
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        //workflows store trigger IDs (as construct IDs) in "Triggers"
                        foreach (WorkFlowTriggerConstruct theWorkflowTrigger in theWorkflow.Triggers)
                        {
                            // Trigger entries are not filtered by construct type; each is matched
                            // against the agent and then against its groups, in the same way as
                            // task items.
                            String strTriggerConstructID = theWorkflowTrigger.ConstructID;
                            if (theWorkflowTrigger.AgentID.ToLower() == theAgent.ID.ToLower())
                            {
                                if (dWorkflowInfoDictionary.ContainsKey(theWorkflow.ID) == false) { dWorkflowInfoDictionary.Add(theWorkflow.ID, new AutomationObjectInfoConstruct(theWorkflow)); }
                                if (dTriggerInfoDictionary.ContainsKey(strTriggerConstructID) == false)
                                { if (dTriggerDictionary.ContainsKey(strTriggerConstructID)) { TriggerConstruct theTrigger = dTriggerDictionary[strTriggerConstructID]; dTriggerInfoDictionary.Add(theTrigger.ID, new AutomationObjectInfoConstruct(theTrigger)); } }
                            }
                            else
                            {
                                for (int n = 0; n < colAgentGroupInfos.Count; n++)
                                {
                                    if (theWorkflowTrigger.AgentID.ToLower() == colAgentGroupInfos[n].ID.ToLower())
                                    {
                                        if (dWorkflowInfoDictionary.ContainsKey(theWorkflow.ID) == false) { dWorkflowInfoDictionary.Add(theWorkflow.ID, new AutomationObjectInfoConstruct(theWorkflow)); }
                                        if (dTriggerInfoDictionary.ContainsKey(strTriggerConstructID) == false)
                                        { if (dTriggerDictionary.ContainsKey(strTriggerConstructID)) { TriggerConstruct theTrigger = dTriggerDictionary[strTriggerConstructID]; dTriggerInfoDictionary.Add(theTrigger.ID, new AutomationObjectInfoConstruct(theTrigger)); } }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Starting from the agent, each folder that is found becomes the next construct.
                // The chain is followed until a parent is empty, is unknown, or is the agents
                // root.
                AutomationConstruct theConstruct = theAgent;
                while (theConstruct != null && String.IsNullOrEmpty(theConstruct.ParentID) == false)
                {
                    // The folder lookup is tried before the root test, so a stored folder whose ID
                    // equals the root ID is added as an ordinary folder and the walk goes on from
                    // it.
                    if (dFolderDictionary.ContainsKey(theConstruct.ParentID))
                    { FolderConstruct theFolder = dFolderDictionary[theConstruct.ParentID]; colFoldersInAgentPath.Add(new AutomationObjectInfoConstruct(theFolder)); theConstruct = theFolder; }
                    else if (theConstruct.ParentID.ToLower() == ItemFactory.AgentsRootFolderID.ToLower())
                    {
                        AutomationObjectInfoConstruct theFolder = null;
                        // The agents root is not among the stored folders, so its info entry is
                        // built here with an empty ParentID, the root caption and the built-in
                        // user as creator. It is always the last entry added, and the walk stops
                        // after it.
                        theFolder = new AutomationObjectInfoConstruct(); theFolder.ID = ItemFactory.AgentsRootFolderID; theFolder.ParentID = String.Empty; theFolder.Name = StringManager.AGENTS_ROOTNODE_CAPTION; theFolder.AutomationObjectType = ConstructType.Folder; theFolder.CreatedBy = ServerConstants.c_BuiltInHLUser;
                        colFoldersInAgentPath.Add(theFolder);
                        theConstruct = null;
                    }
                    else { theConstruct = null; }
                }

                // Each latest event is tracked together with its construct, so the info built
                // later matches the event that was chosen.
                ExecutionEventConstruct theLatestTaskEvent = null;
                TaskConstruct theLatestTaskEventTask = null;

                ExecutionEventConstruct theLatestTriggerEvent = null;
                TriggerConstruct theLatestTriggerEventTrigger = null;

                if (colEvents != null)
                {
                    for (int q = 0; q < colEvents.Count; q++)
                    {
                        ExecutionEventConstruct theEvent = (ExecutionEventConstruct)colEvents[q];
                        String strConstructID = theEvent.ConstructID;

                        // An event's ConstructID is checked against the task and trigger indexes
                        // independently. It can be picked for any task in the system, not only for
                        // tasks found by the workflow scan. Because the test is a strict >, ties
                        // on EndDateTime keep the event seen first; with end times 10:00, 12:00
                        // and 11:00, the 12:00 event is kept.
                        if (dTaskDictionary.ContainsKey(strConstructID))
                        { if ((theLatestTaskEvent == null) || (theEvent.EndDateTime > theLatestTaskEvent.EndDateTime)) { theLatestTaskEvent = theEvent; theLatestTaskEventTask = dTaskDictionary[strConstructID]; } }
                        if (dTriggerDictionary.ContainsKey(strConstructID))
                        { if ((theLatestTriggerEvent == null) || (theEvent.EndDateTime > theLatestTriggerEvent.EndDateTime)) { theLatestTriggerEvent = theEvent; theLatestTriggerEventTrigger = dTriggerDictionary[strConstructID]; } }
                    }
                }


                theResponse.Agent = theAgent;
                theResponse.FoldersInAgentPath = colFoldersInAgentPath;
                // An info object is built only when a matching event was found; otherwise both the
                // event and its info stay null.
                theResponse.LatestTaskEvent = theLatestTaskEvent; if (theLatestTaskEventTask != null) { theResponse.LatestTaskInfo = new AutomationObjectInfoConstruct(theLatestTaskEventTask); } else { theResponse.LatestTaskInfo = null; }
                theResponse.LatestTriggerEvent = theLatestTriggerEvent; if (theLatestTriggerEventTrigger != null) { theResponse.LatestTriggerInfo = new AutomationObjectInfoConstruct(theLatestTriggerEventTrigger); } else { theResponse.LatestTriggerInfo = null; }


                // The info dictionaries are copied into lists for the response in their
                // enumeration order, with no sorting.
                List<AutomationObjectInfoConstruct> colWorkflowInfos = new List<AutomationObjectInfoConstruct>();
                foreach(AutomationObjectInfoConstruct theItem in dWorkflowInfoDictionary.Values) colWorkflowInfos.Add(theItem);
                theResponse.WorkflowInfos = colWorkflowInfos;

                List<AutomationObjectInfoConstruct> colTaskInfos = new List<AutomationObjectInfoConstruct>();
                foreach(AutomationObjectInfoConstruct theItem in dTaskInfoDictionary.Values) colTaskInfos.Add(theItem);
                theResponse.TaskInfos = colTaskInfos;

                List<AutomationObjectInfoConstruct> colTriggerInfos = new List<AutomationObjectInfoConstruct>();
                foreach (AutomationObjectInfoConstruct theItem in dTriggerInfoDictionary.Values) colTriggerInfos.Add(theItem);
                theResponse.TriggerInfos = colTriggerInfos;

                theResponse.AgentGroupInfos = colAgentGroupInfos;
            }
            catch (Exception ex)
            {
                // An exception from the try block is logged under the server's event log source.
                // It is then returned with result false, UnhandledException and the exception
                // message, instead of leaving the method.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                theResponse.ResponseResult = false;
                theResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
                theResponse.ResponseErrorText = ex.Message;
            }

            return theResponse;
        }
        #endregion //GetReportForAgentRequest


        #region GetReportForAgentGroupRequest
        /// <summary>
        /// Implements the GetReportForAgentGroupRequest method
        /// </summary>
        public GetReportForAgentGroupResponseMessage GetReportForAgentGroupRequest(GetReportForAgentGroupRequestMessage Request, BPAManagementServerSession theSession)
        {
            // As in the agent report, these calls run before the try block, so their exceptions
            // are not turned into an error response.
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            GetReportForAgentGroupResponseMessage theResponse = new GetReportForAgentGroupResponseMessage();
            base.SetDefaultResponseMessage(Request, theResponse);

            try
            {
                if (IsValidLicense() == false)
                {
                    // As with agents, a failed licence check returns only the default fields and
                    // UnhandledException.
                    theResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
                    return theResponse;
                }

                String strID = Request.AgentGroupID;
                // The group is loaded by the ID in the request. Unlike the agent report, no
                // membership, execution event or latest-run lookup is done for a group.
                AgentGroupConstruct theAgentGroup = (AgentGroupConstruct)m_DataManager.GetRecord(strID, ConstructType.AgentGroup);


                Dictionary<String, FolderConstruct> dFolderDictionary = new Dictionary<string, FolderConstruct>();
                ConstructCollection colFolders = m_DataManager.GetAllConstructs(ConstructType.Folder);
                // A repeated folder, task or trigger ID makes Add throw here too, which ends the
                // request in the catch block.
                if (colFolders != null) { for (int q = 0; q < colFolders.Count; q++) { FolderConstruct theFolder = (FolderConstruct)colFolders[q]; dFolderDictionary.Add(theFolder.ID, theFolder); } }


                Dictionary<String, TaskConstruct> dTaskDictionary = new Dictionary<string, TaskConstruct>();
                ConstructCollection colTasks = m_DataManager.GetAllConstructs(ConstructType.Task);
                if (colTasks != null) { for (int q = 0; q < colTasks.Count; q++) { TaskConstruct theTask = (TaskConstruct)colTasks[q]; dTaskDictionary.Add(theTask.ID, theTask); } }



                Dictionary<String, TriggerConstruct> dTriggerDictionary = new Dictionary<string, TriggerConstruct>();
                ConstructCollection colTriggers = m_DataManager.GetAllConstructs(ConstructType.Trigger);
                if (colTriggers != null) { for (int q = 0; q < colTriggers.Count; q++) { TriggerConstruct theTrigger = (TriggerConstruct)colTriggers[q]; dTriggerDictionary.Add(theTrigger.ID, theTrigger); } }


                // Agent groups and execution events are not loaded here, because only workflow
                // entries that name this group's ID are matched.
                ConstructCollection colWorkflows = m_DataManager.GetAllWorkflows(false);

                Dictionary<String, AutomationObjectInfoConstruct> dTaskInfoDictionary = new Dictionary<string, AutomationObjectInfoConstruct>();
                Dictionary<String, AutomationObjectInfoConstruct> dTriggerInfoDictionary = new Dictionary<string, AutomationObjectInfoConstruct>();
                Dictionary<String, AutomationObjectInfoConstruct> dWorkflowInfoDictionary = new Dictionary<string, AutomationObjectInfoConstruct>();

                List<AutomationObjectInfoConstruct> colFoldersInAgentGroupPath = new List<AutomationObjectInfoConstruct>();



                //Find tasks & triggers scheduled to run on the agent group
                if (colWorkflows != null)
                {
                    for (int q = 0; q < colWorkflows.Count; q++)
                    {
                        WorkFlowConstruct theWorkflow = (WorkFlowConstruct)colWorkflows[q];
                        //workflows store taskIDs (as construct IDs) in "Items"
                        foreach (WorkFlowItemConstruct theWorkflowItem in theWorkflow.Items)
                        {
                            if (theWorkflowItem.ConstructType == ConstructType.Task)
                            {
                                String strTaskConstructID = theWorkflowItem.ConstructID;
                                // The item's AgentID is compared with the group ID, ignoring case.
                                // Items addressed to individual agents inside the group are not
                                // counted for the group.
                                if (theWorkflowItem.AgentID.ToLower() == theAgentGroup.ID.ToLower())
                                {
                                    // As in the agent report, the workflow is recorded even when
                                    // its task is missing from dTaskDictionary.
                                    if (dWorkflowInfoDictionary.ContainsKey(theWorkflow.ID) == false) { dWorkflowInfoDictionary.Add(theWorkflow.ID, new AutomationObjectInfoConstruct(theWorkflow)); }
                                    if (dTaskInfoDictionary.ContainsKey(strTaskConstructID) == false)
                                    { if (dTaskDictionary.ContainsKey(strTaskConstructID)) { TaskConstruct theTask = dTaskDictionary[strTaskConstructID]; dTaskInfoDictionary.Add(theTask.ID, new AutomationObjectInfoConstruct(theTask)); } }
                                }
                            }
                        }

                        //workflows store trigger IDs (as construct IDs) in "Triggers"
                        foreach (WorkFlowTriggerConstruct theWorkflowTrigger in theWorkflow.Triggers)
                        {
                            String strTriggerConstructID = theWorkflowTrigger.ConstructID;
                            // Trigger entries are matched only against the group ID, with no
                            // construct type filter.
                            if (theWorkflowTrigger.AgentID.ToLower() == theAgentGroup.ID.ToLower())
                            {
                                if (dWorkflowInfoDictionary.ContainsKey(theWorkflow.ID) == false) { dWorkflowInfoDictionary.Add(theWorkflow.ID, new AutomationObjectInfoConstruct(theWorkflow)); }
                                if (dTriggerInfoDictionary.ContainsKey(strTriggerConstructID) == false)
                                { if (dTriggerDictionary.ContainsKey(strTriggerConstructID)) { TriggerConstruct theTrigger = dTriggerDictionary[strTriggerConstructID]; dTriggerInfoDictionary.Add(theTrigger.ID, new AutomationObjectInfoConstruct(theTrigger)); } }
                            }
                        }
                    }
                }


                // This is the same upward walk as for agents, but the chain ends at the agent
                // group root instead of the agents root.
                AutomationConstruct theConstruct = theAgentGroup;
                while (theConstruct != null && String.IsNullOrEmpty(theConstruct.ParentID) == false)
                {
                    if (dFolderDictionary.ContainsKey(theConstruct.ParentID))
                    { FolderConstruct theFolder = dFolderDictionary[theConstruct.ParentID]; colFoldersInAgentGroupPath.Add(new AutomationObjectInfoConstruct(theFolder)); theConstruct = theFolder; }
                    else if (theConstruct.ParentID.ToLower() == ItemFactory.AgentGroupRootFolderID.ToLower())
                    {
                        AutomationObjectInfoConstruct theFolder = null;
                        // The agent group root has no stored folder, so its entry is built here
                        // with an empty ParentID, the agent group caption and the built-in user as
                        // creator.
                        theFolder = new AutomationObjectInfoConstruct(); theFolder.ID = ItemFactory.AgentGroupRootFolderID; theFolder.ParentID = String.Empty; theFolder.Name = StringManager.AGENTGROUPS_ROOTNODE_CAPTION; theFolder.AutomationObjectType = ConstructType.Folder; theFolder.CreatedBy = ServerConstants.c_BuiltInHLUser;
                        colFoldersInAgentGroupPath.Add(theFolder);
                        theConstruct = null;
                    }
                    else { theConstruct = null; }
                }


                // Only the group, its folder path and the three info lists are set; this response
                // carries no event fields.
                theResponse.AgentGroup = theAgentGroup;
                theResponse.FoldersInAgentGroupPath = colFoldersInAgentGroupPath;


                List<AutomationObjectInfoConstruct> colWorkflowInfos = new List<AutomationObjectInfoConstruct>();
                foreach (AutomationObjectInfoConstruct theItem in dWorkflowInfoDictionary.Values) colWorkflowInfos.Add(theItem);
                theResponse.WorkflowInfos = colWorkflowInfos;

                List<AutomationObjectInfoConstruct> colTaskInfos = new List<AutomationObjectInfoConstruct>();
                foreach (AutomationObjectInfoConstruct theItem in dTaskInfoDictionary.Values) colTaskInfos.Add(theItem);
                theResponse.TaskInfos = colTaskInfos;

                List<AutomationObjectInfoConstruct> colTriggerInfos = new List<AutomationObjectInfoConstruct>();
                foreach (AutomationObjectInfoConstruct theItem in dTriggerInfoDictionary.Values) colTriggerInfos.Add(theItem);
                theResponse.TriggerInfos = colTriggerInfos;

            }
            catch (Exception ex)
            {
                // Errors are handled as in the agent report: they are logged, then returned with
                // result false, UnhandledException and the exception message.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                theResponse.ResponseResult = false;
                theResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
                theResponse.ResponseErrorText = ex.Message;
            }

            return theResponse;
        }
        #endregion //GetReportForAgentGroupRequest

    }
    #endregion //ManagementServer
}
