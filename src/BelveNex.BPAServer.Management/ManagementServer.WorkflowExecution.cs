/*
 * Handles client requests to start, stop, pause and resume workflows and the items running inside
 * them, as part of the management server class. Each handler follows the same sequence: it funnels
 * the session for debugging, resets its timeout, and fills in default reply fields. It then checks
 * the license and reloads the calling user from the data manager. Finally it checks the user's
 * rights on the affected construct and forwards the command to m_CommBridge. Running instances are
 * identified by querying the bridge for its current workflow, task and process listings, and
 * mapping an instance ID back to the stored construct whose permissions are checked. Unexpected
 * exceptions are reported through ExceptionManager and turned into a failed reply, so callers
 * always receive a response object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.CredentialBroker.Client;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using BelveNex.BPAServer.DataManager.v11;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        /// <summary>
        /// Starts one workflow chosen by one of three request modes: a workflow sent inline, a
        /// stored workflow ID, or a name with an optional folder path. It returns the IDs of every
        /// instance the bridge reports as started. Permission, lookup and ambiguity failures return
        /// early with a specific result type, and failures while starting mark the reply without
        /// discarding IDs already collected.
        /// </summary>
        public RunWorkflowResponseMessage RunWorkflowRequest(RunWorkflowRequestMessage Request, BPAManagementServerSession theSession)
        {
            // These three calls run before the try block and before any validation, so even a
            // request that is later rejected refreshes the session timeout and gets default reply
            // fields.
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            RunWorkflowResponseMessage reply = new RunWorkflowResponseMessage();

            SetDefaultResponseMessage(Request, reply);
            try
            {
                // On a license failure only the result type is set; the other reply fields keep
                // whatever SetDefaultResponseMessage put there.
                if (!IsValidLicense())
                {
                    reply.ResponseResultType = ResponseResultTypes.LicenseViolation;
                    return reply;
                }

                // The user is re-read from the data manager rather than taken from the session, so
                // an account deleted after login is caught here; in this handler that case reports
                // InvalidSession.
                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (user == null)
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.InvalidSession;
                    return reply;
                }

                // Holds at most one workflow, because each branch below adds a single construct or
                // returns; an empty list after the branches means nothing could be resolved.
                List<AutomationConstruct> workflows = new List<AutomationConstruct>();
                // The modes are tried in a fixed priority: an inline workflow wins over an ID, and
                // an ID wins over a name, so fields for lower-priority modes are ignored when a
                // higher one is set.
                if (Request.UseLocalWorkflow)
                {
                    WorkFlowConstruct localWorkflow = Request.LocalWorkflow;
                    // Start is always required; StartAtItem is required only when the caller asks
                    // to begin at specific items, i.e. StartingItemIDs is non-empty. The same
                    // two-part check guards every resolution mode below.
                    if (!ValidateOperation(localWorkflow, user.ID, ItemPermissionType.Start) ||
                        (Request.StartingItemIDs.Count > 0 && !ValidateOperation(localWorkflow, user.ID, ItemPermissionType.StartAtItem)))
                    {
                        reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToStartThisWorkflow;
                        reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                        reply.ResponseResult = false;
                        return reply;
                    }
                    workflows.Add(localWorkflow);
                }
                else if (!string.IsNullOrEmpty(Request.WorkFlowID))
                {
                    // A missing record, or one whose Type is not Workflow, adds nothing and is not
                    // an error here; the request then falls through to the "No workflows found"
                    // reply.
                    AutomationConstruct record = m_DataManager.GetRecord(Request.WorkFlowID, ConstructType.Workflow);
                    if (record != null && record.Type == ConstructType.Workflow)
                    {
                        WorkFlowConstruct storedWorkflow = (WorkFlowConstruct)record;
                        if (!ValidateOperation(storedWorkflow, user.ID, ItemPermissionType.Start) ||
                            (Request.StartingItemIDs.Count > 0 && !ValidateOperation(storedWorkflow, user.ID, ItemPermissionType.StartAtItem)))
                        {
                            reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToStartThisWorkflow;
                            reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                            reply.ResponseResult = false;
                            return reply;
                        }
                        workflows.Add(storedWorkflow);
                    }
                }
                else
                {
                    // Name lookup without a path searches every workflow in the store, so the same
                    // name in different folders yields several matches.
                    string workflowName = Request.WorkFlowName;
                    if (string.IsNullOrEmpty(Request.WorkFlowPath))
                    {
                        ConstructCollection allWorkflows = m_DataManager.GetAllConstructs(ConstructType.Workflow);
                        List<AutomationConstruct> matches = new List<AutomationConstruct>();
                        for (int i = 0; i < allWorkflows.Count; i++)
                        {
                            AutomationConstruct candidate = (AutomationConstruct)allWorkflows[i];
                            // The comparison lowercases both sides, so "Daily" and "DAILY" are
                            // treated as the same name.
                            if (candidate.Name.ToLower() == workflowName.ToLower())
                                matches.Add(candidate);
                        }

                        // Zero matches leaves the list empty (reported later), one match is
                        // permission-checked and used, and two or more abort with a list of the
                        // candidates' folder paths so the caller can retry with a path.
                        switch (matches.Count)
                        {
                            case 0:
                                break;
                            case 1:
                                AutomationConstruct match = matches[0];
                                if (!ValidateOperation(match, user.ID, ItemPermissionType.Start) ||
                                    (Request.StartingItemIDs.Count > 0 && !ValidateOperation(match, user.ID, ItemPermissionType.StartAtItem)))
                                {
                                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToStartThisWorkflow;
                                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                                    reply.ResponseResult = false;
                                    return reply;
                                }
                                workflows.Add(match);
                                break;
                            // Builds an ID-to-folder map of all folders once so each duplicate's
                            // ancestor chain can be walked without further data manager calls.
                            default:
                                reply.PathsOfNonuniqueWorkflows = new List<string>();
                                Dictionary<string, FolderConstruct> folders = new Dictionary<string, FolderConstruct>();
                                ConstructCollection allFolders = m_DataManager.GetAllConstructs(ConstructType.Folder);
                                for (int i = 0; i < allFolders.Count; i++)
                                {
                                    FolderConstruct folder = (FolderConstruct)allFolders[i];
                                    // Dictionary.Add throws on a repeated key, so two folders
                                    // sharing an ID would end in the outer catch with
                                    // UnhandledException.
                                    folders.Add(folder.ID, folder);
                                }

                                foreach (AutomationConstruct duplicate in matches)
                                {
                                    // The path is built from the innermost folder outward by
                                    // prepending. Example: a workflow in folder B whose parent is
                                    // A, and A's parent is not a known folder, gives "\B", then
                                    // "\A\B", and the walk stops.
                                    string path = string.Empty;
                                    AutomationConstruct parent = null;
                                    if (folders.ContainsKey(duplicate.ParentID))
                                        parent = folders[duplicate.ParentID];
                                    while (parent != null)
                                    {
                                        path = string.Format("\\{0}{1}", parent.Name, path);
                                        if (folders.ContainsKey(parent.ParentID))
                                            parent = folders[parent.ParentID];
                                        else
                                            parent = null;
                                    }
                                    // A fixed "\Workflow" prefix is prepended after the walk, so
                                    // the example becomes "\Workflow\A\B"; a workflow whose
                                    // ParentID is not a folder gets just "\Workflow".
                                    path = string.Format("\\{0}{1}", "Workflow", path);
                                    reply.PathsOfNonuniqueWorkflows.Add(path);
                                }

                                reply.ResponseErrorText = string.Format(BelveNex.BPAServer.Management.Properties.Resources.MultipleWorkflowsWithTheNameXFound, workflowName);
                                reply.ResponseResult = false;
                                // Ambiguity is reported as UnknownServerFailure; callers tell it
                                // apart by the non-null PathsOfNonuniqueWorkflows list and the
                                // formatted message naming the workflow.
                                reply.ResponseResultType = ResponseResultTypes.UnknownServerFailure;
                                return reply;
                        }
                    }
                    else
                    {
                        // RemoveEmptyEntries drops the empty pieces from leading, trailing or
                        // doubled backslashes, so "\Workflow\Sales\" and "Workflow\Sales" split
                        // into the same two parts.
                        string[] pathParts = Request.WorkFlowPath.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                        string folderID = string.Empty;
                        string parentID = ItemFactory.WorkflowsRootFolderID;
                        // The loop starts at index 1, so the first segment is skipped and the walk
                        // begins at ItemFactory.WorkflowsRootFolderID. Example:
                        // "\Workflow\Sales\Daily" looks up "sales" under the root folder, then
                        // "daily" under Sales.
                        for (int i = 1; i < pathParts.Length; i++)
                        {
                            string folderName = pathParts[i].ToLower();
                            folderID = string.Empty;
                            ConstructCollection childFolders = m_DataManager.GetConstructInfosByParentID(ConstructType.Folder, parentID);
                            // The inner loop has no break, so if two sibling folders share a name,
                            // the last one returned by the data manager is the one followed.
                            for (int j = 0; j < childFolders.Count; j++)
                            {
                                AutomationObjectInfoConstruct folderInfo = (AutomationObjectInfoConstruct)childFolders[j];
                                if (folderInfo.Name.ToLower() == folderName)
                                    folderID = folderInfo.ID;
                            }
                            parentID = folderID;
                            // When a segment has no matching folder, parentID is left empty and
                            // the walk stops; the workflow search below then runs with that empty
                            // parent ID.
                            if (string.IsNullOrEmpty(folderID))
                                break;
                        }

                        WorkFlowConstruct foundWorkflow = null;
                        // Only workflows directly inside the resolved folder are searched, and the
                        // first case-insensitive name match is taken.
                        ConstructCollection folderWorkflows = m_DataManager.GetConstructsByParentID(ConstructType.Workflow, parentID);
                        for (int i = 0; i < folderWorkflows.Count; i++)
                        {
                            WorkFlowConstruct candidate = (WorkFlowConstruct)folderWorkflows[i];
                            if (candidate.Name.ToLower() == workflowName.ToLower())
                            {
                                foundWorkflow = candidate;
                                break;
                            }
                        }

                        if (foundWorkflow != null)
                        {
                            if (!ValidateOperation(foundWorkflow, user.ID, ItemPermissionType.Start) ||
                                (Request.StartingItemIDs.Count > 0 && !ValidateOperation(foundWorkflow, user.ID, ItemPermissionType.StartAtItem)))
                            {
                                reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToStartThisWorkflow;
                                reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                                reply.ResponseResult = false;
                                return reply;
                            }
                            workflows.Add(foundWorkflow);
                        }
                    }
                }

                // Every lookup failure ends here: an unknown ID, a non-workflow record, zero name
                // matches, or no match under the path. The reply carries a fixed English message
                // rather than a resource string.
                if (workflows.Count == 0)
                {
                    reply.ResponseErrorText = "No workflows found";
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.UnknownServerFailure;
                    return reply;
                }

                List<string> instanceIDs = new List<string>();
                // The loop variable is typed WorkFlowConstruct, so each entry is cast; name
                // matches come from the Workflow collection and are added as AutomationConstruct.
                foreach (WorkFlowConstruct requested in workflows)
                {
                    WorkFlowConstruct workflowToRun = requested;
                    WorkFlowConstruct stored = (WorkFlowConstruct)m_DataManager.GetRecord(requested.ID, ConstructType.Workflow);
                    // If the stored copy carries a later LastModifiedOn than the submitted one,
                    // the stored copy is run instead. A submitted timestamp of DateTime.MinValue
                    // always keeps the submitted version, which matters for inline workflows.
                    if (stored != null && stored.LastModifiedOn > workflowToRun.LastModifiedOn && workflowToRun.LastModifiedOn != DateTime.MinValue)
                    {
                        workflowToRun = stored;
                    }

                    List<string> startedIDs = new List<string>();
                    // A new GUID is generated for each start call and passed to the bridge along
                    // with the session ID and user.
                    string requestID = InfoManager.NewGUID();
                    // A failure starting one workflow marks the reply as Failed but does not stop
                    // the loop; startedIDs stays the empty list created above, so AddRange adds
                    // nothing for that workflow.
                    try
                    {
                        startedIDs = m_CommBridge.StartWorkflowFromGUIRequested(workflowToRun, Request.Breakpoints, Request.StartingItemIDs,
                            theSession.SessionID, Request.ResumeFromFailure, requestID, user, Request.Variables);
                    }
                    catch (Exception ex)
                    {
                        reply.ResponseResult = false;
                        reply.ResponseResultType = ResponseResultTypes.Failed;
                        reply.ResponseErrorText = ex.Message;
                    }
                    instanceIDs.AddRange(startedIDs);
                }
                // InstanceIDs is set even after a start failure, so a reply can report Failed and
                // still list instances that did start.
                reply.InstanceIDs = instanceIDs;
            }
            catch (Exception ex)
            {
                // Any exception not handled above is logged under m_EventLogSourceName, and the
                // reply becomes UnhandledException carrying the exception message.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                reply.ResponseResult = false;
                reply.ResponseResultType = ResponseResultTypes.UnhandledException;
                reply.ResponseErrorText = ex.Message;
            }

            return reply;
        }

        /// <summary>
        /// Stops each workflow instance listed in the request. Before each stop it maps the
        /// instance to its stored workflow through the bridge's list of running workflows and
        /// checks the user's Stop permission on that workflow.
        /// </summary>
        public StopWorkflowsResponseMessage StopWorkflowsRequest(StopWorkflowsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            StopWorkflowsResponseMessage reply = new StopWorkflowsResponseMessage();

            SetDefaultResponseMessage(Request, reply);
            try
            {
                if (!IsValidLicense())
                {
                    reply.ResponseResultType = ResponseResultTypes.LicenseViolation;
                    return reply;
                }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (user == null)
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    reply.ResponseResult = false;
                    // Unlike RunWorkflowRequest, a user missing from the store is reported here as
                    // InsufficientRights, and the same holds for the other handlers below.
                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                    return reply;
                }

                // Maps WorkflowInstanceID to the running-instance info; it is filled only when
                // there is something to stop, which saves a bridge call for an empty request.
                Dictionary<string, RunningWorkflowItemInstanceInfo> runningInstances = new Dictionary<string, RunningWorkflowItemInstanceInfo>();
                if (Request.WorkflowInstanceIDs.Count > 0)
                {
                    List<RunningWorkflowItemInstanceInfo> running = m_CommBridge.RunningWorkflowInstancesRequested();
                    foreach (RunningWorkflowItemInstanceInfo info in running)
                    {
                        // Only entries whose ConstructType is Workflow are kept, and for a
                        // repeated instance ID the first entry seen stays.
                        if (info.ConstructType == ConstructType.Workflow && !runningInstances.ContainsKey(info.WorkflowInstanceID))
                            runningInstances.Add(info.WorkflowInstanceID, info);
                    }
                }

                foreach (string instanceID in Request.WorkflowInstanceIDs)
                {
                    string constructID = string.Empty;
                    ConstructType constructType = ConstructType.Undefined;
                    // An instance ID that is not currently running leaves constructID empty and
                    // constructType Undefined, and these are passed to GetRecord and
                    // ValidateOperation as they stand.
                    if (runningInstances.ContainsKey(instanceID))
                    {
                        RunningWorkflowItemInstanceInfo info = runningInstances[instanceID];
                        constructID = info.ConstructID;
                        constructType = info.ConstructType;
                    }

                    AutomationConstruct construct = m_DataManager.GetRecord(constructID, constructType);
                    // The first instance the user may not stop ends the whole request; instances
                    // earlier in the list have already been stopped and stay stopped.
                    if (!ValidateOperation(construct, user.ID, ItemPermissionType.Stop))
                    {
                        reply.ResponseErrorText = "You do not have the rights to stop this workflow";
                        reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                        reply.ResponseResult = false;
                        return reply;
                    }

                    // A failed stop marks the reply Failed but the loop continues, so a later
                    // failure overwrites the error text of an earlier one.
                    try
                    {
                        m_CommBridge.StopWorkflowInstanceRequested(instanceID);
                    }
                    catch (Exception ex)
                    {
                        reply.ResponseResult = false;
                        reply.ResponseResultType = ResponseResultTypes.Failed;
                        reply.ResponseErrorText = ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                reply.ResponseResult = false;
                reply.ResponseResultType = ResponseResultTypes.UnhandledException;
                reply.ResponseErrorText = ex.Message;
            }

            return reply;
        }

        /// <summary>
        /// Stops every running workflow instance, but only after confirming the user holds Stop
        /// permission on every running workflow.
        /// </summary>
        public StopAllWorkflowsResponseMessage StopAllWorkflowsRequest(StopAllWorkflowsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            StopAllWorkflowsResponseMessage reply = new StopAllWorkflowsResponseMessage();

            SetDefaultResponseMessage(Request, reply);
            try
            {
                if (!IsValidLicense())
                {
                    reply.ResponseResultType = ResponseResultTypes.LicenseViolation;
                    return reply;
                }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (user == null)
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                    return reply;
                }

                // The check is all-or-nothing: one running workflow the user may not stop rejects
                // the request before anything is stopped. Entries whose ConstructType is not
                // Workflow are skipped in the check.
                foreach (RunningWorkflowItemInstanceInfo info in m_CommBridge.RunningWorkflowInstancesRequested())
                {
                    if (info.ConstructType == ConstructType.Workflow && !ValidateOperation(m_DataManager.GetRecord(info.ConstructID, info.ConstructType), user.ID, ItemPermissionType.Stop))
                    {
                        reply.ResponseErrorText = "You do not have the rights to stop this workflow";
                        reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                        reply.ResponseResult = false;
                        return reply;
                    }
                }
                // The bridge is asked to stop all instances in one call, so instances started
                // after the listing above were not part of the permission check.
                m_CommBridge.StopAllWorkflowInstancesRequested();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                reply.ResponseResult = false;
                reply.ResponseResultType = ResponseResultTypes.UnhandledException;
                reply.ResponseErrorText = ex.Message;
            }

            return reply;
        }

        /// <summary>
        /// Stops individual running items, which are tasks or processes. WorkflowItemInstanceIDs is
        /// paired by position with WorkflowInstanceIDs, and each item's construct is
        /// permission-checked before it is stopped.
        /// </summary>
        public StopWorkflowItemsResponseMessage StopWorkflowItemsRequest(StopWorkflowItemsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            StopWorkflowItemsResponseMessage reply = new StopWorkflowItemsResponseMessage();

            SetDefaultResponseMessage(Request, reply);
            try
            {
                if (!IsValidLicense())
                {
                    reply.ResponseResultType = ResponseResultTypes.LicenseViolation;
                    return reply;
                }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (user == null)
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                    return reply;
                }

                Dictionary<string, RunningWorkflowItemInstanceInfo> runningItems = new Dictionary<string, RunningWorkflowItemInstanceInfo>();
                // Builds one map keyed by item instance ID from both the task and process
                // listings.
                if (Request.WorkflowItemInstanceIDs.Count > 0)
                {
                    // A failure fetching either listing is swallowed, so the map may hold only
                    // tasks, only processes or nothing; unmatched items then go to the permission
                    // check with an empty ID and Undefined type.
                    try
                    {
                        List<RunningWorkflowItemInstanceInfo> tasks = m_CommBridge.RunningTaskInstancesRequested();
                        foreach (RunningWorkflowItemInstanceInfo info in tasks)
                        {
                            if (!runningItems.ContainsKey(info.WorkflowItemInstanceID))
                                runningItems.Add(info.WorkflowItemInstanceID, info);
                        }
                    }
                    catch { }

                    // Tasks are added before processes, so if both listings report the same item
                    // instance ID, the task entry is kept.
                    try
                    {
                        List<RunningWorkflowItemInstanceInfo> processes = m_CommBridge.RunningProcessInstancesRequested();
                        foreach (RunningWorkflowItemInstanceInfo info in processes)
                        {
                            if (!runningItems.ContainsKey(info.WorkflowItemInstanceID))
                                runningItems.Add(info.WorkflowItemInstanceID, info);
                        }
                    }
                    catch { }
                }

                // The two request lists are walked by index, and a missing workflow instance ID
                // becomes an empty string. Example: items [a, b] with workflows [w] send (w, a)
                // and then ("", b); extra workflow IDs beyond the item count are ignored.
                for (int i = 0; i < Request.WorkflowItemInstanceIDs.Count; i++)
                {
                    string workflowInstanceID = string.Empty;
                    if (Request.WorkflowInstanceIDs.Count > i)
                        workflowInstanceID = Request.WorkflowInstanceIDs[i];
                    string itemInstanceID = Request.WorkflowItemInstanceIDs[i];

                    string constructID = string.Empty;
                    ConstructType constructType = ConstructType.Undefined;
                    // As in StopWorkflowsRequest, an item that is not in the running listings is
                    // checked with an empty construct ID and Undefined type.
                    if (runningItems.ContainsKey(itemInstanceID))
                    {
                        RunningWorkflowItemInstanceInfo info = runningItems[itemInstanceID];
                        constructID = info.ConstructID;
                        constructType = info.ConstructType;
                    }

                    AutomationConstruct construct = m_DataManager.GetRecord(constructID, constructType);
                    if (!ValidateOperation(construct, user.ID, ItemPermissionType.Stop))
                    {
                        reply.ResponseErrorText = "You do not have the rights to stop this workflow";
                        reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                        reply.ResponseResult = false;
                        return reply;
                    }

                    // Unlike the other handlers, this stop call has no inner try, so an exception
                    // skips the remaining items and reaches the outer catch as UnhandledException.
                    m_CommBridge.StopWorkflowItemInstanceRequested(workflowInstanceID, itemInstanceID);
                }
                // The request's workflow ID list is cleared only after every item was processed;
                // early returns and exceptions leave it intact.
                Request.WorkflowInstanceIDs.Clear();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                reply.ResponseResult = false;
                reply.ResponseResultType = ResponseResultTypes.UnhandledException;
                reply.ResponseErrorText = ex.Message;
            }

            return reply;
        }

        /// <summary>
        /// Pauses one running workflow instance after checking the user's rights on its stored
        /// workflow. The rights check uses the Stop permission, since there is no separate pause
        /// permission here.
        /// </summary>
        public PauseWorkflowResponseMessage PauseWorkflowRequest(PauseWorkflowRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            PauseWorkflowResponseMessage reply = new PauseWorkflowResponseMessage();

            SetDefaultResponseMessage(Request, reply);
            try
            {
                if (!IsValidLicense())
                {
                    reply.ResponseResultType = ResponseResultTypes.LicenseViolation;
                    return reply;
                }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (user == null)
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                    return reply;
                }

                string instanceID = Request.InstanceID;
                AutomationConstruct construct = null;
                // The whole running list is scanned without a break, so if several entries share
                // the instance ID, the last one decides the construct. An instance that is not
                // running leaves construct null for ValidateOperation.
                foreach (RunningWorkflowItemInstanceInfo info in m_CommBridge.RunningWorkflowInstancesRequested())
                {
                    if (info.ConstructType == ConstructType.Workflow && info.WorkflowInstanceID == instanceID)
                        construct = m_DataManager.GetRecord(info.ConstructID, info.ConstructType);
                }
                if (!ValidateOperation(construct, user.ID, ItemPermissionType.Stop))
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToCompleteThisAction;
                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                    reply.ResponseResult = false;
                    return reply;
                }
                // A pause failure is reported as Failed with the exception message, while the
                // outer catch is reserved for errors before this point.
                try
                {
                    m_CommBridge.PauseWorkflowInstanceRequested(instanceID);
                }
                catch (Exception ex)
                {
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.Failed;
                    reply.ResponseErrorText = ex.Message;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                reply.ResponseResult = false;
                reply.ResponseResultType = ResponseResultTypes.UnhandledException;
                reply.ResponseErrorText = ex.Message;
            }

            return reply;
        }

        /// <summary>
        /// Pauses one running task or process item. Only the first entry of each ID list in the
        /// request is used, and any further entries are ignored.
        /// </summary>
        public PauseWorkflowItemsResponseMessage PauseWorkflowItemsRequest(PauseWorkflowItemsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            PauseWorkflowItemsResponseMessage reply = new PauseWorkflowItemsResponseMessage();

            SetDefaultResponseMessage(Request, reply);
            try
            {
                if (!IsValidLicense())
                {
                    reply.ResponseResultType = ResponseResultTypes.LicenseViolation;
                    return reply;
                }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (user == null)
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                    return reply;
                }

                // With an empty list the matching ID stays an empty string; for the item ID this
                // means the match below compares running items against an empty string.
                string workflowInstanceID = string.Empty;
                if (Request.WorkflowInstanceIDs.Count > 0)
                    workflowInstanceID = Request.WorkflowInstanceIDs[0];
                string itemInstanceID = string.Empty;
                if (Request.WorkflowItemInstanceIDs.Count > 0)
                    itemInstanceID = Request.WorkflowItemInstanceIDs[0];

                AutomationConstruct construct = null;
                // Task and process listings are combined without an inner try, so a failure in
                // either listing aborts the request through the outer catch.
                List<RunningWorkflowItemInstanceInfo> runningItems = new List<RunningWorkflowItemInstanceInfo>(m_CommBridge.RunningTaskInstancesRequested());
                runningItems.AddRange(m_CommBridge.RunningProcessInstancesRequested());
                foreach (RunningWorkflowItemInstanceInfo info in runningItems)
                {
                    // Items are matched by item instance ID alone, with no filter on construct
                    // type or on the workflow instance ID, and the last match wins.
                    if (info.WorkflowItemInstanceID == itemInstanceID)
                        construct = m_DataManager.GetRecord(info.ConstructID, info.ConstructType);
                }
                if (!ValidateOperation(construct, user.ID, ItemPermissionType.Stop))
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToCompleteThisAction;
                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                    reply.ResponseResult = false;
                    return reply;
                }

                try
                {
                    m_CommBridge.PauseWorkflowItemInstanceRequested(workflowInstanceID, itemInstanceID);
                }
                catch (Exception ex)
                {
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.Failed;
                    reply.ResponseErrorText = ex.Message;
                }
            }
            catch (Exception ex)
            {
                // This catch differs from the other handlers: the result type is
                // UnknownServerFailure and the exception message is not copied into
                // ResponseErrorText.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                reply.ResponseResultType = ResponseResultTypes.UnknownServerFailure;
                reply.ResponseResult = false;
            }

            return reply;
        }

        /// <summary>
        /// Resumes one workflow instance, using the same lookup as PauseWorkflowRequest: scan
        /// running workflows for the instance, load its stored construct, check rights, then
        /// forward to the bridge.
        /// </summary>
        public ResumeWorkflowResponseMessage ResumeWorkflowRequest(ResumeWorkflowRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            ResumeWorkflowResponseMessage reply = new ResumeWorkflowResponseMessage();

            SetDefaultResponseMessage(Request, reply);
            try
            {
                if (!IsValidLicense())
                {
                    reply.ResponseResultType = ResponseResultTypes.LicenseViolation;
                    return reply;
                }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (user == null)
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                    return reply;
                }

                string instanceID = Request.InstanceID;
                AutomationConstruct construct = null;
                foreach (RunningWorkflowItemInstanceInfo info in m_CommBridge.RunningWorkflowInstancesRequested())
                {
                    if (info.ConstructType == ConstructType.Workflow && info.WorkflowInstanceID == instanceID)
                        construct = m_DataManager.GetRecord(info.ConstructID, info.ConstructType);
                }
                // Resuming is also gated on the Stop permission, but a denial returns the
                // resume-specific resource message.
                if (!ValidateOperation(construct, user.ID, ItemPermissionType.Stop))
                {
                    reply.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToResumeThisWorkflow;
                    reply.ResponseResultType = ResponseResultTypes.InsufficientRights;
                    reply.ResponseResult = false;
                    return reply;
                }
                try
                {
                    m_CommBridge.ResumeWorkflowInstanceRequested(instanceID);
                }
                catch (Exception ex)
                {
                    reply.ResponseResult = false;
                    reply.ResponseResultType = ResponseResultTypes.Failed;
                    reply.ResponseErrorText = ex.Message;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                reply.ResponseResult = false;
                reply.ResponseResultType = ResponseResultTypes.UnhandledException;
                reply.ResponseErrorText = ex.Message;
            }

            return reply;
        }
    }
}
