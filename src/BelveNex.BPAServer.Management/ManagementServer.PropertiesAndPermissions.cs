/*
 * Serves three kinds of client request on the management server: reading and changing agent
 * properties, reading and changing workflow item properties, and reading and changing per-item
 * permissions. Every handler follows the same path. It refreshes the session and builds a default
 * response, then stops early if the license check fails. Next it reloads the caller's user record
 * by the session's user ID and routes on the request's action. Changes to properties owned by the
 * server-wide properties GUID need system Modify permission, while other changes are checked
 * against the owning record through ValidateOperation. Any exception inside a handler goes to
 * ExceptionManager, and the response is returned as far as it had been filled.
 */
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using System;
using System.Collections.Generic;
namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        #region AutomationObjectProperties

        /// <summary>
        /// Handles Get, Add, Edit and Delete of agent properties for the session's user. After a
        /// successful Add or Edit it also tells the communication bridge about the new properties,
        /// so other parts of the server can pick them up.
        /// </summary>
        public ModifyAgentPropertiesResponseMessage ModifyAgentPropertiesRequest(ModifyAgentPropertiesRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);

            // Runs before the license check, so even a request that is turned away for licensing
            // still refreshes the session's timeout.
            ResetSessionTimeout(theSession);

            ModifyAgentPropertiesResponseMessage theResponseMessage = new ModifyAgentPropertiesResponseMessage();
            // Every early return below hands back this message. Whatever SetDefaultResponseMessage
            // puts here is therefore what the client gets when the license check fails, since that
            // path sets no error fields of its own.
            SetDefaultResponseMessage(Request, theResponseMessage);

            try
            {
                if(!IsValidLicense())
                    return theResponseMessage;

                // The caller is reloaded from the data manager by the session's user ID, and all
                // rights checks below use this stored user. A session whose account has been
                // deleted gets ObjectNoLongerExist and no change is made.
                UserConstruct theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

                if (theUser == null)
                {
                    theResponseMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    theResponseMessage.ResponseResultType = ResponseResultTypes.ObjectNoLongerExist;
                    theResponseMessage.ResponseResult = false;
                    return theResponseMessage;
                }

                // Echoes the requested action and construct back to the client. Get replaces the
                // construct with the composite result further down.
                theResponseMessage.Action = Request.Action;
                theResponseMessage.AgentProperties = Request.AgentProperties;

                AgentPropertiesConstruct theAgentPropertiesConstruct = Request.AgentProperties;
                AutomationConstruct theParentConstruct = null;

                #region Route Operation
                switch (Request.Action)
                {
                    case ActionType.Get:

                        // Get builds the properties from the agent, workflow and server IDs in the
                        // request. It has no rights check beyond the license and user checks
                        // above.
                        theResponseMessage.AgentProperties = base.GetCompositeAgentProperties
                        (
                            Request.AgentID,
                            Request.WorkflowID,
                            Request.ServerID,
                            theAgentPropertiesConstruct
                        );

                        break;

                    case ActionType.Delete:

                        //the stored construct decides whose properties are deleted; the rights are those of an edit of them
                        theAgentPropertiesConstruct = m_DataManager.GetObjectConstruct(theAgentPropertiesConstruct.ID, ConstructType.AgentProperties) as AgentPropertiesConstruct;
                        // An ID with no stored agent properties leaves the switch without deleting
                        // anything and without setting any error text here.
                        if (theAgentPropertiesConstruct == null)
                            break;
                        // The ownership test uses the ParentID of the stored record, not of the
                        // one the client sent. Server-wide properties need system Modify
                        // permission. Any other parent is loaded untyped and must grant
                        // WriteSettings, which is the same right Add and Edit require.
                        if (theAgentPropertiesConstruct.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID ? !ValidateSystemOperation(theUser.ID, SystemPermissionType.Modify) : !ValidateOperation(m_DataManager.GetRecord(theAgentPropertiesConstruct.ParentID), theUser.ID, ItemPermissionType.WriteSettings))
                        {
                            theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                            theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                            theResponseMessage.ResponseResult = false;
                            return theResponseMessage;
                        }

                        //delete the existing construct
                        m_DataManager.DeleteRecord(theAgentPropertiesConstruct.ID, theAgentPropertiesConstruct.Type, theSession.User.ID, true);

                        break;

                    // Add and Edit share one rights rule. A ParentID equal to the
                    // server-properties GUID needs system Modify, and any other ParentID is loaded
                    // as a Folder and must grant WriteSettings. In the system case
                    // theParentConstruct stays null, which decides which log event is written
                    // below.
                    case ActionType.Add:

                        //if the parent is the default properties construct then current user must have modify system permission
                        if (theAgentPropertiesConstruct.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                        {
                            if (!ValidateSystemOperation(theUser.ID, SystemPermissionType.Modify))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }
                        else
                        {
                            theParentConstruct = m_DataManager.GetRecord(theAgentPropertiesConstruct.ParentID, ConstructType.Folder);

                            if (!ValidateOperation(theParentConstruct, theUser.ID, ItemPermissionType.WriteSettings))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }

                        // Each parent keeps at most one agent properties construct through this
                        // path. If one already exists under the parent, Add turns into an update
                        // of the first one found. For example, an Add under folder F that already
                        // holds properties P1 takes P1's ID and overwrites P1 instead of creating
                        // a second record.
                        ConstructCollection theConstructCollection = m_DataManager.GetConstructsByParentID(ConstructType.AgentPropertiesConstruct, theAgentPropertiesConstruct.ParentID);

                        if (theConstructCollection != null && theConstructCollection.Count > 0)
                        {
                            // All six inheritance paths are blanked before either write, so the
                            // stored construct never keeps the paths the client sent.
                            theAgentPropertiesConstruct.DefaultUserPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.IndicatorsPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.SNMPPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.SystemPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.SMTPPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.ProxyPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.ID = theConstructCollection[0].ID;
                            m_DataManager.UpdateRecord(theAgentPropertiesConstruct, theSession.User.ID);

                        }
                        else
                        {
                            // A brand-new record always gets a server-generated ID, whatever ID
                            // arrived in the request. It also gets the caller as creator and a
                            // fresh, empty ConfigurationConstruct in place of any the client
                            // supplied.
                            theAgentPropertiesConstruct.ID = AutomationConstruct.GenerateID();
                            theAgentPropertiesConstruct.DefaultUserPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.IndicatorsPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.SNMPPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.SystemPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.SMTPPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.ProxyPropertiesInheritancePath = string.Empty;
                            theAgentPropertiesConstruct.CreatedBy = theUser.ID;
                            theAgentPropertiesConstruct.ConfigurationConstruct = new ConfigurationConstruct();
                            m_DataManager.CreateRecord(theAgentPropertiesConstruct);
                        }

                        // A folder parent logs a properties edit against that folder. Server-wide
                        // properties log a system properties edit instead. If neither applies,
                        // nothing is logged.
                        if (theParentConstruct != null)
                        {
                            m_LoggingManager.LogPropertiesEditEvent(theParentConstruct, theUser, theSession.SessionID);

                        }
                        else
                        {

                            if (theAgentPropertiesConstruct.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                                m_LoggingManager.LogSystemPropertiesEditEvent(theUser, theSession.SessionID);

                        }

                        break;

                    // Edit repeats the Add rights rule on the ParentID the client claims. The
                    // ownership check further down then ties that claim to the stored record.
                    case ActionType.Edit:

                        //if the parent is the default properties construct then current user must have modify system permission
                        if (theAgentPropertiesConstruct.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                        {
                            if (!ValidateSystemOperation(theUser.ID, SystemPermissionType.Modify))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }

                        }
                        else
                        {
                            theParentConstruct = m_DataManager.GetRecord(theAgentPropertiesConstruct.ParentID, ConstructType.Folder);

                            if (!ValidateOperation(theParentConstruct, theUser.ID, ItemPermissionType.WriteSettings))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }

                        theAgentPropertiesConstruct.DefaultUserPropertiesInheritancePath = string.Empty;
                        theAgentPropertiesConstruct.IndicatorsPropertiesInheritancePath = string.Empty;
                        theAgentPropertiesConstruct.SNMPPropertiesInheritancePath = string.Empty;
                        theAgentPropertiesConstruct.SystemPropertiesInheritancePath = string.Empty;
                        theAgentPropertiesConstruct.SMTPPropertiesInheritancePath = string.Empty;
                        theAgentPropertiesConstruct.ProxyPropertiesInheritancePath = string.Empty;
                        //the construct written must be these properties' own, not one of another owner
                        ObjectConstruct storedProperties = m_DataManager.GetObjectConstruct(theAgentPropertiesConstruct.ID, ConstructType.Undefined);
                        if (storedProperties != null && (!(storedProperties is AgentPropertiesConstruct) || storedProperties.ParentID != theAgentPropertiesConstruct.ParentID))
                        {
                            theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                            theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                            theResponseMessage.ResponseResult = false;
                            return theResponseMessage;
                        }
                        //update
                        m_DataManager.ManualUpdateRecord(theAgentPropertiesConstruct, theUser.ID);

                        // Logging matches Add: a folder-level edit is logged against the folder,
                        // and a server-wide edit is logged as a system properties edit.
                        if (theParentConstruct != null)
                        {
                            m_LoggingManager.LogPropertiesEditEvent(theParentConstruct, theUser, theSession.SessionID);

                        }
                        else
                        {

                            if (theAgentPropertiesConstruct.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                                m_LoggingManager.LogSystemPropertiesEditEvent(theUser, theSession.SessionID);
                        }

                        break;
                }
                #endregion

                // The bridge is notified only for Add and Edit, and only when no rights check
                // returned early above. USE_ASYNC_COMMBRIDGE picks the asynchronous or blocking
                // call.
                if (Request.Action == ActionType.Edit || Request.Action == ActionType.Add)
                {
                    try
                    {
                        if (USE_ASYNC_COMMBRIDGE)
                        {
                            m_CommBridge.AgentPropertiesModifiedAsync(theAgentPropertiesConstruct);
                        }
                        else
                        {
                            m_CommBridge.AgentPropertiesModified(theAgentPropertiesConstruct);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }

            return theResponseMessage;
        }

        /// <summary>
        /// Handles Get, Add, Edit and Delete of workflow item properties. It uses the same steps as
        /// the agent handler, but it writes no log events and sends no bridge notification after a
        /// change.
        /// </summary>
        public ModifyWorkflowItemPropertiesResponseMessage ModifyWorkflowItemPropertiesRequest(ModifyWorkflowItemPropertiesRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);

            ResetSessionTimeout(theSession);

            ModifyWorkflowItemPropertiesResponseMessage theResponseMessage = new ModifyWorkflowItemPropertiesResponseMessage();
            SetDefaultResponseMessage(Request, theResponseMessage);

            try
            {
                if(!IsValidLicense())
                    return theResponseMessage;

                UserConstruct theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

                if (theUser == null)
                {
                    theResponseMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    theResponseMessage.ResponseResultType = ResponseResultTypes.ObjectNoLongerExist;
                    theResponseMessage.ResponseResult = false;
                    return theResponseMessage;
                }

                theResponseMessage.Action = Request.Action;
                // Echoes the action and construct back. Only Get overwrites the construct with a
                // composite result.
                theResponseMessage.WorkflowItemProperties = Request.WorkflowItemProperties;

                WorkflowItemPropertiesConstruct theWorkflowItemPropertiesConstruct = Request.WorkflowItemProperties;
                AutomationConstruct theParentConstruct = null;

                #region Route Operation
                switch (Request.Action)
                {

                    case ActionType.Get:
                        // Get combines the properties for the workflow item, workflow and server
                        // IDs in the request, with no rights check beyond the license and user
                        // checks above.
                        theResponseMessage.WorkflowItemProperties = base.GetCompositeWorkflowItemProperties
                        (
                            Request.WorkflowItemID,
                            Request.WorkflowID,
                            Request.ServerID,
                            theWorkflowItemPropertiesConstruct
                        );

                        break;

                    case ActionType.Delete:

                        //the stored construct decides whose properties are deleted; the rights are those of an edit of them
                        theWorkflowItemPropertiesConstruct = m_DataManager.GetObjectConstruct(theWorkflowItemPropertiesConstruct.ID, ConstructType.WorkflowItemProperties) as WorkflowItemPropertiesConstruct;
                        if (theWorkflowItemPropertiesConstruct == null)
                            break;
                        // Properties owned by the server-wide GUID need system Modify permission,
                        // whichever action is used.
                        if (theWorkflowItemPropertiesConstruct.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                        {
                            if (!ValidateSystemOperation(theUser.ID, SystemPermissionType.Modify))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }
                        else
                        {
                            //an item of a workflow is checked on the workflow that holds it
                            theParentConstruct = m_DataManager.GetRecord(theWorkflowItemPropertiesConstruct.ParentID) ?? m_DataManager.GetRecord(Request.WorkflowID, ConstructType.Workflow);
                            if (!ValidateOperation(theParentConstruct, theUser.ID, ItemPermissionType.WriteSettings)
                                || (theParentConstruct.ID != theWorkflowItemPropertiesConstruct.ParentID && !((WorkFlowConstruct)theParentConstruct).Items.Exists(anItem => anItem.ID == theWorkflowItemPropertiesConstruct.ParentID)))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }

                        //delete the existing construct
                        m_DataManager.DeleteRecord(theWorkflowItemPropertiesConstruct.ID, theWorkflowItemPropertiesConstruct.Type, theSession.User.ID, true);
                        break;

                    // Add uses the same rights rule as Delete, applied to the ParentID the client
                    // sent.
                    case ActionType.Add:
                        //if the parent is the default properties construct then current user must have modify system permission
                        if (theWorkflowItemPropertiesConstruct.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                        {
                            if (!ValidateSystemOperation(theUser.ID, SystemPermissionType.Modify))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }
                        else
                        {
                            //an item of a workflow is checked on the workflow that holds it
                            theParentConstruct = m_DataManager.GetRecord(theWorkflowItemPropertiesConstruct.ParentID) ?? m_DataManager.GetRecord(Request.WorkflowID, ConstructType.Workflow);
                            if (!ValidateOperation(theParentConstruct, theUser.ID, ItemPermissionType.WriteSettings)
                                || (theParentConstruct.ID != theWorkflowItemPropertiesConstruct.ParentID && !((WorkFlowConstruct)theParentConstruct).Items.Exists(anItem => anItem.ID == theWorkflowItemPropertiesConstruct.ParentID)))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }

                        // As with agent properties, an existing construct under the same parent
                        // turns Add into an update of the first one found, with its ID replacing
                        // the client's.
                        ConstructCollection theConstructCollection = m_DataManager.GetConstructsByParentID(ConstructType.WorkflowItemPropertiesConstruct, theWorkflowItemPropertiesConstruct.ParentID);

                        if (theConstructCollection != null && theConstructCollection.Count > 0)
                        {
                            theWorkflowItemPropertiesConstruct.ErrorCausesPropertiesInheritancePath = string.Empty;
                            theWorkflowItemPropertiesConstruct.OnErrorPropertiesInheritancePath = string.Empty;
                            theWorkflowItemPropertiesConstruct.DistributionPropertiesInheritancePath = string.Empty;
                            theWorkflowItemPropertiesConstruct.ID = theConstructCollection[0].ID;
                            m_DataManager.UpdateRecord(theWorkflowItemPropertiesConstruct, theSession.User.ID);
                        }
                        else
                        {
                            // Unlike agent properties, a new workflow item properties record keeps
                            // the ID that came in the request. Only the three inheritance paths
                            // are blanked and the creator is set.
                            theWorkflowItemPropertiesConstruct.ErrorCausesPropertiesInheritancePath = string.Empty;
                            theWorkflowItemPropertiesConstruct.OnErrorPropertiesInheritancePath = string.Empty;
                            theWorkflowItemPropertiesConstruct.DistributionPropertiesInheritancePath = string.Empty;
                            theWorkflowItemPropertiesConstruct.CreatedBy = theUser.ID;
                            m_DataManager.CreateRecord(theWorkflowItemPropertiesConstruct);
                        }

                        break;


                    // Edit checks rights on the claimed ParentID in the same way as Add and
                    // Delete.
                    case ActionType.Edit:


                        //if the parent is the default properties construct then current user must have modify system permission
                        if (theWorkflowItemPropertiesConstruct.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                        {
                            if (!ValidateSystemOperation(theUser.ID, SystemPermissionType.Modify))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }
                        else
                        {
                            //an item of a workflow is checked on the workflow that holds it
                            theParentConstruct = m_DataManager.GetRecord(theWorkflowItemPropertiesConstruct.ParentID) ?? m_DataManager.GetRecord(Request.WorkflowID, ConstructType.Workflow);
                            if (!ValidateOperation(theParentConstruct, theUser.ID, ItemPermissionType.WriteSettings)
                                || (theParentConstruct.ID != theWorkflowItemPropertiesConstruct.ParentID && !((WorkFlowConstruct)theParentConstruct).Items.Exists(anItem => anItem.ID == theWorkflowItemPropertiesConstruct.ParentID)))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }


                        // Only these three inheritance paths exist on workflow item properties.
                        // Each is cleared so the client's values are not stored.
                        theWorkflowItemPropertiesConstruct.ErrorCausesPropertiesInheritancePath = string.Empty;
                        theWorkflowItemPropertiesConstruct.OnErrorPropertiesInheritancePath = string.Empty;
                        theWorkflowItemPropertiesConstruct.DistributionPropertiesInheritancePath = string.Empty;
                        //the construct written must be these properties' own, not one of another owner
                        ObjectConstruct storedProperties = m_DataManager.GetObjectConstruct(theWorkflowItemPropertiesConstruct.ID, ConstructType.Undefined);
                        if (storedProperties != null && (!(storedProperties is WorkflowItemPropertiesConstruct) || storedProperties.ParentID != theWorkflowItemPropertiesConstruct.ParentID))
                        {
                            theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                            theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                            theResponseMessage.ResponseResult = false;
                            return theResponseMessage;
                        }
                        //update
                        m_DataManager.ManualUpdateRecord(theWorkflowItemPropertiesConstruct, theUser.ID);

                        // No event is logged and no bridge call is made after a workflow item
                        // properties change.
                        break;
                }
                #endregion


            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }

            return theResponseMessage;
        }

        #endregion AutomationObjectProperties

        #region ItemPermissions
        /// <summary>
        /// Reads, adds, removes or edits permission entries for automation items. A request can
        /// carry several entries for several items. For the write actions, every entry is checked
        /// before any is written, so one refusal leaves all entries untouched.
        /// </summary>
        public ModifyItemPermissionsResponseMessage ModifyItemPermissionsRequest(ModifyItemPermissionsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            ModifyItemPermissionsResponseMessage theResponseMessage = new ModifyItemPermissionsResponseMessage();
            SetDefaultResponseMessage(Request, theResponseMessage);

            try
            {
                if (!IsValidLicense())
                    return theResponseMessage;

                UserConstruct theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

                if (theUser == null)
                {
                    theResponseMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    theResponseMessage.ResponseResultType = ResponseResultTypes.ObjectNoLongerExist;
                    theResponseMessage.ResponseResult = false;
                    return theResponseMessage;
                }

                // ItemPermissions on the response is filled only by Get. The write actions return
                // just the action and the result fields.
                theResponseMessage.Action = Request.Action;

                #region Route Operation
                switch (Request.Action)
                {

                    case ActionType.Get:
                        // For each requested entry, a blank GroupID returns every permission
                        // stored for the item. A set GroupID returns only that group's entry on
                        // the item. Get has no rights check beyond the license and user checks
                        // above.
                        foreach (ItemPermissionsConstruct itemPermission in Request.ItemPermissions)
                        {
                            string itemID = itemPermission.ConstructID;
                            string groupID = itemPermission.GroupID;

                            if (string.IsNullOrEmpty(groupID))
                            {
                                List<ItemPermissionsConstruct> itemPermissionsCollection = m_DataManager.GetAllItemPermissionsForItem(itemID);
                                theResponseMessage.ItemPermissions.AddRange(itemPermissionsCollection);
                            }
                            else
                            {
                                ItemPermissionsConstruct itemPermissions = m_DataManager.GetItemPermissionsByItemAndGroup(itemID, groupID);
                                theResponseMessage.ItemPermissions.Add(itemPermissions);
                            }
                        }

                        break;


                    case ActionType.Add:
                        // Caches each item that exists, keyed by its ID, so repeated entries for
                        // one item load it once. The cache also drives the per-item logging after
                        // the writes.
                        Dictionary<string, AutomationConstruct> dctAddConstructs = new Dictionary<string, AutomationConstruct>();

                        //validate user has rights to add permissions to every construct in the request
                        foreach (ItemPermissionsConstruct itemPermission in Request.ItemPermissions)
                        {
                            string itemID = itemPermission.ConstructID;
                            AutomationConstruct itemConstruct = null;

                            if (!dctAddConstructs.ContainsKey(itemID))
                            {
                                itemConstruct = m_DataManager.GetRecord(itemID);

                                if (itemConstruct == null)
                                {
                                    itemConstruct = new AutomationObjectInfoConstruct();
                                    itemConstruct.ID = itemID;
                                }
                                else
                                {
                                    dctAddConstructs.Add(itemID, itemConstruct);
                                }
                            }
                            else
                            {
                                itemConstruct = dctAddConstructs[itemID];
                            }

                            string message = string.Empty;
                            // Each entry's item must first pass the lock check and then grant
                            // WriteSettings. The first failure returns at once with nothing
                            // created. For example, with entries for items A, A and B, A is loaded
                            // once and the second A comes from the cache. If B is refused, none of
                            // the three entries is created.
                            if (!ValidateAutomationConstructForLockedBy(itemConstruct, theUser.ID, ref message))
                            {
                                theResponseMessage.ResponseResult = false;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.ObjectLocked;
                                theResponseMessage.ResponseErrorText = message;
                                return theResponseMessage;
                            }

                            if (!ValidateOperation(itemConstruct, theUser.ID, ItemPermissionType.WriteSettings))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToAddPermissionsToThisObject;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }

                        //create the permissions
                        foreach (ItemPermissionsConstruct itemPermission in Request.ItemPermissions)
                            m_DataManager.CreateRecord(itemPermission);

                        //log the events for all of the constructs
                        foreach (AutomationConstruct theConstruct in dctAddConstructs.Values)
                            m_LoggingManager.LogPermissionsEditEvent(theConstruct, theUser, theSession.SessionID);

                        break;

                    // Delete uses the same cache and the same checks, lock first and then
                    // WriteSettings, before anything is removed.
                    case ActionType.Delete:
                        Dictionary<string, AutomationConstruct> dctDeleteConstructs = new Dictionary<string, AutomationConstruct>();

                        //validate user has rights to remove permissions from every construct in the request
                        foreach (ItemPermissionsConstruct itemPermission in Request.ItemPermissions)
                        {
                            string itemID = itemPermission.ConstructID;
                            AutomationConstruct itemConstruct = null;

                            if (!dctDeleteConstructs.ContainsKey(itemID))
                            {
                                itemConstruct = m_DataManager.GetRecord(itemID);

                                if (itemConstruct == null)
                                {
                                    itemConstruct = new AutomationObjectInfoConstruct();
                                    itemConstruct.ID = itemID;
                                }
                                else
                                {
                                    dctDeleteConstructs.Add(itemID, itemConstruct);
                                }
                            }
                            else
                            {
                                itemConstruct = dctDeleteConstructs[itemID];
                            }

                            string message = string.Empty;
                            if (!ValidateAutomationConstructForLockedBy(itemConstruct, theUser.ID, ref message))
                            {
                                theResponseMessage.ResponseResult = false;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.ObjectLocked;
                                theResponseMessage.ResponseErrorText = message;
                                return theResponseMessage;
                            }

                            if (!ValidateOperation(itemConstruct, theUser.ID, ItemPermissionType.WriteSettings))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToRemovePermissionsForThisObject;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }

                        //delete the permissions
                        foreach (ItemPermissionsConstruct itemPermission in Request.ItemPermissions)
                            if (m_DataManager.GetAllItemPermissionsForItem(itemPermission.ConstructID).Exists(aStored => aStored.ID == itemPermission.ID))
                                m_DataManager.DeleteRecord(itemPermission.ID, itemPermission.Type, theSession.User.ID, true);

                        //log the events for all of the constructs
                        foreach (AutomationConstruct theConstruct in dctDeleteConstructs.Values)
                            m_LoggingManager.LogPermissionsEditEvent(theConstruct, theUser, theSession.SessionID);

                        break;

                    // Edit follows the same two-pass pattern, but it requires EditSettings rather
                    // than the WriteSettings that Add and Delete need.
                    case ActionType.Edit:

                        Dictionary<string, AutomationConstruct> dctEditConstructs = new Dictionary<string, AutomationConstruct>();

                        //validate user has rights to edit permissions of every construct in the request
                        foreach (ItemPermissionsConstruct itemPermission in Request.ItemPermissions)
                        {
                            string itemID = itemPermission.ConstructID;
                            AutomationConstruct itemConstruct = null;

                            if (!dctEditConstructs.ContainsKey(itemID))
                            {
                                itemConstruct = m_DataManager.GetRecord(itemID);

                                if (itemConstruct == null)
                                {
                                    itemConstruct = new AutomationObjectInfoConstruct();
                                    itemConstruct.ID = itemID;
                                }
                                else
                                {
                                    dctEditConstructs.Add(itemID, itemConstruct);
                                }
                            }
                            else
                            {
                                itemConstruct = dctEditConstructs[itemID];
                            }

                            string message = string.Empty;
                            if (!ValidateAutomationConstructForLockedBy(itemConstruct, theUser.ID, ref message))
                            {
                                theResponseMessage.ResponseResult = false;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.ObjectLocked;
                                theResponseMessage.ResponseErrorText = message;
                                return theResponseMessage;
                            }

                            // The caller must hold EditSettings on each item. The first refusal
                            // returns before any entry is updated.
                            if (!ValidateOperation(itemConstruct, theUser.ID, ItemPermissionType.EditSettings))
                            {
                                theResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToEditPermissionsForThisObject;
                                theResponseMessage.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightsForOperation;
                                theResponseMessage.ResponseResult = false;
                                return theResponseMessage;
                            }
                        }

                        //update the permissions
                        foreach (ItemPermissionsConstruct itemPermission in Request.ItemPermissions)
                            if (m_DataManager.GetObjectConstruct(itemPermission.ID, ConstructType.Undefined) == null || m_DataManager.GetAllItemPermissionsForItem(itemPermission.ConstructID).Exists(aStored => aStored.ID == itemPermission.ID))
                                m_DataManager.UpdateRecord(itemPermission, theUser.ID);

                        //log the events for all of the constructs
                        foreach (AutomationConstruct theConstruct in dctEditConstructs.Values)
                            m_LoggingManager.LogPermissionsEditEvent(theConstruct, theUser, theSession.SessionID);


                        break;
                }
                #endregion


            }
            catch (Exception ex)
            {
                // An exception part way through a write loop leaves any entries already written in
                // place. The response then goes back as it stood before the failure.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }

            // On success the response carries the action, the Get results if any, and the defaults
            // from SetDefaultResponseMessage.
            return theResponseMessage;
        }
        #endregion ItemPermissions
    }
}
