/*
 * Builds report responses for a process, a workflow and a trigger. Each method loads the record by
 * ID, indexes every folder (and, for processes and triggers, every agent) by ID, fetches the
 * execution events whose ConstructID matches, and asks a where-used helper which constructs refer
 * to it. It then walks ParentID links up through the folder index to list the containing folders,
 * adding built-in root entries when the chain reaches a known root ID, and keeps the execution
 * event with the latest EndDateTime. All data access sits behind a license check, and exceptions
 * become error responses instead of being thrown.
 */
using System;
using System.Collections.Generic;
using BelveNex.Utilities.v11;
using BelveNex.Constructs.v11;
using BelveNex.Licensing;
using BelveNex.Messages.WCF;
using BelveNex.Communications.Server;
using BelveNex.BPAServer.Migration.v11;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        #region Web Service Functions

        #region Reports

        /// <summary>
        /// Returns the process record plus its folder path, latest execution event and that event's
        /// agent, and the workflows, agents and agent groups that use the process. Every failure
        /// inside the try comes back in the response, never as a thrown exception.
        /// </summary>
        public GetReportForProcessResponseMessage GetReportForProcessRequest(GetReportForProcessRequestMessage Request, BPAManagementServerSession theSession)
        {
            // These two calls run before the license check, so even an unlicensed request passes
            // the debugging funnel and refreshes the session timeout.
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            GetReportForProcessResponseMessage Response = new GetReportForProcessResponseMessage();
            // Runs before the try, so the defaults it sets are already on the response for the
            // license-failure and exception returns as well.
            SetDefaultResponseMessage(Request, Response);

            try
            {
                // With no valid license nothing is read from the data manager and the report
                // fields stay unset.
                if (IsValidLicense())
                {
                    // If GetRecord yields null for this ID, reading theProcess.ID below throws and
                    // the catch block turns it into an UnhandledException response.
                    string Process_ID = Request.ProcessID;
                    // GET RECORD PROCESS
                    ProcessConstruct theProcess = (ProcessConstruct)m_DataManager.GetRecord(Process_ID, ConstructType.Process);

                    // GET ALL FOLDERS
                    Dictionary<string, FolderConstruct> theFoldersCollection = new Dictionary<string, FolderConstruct>();
                    // Folders are indexed by ID so the path walk below can look up each parent in
                    // constant time; Dictionary.Add throws on a repeated folder ID, which also
                    // ends in the catch block.
                    ConstructCollection theConstructFolders = m_DataManager.GetAllConstructs(ConstructType.Folder);
                    if (theConstructFolders != null)
                    {
                        for (int z = 0; z < theConstructFolders.Count; z++)
                        {
                            FolderConstruct theFolder = (FolderConstruct)theConstructFolders[z];
                            theFoldersCollection.Add(theFolder.ID, theFolder);
                        }
                    }

                    // GET ALL AGENTS
                    Dictionary<string, AgentConstruct> theAgentCollection = new Dictionary<string, AgentConstruct>();
                    // The agent index serves two uses: it is passed to the where-used helper and
                    // it resolves the AgentID of the latest execution event.
                    ConstructCollection theConstructAgents = m_DataManager.GetAllConstructs(ConstructType.Agent);
                    if (theConstructAgents != null)
                    {
                        for (int z = 0; z < theConstructAgents.Count; z++)
                        {
                            AgentConstruct theAgent = (AgentConstruct)theConstructAgents[z];
                            theAgentCollection.Add(theAgent.ID, theAgent);
                        }
                    }

                    // GET CALLSTACK
                    string whereClause = string.Format("\"ConstructID\" = '{0}'", (theProcess.ID ?? string.Empty).Replace("'", "''"));
                    // Single quotes in the ID are doubled so the value stays inside the SQL string
                    // literal, for example ab'c becomes 'ab''c'; a null ID is replaced by an empty
                    // string first.
                    ConstructCollection theCollection = m_DataManager.GetConstructsWithWhereClause(ConstructType.ExecutionEvent, whereClause);

                    // WHERE CONSTRUCT IS USED
                    Dictionary<string, AutomationObjectInfoConstruct> theWorkflows = new Dictionary<string, AutomationObjectInfoConstruct>();
                    Dictionary<string, AutomationObjectInfoConstruct> theAgents = new Dictionary<string, AutomationObjectInfoConstruct>();
                    Dictionary<string, AutomationObjectInfoConstruct> theAgentGroups = new Dictionary<string, AutomationObjectInfoConstruct>();
                    // The helper's result is read by position: index 0 holds workflows, index 1
                    // agents and index 2 agent groups. Each is wrapped as an
                    // AutomationObjectInfoConstruct keyed by ID.
                    List<Dictionary<string, AutomationConstruct>> theResults = GetWhereConstructIsUsed(theProcess.ID, theAgentCollection);
                    foreach (AutomationConstruct theWorkflow in theResults[0].Values)
                        theWorkflows.Add(theWorkflow.ID, new AutomationObjectInfoConstruct(theWorkflow));

                    foreach (AutomationConstruct theAgent in theResults[1].Values)
                        theAgents.Add(theAgent.ID, new AutomationObjectInfoConstruct(theAgent));

                    foreach (AutomationConstruct theAgentGroup in theResults[2].Values)
                        theAgentGroups.Add(theAgentGroup.ID, new AutomationObjectInfoConstruct(theAgentGroup));

                    // FOLDERS IN TASK PATH
                    List<AutomationObjectInfoConstruct> theFoldersInTaskPath = new List<AutomationObjectInfoConstruct>();

                    // The walk starts at the process and climbs ParentID links, nearest folder
                    // first. Example: process in folder B, B inside A, A's parent equal to
                    // ProcessesRootFolderID gives B, A, process root, repository root.
                    AutomationConstruct theNextConstruct = theProcess;
                    // The loop also ends when a construct has an empty ParentID, so a construct
                    // with no parent yields an empty path.
                    while (theNextConstruct != null && !string.IsNullOrEmpty(theNextConstruct.ParentID))
                    {
                        if (theFoldersCollection.ContainsKey(theNextConstruct.ParentID))
                        {
                            FolderConstruct ParentFolder = theFoldersCollection[theNextConstruct.ParentID];
                            theFoldersInTaskPath.Add(new AutomationObjectInfoConstruct(ParentFolder));
                            theNextConstruct = ParentFolder;
                        }
                        else if (theNextConstruct.ParentID.ToLower() == ItemFactory.ProcessesRootFolderID.ToLower())
                        {
                            // The parent matched the processes root ID, compared
                            // case-insensitively, and that root is not in the folder index. Two
                            // built-in entries are made: the processes root, whose parent is the
                            // default plan folder, and above it the repository root with an empty
                            // parent.
                            AutomationObjectInfoConstruct theFolder = null;

                            theFolder = new AutomationObjectInfoConstruct();
                            theFolder.ID = ServerConstants.c_DefaultFolderForPlan;
                            theFolder.ParentID = string.Empty;
                            theFolder.Name = StringManager.REPOSITORY_ROOTNODE_CAPTION;
                            theFolder.AutomationObjectType = ConstructType.Folder;
                            theFolder.CreatedBy = ServerConstants.c_BuiltInHLUser;

                            AutomationObjectInfoConstruct theRootFolder = null;
                            theRootFolder = new AutomationObjectInfoConstruct();
                            theRootFolder.ID = ItemFactory.ProcessesRootFolderID;
                            theRootFolder.ParentID = ServerConstants.c_DefaultFolderForPlan;
                            theRootFolder.Name = StringManager.PROCESS_ROOTNODE_CAPTION;
                            theRootFolder.AutomationObjectType = ConstructType.Folder;
                            theRootFolder.CreatedBy = ServerConstants.c_BuiltInHLUser;

                            // Order matters: the list runs from nearest to farthest, so the
                            // processes root goes before the repository root it sits under.
                            theFoldersInTaskPath.Add(theRootFolder);
                            theFoldersInTaskPath.Add(theFolder);
                            // The built-in roots have no record to climb from, so the walk ends
                            // here.
                            theNextConstruct = null;
                        }
                        else
                        {
                            // A parent that is neither an indexed folder nor the processes root
                            // ends the walk, leaving a partial path with no root entries.
                            theNextConstruct = null;
                        }
                    }

                    // Keeps the event with the greatest EndDateTime. The comparison is strict, so
                    // on a tie the earlier event in collection order wins: end times 10:00, 12:00,
                    // 12:00 keep the first 12:00 record.
                    ExecutionEventConstruct theLatestEvent = null;
                    AgentConstruct theLatestAgent = null;
                    if (theCollection != null)
                    {
                        for (int i = 0; i < theCollection.Count; i++)
                        {
                            ExecutionEventConstruct theRecord = (ExecutionEventConstruct)(theCollection[i]);
                            if (theLatestEvent == null || theRecord.EndDateTime > theLatestEvent.EndDateTime)
                                theLatestEvent = theRecord;
                        }

                        // If there are no events, or the latest event's AgentID is not in the
                        // agent index, LatestAgentInfo is sent as null.
                        if (theLatestEvent != null && theAgentCollection.ContainsKey(theLatestEvent.AgentID))
                            theLatestAgent = theAgentCollection[theLatestEvent.AgentID];
                    }

                    // The process goes out as the full construct, while related objects go out
                    // only as AutomationObjectInfoConstruct summaries.
                    Response.Process = theProcess;
                    Response.FoldersInTaskPath = theFoldersInTaskPath;
                    Response.LatestEvent = theLatestEvent;
                    if (theLatestAgent != null)
                        Response.LatestAgentInfo = new AutomationObjectInfoConstruct(theLatestAgent);
                    else
                        Response.LatestAgentInfo = null;

                    // The ID-keyed dictionaries are copied into plain lists, because the response
                    // carries lists.
                    List<AutomationObjectInfoConstruct> WorkflowInfos = new List<AutomationObjectInfoConstruct>();
                    foreach (AutomationObjectInfoConstruct aoic in theWorkflows.Values) WorkflowInfos.Add(aoic);
                    Response.WorkflowInfos = WorkflowInfos;

                    List<AutomationObjectInfoConstruct> AgentInfos = new List<AutomationObjectInfoConstruct>();
                    foreach (AutomationObjectInfoConstruct aoic in theAgents.Values) AgentInfos.Add(aoic);
                    Response.AgentInfos = AgentInfos;

                    List<AutomationObjectInfoConstruct> AgentGroupInfos = new List<AutomationObjectInfoConstruct>();
                    foreach (AutomationObjectInfoConstruct aoic in theAgentGroups.Values) AgentGroupInfos.Add(aoic);
                    Response.AgentGroupInfos = AgentGroupInfos;
                }
                else
                {
                    // Only the result type is set here; the report fields keep whatever the
                    // response held after SetDefaultResponseMessage.
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this server's event source. Its message is
                // returned to the caller with ResponseResult set to false.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = ex.Message;
            }

            return Response;
        }

        /// <summary>
        /// Workflow report: it follows the same steps as the process report but loads no agents. It
        /// sends back only workflow usages and the latest event, with no agent info.
        /// </summary>
        public GetReportForWorkflowResponseMessage GetReportForWorkflowRequest(GetReportForWorkflowRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            GetReportForWorkflowResponseMessage Response = new GetReportForWorkflowResponseMessage();
            SetDefaultResponseMessage(Request, Response);

            try
            {
                if (IsValidLicense())
                {
                    string Workflow_ID = Request.WorkflowID;

                    // GET RECORD WORKFLOW
                    WorkFlowConstruct theWorkflow = (WorkFlowConstruct)m_DataManager.GetRecord(Workflow_ID, ConstructType.WorkFlow);

                    // GET ALL FOLDERS
                    Dictionary<string, FolderConstruct> theFoldersCollection = new Dictionary<string, FolderConstruct>();
                    // Same folder index as in the process report; a repeated folder ID throws and
                    // is reported through the catch block.
                    ConstructCollection theConstructFolders = m_DataManager.GetAllConstructs(ConstructType.Folder);
                    if (theConstructFolders != null)
                    {
                        for (int z = 0; z < theConstructFolders.Count; z++)
                        {
                            FolderConstruct theFolder = (FolderConstruct)theConstructFolders[z];
                            theFoldersCollection.Add(theFolder.ID, theFolder);
                        }
                    }

                    // GET CALLSTACK
                    string whereClause = string.Format("\"ConstructID\" = '{0}'", (theWorkflow.ID ?? string.Empty).Replace("'", "''"));
                    // Execution events are matched on the workflow's ID, with single quotes
                    // doubled in the same way as in the process report.
                    ConstructCollection theCollection = m_DataManager.GetConstructsWithWhereClause(ConstructType.ExecutionEvent, whereClause);

                    // WHERE CONSTRUCT IS USED
                    Dictionary<string, AutomationObjectInfoConstruct> theWorkflows = new Dictionary<string, AutomationObjectInfoConstruct>();
                    // This overload takes only the ID and no agent index, and just index 0
                    // (workflows) of its result is used.
                    List<Dictionary<string, AutomationConstruct>> theResults = GetWhereConstructIsUsed(Workflow_ID);
                    foreach (AutomationConstruct theConstruct in theResults[0].Values)
                        theWorkflows.Add(theConstruct.ID, new AutomationObjectInfoConstruct(theConstruct));

                    // FOLDERS IN WORKFLOW PATH
                    List<AutomationObjectInfoConstruct> theFoldersInWorkflowPath = new List<AutomationObjectInfoConstruct>();
                    if (theFoldersCollection != null)
                    {
                        // Climbs ParentID links from the workflow, nearest folder first, in the
                        // same way as the process path walk.
                        AutomationConstruct theNextConstruct = theWorkflow;
                        while (theNextConstruct != null && !string.IsNullOrEmpty(theNextConstruct.ParentID))
                        {
                            if (theFoldersCollection.ContainsKey(theNextConstruct.ParentID))
                            {
                                FolderConstruct ParentFolder = theFoldersCollection[theNextConstruct.ParentID];
                                theFoldersInWorkflowPath.Add(new AutomationObjectInfoConstruct(ParentFolder));
                                theNextConstruct = ParentFolder;
                            }
                            else if (theNextConstruct.ParentID.ToLower() == ServerConstants.c_DefaultFolderForWorkflows.ToLower())
                            {
                                // The chain reached the default workflow folder, compared
                                // case-insensitively. Unlike the process and trigger reports, only
                                // this single root entry is added, with an empty parent and no
                                // repository root above it.
                                AutomationObjectInfoConstruct theFolder = null;

                                theFolder = new AutomationObjectInfoConstruct();
                                theFolder.ID = ServerConstants.c_DefaultFolderForWorkflows;
                                theFolder.ParentID = string.Empty;
                                theFolder.Name = StringManager.WORKFLOW_ROOTNODE_CAPTION;
                                theFolder.AutomationObjectType = ConstructType.Folder;
                                theFolder.CreatedBy = ServerConstants.c_BuiltInHLUser;

                                theFoldersInWorkflowPath.Add(theFolder);
                                // The built-in root has no record to climb from, so the walk stops
                                // after adding it.
                                theNextConstruct = null;
                            }
                            else
                            {
                                // An unknown parent ends the walk with a partial path.
                                theNextConstruct = null;
                            }
                        }
                    }

                    ExecutionEventConstruct theLatestEvent = null;
                    // Picks the latest event by strict EndDateTime comparison, so ties keep the
                    // earlier record. The agent is not looked up in this report.
                    if (theCollection != null && theCollection.Count > 0)
                    {
                        for (int i = 0; i < theCollection.Count; i++)
                        {
                            ExecutionEventConstruct theRecord = (ExecutionEventConstruct)(theCollection[i]);
                            if (theLatestEvent == null || theRecord.EndDateTime > theLatestEvent.EndDateTime)
                                theLatestEvent = theRecord;
                        }
                    }

                    // The workflow goes out as the full construct, along with its path and latest
                    // event.
                    Response.Workflow = theWorkflow;
                    Response.FoldersInWorkflowPath = theFoldersInWorkflowPath;
                    Response.LatestEvent = theLatestEvent;

                    List<AutomationObjectInfoConstruct> WorkflowInfos = new List<AutomationObjectInfoConstruct>();
                    foreach (AutomationObjectInfoConstruct aoic in theWorkflows.Values) WorkflowInfos.Add(aoic);
                    Response.WorkflowInfos = WorkflowInfos;
                }
                else
                {
                    // With no valid license only the result type is set.
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                }
            }
            catch (Exception ex)
            {
                // Same error mapping as the other reports: log, mark the response failed, and
                // return the exception message.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = ex.Message;
            }

            return Response;
        }

        /// <summary>
        /// Trigger report: same shape as the process report, but usages come from
        /// GetWhereTriggerIsUsed and the path ends at the default trigger folder.
        /// </summary>
        public GetReportForTriggerResponseMessage GetReportForTriggerRequest(GetReportForTriggerRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            GetReportForTriggerResponseMessage Response = new GetReportForTriggerResponseMessage();
            SetDefaultResponseMessage(Request, Response);

            try
            {
                if (IsValidLicense())
                {
                    string Trigger_ID = Request.TriggerID;

                    // GET RECORD TRIGGER
                    TriggerConstruct theTrigger = (TriggerConstruct)m_DataManager.GetRecord(Trigger_ID, ConstructType.Trigger);

                    // GET ALL FOLDERS
                    Dictionary<string, FolderConstruct> theFoldersCollection = new Dictionary<string, FolderConstruct>();
                    // A repeated folder ID makes Add throw, which ends in the catch block.
                    ConstructCollection theConstructFolders = m_DataManager.GetAllConstructs(ConstructType.Folder);
                    if (theConstructFolders != null)
                    {
                        for (int z = 0; z < theConstructFolders.Count; z++)
                        {
                            FolderConstruct theFolder = (FolderConstruct)theConstructFolders[z];
                            theFoldersCollection.Add(theFolder.ID, theFolder);
                        }
                    }

                    // GET ALL AGENTS
                    Dictionary<string, AgentConstruct> theAgentCollection = new Dictionary<string, AgentConstruct>();
                    // The agents are indexed once and used both by the trigger where-used helper
                    // and to resolve the latest event's agent.
                    ConstructCollection theConstructAgents = m_DataManager.GetAllConstructs(ConstructType.Agent);
                    if (theConstructAgents != null)
                    {
                        for (int z = 0; z < theConstructAgents.Count; z++)
                        {
                            AgentConstruct theAgent = (AgentConstruct)theConstructAgents[z];
                            theAgentCollection.Add(theAgent.ID, theAgent);
                        }
                    }

                    // GET CALLSTACK
                    string whereClause = string.Format("\"ConstructID\" = '{0}'", (theTrigger.ID ?? string.Empty).Replace("'", "''"));
                    // Execution events are filtered on the trigger's ID, with single quotes
                    // doubled; a null ID becomes an empty string.
                    ConstructCollection theCollection = m_DataManager.GetConstructsWithWhereClause(ConstructType.ExecutionEvent, whereClause);

                    // WHERE CONSTRUCT IS USED
                    Dictionary<string, AutomationObjectInfoConstruct> theWorkflows = new Dictionary<string, AutomationObjectInfoConstruct>();
                    Dictionary<string, AutomationObjectInfoConstruct> theAgents = new Dictionary<string, AutomationObjectInfoConstruct>();
                    Dictionary<string, AutomationObjectInfoConstruct> theAgentGroups = new Dictionary<string, AutomationObjectInfoConstruct>();
                    // As in the process report, result indexes 0, 1 and 2 are read as workflows,
                    // agents and agent groups.
                    List<Dictionary<string, AutomationConstruct>> theResults = GetWhereTriggerIsUsed(theTrigger.ID, theAgentCollection);
                    foreach (AutomationConstruct theWorkflow in theResults[0].Values)
                        theWorkflows.Add(theWorkflow.ID, new AutomationObjectInfoConstruct(theWorkflow));

                    foreach (AutomationConstruct theAgent in theResults[1].Values)
                        theAgents.Add(theAgent.ID, new AutomationObjectInfoConstruct(theAgent));

                    foreach (AutomationConstruct theAgentGroup in theResults[2].Values)
                        theAgentGroups.Add(theAgentGroup.ID, new AutomationObjectInfoConstruct(theAgentGroup));

                    // FOLDERS IN TRIGGER PATH
                    List<AutomationObjectInfoConstruct> theFoldersInTriggerPath = new List<AutomationObjectInfoConstruct>();

                    // Climbs from the trigger through indexed folders, nearest first. Example:
                    // trigger in folder T1 whose parent is the default trigger folder gives T1,
                    // trigger root, repository root.
                    AutomationConstruct theNextConstruct = theTrigger;
                    while (theNextConstruct != null && !string.IsNullOrEmpty(theNextConstruct.ParentID))
                    {
                        if (theFoldersCollection.ContainsKey(theNextConstruct.ParentID))
                        {
                            FolderConstruct ParentFolder = theFoldersCollection[theNextConstruct.ParentID];
                            theFoldersInTriggerPath.Add(new AutomationObjectInfoConstruct(ParentFolder));
                            theNextConstruct = ParentFolder;
                        }
                        else if (theNextConstruct.ParentID.ToLower() == ServerConstants.c_DefaultFolderForTrigger.ToLower())
                        {
                            // The parent matched the default trigger folder, compared
                            // case-insensitively. The trigger root entry keeps that ID with the
                            // default plan folder as parent, and the repository root above it
                            // takes the default plan folder ID with an empty parent.
                            AutomationObjectInfoConstruct theFolder = null;

                            theFolder = new AutomationObjectInfoConstruct();
                            theFolder.ID = ServerConstants.c_DefaultFolderForPlan;
                            theFolder.ParentID = string.Empty;
                            theFolder.Name = StringManager.REPOSITORY_ROOTNODE_CAPTION;
                            theFolder.AutomationObjectType = ConstructType.Folder;
                            theFolder.CreatedBy = ServerConstants.c_BuiltInHLUser;

                            AutomationObjectInfoConstruct theRootFolder = null;
                            theRootFolder = new AutomationObjectInfoConstruct();
                            theRootFolder.ID = ServerConstants.c_DefaultFolderForTrigger;
                            theRootFolder.ParentID = ServerConstants.c_DefaultFolderForPlan;
                            theRootFolder.Name = StringManager.TRIGGER_ROOTNODE_CAPTION;
                            theRootFolder.AutomationObjectType = ConstructType.Folder;
                            theRootFolder.CreatedBy = ServerConstants.c_BuiltInHLUser;

                            // Nearest first: the trigger root is added before the repository root
                            // that contains it.
                            theFoldersInTriggerPath.Add(theRootFolder);
                            theFoldersInTriggerPath.Add(theFolder);
                            // The built-in roots end the walk because they have no record to
                            // continue from.
                            theNextConstruct = null;
                        }
                        else
                        {
                            // A parent outside the index and not the trigger root leaves the path
                            // partial.
                            theNextConstruct = null;
                        }
                    }

                    // Latest event by strict EndDateTime comparison; the first of several tied
                    // events is kept.
                    ExecutionEventConstruct theLatestEvent = null;
                    AgentConstruct theLatestAgent = null;
                    if (theCollection != null)
                    {
                        for (int i = 0; i < theCollection.Count; i++)
                        {
                            ExecutionEventConstruct theRecord = (ExecutionEventConstruct)(theCollection[i]);
                            if (theLatestEvent == null || theRecord.EndDateTime > theLatestEvent.EndDateTime)
                                theLatestEvent = theRecord;
                        }

                        // Without events, or with an AgentID missing from the index,
                        // LatestAgentInfo is returned as null.
                        if (theLatestEvent != null && theAgentCollection.ContainsKey(theLatestEvent.AgentID))
                            theLatestAgent = theAgentCollection[theLatestEvent.AgentID];
                    }

                    // The trigger goes out as the full construct, while related objects go out as
                    // summaries.
                    Response.Trigger = theTrigger;
                    Response.FoldersInTriggerPath = theFoldersInTriggerPath;
                    Response.LatestEvent = theLatestEvent;
                    if (theLatestAgent != null)
                        Response.LatestAgentInfo = new AutomationObjectInfoConstruct(theLatestAgent);
                    else
                        Response.LatestAgentInfo = null;

                    // The dictionary values are copied into the lists the response message
                    // carries.
                    List<AutomationObjectInfoConstruct> WorkflowInfos = new List<AutomationObjectInfoConstruct>();
                    foreach (AutomationObjectInfoConstruct aoic in theWorkflows.Values) WorkflowInfos.Add(aoic);
                    Response.WorkflowInfos = WorkflowInfos;

                    List<AutomationObjectInfoConstruct> AgentInfos = new List<AutomationObjectInfoConstruct>();
                    foreach (AutomationObjectInfoConstruct aoic in theAgents.Values) AgentInfos.Add(aoic);
                    Response.AgentInfos = AgentInfos;

                    List<AutomationObjectInfoConstruct> AgentGroupInfos = new List<AutomationObjectInfoConstruct>();
                    foreach (AutomationObjectInfoConstruct aoic in theAgentGroups.Values) AgentGroupInfos.Add(aoic);
                    Response.AgentGroupInfos = AgentGroupInfos;
                }
                else
                {
                    // With no valid license only the result type is set; no data is read.
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the report, including a null record or a repeated ID, is logged
                // and returned as an UnhandledException response with its message.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = ex.Message;
            }

            return Response;
        }
        #endregion
        #endregion
    }
}
