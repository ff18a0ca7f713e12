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
        public ModifyAgentResponseMessage ModifyAgentRequest(ModifyAgentRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            ModifyAgentResponseMessage rts = new ModifyAgentResponseMessage();
            SetDefaultResponseMessage(Request, rts);

            try
            {
                if (!IsValidLicense()) { return rts; }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (user == null)
                {
                    rts.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    rts.ResponseResultType = ResponseResultTypes.FatalError;
                    rts.ResponseResult = false;
                    return rts;
                }

                rts.Agent = Request.Agent;
                rts.Action = Request.Action;

                AgentConstruct agent = Request.Agent;
                switch(Request.Action)
                {
                    case ActionType.Retrieve:
                        agent = (AgentConstruct)m_DataManager.GetRecord(agent.ID, ConstructType.Agent);
                        if (agent != null) agent.Path = m_DataManager.GetPath(agent);
                        rts.Agent = agent;
                        break;

                    case ActionType.Create:
                        if (!ValidateOperation(agent, user.ID, ItemPermissionType.Add))
                        {
                            rts.ResponseErrorText = "You do not have the rights to add an agent";
                            rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                            rts.ResponseResult = false;
                            return rts;
                        }

                        if (!ValidateRootFolder(agent.ParentID, ConstructType.Agent))
                        {
                            rts.ResponseErrorText = "This agent cannot be placed in this folder";
                            rts.ResponseResultType = ResponseResultTypes.Error;
                            rts.ResponseResult = false;
                            return rts;
                        }

                        lock (m_AddAgentLock)
                        {
                            string name = FindLocallyUniqueName(agent.ParentID, agent.Name, agent.Type);
                            ServerPropertiesConstruct serverProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
                            agent.Name = name;
                            agent.CreatedBy = user.ID;
                            agent.CompletionState = serverProperties.DefaultStaging;
                            try
                            {
                                m_DataManager.CreateRecord(agent);
                                agent = (AgentConstruct)m_DataManager.GetRecord(agent.ID,ConstructType.Agent);
                                rts.Agent = agent;
                                m_LoggingManager.LogAddEvent(agent, user, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                rts.ResponseErrorText = "There was a problem adding the agent";
                                rts.ResponseResultType = ResponseResultTypes.Error;
                                rts.ResponseResult = false;
                                return rts;
                            }
                        }
                        break;
                    case ActionType.Delete:

                        if (!ValidateOperation(agent, user.ID, ItemPermissionType.Delete))
                        {
                            rts.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToDeleteAnAgent;
                            rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                            rts.ResponseResult = false;
                            return rts;
                        }

                        DeleteConstruct(agent, user, theSession.SessionID);
                        break;

                    case ActionType.Modify:
                        AutomationConstruct existingRecord = m_DataManager.GetRecord(agent.ID, ConstructType.Agent);
                        if (agent.Enabled != existingRecord.Enabled)
                        {
                            if (!ValidateOperation(agent, user.ID, ItemPermissionType.Enable))
                            {
                                rts.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                                rts.ResponseResult = false;
                                return rts;
                            }
                        }

                        if (agent.CompletionState != existingRecord.CompletionState)
                        {
                            if (!ValidateOperation(agent, user.ID, ItemPermissionType.ToggleStaging))
                            {
                                rts.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsStagingSetting;
                                rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                                rts.ResponseResult = false;
                                return rts;
                            }
                        }

                        if (agent.LockedBy != existingRecord.LockedBy)
                        {
                            if (!ValidateOperation(agent, user.ID, ItemPermissionType.Lock))
                            {
                                rts.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToLockThisObject;
                                rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                                rts.ResponseResult = false;
                                return rts;
                            }
                        }
                        
                        if (!ValidateOperation(agent, user.ID, ItemPermissionType.Modify))
                        {
                            rts.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisAgent;
                            rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                            rts.ResponseResult = false;
                            return rts;
                        }

                        if (existingRecord.ParentID != agent.ParentID)
                        {
                            if (!ValidateRootFolder(agent.ParentID, ConstructType.Agent))
                            {
                                rts.ResponseErrorText = string.Format(Properties.Resources.ThisXXXCannotBePlacedInThisFolder,"agent");
                                rts.ResponseResultType = ResponseResultTypes.Error;
                                rts.ResponseResult = false;
                                return rts;
                            }
                        }

                        if (agent.Name != existingRecord.Name)
                        {
                            string originalName = existingRecord.Name;
                            string name = FindGloballyUniqueName(agent.Name, agent.Type);
                            if (agent.Name != name)
                            {
                                rts.ResponseErrorText = Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                rts.ResponseResultType = ResponseResultTypes.Error;
                                rts.ResponseResult = false;
                                return rts;
                            }
                            m_LoggingManager.LogRenameEvent(agent, originalName, user, theSession.SessionID);
                        }
                        rts.Agent = agent;

                        m_DataManager.ManualUpdateRecord(agent, theSession.User.ID);
                        m_LoggingManager.LogEditEvent(agent, user, theSession.SessionID);
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                rts.ResponseResult = false;
                rts.ResponseResultType = ResponseResultTypes.UnhandledException;
                rts.ResponseErrorText = ex.Message;
            }
            return rts;
        }

        public ModifyAgentGroupResponseMessage ModifyAgentGroupRequest(ModifyAgentGroupRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            ModifyAgentGroupResponseMessage rts = new ModifyAgentGroupResponseMessage();
            SetDefaultResponseMessage(Request, rts);

            try
            {
                if (!IsValidLicense()) { return rts; }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID,ConstructType.User);
                if (user == null)
                {
                    rts.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    rts.ResponseResultType = ResponseResultTypes.FatalError;
                    rts.ResponseResult = false;
                    return rts;
                }

                rts.AgentGroup = Request.AgentGroup;
                rts.Action = Request.Action;

                AgentGroupConstruct agentGroup = Request.AgentGroup;
                switch (Request.Action)
                {
                    case ActionType.Retrieve:
                        agentGroup = (AgentGroupConstruct)m_DataManager.GetRecord(agentGroup.ID,ConstructType.AgentGroup);
                        if (agentGroup != null) agentGroup.Path = m_DataManager.GetPath(agentGroup);
                        rts.AgentGroup = agentGroup;
                        break;

                    case ActionType.Create:
                        if (!ValidateOperation(agentGroup, user.ID, ItemPermissionType.Add))
                        {
                            rts.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToAddAnAgentGroup;
                            rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                            rts.ResponseResult = false;
                            return rts;
                        }
                        if (!ValidateRootFolder(agentGroup.ParentID,ConstructType.AgentGroup))
                        {
                            rts.ResponseErrorText = "This agent group cannot be placed in this folder";
                            rts.ResponseResultType = ResponseResultTypes.Error;
                            rts.ResponseResult = false;
                            return rts;
                        }

                        lock (m_AddAgentGroupLock)
                        {
                            string name = FindGloballyUniqueName(agentGroup.Name,agentGroup.Type);
                            ServerPropertiesConstruct serverProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
                            agentGroup.Name = name;
                            agentGroup.CreatedBy = user.ID;
                            agentGroup.CompletionState = serverProperties.DefaultStaging;
                            try
                            {
                                m_DataManager.CreateRecord(agentGroup);
                                agentGroup = (AgentGroupConstruct)m_DataManager.GetRecord(agentGroup.ID, ConstructType.AgentGroup);
                                rts.AgentGroup = agentGroup;
                                m_LoggingManager.LogAddEvent(agentGroup, user, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                rts.ResponseErrorText = Properties.Resources.ThereWasAProblemAddingTheAgentGroup;
                                rts.ResponseResultType = ResponseResultTypes.Error;
                                rts.ResponseResult = false;
                                return rts;
                            }
                        }
                        break;
                    case ActionType.Delete:

                        if (!ValidateOperation(agentGroup, user.ID, ItemPermissionType.Delete))
                        {
                            rts.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToDeleteAnAgentGroup;
                            rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                            rts.ResponseResult = false;
                            return rts;
                        }

                        DeleteConstruct(agentGroup, user, theSession.SessionID);
                        break;

                    case ActionType.Modify:

                        AutomationConstruct existingRecord = m_DataManager.GetRecord(agentGroup.ID, ConstructType.AgentGroup);
                        if(agentGroup.Enabled != existingRecord.Enabled)
                        {
                            if (!ValidateOperation(agentGroup, user.ID, ItemPermissionType.Enable))
                            {
                                rts.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                                rts.ResponseResult = false;
                                return rts;
                            }
                        }
                        
                        if (!ValidateOperation(agentGroup, user.ID, ItemPermissionType.Modify))
                        {
                            rts.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisAgentGroup;
                            rts.ResponseResultType = ResponseResultTypes.PermissionsError;
                            rts.ResponseResult = false;
                            return rts;
                        }

                        if (existingRecord.ParentID != agentGroup.ParentID)
                        {
                            if (!ValidateRootFolder(agentGroup.ParentID,ConstructType.AgentGroup))
                            {
                                rts.ResponseErrorText = string.Format(Properties.Resources.ThisXXXCannotBePlacedInThisFolder,"agent group"); 
                                rts.ResponseResultType = ResponseResultTypes.Error;
                                rts.ResponseResult = false;
                                return rts;
                            }
                        }

                        if (agentGroup.Name != existingRecord.Name)
                        {
                            string originalName = existingRecord.Name;
                            string name = FindGloballyUniqueName(agentGroup.Name, agentGroup.Type);
                            if (agentGroup.Name != name)
                            {
                                rts.ResponseErrorText = Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                rts.ResponseResultType = ResponseResultTypes.Error;
                                rts.ResponseResult = false;
                                return rts;
                            }
                            m_LoggingManager.LogRenameEvent(agentGroup, originalName, user, theSession.SessionID);
                        }
                        rts.AgentGroup = agentGroup;

                        m_DataManager.ManualUpdateRecord(agentGroup, theSession.User.ID);
                        m_LoggingManager.LogEditEvent(agentGroup, user, theSession.SessionID);

                        List<WorkFlowConstruct> workflows = new List<WorkFlowConstruct>();

                        ConstructCollection col = m_DataManager.GetAllWorkflows(false);
                        for (int i = 0; i < col.Count; i++)
                        {
                            WorkFlowConstruct entry = (WorkFlowConstruct)col[i];
                            foreach(WorkFlowTriggerConstruct trig in entry.Triggers)
                            {
                                if(trig.AgentID.ToLower() == agentGroup.ID.ToLower())
                                {
                                    WorkFlowConstruct workflow = (WorkFlowConstruct)m_DataManager.GetRecord(entry.ID, ConstructType.Workflow);
                                    workflows.Add(workflow);
                                    break;
                                }
                            }
                        }

                        try
                        {
                            if (USE_ASYNC_COMMBRIDGE)
                            {
                                m_CommBridge.WorkflowsModifiedAsync(workflows);
                            }
                            else
                            {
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
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                rts.ResponseResult = false;
                rts.ResponseResultType = ResponseResultTypes.UnhandledException;
                rts.ResponseErrorText = ex.Message;
            }
            return rts;
        }
    }
}
