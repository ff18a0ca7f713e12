/*
 * Serves client requests to retrieve, create, delete or modify agents and agent groups. Both
 * request methods run the same steps in order: debugging funnel, session-timeout reset, default
 * response, license check, lookup of the calling user, then a switch on the requested action.
 * Create paths choose a unique name and write the record while holding a lock for that kind of
 * item. Modify paths compare the incoming construct with the stored record and add a permission
 * check for each guarded field that changed, then require the general Modify right. Failures are
 * reported through the response's result fields, and after an agent group is saved, workflows with
 * a trigger whose AgentID matches the group are passed to the comm bridge.
 */
using System;
using System.Collections.Generic;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        /// <summary>
        /// Returns a ModifyAgentResponseMessage for every handled request. Callers read
        /// ResponseResult, ResponseResultType and ResponseErrorText to tell permission errors,
        /// placement or naming errors, fatal user errors and unhandled exceptions apart.
        /// </summary>
        public ModifyAgentResponseMessage ModifyAgentRequest(ModifyAgentRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            // The session timeout is reset before the license and user checks, so a request that
            // fails those checks still counts as activity on the session.
            ResetSessionTimeout(theSession);
            ModifyAgentResponseMessage Response = new ModifyAgentResponseMessage();
            // The defaults set here are what the caller gets back when the license check returns
            // early, because that path sets no result fields of its own.
            SetDefaultResponseMessage(Request, Response);

            try
            {
                if (!IsValidLicense()) { return Response; }

                // The user is re-read from the data manager by the session's user ID rather than
                // taken from the session, so an account removed after login is caught here with a
                // FatalError.
                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (user == null)
                {
                    Response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    Response.ResponseResultType = ResponseResultTypes.FatalError;
                    Response.ResponseResult = false;
                    return Response;
                }

                // The request's agent and action are echoed into the response first, so every
                // early return below still carries the agent the client sent.
                Response.Agent = Request.Agent;
                Response.Action = Request.Action;

                // For Create, Delete and Modify, agent is the client-supplied construct and is
                // used directly for permission checks and writes. Retrieve only uses its ID.
                AgentConstruct agent = Request.Agent;
                switch(Request.Action)
                {
                    case ActionType.Retrieve:
                        // If no stored agent has this ID, GetRecord's result is null, the path
                        // lookup is skipped, and the response's Agent is null.
                        agent = (AgentConstruct)m_DataManager.GetRecord(agent.ID, ConstructType.Agent);
                        if (agent != null) agent.Path = m_DataManager.GetPath(agent);
                        Response.Agent = agent;
                        break;

                    case ActionType.Create:
                        // The Add right is checked against the incoming agent, before its name,
                        // creator or staging fields are overwritten below.
                        if (!ValidateOperation(agent, user.ID, ItemPermissionType.Add))
                        {
                            Response.ResponseErrorText = "You do not have the rights to add an agent";
                            Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // Rejects a parent that is not valid for agents. This is checked before
                        // the lock is taken, so an invalid request never waits on other creates.
                        if (!ValidateRootFolder(agent.ParentID, ConstructType.Agent))
                        {
                            Response.ResponseErrorText = "This agent cannot be placed in this folder";
                            Response.ResponseResultType = ResponseResultTypes.Error;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // Holding m_AddAgentLock across both the name search and CreateRecord
                        // stops two concurrent creates in the same parent from choosing the same
                        // name before either record exists.
                        lock (m_AddAgentLock)
                        {
                            // The name is made unique within the parent folder and the agent's
                            // type. If the requested name is free it is assumed to come back
                            // unchanged.
                            string name = FindLocallyUniqueName(agent.ParentID, agent.Name, agent.Type);
                            ServerPropertiesConstruct serverProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
                            agent.Name = name;
                            agent.CreatedBy = user.ID;
                            // New agents always take the server's default staging state, whatever
                            // CompletionState the client sent.
                            agent.CompletionState = serverProperties.DefaultStaging;
                            try
                            {
                                m_DataManager.CreateRecord(agent);
                                // The agent is read back after creation so the response and the
                                // add-log entry reflect the stored record rather than the client's
                                // copy.
                                agent = (AgentConstruct)m_DataManager.GetRecord(agent.ID,ConstructType.Agent);
                                Response.Agent = agent;
                                m_LoggingManager.LogAddEvent(agent, user, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                Response.ResponseErrorText = "There was a problem adding the agent";
                                Response.ResponseResultType = ResponseResultTypes.Error;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }
                        break;
                    case ActionType.Delete:

                        // Only the Delete right is checked here. Removal itself is left entirely
                        // to DeleteConstruct.
                        if (!ValidateOperation(agent, user.ID, ItemPermissionType.Delete))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToDeleteAnAgent;
                            Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        DeleteConstruct(agent, user, theSession.SessionID);
                        break;

                    case ActionType.Modify:
                        // existingRecord is the stored version of the agent. Each comparison below
                        // uses it to decide which extra right the change requires.
                        AutomationConstruct existingRecord = m_DataManager.GetRecord(agent.ID, ConstructType.Agent);
                        // Example: a request that only flips Enabled from true to false must pass
                        // both the Enable check and the Modify check below. If Enabled is
                        // unchanged, the Enable right is not needed.
                        if (agent.Enabled != existingRecord.Enabled)
                        {
                            if (!ValidateOperation(agent, user.ID, ItemPermissionType.Enable))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        // A change to CompletionState, the same field that Create fills from the
                        // default staging setting, requires the ToggleStaging right.
                        if (agent.CompletionState != existingRecord.CompletionState)
                        {
                            if (!ValidateOperation(agent, user.ID, ItemPermissionType.ToggleStaging))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsStagingSetting;
                                Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        // Any change to LockedBy, whether setting or clearing it, requires the
                        // Lock right.
                        if (agent.LockedBy != existingRecord.LockedBy)
                        {
                            if (!ValidateOperation(agent, user.ID, ItemPermissionType.Lock))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToLockThisObject;
                                Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }
                        
                        // The general Modify right is always required, after the field-specific
                        // checks above.
                        if (!ValidateOperation(agent, user.ID, ItemPermissionType.Modify))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisAgent;
                            Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // The folder is validated only when the parent actually changes, so an
                        // edit that keeps the agent where it is never fails on placement.
                        if (existingRecord.ParentID != agent.ParentID)
                        {
                            if (!ValidateRootFolder(agent.ParentID, ConstructType.Agent))
                            {
                                Response.ResponseErrorText = string.Format(Properties.Resources.ThisXXXCannotBePlacedInThisFolder,"agent");
                                Response.ResponseResultType = ResponseResultTypes.Error;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        if (agent.Name != existingRecord.Name)
                        {
                            string originalName = existingRecord.Name;
                            // A rename is accepted only when FindGloballyUniqueName hands back the
                            // requested name unchanged. For example, if another item already uses
                            // the name, a different name comes back and the request fails without
                            // renaming or saving.
                            string name = FindGloballyUniqueName(agent.Name, agent.Type);
                            if (agent.Name != name)
                            {
                                Response.ResponseErrorText = Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                Response.ResponseResultType = ResponseResultTypes.Error;
                                Response.ResponseResult = false;
                                return Response;
                            }
                            // The rename event is logged with the old name before the update is
                            // written, so it comes before the edit event.
                            m_LoggingManager.LogRenameEvent(agent, originalName, user, theSession.SessionID);
                        }
                        Response.Agent = agent;

                        // The client's agent is saved as sent, with the session's user ID passed
                        // to the data manager alongside it.
                        m_DataManager.ManualUpdateRecord(agent, theSession.User.ID);
                        m_LoggingManager.LogEditEvent(agent, user, theSession.SessionID);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught in the create step ends up here. It is passed to the
                // server's exception handler and its message is returned to the client as an
                // UnhandledException result.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = ex.Message;
            }
            return Response;
        }

        /// <summary>
        /// Mirrors ModifyAgentRequest for agent groups, with these differences: names are made
        /// unique globally on create, only the Enabled change has a field-specific right on modify,
        /// and saved modifications notify the comm bridge about affected workflows.
        /// </summary>
        public ModifyAgentGroupResponseMessage ModifyAgentGroupRequest(ModifyAgentGroupRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            ModifyAgentGroupResponseMessage Response = new ModifyAgentGroupResponseMessage();
            SetDefaultResponseMessage(Request, Response);

            try
            {
                if (!IsValidLicense()) { return Response; }

                // As with agents, the caller must still exist as a stored user, or the request
                // ends with a FatalError.
                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID,ConstructType.User);
                if (user == null)
                {
                    Response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    Response.ResponseResultType = ResponseResultTypes.FatalError;
                    Response.ResponseResult = false;
                    return Response;
                }

                // Echoing the request's group and action lets every early error response identify
                // the group the client sent.
                Response.AgentGroup = Request.AgentGroup;
                Response.Action = Request.Action;

                AgentGroupConstruct agentGroup = Request.AgentGroup;
                switch (Request.Action)
                {
                    case ActionType.Retrieve:
                        // A missing group yields a null AgentGroup in the response, and no path is
                        // attached.
                        agentGroup = (AgentGroupConstruct)m_DataManager.GetRecord(agentGroup.ID,ConstructType.AgentGroup);
                        if (agentGroup != null) agentGroup.Path = m_DataManager.GetPath(agentGroup);
                        Response.AgentGroup = agentGroup;
                        break;

                    case ActionType.Create:
                        if (!ValidateOperation(agentGroup, user.ID, ItemPermissionType.Add))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToAddAnAgentGroup;
                            Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                            Response.ResponseResult = false;
                            return Response;
                        }
                        if (!ValidateRootFolder(agentGroup.ParentID,ConstructType.AgentGroup))
                        {
                            Response.ResponseErrorText = "This agent group cannot be placed in this folder";
                            Response.ResponseResultType = ResponseResultTypes.Error;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // m_AddAgentGroupLock serializes the name search and CreateRecord for
                        // groups, separate from the agent lock, so agent and group creates do not
                        // block each other.
                        lock (m_AddAgentGroupLock)
                        {
                            // Group names are made unique across all groups of this type, not per
                            // parent folder as for agents.
                            string name = FindGloballyUniqueName(agentGroup.Name,agentGroup.Type);
                            ServerPropertiesConstruct serverProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
                            agentGroup.Name = name;
                            agentGroup.CreatedBy = user.ID;
                            // As for agents, the client's staging state is replaced by the server
                            // default.
                            agentGroup.CompletionState = serverProperties.DefaultStaging;
                            try
                            {
                                m_DataManager.CreateRecord(agentGroup);
                                // Re-reading after creation returns the stored group to the client
                                // and gives the logger the persisted record.
                                agentGroup = (AgentGroupConstruct)m_DataManager.GetRecord(agentGroup.ID, ConstructType.AgentGroup);
                                Response.AgentGroup = agentGroup;
                                m_LoggingManager.LogAddEvent(agentGroup, user, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                Response.ResponseErrorText = Properties.Resources.ThereWasAProblemAddingTheAgentGroup;
                                Response.ResponseResultType = ResponseResultTypes.Error;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }
                        break;
                    case ActionType.Delete:

                        // Deletion needs only the Delete right, and DeleteConstruct carries it
                        // out.
                        if (!ValidateOperation(agentGroup, user.ID, ItemPermissionType.Delete))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToDeleteAnAgentGroup;
                            Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        DeleteConstruct(agentGroup, user, theSession.SessionID);
                        break;

                    case ActionType.Modify:

                        // For groups, only a change to Enabled adds a field-specific right.
                        // Staging and lock changes are covered by the Modify right alone.
                        AutomationConstruct existingRecord = m_DataManager.GetRecord(agentGroup.ID, ConstructType.AgentGroup);
                        if(agentGroup.Enabled != existingRecord.Enabled)
                        {
                            if (!ValidateOperation(agentGroup, user.ID, ItemPermissionType.Enable))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }
                        
                        if (!ValidateOperation(agentGroup, user.ID, ItemPermissionType.Modify))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisAgentGroup;
                            Response.ResponseResultType = ResponseResultTypes.PermissionsError;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // Placement is re-checked only when the parent ID differs from the stored
                        // one.
                        if (existingRecord.ParentID != agentGroup.ParentID)
                        {
                            if (!ValidateRootFolder(agentGroup.ParentID,ConstructType.AgentGroup))
                            {
                                Response.ResponseErrorText = string.Format(Properties.Resources.ThisXXXCannotBePlacedInThisFolder,"agent group"); 
                                Response.ResponseResultType = ResponseResultTypes.Error;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        if (agentGroup.Name != existingRecord.Name)
                        {
                            string originalName = existingRecord.Name;
                            // The rename is rejected unless the requested name comes back
                            // unchanged from the global uniqueness search.
                            string name = FindGloballyUniqueName(agentGroup.Name, agentGroup.Type);
                            if (agentGroup.Name != name)
                            {
                                Response.ResponseErrorText = Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                Response.ResponseResultType = ResponseResultTypes.Error;
                                Response.ResponseResult = false;
                                return Response;
                            }
                            m_LoggingManager.LogRenameEvent(agentGroup, originalName, user, theSession.SessionID);
                        }
                        Response.AgentGroup = agentGroup;

                        // The group is saved and the edit is logged before workflows are
                        // collected, so a failure in the scan below happens after the change is
                        // already stored.
                        m_DataManager.ManualUpdateRecord(agentGroup, theSession.User.ID);
                        m_LoggingManager.LogEditEvent(agentGroup, user, theSession.SessionID);

                        // Collects workflows with at least one trigger whose AgentID matches this
                        // group, so the comm bridge can be told they are affected by the change.
                        List<WorkFlowConstruct> workflows = new List<WorkFlowConstruct>();

                        // Every workflow returned by GetAllWorkflows is scanned, with the cost
                        // growing with the number of workflows times their triggers.
                        ConstructCollection col = m_DataManager.GetAllWorkflows(false);
                        for (int i = 0; i < col.Count; i++)
                        {
                            WorkFlowConstruct entry = (WorkFlowConstruct)col[i];
                            foreach(WorkFlowTriggerConstruct trig in entry.Triggers)
                            {
                                // IDs are compared after lowercasing both sides. For example, a
                                // trigger AgentID that differs from the group ID only in letter
                                // case still counts as a match.
                                if(trig.AgentID.ToLower() == agentGroup.ID.ToLower())
                                {
                                    // The workflow is re-read by ID so the comm bridge receives
                                    // the record from GetRecord rather than the entry from the
                                    // list.
                                    WorkFlowConstruct workflow = (WorkFlowConstruct)m_DataManager.GetRecord(entry.ID, ConstructType.Workflow);
                                    workflows.Add(workflow);
                                    // Stops at the first matching trigger, so a workflow with
                                    // several triggers on the same group is added only once.
                                    break;
                                }
                            }
                        }

                        // Errors from the comm bridge are swallowed, so the response still reports
                        // the modification that has already been saved.
                        try
                        {
                            // USE_ASYNC_COMMBRIDGE decides whether the notification uses the async
                            // or the synchronous comm-bridge call.
                            if (USE_ASYNC_COMMBRIDGE)
                            {
                                m_CommBridge.WorkflowsModifiedAsync(workflows);
                            }
                            else
                            {
                                // The bridge is called even when the workflows list is empty.
                                m_CommBridge.WorkflowsModified(workflows);
                            }

                        }
                        catch (Exception)
                        { }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Unhandled failures, including any from the workflow scan, are handled the same
                // way as in ModifyAgentRequest.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = ex.Message;
            }
            return Response;
        }
    }
}
