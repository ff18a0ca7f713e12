/*
 * Copies stored automation items into a destination folder for the session's user; this is one RPC
 * handler of the management server. It first checks the licence, that the user still exists, and
 * that the user may create items in the destination. It then validates every source item and
 * returns on the first failure, before anything is written. Each copy is the fetched record
 * itself, given a name unique in the folder, a fresh ID and cleared run state, with its child IDs
 * rewritten. Task text is also sanitised against the credential names the user may use. The copy
 * is then stored, its properties, permissions and exclusion periods are duplicated by original ID,
 * the addition is logged, and the copies are reported in the response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BelveNex.BPAServer;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        #region RPC Functions
        /// <summary>
        /// Request supplies the source IDs and the destination folder ID. The response lists an
        /// info entry for every stored copy and, when task text was changed, a summary of the
        /// removed credential references. Failures are reported through the result fields rather
        /// than thrown.
        /// </summary>
        public CopyConstructsResponseMessage CopyConstructsRequest(CopyConstructsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            // Any call to this handler counts as activity, so the session timeout is pushed back
            // before any check can fail.
            ResetSessionTimeout(theSession);

            CopyConstructsResponseMessage returnMessage = new CopyConstructsResponseMessage();
            // Set default response values
            SetDefaultResponseMessage(Request, returnMessage);

            try
            {
                // An invalid licence returns at once with only the result type set; the other
                // fields keep the defaults set above.
                if (!IsValidLicense())
                {
                    returnMessage.ResponseResultType = ResponseResultTypes.InvalidLicense;
                    return returnMessage;
                }

                // The user is re-read from storage rather than trusted from the session, so an
                // account removed after login is rejected here with ItemNotFound.
                UserConstruct theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (theUser == null)
                {
                    returnMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    returnMessage.ResponseResult = false;
                    returnMessage.ResponseResultType = ResponseResultTypes.ItemNotFound;
                    return returnMessage;
                }

                List<string> ConstructIDs = Request.ConstructIDs;
                string destFolderID = Request.DestFolderID;

                // If the destination folder happens to be one of the root folders, based on ID, set the name
                FolderConstruct destFolderTest = new FolderConstruct() { ID = destFolderID };

                // Each known root folder ID gets a stub folder holding that ID and its caption, so
                // the permission check below has an object to test without a storage lookup. Any
                // other ID is fetched as a real folder record.
                if (destFolderID == ItemFactory.WorkflowsRootFolderID)
                    destFolderTest.Name = StringManager.WORKFLOW_ROOTNODE_CAPTION;
                else if (destFolderID == ItemFactory.TasksRootFolderID)
                    destFolderTest.Name = StringManager.TASK_ROOTNODE_CAPTION;
                else if (destFolderID == ItemFactory.TriggersRootFolderID)
                    destFolderTest.Name = StringManager.TRIGGER_ROOTNODE_CAPTION;
                else if (destFolderID == ItemFactory.ProcessesRootFolderID)
                    destFolderTest.Name = StringManager.PROCESS_ROOTNODE_CAPTION;
                else if (destFolderID == ItemFactory.UsersRootFolderID)
                    destFolderTest.Name = StringManager.USERS_ROOTNODE_CAPTION;
                else if (destFolderID == ItemFactory.UserGroupsRootFolderID)
                    destFolderTest.Name = StringManager.USERSGROUPS_ROOTNODE_CAPTION;
                else if (destFolderID == ItemFactory.AgentsRootFolderID)
                    destFolderTest.Name = StringManager.AGENTS_ROOTNODE_CAPTION;
                else if (destFolderID == ItemFactory.AgentProcessRootFolderID)
                    destFolderTest.Name = StringManager.PROCESSAGENT_ROOTNODE_CAPTION;
                else if (destFolderID == ItemFactory.AgentGroupRootFolderID)
                    destFolderTest.Name = StringManager.AGENTGROUPS_ROOTNODE_CAPTION;
                else 
                    destFolderTest = (FolderConstruct)m_DataManager.GetRecord(destFolderID, ConstructType.Folder);
                
                // A folder that could not be found gets the same AccessDenied answer as one the
                // user lacks rights to, so the two cases look alike to the caller.
                if (destFolderTest == null)
                {
                    returnMessage.ResponseErrorText = "You do not have the rights to copy items into the destination folder";
                    returnMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                    returnMessage.ResponseResult = false;
                    return returnMessage;
                }
                else
                {
                    // user is still not allowed to copy into this area. 
                    if (!ValidateOperation(destFolderTest, theUser.ID, ItemPermissionType.Create))
                    {
                        returnMessage.ResponseErrorText = "You do not have the rights to copy items into the destination folder";
                        returnMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                        returnMessage.ResponseResult = false;
                        return returnMessage;
                    }
                }

                // errorMessages collects the validation failures for the current item; only the
                // first one is sent back.
                List<AutomationConstruct> constructsToCopy = new List<AutomationConstruct>();
                List<string> errorMessages = new List<string>();
                List<Task> tasks = new List<Task>();

                // The validation pass writes nothing. Because the method returns on the first item
                // with any error, either every item passes or no copy at all is made.
                foreach (string constructID in ConstructIDs)
                {
                    AutomationConstruct construct = m_DataManager.GetRecord(constructID);
                    // The user needs Create permission on each source item itself, not just on the
                    // destination folder.
                    if( !ValidateOperation(construct, theUser.ID,ItemPermissionType.Create) )
                    {
                        string error = Properties.Resources.YouDoNotHaveTheRightsToCopyAtLeastOneOfTheseItems;
                        lock(errorMessages)
                        {
                            errorMessages.Add(error);
                        }
                    }

                    // Checks that this item's type may live under the destination folder. For
                    // example, a task may not be dropped into a folder where only workflows
                    // belong. This check is skipped when the record was not found.
                    if (construct != null && !ValidateRootFolder(destFolderID, construct.Type) )
                    {
                        string error = "This object cannot be placed in this folder";
                        lock (errorMessages)
                        {
                            errorMessages.Add(error);
                        }
                    }

                    string lockedByName = string.Empty;
                    // When the item is locked by someone other than this user, the validator fills
                    // lockedByName, and that text becomes the error reported to the caller.
                    if (!ValidateAutomationConstructForLockedBy(construct, theUser.ID, ref lockedByName))
                    {
                        string error = lockedByName;
                        lock (errorMessages)
                        {
                            errorMessages.Add(error);
                        }
                    }

                    lock (constructsToCopy)
                    {
                        constructsToCopy.Add(construct);
                    }

                    // The error count is checked after every item, so validation stops at the
                    // first offending item and its first message is returned as InvalidRequest.
                    if (errorMessages.Count > 0)
                    {
                        returnMessage.ResponseErrorText = errorMessages[0];
                        returnMessage.ResponseResult = false;
                        returnMessage.ResponseResultType = ResponseResultTypes.InvalidRequest;
                        return returnMessage;
                    }
                }

                Task[] allTasks = tasks.ToArray();
                Task.WaitAll(allTasks);

                string allRemovedCredentials = string.Empty;
                int totalRemovedCredentials = 0;
                List<string> allCredentials = null;
                List<string> allCredencialsNames = null;

                // At most 100 task names go into the removed-credentials summary, while the total
                // count covers all tasks. For example, 150 sanitised tasks report a total for all
                // 150 but name only the first 100.
                int taskThreshold = 100;
                int currTaskCount = 0;

                foreach (AutomationConstruct construct in constructsToCopy)
                {
                    // The original ID must be captured before NewID. The properties, permissions
                    // and exclusion periods copied further down are all looked up under the source
                    // item's ID.
                    string originalID = construct.ID;

                    // A fresh TaskConstruct serves as the source of default values. The copy
                    // starts with no run times, no result, default version data and no lock,
                    // instead of inheriting the source's state.
                    TaskConstruct blankTask = new TaskConstruct();
                    // The unique name is computed against the destination folder and the item's
                    // type, before the construct is renamed or re-parented.
                    string uniqueName = FindLocallyUniqueName(destFolderID, construct.Name, construct.Type);

                    // The fetched record is changed in place and later stored as a new record. The
                    // source row in storage is untouched because only the new ID is written.
                    construct.Name = uniqueName;
                    construct.NewID();

                    construct.ParentID = destFolderID;
                    construct.CreatedBy = theUser.ID;

                    construct.StartedOn = blankTask.StartedOn;
                    construct.EndedOn = blankTask.EndedOn;
                    construct.ResultCode = blankTask.ResultCode;
                    construct.ResultText = blankTask.ResultText;
                    construct.Version = blankTask.Version;
                    construct.VersionDate = blankTask.VersionDate;
                    construct.LockedBy = blankTask.LockedBy;

                    switch (construct.Type)
                    {
                        case ConstructType.WorkFlow:
                            WorkFlowConstruct wfConstruct = (WorkFlowConstruct)construct;
                            // This map links each old item or trigger ID to its new ID. The link
                            // loop below needs it to reconnect edges inside the copied workflow.
                            Dictionary<string, string> oldToNewWorkFlowItemIDMap = new Dictionary<string, string>();

                            // Steps and triggers are merged into one list, so both kinds get new
                            // IDs and both can be link endpoints.
                            ArrayList workflowItems = new ArrayList();
                            workflowItems.AddRange(wfConstruct.Items);
                            workflowItems.AddRange(wfConstruct.Triggers);

                            foreach (WorkFlowItemConstruct wfi in workflowItems)
                            {
                                string oldID = wfi.ID;
                                wfi.NewID();
                                wfi.WorkflowID = wfConstruct.ID;
                                oldToNewWorkFlowItemIDMap.Add(oldID, wfi.ID);

                                // Each step's properties are stored under the step's old ID. The
                                // first such record is re-keyed to the new step ID and saved at
                                // once.
                                ConstructCollection workflowItemPropsCollection = m_DataManager.GetConstructsByParentID(ConstructType.WorkflowItemProperties, oldID);
                                if (workflowItemPropsCollection != null && workflowItemPropsCollection.Count > 0)
                                {
                                    WorkflowItemPropertiesConstruct workflowItemPropsConstruct = (WorkflowItemPropertiesConstruct)workflowItemPropsCollection[0];
                                    workflowItemPropsConstruct.NewID();
                                    workflowItemPropsConstruct.ParentID = wfi.ID;
                                    workflowItemPropsConstruct.CreatedBy = theUser.ID;
                                    m_DataManager.CreateRecord(workflowItemPropsConstruct);
                                }
                            }

                            // Links are processed only after every item has a new ID. A link's
                            // endpoints are swapped for the new IDs, and empty endpoints are left
                            // as they are.
                            foreach (WorkFlowLinkConstruct wflc in wfConstruct.Links)
                            {
                                wflc.NewID();
                                wflc.WorkflowID = wfConstruct.ID;
                                if (!string.IsNullOrEmpty(wflc.SourceID))
                                    wflc.SourceID = oldToNewWorkFlowItemIDMap[wflc.SourceID];
                                if (!string.IsNullOrEmpty(wflc.DestinationID))
                                    wflc.DestinationID = oldToNewWorkFlowItemIDMap[wflc.DestinationID];
                            }

                            // Workflow variables get new IDs and are re-parented to the new
                            // workflow ID.
                            foreach (VariableConstruct vc in wfConstruct.Variables)
                            {
                                vc.NewID();
                                vc.ParentID = wfConstruct.ID;
                            }
                            break;
                        case ConstructType.Trigger:
                            TriggerConstruct trigger = (TriggerConstruct)construct;

                            switch (trigger.TriggerType)
                            {
                                case TriggerType.EmailTrigger:
                                    EmailTriggerConstruct emailTrigger = (EmailTriggerConstruct)trigger;

                                    // Each email filter gets a fresh GUID and points at the
                                    // trigger's new ID. Run and FileFolder triggers have no child
                                    // records to rewrite here.
                                    foreach (EmailFilter filter in emailTrigger.EmailFilters)
                                    {
                                        filter.EmailTriggerID = emailTrigger.ID;
                                        filter.ID = InfoManager.NewGUID();
                                    }
                                    break;
                                case TriggerType.Run:
                                    break;
                                case TriggerType.FileFolder:
                                    break;
                            }
                            break;
                        case ConstructType.Task:
                            // For every user except this single fixed ID, the task's AML is
                            // checked for credential references before the copy is stored.
                            if (theUser.ID != "{6AD627E8-373B-4104-81B7-9670A9D2F430}") // Not the system user
                            {
                                // If copying another user's construct, all %credential:xxx% instances need to be removed
                                string amlAutomation = ((TaskConstruct)construct).AML;

                                // Retrieve all credentials
                                ConstructCollection allCredentialCons = m_DataManager.GetAllCredentialConstructs();

                                // Retrieve the user's report
                                GetReportForUserResponseMessage adminReport = GetReportForUserRequest(
                                    new GetReportForUserRequestMessage() { UserID = theUser.ID }
                                    , theSession);

                                // The user's report supplies the user and group entries the user
                                // belongs to; only enabled entries count when credential access is
                                // checked.
                                List<AutomationObjectInfoConstruct> allUserOrGroupIDs = adminReport.UserGroupInfos;
                                // The accessible credential names are built on the first task that
                                // needs them and reused for the later tasks in the same request.
                                if (allCredentials == null)
                                {
                                    allCredentials = new List<string>();
                                    allCredencialsNames = new List<string>();
                                    List<string> userOrGroupsEnabledIDs = new List<string>();
                                    foreach (AutomationObjectInfoConstruct userOrGroupID in allUserOrGroupIDs)
                                    {
                                        if (userOrGroupID.Enabled)
                                            userOrGroupsEnabledIDs.Add(userOrGroupID.ID);
                                    }

                                    // A credential counts as accessible when its AllowedUsers text
                                    // contains the users root folder ID or this user's ID,
                                    // compared case-insensitively as a substring. Otherwise it
                                    // counts when the text contains any enabled group ID.
                                    foreach (CredentialConstruct item in allCredentialCons)
                                    {
                                        // check a global view into a credential / if the user has any mention in the system
                                        if (item.AllowedUsers.IndexOf(ItemFactory.UsersRootFolderID, StringComparison.OrdinalIgnoreCase) >= 0 || item.AllowedUsers.IndexOf(theUser.ID, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            allCredencialsNames.Add(item.Name);
                                        }
                                        else
                                        {
                                            // else check the user's enabled groups
                                            foreach (string g in userOrGroupsEnabledIDs)
                                            {
                                                // The break ends the search after the first matching
                                                // group, so a credential shared with several of the
                                                // user's groups is added only once.
                                                if (item.AllowedUsers.IndexOf(g, StringComparison.OrdinalIgnoreCase) >= 0)
                                                {
                                                    allCredencialsNames.Add(item.Name);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // SanitizeText is handed the list of accessible credential names.
                                // It may rewrite amlAutomation by reference and returns how many
                                // references it took out.
                                int numRemovedCredentials = CredentialConstruct.SanitizeText(ref amlAutomation, allCredencialsNames);

                                // The copied task's AML is replaced, and the task counted, only
                                // when something was taken out; otherwise the AML is stored
                                // unchanged.
                                if (numRemovedCredentials > 0)
                                {
                                    currTaskCount++;
                                    if (currTaskCount <= taskThreshold)
                                        allRemovedCredentials += construct.Name + ", ";
                                    totalRemovedCredentials += numRemovedCredentials;
                                    // Update copied construct
                                    ((TaskConstruct)construct).AML = amlAutomation;
                                    
                                }

                            }
                            break;
                    }

                    // The copy is stored only after all its IDs and child references have been
                    // rewritten, so the saved record already points at the new children.
                    m_DataManager.CreateRecord(construct);

                    // An info record built from the stored copy is returned, giving the caller the
                    // new ID and the unique name.
                    AutomationObjectInfoConstruct currInfo = new AutomationObjectInfoConstruct(construct);
                    returnMessage.ConstructInfosOfCopies.Add(currInfo);

                    // Make copies of other items attributed to the original task
                    switch (construct.Type)
                    {
                        case ConstructType.Task:
                            // Task properties are found under the original ID, since construct.ID
                            // is already new. Only the first record found is copied, re-parented
                            // to the copy.
                            ConstructCollection taskPropsCollection = m_DataManager.GetConstructsByParentID(ConstructType.TaskProperties, originalID);
                            if (taskPropsCollection != null && taskPropsCollection.Count > 0)
                            {
                                TaskPropertiesConstruct aeProperties = (TaskPropertiesConstruct)taskPropsCollection[0];
                                aeProperties.NewID();
                                aeProperties.ParentID = construct.ID;
                                aeProperties.CreatedBy = theUser.ID;
                                m_DataManager.CreateRecord(aeProperties);
                            }
                            break;
                        case ConstructType.Process:
                            break;

                        case ConstructType.WorkFlow:
                            // A workflow has three property kinds under its original ID: workflow,
                            // task and workflow item. For each kind, the first record found is
                            // duplicated onto the new workflow ID.
                            ConstructCollection workflowPropsCollection = m_DataManager.GetConstructsByParentID(ConstructType.WorkflowProperties, originalID);
                            if (workflowPropsCollection != null && workflowPropsCollection.Count > 0)
                            {
                                WorkflowPropertiesConstruct workflowProperties = (WorkflowPropertiesConstruct)workflowPropsCollection[0];
                                workflowProperties.NewID();
                                workflowProperties.ParentID = construct.ID;
                                workflowProperties.CreatedBy = theUser.ID;
                                m_DataManager.CreateRecord(workflowProperties);
                            }

                            //Also save the properties for the workflow steps
                            ConstructCollection stepPropsCollection = m_DataManager.GetConstructsByParentID(ConstructType.TaskProperties, originalID);
                            if (stepPropsCollection != null && stepPropsCollection.Count > 0)
                            {
                                TaskPropertiesConstruct taskPropsConstruct = (TaskPropertiesConstruct)stepPropsCollection[0];
                                taskPropsConstruct.NewID();
                                taskPropsConstruct.ParentID = construct.ID;
                                taskPropsConstruct.CreatedBy = theUser.ID;
                                m_DataManager.CreateRecord(taskPropsConstruct);
                            }

                            ConstructCollection workflowItemPropsCollection = m_DataManager.GetConstructsByParentID(ConstructType.WorkflowItemProperties, originalID);
                            if (workflowItemPropsCollection != null && workflowItemPropsCollection.Count > 0)
                            {
                                WorkflowItemPropertiesConstruct workflowItemPropsConstruct = (WorkflowItemPropertiesConstruct)workflowItemPropsCollection[0];
                                workflowItemPropsConstruct.NewID();
                                workflowItemPropsConstruct.ParentID = construct.ID;
                                workflowItemPropsConstruct.CreatedBy = theUser.ID;
                                m_DataManager.CreateRecord(workflowItemPropsConstruct);
                            }

                            break;
                    }

                    // Every item permission of the source is duplicated with a new ID and pointed
                    // at the copy, so the copy keeps the same access rules.
                    List<ItemPermissionsConstruct> allItemPermissions = m_DataManager.GetAllItemPermissionsForItem(originalID); 
                    foreach (ItemPermissionsConstruct itemPermission in allItemPermissions)
                    {
                        itemPermission.NewID();
                        itemPermission.ConstructID = construct.ID;
                        m_DataManager.CreateRecord(itemPermission);
                    }

                    // Exclusion periods are looked up by the original ID and type, then re-keyed
                    // to the copy in the same way as the permissions.
                    List<ExclusionPeriod> allExclusionPeriods = m_DataManager.GetAllItemExclusionsForItem(originalID, construct.Type);
                    foreach (ExclusionPeriod exclusionPeriod in allExclusionPeriods)
                    {
                        exclusionPeriod.NewID();
                        exclusionPeriod.ConstructID = construct.ID;
                        m_DataManager.CreateRecord(exclusionPeriod);
                    }

                    // One add event is logged for each stored copy, tagged with the user and
                    // session.
                    m_LoggingManager.LogAddEvent(construct, theUser, theSession.SessionID);
                }

                // The credential summary is set only when at least one reference was taken out;
                // otherwise RemovedCredentialsInfo keeps its default.
                if (totalRemovedCredentials > 0)
                {
                    returnMessage.RemovedCredentialsInfo = string.Format(Properties.Resources.CredentialsRemovedFromTaskCopy, totalRemovedCredentials, allRemovedCredentials.TrimEnd(new char[] { ',', ' ' }));
                }
            }
            catch (Exception exc)
            {
                // The exception is handed to the server's handler and not rethrown. The response
                // still goes back with whatever it held, and copies stored before the failure stay
                // in storage.
                ExceptionManager.HandleServerException(m_EventLogSourceName, exc);
            }

            return returnMessage;
        }
        #endregion
    }
}
