/*
 * Handles the management server's requests to view, add, delete and edit tasks and triggers. Both
 * methods take the same path: refresh the session timeout, fill the default response fields, check
 * the license, re-read the calling user from the data manager, then branch on Request.Action. Adds
 * run under a per-kind lock, so picking the unique name and creating the record happen as one
 * step. Deletes and edits check item permissions and the stored item's lock before calling
 * DeleteConstruct or ManualUpdateRecord and the logging manager. Any exception not caught inside a
 * branch becomes an UnhandledException response carrying the exception message.
 */
using BelveNex.BPAServer.Management.Properties;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using System;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        /// <summary>
        /// Task and Action in the response start as the request's. Extended replaces Task with the
        /// stored task and its folder path, and Add replaces it with the stored copy of the new
        /// task. Edit uses the stored task when it refuses the change and the submitted task when
        /// it succeeds. Delete and unrecognized actions keep the echoed request task. Failures set
        /// ResponseResult to false and use AccessDenied for permission refusals,
        /// ObjectAlreadyExists for folder, lock, naming and create failures, and
        /// UserNoLongerInSystem or UnhandledException otherwise.
        /// </summary>
        public ModifyTaskResponseMessage ModifyTaskRequest(ModifyTaskRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            // The session timeout is refreshed before any check, so it also runs for requests that
            // the license or user checks later refuse.
            ResetSessionTimeout(theSession);
            ModifyTaskResponseMessage responseMessage = new ModifyTaskResponseMessage();
            // SetDefaultResponseMessage fills the response's default fields from the request; each
            // early return below hands back this response with only the fields it changes.
            SetDefaultResponseMessage(Request, responseMessage);

            try
            {
                // Without a valid license the response is returned as SetDefaultResponseMessage
                // left it; nothing here sets an error text or result type for this case.
                if (!IsValidLicense())
                    return responseMessage;

                // The user is read again from the data manager instead of being taken from the
                // session, so a user removed after logging in is refused here. The permission and
                // lock checks below use the stored user's ID.
                UserConstruct objLoggedInUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (objLoggedInUser == null)
                {
                    responseMessage.ResponseErrorText = Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    responseMessage.ResponseResultType = ResponseResultTypes.UserNoLongerInSystem;
                    responseMessage.ResponseResult = false;
                    return responseMessage;
                }

                // Echoing the request's task and action means Delete and unhandled actions answer
                // with exactly what the client sent.
                responseMessage.Task = Request.Task;
                responseMessage.Action = Request.Action;
                TaskConstruct oTask = Request.Task;

                switch (Request.Action)
                {
                    case ActionType.Extended: //"5*:     Extended";
                        // Extended reloads the task by ID. An unknown ID yields a null Task, and
                        // this branch sets no error for it. A null Request.Task throws here into
                        // the outer catch.
                        oTask = (TaskConstruct)m_DataManager.GetRecord(oTask.ID, ConstructType.Task);
                        if (oTask != null)
                            oTask.Path = m_DataManager.GetPath(oTask);
                        responseMessage.Task = oTask;
                        break;
                    case ActionType.Add: //"2: Add";
                        // Adding checks permission with ItemPermissionType.None against the
                        // submitted task, before its folder or name is validated.
                        if (!ValidateOperation(oTask, objLoggedInUser.ID, ItemPermissionType.None))
                        {
                            responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToAddATask;
                            responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                            responseMessage.ResponseResult = false;
                            return responseMessage;
                        }

                        // A refused target folder is reported with the ObjectAlreadyExists result
                        // type, which lock and naming failures also use, so clients can tell these
                        // cases apart only by ResponseErrorText.
                        if (!ValidateRootFolder(oTask.ParentID, ConstructType.Task))
                        {
                            responseMessage.ResponseErrorText = "This task cannot be placed in this folder";
                            responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                            responseMessage.ResponseResult = false;
                            return responseMessage;
                        }

                        // m_AddTaskLock makes picking a unique name and creating the record one
                        // step for adds made through this method. Without it, two adds of the same
                        // name into one folder could both compute their names before either record
                        // is stored.
                        lock (m_AddTaskLock)
                        {
                            //Get our name together
                            string sLocallyUniqueName = FindLocallyUniqueName(oTask.ParentID, oTask.Name, oTask.Type);
                            //Get our server properties
                            ServerPropertiesConstruct objServerProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);

                            //set the name of the construct
                            oTask.Name = sLocallyUniqueName;
                            //set the creator of the task
                            oTask.CreatedBy = objLoggedInUser.ID;
                            //next set the staging to whatever is in the server properties
                            oTask.CompletionState = objServerProperties.DefaultStaging;
                            //create the record in our system
                            try
                            {
                                // Before this call the client's CompletionState is replaced by the
                                // server properties' DefaultStaging and its name by the unique
                                // one, so what is stored can differ from what was sent; the task
                                // keeps the ID it arrived with.
                                m_DataManager.CreateRecord(oTask);
                                // The response carries the task as re-read from the data manager
                                // rather than the submitted object, and the add event logs that
                                // re-read copy.
                                oTask = (TaskConstruct)m_DataManager.GetRecord(oTask.ID, ConstructType.Task);
                                responseMessage.Task = oTask;
                                m_LoggingManager.LogAddEvent(oTask, objLoggedInUser, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                // Any exception from creating, re-reading or logging lands here
                                // and is reported as a failed add with ObjectAlreadyExists; it
                                // does not reach the outer catch or ExceptionManager.
                                responseMessage.ResponseErrorText = Resources.ThereWasAProblemAddingTheTask;
                                responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }

                        break;
                    case ActionType.Delete: //"4: Delete";
                        // The Delete permission is checked against the task as the client sent it,
                        // while the lock check below uses the stored record fetched by the same
                        // ID.
                        if (!ValidateOperation(oTask, objLoggedInUser.ID, ItemPermissionType.Delete))
                        {
                            responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToDeleteATask;
                            responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                            responseMessage.ResponseResult = false;
                            return responseMessage;
                        }
                        string sMessage = string.Empty;
                        // ValidateAutomationConstructForLockedBy writes its refusal reason into
                        // sMessage, which becomes the response's error text.
                        if (!ValidateAutomationConstructForLockedBy(m_DataManager.GetRecord(oTask.ID, ConstructType.Task), objLoggedInUser.ID, ref sMessage))
                        {
                            responseMessage.ResponseResult = false;
                            responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                            responseMessage.ResponseErrorText = sMessage;
                            return responseMessage;
                        }
                        // DeleteConstruct receives the submitted task object together with the
                        // full user record and the session ID; the response keeps the echoed
                        // request task.
                        DeleteConstruct(oTask, objLoggedInUser, theSession.SessionID);
                        break;
                    case ActionType.Edit: //"3: Edit"
                        // The stored task is the baseline that each submitted field is compared
                        // against. When no task has this ID, the comparison on the next lines
                        // throws a NullReferenceException, which the outer catch turns into
                        // UnhandledException.
                        TaskConstruct objExistingTask = (TaskConstruct)m_DataManager.GetRecord(oTask.ID, ConstructType.Task);
                        // Until every check passes, the response carries the stored task, so a
                        // refused edit shows the client the current state.
                        responseMessage.Task = objExistingTask;
                        // Each changed setting needs its own permission on top of Edit: Enabled
                        // needs Disable, CompletionState needs ModifyStaging and LockedBy needs
                        // Lock. Settings that are unchanged are not checked.
                        if (oTask.Enabled != objExistingTask.Enabled)
                        {
                            if (!ValidateOperation(oTask, objLoggedInUser.ID, ItemPermissionType.Disable))
                            {
                                responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }

                        if (oTask.CompletionState != objExistingTask.CompletionState)
                        {
                            if (!ValidateOperation(oTask, objLoggedInUser.ID, ItemPermissionType.ModifyStaging))
                            {
                                responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyThisObjectsStagingSetting;
                                responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }

                        if (oTask.LockedBy != objExistingTask.LockedBy)
                        {
                            // The Lock permission is checked against the stored task rather than
                            // the submitted one, unlike the other checks in this branch.
                            if (!ValidateOperation(objExistingTask, objLoggedInUser.ID, ItemPermissionType.Lock))
                            {
                                responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToLockThisObject;
                                responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }

                        // Edit permission is required for every edit, including one that only
                        // toggles Enabled, the staging or the lock.
                        if (!ValidateOperation(oTask, objLoggedInUser.ID, ItemPermissionType.Edit))
                        {
                            responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyThisTask;
                            responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                            responseMessage.ResponseResult = false;
                            return responseMessage;
                        }

                        // The folder is validated only when the task moves to another parent; an
                        // edit that keeps it in place skips ValidateRootFolder.
                        if (objExistingTask.ParentID != oTask.ParentID)
                        {
                            if (!ValidateRootFolder(oTask.ParentID, ConstructType.Task))
                            {
                                responseMessage.ResponseErrorText = string.Format(Resources.ThisXXXCannotBePlacedInThisFolder, "task");
                                responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }
                        string message = string.Empty;
                        // The lock check uses the stored task, so the lock state as stored
                        // decides, not the LockedBy value submitted.
                        if (!ValidateAutomationConstructForLockedBy(objExistingTask, objLoggedInUser.ID, ref message))
                        {
                            responseMessage.ResponseResult = false;
                            responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                            responseMessage.ResponseErrorText = message;
                            return responseMessage;
                        }

                        // Only a changed name is checked for uniqueness, within the target
                        // ParentID. If FindLocallyUniqueName returns a string different from the
                        // requested name, the rename is refused, whereas Add accepts the altered
                        // name.
                        if (oTask.Name != objExistingTask.Name)
                        {
                            string sOldName = objExistingTask.Name;
                            string sLocallyUniqueName = FindLocallyUniqueName(oTask.ParentID, oTask.Name, oTask.Type);
                            if (oTask.Name != sLocallyUniqueName)
                            {
                                responseMessage.ResponseErrorText = Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                            // The rename event is logged before the record is written, with the
                            // name read from the store as the old name.
                            m_LoggingManager.LogRenameEvent(oTask, sOldName, objLoggedInUser, theSession.SessionID);
                        }
                        //now modify the record
                        responseMessage.Task = oTask;
                        // ManualUpdateRecord is the data manager's entry for changes made by a
                        // user and receives the session's user ID. The edit event is logged only
                        // if this call returns without throwing.
                        m_DataManager.ManualUpdateRecord(oTask, theSession.User.ID);
                        m_LoggingManager.LogEditEvent(oTask, objLoggedInUser, theSession.SessionID);
                        break;
                    // Actions other than Extended, Add, Delete and Edit change nothing and return
                    // the echoed request.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any branch, outside the add branch's own try, are reported to
                // ExceptionManager and returned as UnhandledException with the exception's
                // message.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                responseMessage.ResponseResult = false;
                responseMessage.ResponseResultType = ResponseResultTypes.UnhandledException;
                responseMessage.ResponseErrorText = ex.Message;
            }

            return responseMessage;
        }

        /// <summary>
        /// Follows the same steps and permission order as ModifyTaskRequest, applied to triggers,
        /// with three differences. Email trigger credentials pass through
        /// TransportHelper.SecureEmailTrigger, an added trigger with a blank ID gets a new one from
        /// NewID, and a successful edit calls NotifyAgentsOfTriggerChanges.
        /// </summary>
        public ModifyTriggerResponseMessage ModifyTriggerRequest(ModifyTriggerRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            ModifyTriggerResponseMessage responseMessage = new ModifyTriggerResponseMessage();
            SetDefaultResponseMessage(Request, responseMessage);

            try
            {
                if (!IsValidLicense())
                    return responseMessage;

                UserConstruct objLoggedInUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (objLoggedInUser == null)
                {
                    responseMessage.ResponseErrorText = Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    responseMessage.ResponseResultType = ResponseResultTypes.UserNoLongerInSystem;
                    responseMessage.ResponseResult = false;
                    return responseMessage;
                }

                responseMessage.Trigger = Request.Trigger;
                responseMessage.Action = Request.Action;
                TriggerConstruct oTrigger = Request.Trigger;

                // Unless the request sets UnsecureCredentials, an incoming email trigger goes
                // through SecureEmailTrigger with true before any branch runs. oTrigger is the
                // same object as responseMessage.Trigger, so whatever the call changes also shows
                // in the echoed response trigger.
                if (!Request.UnsecureCredentials && oTrigger != null && oTrigger is EmailTriggerConstruct)
                    TransportHelper.SecureEmailTrigger(oTrigger as EmailTriggerConstruct, true);

                switch (Request.Action)
                {
                    case ActionType.Extended: //"5*:     Extended";
                        // Extended replaces the trigger with the stored one (null when the ID is
                        // unknown) and fills its folder path; the true pass above touched only the
                        // submitted object.
                        oTrigger = (TriggerConstruct)m_DataManager.GetRecord(oTrigger.ID, ConstructType.Trigger);
                        if (oTrigger != null)
                            oTrigger.Path = m_DataManager.GetPath(oTrigger);
                        responseMessage.Trigger = oTrigger;
                        break;
                    case ActionType.Add: //"2: Add";
                        if (!ValidateOperation(oTrigger, objLoggedInUser.ID, ItemPermissionType.None))
                        {
                            responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToAddACondition;
                            responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                            responseMessage.ResponseResult = false;
                            return responseMessage;
                        }

                        if (!ValidateRootFolder(oTrigger.ParentID, ConstructType.Trigger))
                        {
                            responseMessage.ResponseErrorText = "This trigger cannot be placed in this folder";
                            responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                            responseMessage.ResponseResult = false;
                            return responseMessage;
                        }

                        // m_AddTriggerLock is separate from m_AddTaskLock, so a trigger add and a
                        // task add can run at once, while trigger adds made through this method
                        // run one at a time.
                        lock (m_AddTriggerLock)
                        {

                            //Get our name together
                            string sLocallyUniqueName = FindLocallyUniqueName(oTrigger.ParentID, oTrigger.Name, oTrigger.Type);
                            //Get our server properties
                            ServerPropertiesConstruct objServerProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);

                            //set the name of the construct
                            oTrigger.Name = sLocallyUniqueName;
                            //set the creator of the trigger
                            oTrigger.CreatedBy = objLoggedInUser.ID;
                            //next set the staging to whatever is in the server properties
                            oTrigger.CompletionState = objServerProperties.DefaultStaging;
                            // A blank or whitespace ID is replaced by NewID before creating; a
                            // non-blank ID is kept as sent.
                            if (string.IsNullOrWhiteSpace(oTrigger.ID)) { oTrigger.NewID(); } //turns id into a guid so it will uniquely use the right thing on other servers.
                                                                                              //create the record in our system
                            try
                            {
                                // The trigger is re-read so that the response and the add event
                                // carry what the data manager returns, not the submitted object.
                                m_DataManager.CreateRecord(oTrigger);
                                oTrigger = (TriggerConstruct)m_DataManager.GetRecord(oTrigger.ID, ConstructType.Trigger);
                                responseMessage.Trigger = oTrigger;
                                m_LoggingManager.LogAddEvent(oTrigger, objLoggedInUser, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                // As with tasks, any failure while creating, re-reading or logging
                                // becomes a failed add with ObjectAlreadyExists, and this return
                                // skips the closing SecureEmailTrigger call.
                                responseMessage.ResponseErrorText = Resources.ThereWasAProblemAddingTheCondition;
                                responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }

                        break;
                    case ActionType.Delete: //"4: Delete";
                        if (!ValidateOperation(oTrigger, objLoggedInUser.ID, ItemPermissionType.Delete))
                        {
                            responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToDeleteACondition;
                            responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                            responseMessage.ResponseResult = false;
                            return responseMessage;
                        }
                        string sMessage = string.Empty;
                        if (!ValidateAutomationConstructForLockedBy(m_DataManager.GetRecord(oTrigger.ID, ConstructType.Trigger), objLoggedInUser.ID, ref sMessage))
                        {
                            responseMessage.ResponseResult = false;
                            responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                            responseMessage.ResponseErrorText = sMessage;
                            return responseMessage;
                        }


                        DeleteConstruct(oTrigger, objLoggedInUser, theSession.SessionID);
                        break;
                    case ActionType.Edit: //"3: Edit"
                        // When no trigger has this ID, the Enabled comparison below throws, and
                        // the outer catch answers with UnhandledException.
                        TriggerConstruct objExistingTrigger = (TriggerConstruct)m_DataManager.GetRecord(oTrigger.ID, ConstructType.Trigger);
                        responseMessage.Trigger = objExistingTrigger;
                        if (oTrigger.Enabled != objExistingTrigger.Enabled)
                        {
                            if (!ValidateOperation(oTrigger, objLoggedInUser.ID, ItemPermissionType.Disable))
                            {
                                responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }

                        if (oTrigger.CompletionState != objExistingTrigger.CompletionState)
                        {
                            if (!ValidateOperation(oTrigger, objLoggedInUser.ID, ItemPermissionType.ModifyStaging))
                            {
                                responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyThisObjectsStagingSetting;
                                responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }

                        if (oTrigger.LockedBy != objExistingTrigger.LockedBy)
                        {
                            // As for tasks, Lock is checked on the stored trigger rather than the
                            // submitted one.
                            if (!ValidateOperation(objExistingTrigger, objLoggedInUser.ID, ItemPermissionType.Lock))
                            {
                                responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToLockThisObject;
                                responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }

                        if (!ValidateOperation(oTrigger, objLoggedInUser.ID, ItemPermissionType.Edit))
                        {
                            responseMessage.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyThisCondition;
                            responseMessage.ResponseResultType = ResponseResultTypes.AccessDenied;
                            responseMessage.ResponseResult = false;
                            return responseMessage;
                        }

                        if (objExistingTrigger.ParentID != oTrigger.ParentID)
                        {
                            if (!ValidateRootFolder(oTrigger.ParentID, ConstructType.Trigger))
                            {
                                // The error names the kind as "condition", matching the resource
                                // texts this method uses for triggers.
                                responseMessage.ResponseErrorText = string.Format(Resources.ThisXXXCannotBePlacedInThisFolder, "condition");
                                responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                        }
                        string message = string.Empty;
                        if (!ValidateAutomationConstructForLockedBy(objExistingTrigger, objLoggedInUser.ID, ref message))
                        {
                            responseMessage.ResponseResult = false;
                            responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                            responseMessage.ResponseErrorText = message;
                            return responseMessage;
                        }

                        if (oTrigger.Name != objExistingTrigger.Name)
                        {
                            string sOldName = objExistingTrigger.Name;
                            string sLocallyUniqueName = FindLocallyUniqueName(oTrigger.ParentID, oTrigger.Name, oTrigger.Type);
                            if (oTrigger.Name != sLocallyUniqueName)
                            {
                                responseMessage.ResponseErrorText = Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                responseMessage.ResponseResultType = ResponseResultTypes.ObjectAlreadyExists;
                                responseMessage.ResponseResult = false;
                                return responseMessage;
                            }
                            m_LoggingManager.LogRenameEvent(oTrigger, sOldName, objLoggedInUser, theSession.SessionID);
                        }

                        responseMessage.Trigger = oTrigger;
                        // When the trigger is an email trigger and UnsecureCredentials is not set,
                        // the submitted trigger is written after having passed through
                        // SecureEmailTrigger with true.
                        m_DataManager.ManualUpdateRecord(oTrigger, theSession.User.ID);
                        m_LoggingManager.LogEditEvent(oTrigger, objLoggedInUser, theSession.SessionID);
                        // Agents are notified only after the write and the edit event succeed; add
                        // and delete in this file do not call NotifyAgentsOfTriggerChanges.
                        NotifyAgentsOfTriggerChanges(oTrigger.ID);
                        break;
                    default:
                        break;
                }

                // When a branch finishes without returning early, the false pass runs on whichever
                // trigger the response now holds: stored, re-read or submitted. The early returns
                // above hand back the response without it.
                if (!Request.UnsecureCredentials && responseMessage.Trigger != null && responseMessage.Trigger is EmailTriggerConstruct)
                    TransportHelper.SecureEmailTrigger(responseMessage.Trigger as EmailTriggerConstruct, false);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                responseMessage.ResponseResult = false;
                responseMessage.ResponseResultType = ResponseResultTypes.UnhandledException;
                responseMessage.ResponseErrorText = ex.Message;
                // The catch applies the same false pass, so a response returned after an exception
                // still has its trigger passed through it. If SecureEmailTrigger itself throws
                // here, the exception leaves the method.
                if (!Request.UnsecureCredentials && responseMessage.Trigger != null && responseMessage.Trigger is EmailTriggerConstruct)
                    TransportHelper.SecureEmailTrigger(responseMessage.Trigger as EmailTriggerConstruct, false);
            }

            return responseMessage;
        }
    }
}
