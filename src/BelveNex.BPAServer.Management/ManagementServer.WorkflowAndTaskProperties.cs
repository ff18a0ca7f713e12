/*
 * Handles management requests that get, create, update or delete property records for workflows
 * and tasks. A property record belongs either to one workflow or task, or to the server-wide
 * parent identified by BPASERVERPROPERTIESGUID. Both request methods take the same path: debug
 * funnel and session timeout reset, a default response, a license check, a reload of the logged-on
 * user, then a switch on the requested action. Writes check system ReadWrite rights for
 * server-wide properties, or Edit rights plus the lock state for item properties, then clear
 * inheritance paths, store the record and log the edit. Workflow property creates and updates then
 * tell the comm bridge about affected workflows whose triggers use a fixed agent ID. Task property
 * requests decrypt logon fields on the way in and encrypt them on the way out.
 */
#region using

using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Revisions;
using BelveNex.Utilities.v11;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Triggers.Stock;
using BelveNex.Licensing;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.CredentialBroker.Client;

#endregion

namespace BelveNex.BPAServer.Management
{
	public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
	{
		#region Workflow
		/// <summary>
		/// Returns the default response unchanged when the license is invalid or when the action
		/// matches no case. Any exception is passed to ExceptionManager, and whatever the response
		/// holds at that point is returned.
		/// </summary>
		public ModifyWorkflowPropertiesResponseMessage ModifyWorkflowPropertiesRequest(ModifyWorkflowPropertiesRequestMessage Request, BPAManagementServerSession theSession)
		{
			WCFDebuggingFunnel(theSession);
			ResetSessionTimeout(theSession);

			ModifyWorkflowPropertiesResponseMessage response = new ModifyWorkflowPropertiesResponseMessage();
			// Every early return below starts from these defaults and overwrites only the result
			// fields it needs.
			SetDefaultResponseMessage(Request, response);

			try
			{
				if (!IsValidLicense())
				{
					return response;
				}
				// The user is reloaded from the store by the session's user ID. An account removed
				// after logon therefore gets UserNoLongerExists instead of acting with its old
				// session.
				UserConstruct loggedOnUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
				if (loggedOnUser == null)
				{
					response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
					response.ResponseResultType = ResponseResultTypes.UserNoLongerExists;
					response.ResponseResult = false;
					return response;
				}

				// The response echoes the request's properties object itself. In Create, the ID
				// rewritten on Properties is therefore visible to the caller, while Get replaces
				// the object with the composite.
				response.Action = Request.Action;
				response.WorkflowProperties = Request.WorkflowProperties;
				WorkflowPropertiesConstruct Properties = Request.WorkflowProperties;
				AutomationConstruct Workflow = null;
				switch (Request.Action)
				{
					case ActionType.Get:
						// Get builds the composite from the workflow and server IDs, passing along
						// the properties the caller sent.
						response.WorkflowProperties = GetCompositeWorkflowProperties(Request.WorkflowID, Request.ServerID, Properties);

						break;
					case ActionType.Delete:
						//the stored record decides whose properties are deleted; the rights are those of an update of them
						Properties = m_DataManager.GetObjectConstruct(Properties.ID, ConstructType.WorkflowProperties) as WorkflowPropertiesConstruct;
						// The as-cast yields null both for a missing ID and for a record of
						// another type, so either case returns the default response and nothing is
						// deleted.
						if (Properties == null)
							break;
						// The conditional picks which check applies: server-wide properties need
						// system ReadWrite, and any other parent needs Edit on the parent workflow
						// loaded from the store.
						if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID ? !ValidateSystemOperation(loggedOnUser.ID, SystemPermissionType.ReadWrite) : !ValidateOperation(m_DataManager.GetRecord(Properties.ParentID, ConstructType.Workflow), loggedOnUser.ID, ItemPermissionType.Edit))
						{
							response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
							response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
							response.ResponseResult = false;
							return response;
						}
						m_DataManager.DeleteRecord(Properties.ID, Properties.Type, theSession.User.ID, true);
						break;
					case ActionType.Create:
						ConstructCollection workflowPropertiesForParent;
						// Server-wide properties are guarded by a system permission, and item
						// properties by Edit rights and the lock check on the parent workflow.
						if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
						{
							if (!ValidateSystemOperation(loggedOnUser.ID, SystemPermissionType.ReadWrite))
							{
								response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
								response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
								response.ResponseResult = false;
								return response;
							}
						}
						else
						{
							Workflow = m_DataManager.GetRecord(Properties.ParentID, ConstructType.Workflow);
							if (!ValidateOperation(Workflow, loggedOnUser.ID, ItemPermissionType.Edit))
							{
								response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
								response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
								response.ResponseResult = false;
								return response;
							}
							else
							{
								string result = string.Empty;

								// When the workflow is locked against this user, the check returns
								// false and leaves in result the text sent back as the error.
								if (!ValidateAutomationConstructForLockedBy(Workflow, loggedOnUser.ID, ref result))
								{
									response.ResponseResult = false;
									//this error type is what the 4.x UI checks for
									response.ResponseResultType = ResponseResultTypes.ItemLocked;
									response.ResponseErrorText = result;
									return response;
								}
							}
						}
						// Create acts as an upsert. If the parent already has, say, two property
						// records, the first one's ID is put on the incoming properties and that
						// record is overwritten. Only when the parent has none is a new record
						// created.
						workflowPropertiesForParent = m_DataManager.GetConstructsByParentID(ConstructType.WorkflowProperties, Properties.ParentID);
						if (workflowPropertiesForParent != null && workflowPropertiesForParent.Count > 0)
						{
							// Both branches clear the inheritance paths before storing, so the
							// client's values for them are never written.
							Properties.ErrorNotificationPropertiesInheritancePath = string.Empty;
							Properties.DefaultAgentPropertiesInheritancePath = string.Empty;
							Properties.ID = workflowPropertiesForParent[0].ID;
							m_DataManager.UpdateRecord(Properties, theSession.User.ID);
						}
						else
						{
							Properties.ErrorNotificationPropertiesInheritancePath = string.Empty;
							Properties.DefaultAgentPropertiesInheritancePath = string.Empty;
							// CreatedBy is stamped only on a new record; the update branch keeps
							// whatever the request carried.
							Properties.CreatedBy = loggedOnUser.ID;
							m_DataManager.CreateRecord(Properties);
						}
						// Workflow is set only for item-owned properties. Otherwise a system edit
						// is logged, and only when the parent really is the server-wide ID.
						if (Workflow != null)
						{
							m_LoggingManager.LogPropertiesEditEvent(Workflow, loggedOnUser, theSession.SessionID);
						}
						else
						{
							if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
								m_LoggingManager.LogSystemPropertiesEditEvent(loggedOnUser, theSession.SessionID);
						}

						// A server-wide change is sent for every workflow with a trigger on the
						// fixed agent ID. An item change is sent only for its own workflow.
						if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
						{
							// Keyed by workflow ID, so each workflow is collected once. The break
							// ends the trigger loop at the first matching trigger.
							Dictionary<string, WorkFlowConstruct> workflowsList = new Dictionary<string, WorkFlowConstruct>();
							ConstructCollection allWorkflows = m_DataManager.GetAllWorkflows(false);

							for (int count = 0; count < allWorkflows.Count; count++)
							{
								WorkFlowConstruct workflow = (WorkFlowConstruct)allWorkflows[count];
								foreach (WorkFlowTriggerConstruct trigger in workflow.Triggers)
								{
									// Both sides are lowercased, so a stored AgentID matches
									// whatever the letter case of its hex digits.
									if (trigger.AgentID.ToLower() == "{CC3AD52F-C1DC-4d24-B6BE-32467159C86C}".ToLower())
									{
										if(!workflowsList.ContainsKey(workflow.ID))
											workflowsList.Add(workflow.ID, workflow);
										break;
									}
								}
							}

							List<WorkFlowConstruct> list = new List<WorkFlowConstruct>();
							foreach (WorkFlowConstruct uniqueWorkflow in workflowsList.Values)
							{
								// Each collected workflow is fetched again with GetRecord before
								// it is sent, rather than reusing the instance returned by
								// GetAllWorkflows(false).
								WorkFlowConstruct flow = (WorkFlowConstruct)m_DataManager.GetRecord(uniqueWorkflow.ID, ConstructType.Workflow);
								list.Add(flow);
							}
							// Comm bridge failures are caught and dropped. The stored change and
							// the success response stand even when the notification throws.
							try
							{
								// USE_ASYNC_COMMBRIDGE decides whether the notification is queued
								// asynchronously or made as a blocking call.
								if (USE_ASYNC_COMMBRIDGE)
								{
									this.m_CommBridge.WorkflowsModifiedAsync(list);
								}
								else
								{
									this.m_CommBridge.WorkflowsModified(list);
								}
							}
							catch (Exception)
							{
							}


						}
						else
						{
							//let the comm bridge know to reload this workflow
							WorkFlowConstruct flow = (WorkFlowConstruct)m_DataManager.GetRecord(Properties.ParentID, ConstructType.Workflow);
							// A parent ID with no workflow record sends nothing. The break ensures
							// a workflow with several matching triggers is sent only once.
							if (flow != null)
							{
								foreach (WorkFlowTriggerConstruct trigger in flow.Triggers)
								{
									if (trigger.AgentID.ToLower() == "{CC3AD52F-C1DC-4d24-B6BE-32467159C86C}".ToLower())
									{
										List<WorkFlowConstruct> list = new List<WorkFlowConstruct>();
										list.Add(flow);
										try
										{
											if (USE_ASYNC_COMMBRIDGE)
											{
												this.m_CommBridge.WorkflowsModifiedAsync(list);
											}
											else
											{
												this.m_CommBridge.WorkflowsModified(list);
											}
										}
										catch (Exception)
										{
										}
										break;
									}
								}
							}



						}


						break;
					case ActionType.Update:
						// Update repeats Create's permission and lock checks before anything is
						// written.
						if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
						{
							if (!ValidateSystemOperation(loggedOnUser.ID, SystemPermissionType.ReadWrite))
							{
								response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
								response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
								response.ResponseResult = false;
								return response;
							}
						}
						else
						{
							Workflow = m_DataManager.GetRecord(Properties.ParentID, ConstructType.Workflow);
							if (!ValidateOperation(Workflow, loggedOnUser.ID, ItemPermissionType.Edit))
							{
								response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
								response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
								response.ResponseResult = false;
								return response;
							}
							else
							{
								string result = string.Empty;

								if (!ValidateAutomationConstructForLockedBy(Workflow, loggedOnUser.ID, ref result))
								{
									response.ResponseResult = false;
									//this error type is what the 4.x UI checks for
									response.ResponseResultType = ResponseResultTypes.ItemLocked;
									response.ResponseErrorText = result;
									return response;
								}
							}
						}

						// As in Create, the stored record never keeps the inheritance paths sent
						// by the client.
						Properties.ErrorNotificationPropertiesInheritancePath = string.Empty;
						Properties.DefaultAgentPropertiesInheritancePath = string.Empty;
						//the record written must be these properties' own, not a record of another owner
						ObjectConstruct storedProperties = m_DataManager.GetObjectConstruct(Properties.ID, ConstructType.Undefined);
						// Example: an ID that names a task properties record, or workflow
						// properties owned by another workflow, is refused as
						// InsufficientPrivilege. An ID with no stored record passes this check.
						if (storedProperties != null && (!(storedProperties is WorkflowPropertiesConstruct) || storedProperties.ParentID != Properties.ParentID))
						{
							response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
							response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
							response.ResponseResult = false;
							return response;
						}
						// Update writes through ManualUpdateRecord, unlike Create's upsert, which
						// uses UpdateRecord.
						m_DataManager.ManualUpdateRecord(Properties, theSession.User.ID);

						if (Workflow != null)
						{
							m_LoggingManager.LogPropertiesEditEvent(Workflow, loggedOnUser, theSession.SessionID);
						}
						else
						{
							if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
								m_LoggingManager.LogSystemPropertiesEditEvent(loggedOnUser, theSession.SessionID);
						}

						if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
						{
							Dictionary<string, WorkFlowConstruct> workflowsList = new Dictionary<string, WorkFlowConstruct>();
							ConstructCollection allWorkflows = m_DataManager.GetAllWorkflows(false);

							for (int count = 0; count < allWorkflows.Count; count++)
							{
								WorkFlowConstruct workflow = (WorkFlowConstruct)allWorkflows[count];
								foreach (WorkFlowTriggerConstruct trigger in workflow.Triggers)
								{
									if (trigger.AgentID.ToLower() == "{CC3AD52F-C1DC-4d24-B6BE-32467159C86C}".ToLower())
									{
										if (!workflowsList.ContainsKey(workflow.ID))
											workflowsList.Add(workflow.ID, workflow);
										break;
									}
								}
							}

							List<WorkFlowConstruct> list = new List<WorkFlowConstruct>();
							foreach (WorkFlowConstruct uniqueWorkflow in workflowsList.Values)
							{
								WorkFlowConstruct flow = (WorkFlowConstruct)m_DataManager.GetRecord(uniqueWorkflow.ID, ConstructType.Workflow);
								list.Add(flow);
							}
							try
							{
								if (USE_ASYNC_COMMBRIDGE)
								{
									this.m_CommBridge.WorkflowsModifiedAsync(list);
								}
								else
								{
									this.m_CommBridge.WorkflowsModified(list);
								}
							}
							catch (Exception)
							{
							}


						}
						else
						{
							//let the comm bridge know to reload this workflow
							WorkFlowConstruct flow = null;
							// Reuses the workflow loaded for the permission check. It is fetched
							// again only when that check did not load one.
							if (Workflow != null)
								flow = (WorkFlowConstruct)Workflow;
							else
								flow = (WorkFlowConstruct)m_DataManager.GetRecord(Properties.ParentID, ConstructType.Workflow);
							if (flow != null)
							{
								foreach (WorkFlowTriggerConstruct trigger in flow.Triggers)
								{
									if (trigger.AgentID.ToLower() == "{CC3AD52F-C1DC-4d24-B6BE-32467159C86C}".ToLower())
									{
										List<WorkFlowConstruct> list = new List<WorkFlowConstruct>();
										list.Add(flow);
										try
										{
											if (USE_ASYNC_COMMBRIDGE)
											{
												this.m_CommBridge.WorkflowsModifiedAsync(list);
											}
											else
											{
												this.m_CommBridge.WorkflowsModified(list);
											}
										}
										catch (Exception)
										{
										}
										break;
									}
								}
							}



						}

						break;
				}
			}
			catch (Exception ex)
			{
				// Exceptions end here, and the response returned may hold the defaults or a partly
				// filled result.
				ExceptionManager.HandleServerException(this.m_EventLogSourceName, ex);
			}
			return response;
		}
		#endregion
		#region Task
		/// <summary>
		/// Follows the same flow as the workflow method, but with three differences. The parent is
		/// loaded by an untyped GetRecord, so any record type can own task properties. No comm
		/// bridge notice is sent. Logon credentials are transformed on the way in and out.
		/// </summary>
		public ModifyTaskPropertiesResponseMessage ModifyTaskPropertiesRequest(ModifyTaskPropertiesRequestMessage Request, BPAManagementServerSession theSession)
		{
			WCFDebuggingFunnel(theSession);
			ResetSessionTimeout(theSession);

			ModifyTaskPropertiesResponseMessage response = new ModifyTaskPropertiesResponseMessage();
			SetDefaultResponseMessage(Request, response);

			try
			{
				if (!IsValidLicense())
				{
					return response;
				}

				UserConstruct loggedOnUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
				if (loggedOnUser == null)
				{
					response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
					response.ResponseResultType = ResponseResultTypes.UserNoLongerExists;
					response.ResponseResult = false;
					return response;
				}

				// Unless UnsecureCredentials is set, the domain, password and username are
				// decrypted in place on the request object. A blank username skips this, so those
				// fields are used exactly as sent.
				if (Request.UnsecureCredentials == false && Request.TaskProperties != null && string.IsNullOrWhiteSpace(Request.TaskProperties.LogonUsername) == false)
				{
					Request.TaskProperties.LogonDomain = StringManager.DecryptWithMostAdvanced(Request.TaskProperties.LogonDomain);
					Request.TaskProperties.LogonPassword = StringManager.DecryptWithMostAdvanced(Request.TaskProperties.LogonPassword);
					Request.TaskProperties.LogonUsername =  StringManager.DecryptWithMostAdvanced(Request.TaskProperties.LogonUsername);
				}

				response.Action = Request.Action;
				// Since this is the same object decrypted above, the stored record receives the
				// decrypted logon values.
				response.TaskProperties = Request.TaskProperties;
				TaskPropertiesConstruct Properties = Request.TaskProperties;
				AutomationConstruct Task = null;
				switch (Request.Action)
				{
					case ActionType.Get:
						// Get builds the composite from the task, agent, workflow and server IDs,
						// passing along the properties the caller sent.
						response.TaskProperties = GetCompositeTaskProperties(Request.TaskID, Request.AgentID, Request.WorkflowID, Request.ServerID, Properties);
						break;
					case ActionType.Delete:
						//the stored record decides whose properties are deleted; the rights are those of an update of them
						Properties = m_DataManager.GetObjectConstruct(Properties.ID, ConstructType.TaskProperties) as TaskPropertiesConstruct;
						if (Properties == null)
							break;
						// Server-wide properties need system ReadWrite, and anything else needs
						// Edit on the parent, which is loaded without a type filter.
						if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID ? !ValidateSystemOperation(loggedOnUser.ID, SystemPermissionType.ReadWrite) : !ValidateOperation(m_DataManager.GetRecord(Properties.ParentID), loggedOnUser.ID, ItemPermissionType.Edit))
						{
							response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
							response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
							response.ResponseResult = false;
							return response;
						}
						m_DataManager.DeleteRecord(Properties.ID, Properties.Type, theSession.User.ID, true);
						break;
					case ActionType.Create:
						ConstructCollection taskPropertiesForParent;
						if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
						{
							if (!ValidateSystemOperation(loggedOnUser.ID, SystemPermissionType.ReadWrite))
							{
								response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
								response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
								response.ResponseResult = false;
								return response;
							}
						}
						else
						{
							// The parent is loaded without a type, so the Edit check and the lock
							// check apply to whatever record owns these properties.
							Task = m_DataManager.GetRecord(Properties.ParentID);
							if (!ValidateOperation(Task, loggedOnUser.ID, ItemPermissionType.Edit))
							{
								response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
								response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
								response.ResponseResult = false;
								return response;
							}
							else
							{
								string result = string.Empty;

								if (!ValidateAutomationConstructForLockedBy(Task, loggedOnUser.ID, ref result))
								{
									response.ResponseResult = false;
									//this error type is what the 4.x UI checks for
									response.ResponseResultType = ResponseResultTypes.ItemLocked;
									response.ResponseErrorText = result;
									return response;
								}
							}
						}

						// Upsert as in the workflow case: the parent's first existing record is
						// overwritten, and a new record is created only when there is none.
						taskPropertiesForParent = m_DataManager.GetConstructsByParentID(ConstructType.TaskProperties, Properties.ParentID);
						if (taskPropertiesForParent != null && taskPropertiesForParent.Count > 0)
						{
							// Task properties carry three inheritance paths, and all are cleared
							// before storing in both branches.
							Properties.LogonPropertiesInheritancePath = string.Empty;
							Properties.PriorityPropertiesInheritancePath = string.Empty;
							Properties.ErrorNotificationPropertiesInheritancePath = string.Empty;
							Properties.ID = taskPropertiesForParent[0].ID;
							m_DataManager.UpdateRecord(Properties, theSession.User.ID);
						}
						else
						{
							Properties.LogonPropertiesInheritancePath = string.Empty;
							Properties.PriorityPropertiesInheritancePath = string.Empty;
							Properties.ErrorNotificationPropertiesInheritancePath = string.Empty;
							// CreatedBy is stamped only on a new record.
							Properties.CreatedBy = loggedOnUser.ID;
							m_DataManager.CreateRecord(Properties);
						}
						// Task is null for server-wide properties, which log a system edit instead
						// of an item edit.
						if (Task != null)
						{
							m_LoggingManager.LogPropertiesEditEvent(Task, loggedOnUser, theSession.SessionID);
						}
						else
						{
							if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
							{
								m_LoggingManager.LogSystemPropertiesEditEvent(loggedOnUser, theSession.SessionID);
							}
						}
						break;
					case ActionType.Update:
						if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
						{
							if (!ValidateSystemOperation(loggedOnUser.ID, SystemPermissionType.ReadWrite))
							{
								response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
								response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
								response.ResponseResult = false;
								return response;
							}
						}
						else
						{
							Task = m_DataManager.GetRecord(Properties.ParentID);
							if (!ValidateOperation(Task, loggedOnUser.ID, ItemPermissionType.Edit))
							{
								response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
								response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
								response.ResponseResult = false;
								return response;
							}
							else
							{
								string result = string.Empty;

								if (!ValidateAutomationConstructForLockedBy(Task, loggedOnUser.ID, ref result))
								{
									response.ResponseResult = false;
									//this error type is what the 4.x UI checks for
									response.ResponseResultType = ResponseResultTypes.ItemLocked;
									response.ResponseErrorText = result;
									return response;
								}
							}
						}

						// The three inheritance paths are cleared before the update, as in Create.
						Properties.LogonPropertiesInheritancePath = string.Empty;
						Properties.PriorityPropertiesInheritancePath = string.Empty;
						Properties.ErrorNotificationPropertiesInheritancePath = string.Empty;
						//the record written must be these properties' own, not a record of another owner
						ObjectConstruct storedProperties = m_DataManager.GetObjectConstruct(Properties.ID, ConstructType.Undefined);
						// Refuses an ID whose stored record is not task properties or has a
						// different parent. An ID with no stored record passes.
						if (storedProperties != null && (!(storedProperties is TaskPropertiesConstruct) || storedProperties.ParentID != Properties.ParentID))
						{
							response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
							response.ResponseResultType = ResponseResultTypes.InsufficientPrivilege;
							response.ResponseResult = false;
							return response;
						}
						// Unlike the workflow method, no reload notice follows a task properties
						// change.
						m_DataManager.ManualUpdateRecord(Properties, theSession.User.ID);
						if (Task != null)
						{
							m_LoggingManager.LogPropertiesEditEvent(Task, loggedOnUser, theSession.SessionID);
						}
						else
						{
							if (Properties.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
								m_LoggingManager.LogSystemPropertiesEditEvent(loggedOnUser, theSession.SessionID);
						}
						break;
				}

				// Runs on whatever the response holds after the switch: Get's composite, or the
				// echoed request object. Under the same condition as the decryption above, the
				// logon fields are encrypted again before they return to the caller.
				if (Request.UnsecureCredentials == false && response.TaskProperties != null && string.IsNullOrWhiteSpace(response.TaskProperties.LogonUsername) == false)
				{
					response.TaskProperties.LogonDomain = StringManager.EncryptWithMostAdvanced(response.TaskProperties.LogonDomain);
					response.TaskProperties.LogonPassword = StringManager.EncryptWithMostAdvanced(response.TaskProperties.LogonPassword);
					response.TaskProperties.LogonUsername = StringManager.EncryptWithMostAdvanced(response.TaskProperties.LogonUsername);
				}

			}
			catch (Exception ex)
			{
				// Exceptions end here, so the re-encryption step above is skipped when an action
				// throws.
				ExceptionManager.HandleServerException(this.m_EventLogSourceName, ex);
			}
			return response;
		}
		#endregion
	}
}
