/*
 * Handles the management server's workflow and process requests, each dispatched on the request's
 * ActionType to retrieve, add, delete or modify one record. Both methods follow the same path:
 * touch the session, seed a default response, stop on an invalid license or on a user who no
 * longer exists in storage, then run permission and folder checks before calling the data manager
 * and the logging manager. Every rejection sets the three response result fields and returns
 * early. Anything thrown outside the inner handlers lands in one catch that reports
 * UnhandledException with the exception text. Workflow add and modify also push the changed
 * workflow to m_CommBridge.
 */
using BelveNex.BPAServer.Migration.v11;
using BelveNex.BPAServer.DataManager.v11;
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
        /// <summary>
        /// Returns a response for every request; failures are reported through ResponseResult,
        /// ResponseResultType and ResponseErrorText rather than thrown, except for errors in the
        /// two session calls.
        /// </summary>
        public ModifyWorkflowResponseMessage ModifyWorkflowRequest(ModifyWorkflowRequestMessage Request, BPAManagementServerSession theSession)
        {
            // Both session calls run before the try block, so they happen even for requests that
            // are later rejected, and an exception from either is not caught here.
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            var Response = new ModifyWorkflowResponseMessage();
            // Seeds the response from the request; every early return below, including the
            // invalid-license one, hands back whatever this call filled in plus any fields set
            // afterwards.
            SetDefaultResponseMessage(Request, Response);

            try
            {
                // An invalid license returns the seeded response as it is, with no result fields
                // overwritten here.
                if (!IsValidLicense())
                    return Response;

                // The user is re-read from storage by the session's ID instead of being taken from
                // the session, so a user removed since login is refused; theUser.ID and
                // theSession.User.ID hold the same value below.
                var theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (theUser == null)
                {
                    Response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    Response.ResponseResultType = ResponseResultTypes.FailureUserNoLongerRegistered;
                    Response.ResponseResult = false;
                    return Response;
                }

                // The submitted workflow and action are echoed first so an early rejection returns
                // the client's own object; later branches replace Workflow with a stored or saved
                // copy.
                Response.Workflow = Request.Workflow;
                Response.Action = Request.Action;
                var theWorkflow = Request.Workflow;
                // An action matched by no case falls through the switch and returns the echoed
                // request with the seeded result.
                switch (Request.Action)
                {
                    case ActionType.Retrieve:
                        // Only the ID of the submitted workflow is used; if no record matches, the
                        // response carries a null Workflow with no failure flag set, so callers
                        // must check for null.
                        theWorkflow = (WorkFlowConstruct)m_DataManager.GetRecord(theWorkflow.ID, ConstructType.Workflow);
                        if (theWorkflow != null)
                            theWorkflow.Path = m_DataManager.GetPath(theWorkflow);
                        Response.Workflow = theWorkflow;
                        break;
                    case ActionType.Add:
                        // Permission is checked against the client's workflow object, before any
                        // name or staging adjustment.
                        if (!ValidateOperation(theWorkflow, theUser.ID, ItemPermissionType.Add))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToAddAWorkflow;
                            Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // The folder is checked before the lock is taken, so a rejected add never
                        // holds m_AddWorkflowLock; the failure is reported as
                        // FailureDuplicateData, not as a permission failure.
                        if (!ValidateRootFolder(theWorkflow.ParentID, ConstructType.Workflow))
                        {
                            Response.ResponseErrorText = "This workflow cannot be placed in this folder";
                            Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // The lock keeps name selection and insert together, so two adds running
                        // through this method at once cannot both be given the same free name in
                        // one folder.
                        lock (m_AddWorkflowLock)
                        {
                            // The requested name is replaced by whatever this lookup returns, so
                            // an add is not rejected over its name but stored under the returned
                            // one; the modify branch instead rejects any difference.
                            var uniqueName = FindLocallyUniqueName(theWorkflow.ParentID, theWorkflow.Name, theWorkflow.Type);
                            var serverProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
                            theWorkflow.Name = uniqueName;
                            theWorkflow.CreatedBy = theUser.ID;
                            // Any staging value sent by the client is overwritten with the
                            // server-wide default read from the server properties record.
                            theWorkflow.CompletionState = serverProperties.DefaultStaging;
                            // A client may supply its own ID; a null, empty or whitespace ID gets
                            // a fresh one before the insert.
                            if (string.IsNullOrWhiteSpace(theWorkflow.ID))
                                theWorkflow.NewID();

                            try
                            {
                                m_DataManager.CreateRecord(theWorkflow);
                                // Re-reading after the insert makes the response carry the record
                                // as stored, including any values set by the data layer, rather
                                // than the client's copy.
                                theWorkflow = (WorkFlowConstruct)m_DataManager.GetRecord(theWorkflow.ID, ConstructType.Workflow);
                                Response.Workflow = theWorkflow;

                                m_LoggingManager.LogAddEvent(theWorkflow, theUser, theSession.SessionID);

                                var theList = new List<WorkFlowConstruct>();
                                theList.Add(theWorkflow);
                                // Notification errors are swallowed, so a workflow that has
                                // already been created and logged still reports success when the
                                // notification fails.
                                try
                                {
                                    // The flag picks the asynchronous or blocking call; with the
                                    // blocking call the response waits on the bridge while
                                    // m_AddWorkflowLock is still held.
                                    if (this.USE_ASYNC_COMMBRIDGE)
                                    {
                                        m_CommBridge.WorkflowsModifiedAsync(theList);
                                    }
                                    else
                                    {
                                        m_CommBridge.WorkflowsModified(theList);
                                    }
                                }
                                catch (Exception)
                                {
                                    // Prevents Agent not connected exceptions 
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception from create, re-read or add logging is reported as
                                // FailureDuplicateData with a generic message; it is not passed to
                                // ExceptionManager and its text is not returned.
                                Response.ResponseErrorText = Properties.Resources.ThereWasAProblemAddingTheWorkflow;
                                Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }
                        break;
                    case ActionType.Delete:
                        // Delete permission is judged on the submitted object, before its lock
                        // state is looked at.
                        if (!ValidateOperation(theWorkflow, theUser.ID, ItemPermissionType.Delete))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToDeleteAWorkflow;
                            Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        var errorMessage = string.Empty;
                        // The locked-by check is given a fresh copy from storage, so lock state
                        // comes from the database rather than from the submitted object; the
                        // helper's reason is written into errorMessage and returned as the error
                        // text.
                        if (!ValidateAutomationConstructForLockedBy(m_DataManager.GetRecord(theWorkflow.ID, ConstructType.Workflow), theUser.ID, ref errorMessage))
                        {
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                            Response.ResponseErrorText = errorMessage;
                            return Response;
                        }

                        // Deletion is handed to DeleteConstruct with the client's workflow object;
                        // this branch sends no CommBridge notification.
                        DeleteConstruct(theWorkflow, theUser, theSession.SessionID);
                        break;
                    case ActionType.Modify:
                        // The stored record is loaded first and put in the response, so every
                        // rejection in this branch returns the unchanged stored state; if no
                        // record exists for the ID, the comparisons below throw and the outer
                        // catch reports UnhandledException.
                        var databaseWorkflow = (WorkFlowConstruct)m_DataManager.GetRecord(theWorkflow.ID, ConstructType.Workflow);
                        Response.Workflow = databaseWorkflow;

                        // Validate that the enabled changed
                        if (theWorkflow.Enabled != databaseWorkflow.Enabled)
                        {
                            // Enable, Staging and Lock permissions are demanded only when the
                            // matching field differs from storage; an edit that sends Enabled
                            // unchanged skips this check, while flipping it without Enable
                            // permission is refused.
                            if (!ValidateOperation(theWorkflow, theUser.ID, ItemPermissionType.Enable))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        // Validate that the statging changed
                        if (theWorkflow.CompletionState != databaseWorkflow.CompletionState)
                        {
                            // CompletionState is the staging value; a user without Staging
                            // permission can still edit other fields as long as this value is sent
                            // exactly as stored.
                            if (!ValidateOperation(theWorkflow, theUser.ID, ItemPermissionType.Staging))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsStagingSetting;
                                Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        // Validate that the locked by changed
                        if (theWorkflow.LockedBy != databaseWorkflow.LockedBy)
                        {
                            // Taking or releasing a lock through modify shows up as a changed
                            // LockedBy, so it needs Lock permission on top of Edit.
                            if (!ValidateOperation(theWorkflow, theUser.ID, ItemPermissionType.Lock))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToLockThisObject;
                                Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        // Edit permission is required for every modify and is checked after the
                        // field-specific ones, so the first failing check decides which message
                        // the client sees.
                        if (!ValidateOperation(theWorkflow, theUser.ID, ItemPermissionType.Edit))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisWorkflow;
                            Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // The folder is validated only on a move; a workflow that stays in its
                        // current folder is not re-checked.
                        if (databaseWorkflow.ParentID != theWorkflow.ParentID)
                        {
                            if (!ValidateRootFolder(theWorkflow.ParentID, ConstructType.Workflow))
                            {
                                Response.ResponseErrorText = string.Format(Properties.Resources.ThisXXXCannotBePlacedInThisFolder, "workflow");
                                Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }


                        var message = string.Empty;
                        // The helper is given the stored record, so the stored LockedBy is what it
                        // judges, not the value the client sent.
                        if (!ValidateAutomationConstructForLockedBy(databaseWorkflow, theUser.ID, ref message))
                        {
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                            Response.ResponseErrorText = message;
                            return Response;
                        }

                        // A move without a rename skips the name lookup entirely; a rename with or
                        // without a move looks the name up in the destination folder given by the
                        // submitted ParentID.
                        if (theWorkflow.Name != databaseWorkflow.Name)
                        {
                            var oldName = databaseWorkflow.Name;
                            var validatedName = FindLocallyUniqueName(theWorkflow.ParentID, theWorkflow.Name, theWorkflow.Type);
                            // If the lookup returns anything other than the requested name, the
                            // request is rejected rather than adopting the returned name as add
                            // does.
                            if (theWorkflow.Name != validatedName)
                            {
                                Response.ResponseErrorText = Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                                Response.ResponseResult = false;
                                return Response;
                            }

                            // The rename is logged before the record is written, with the old name
                            // taken from storage.
                            m_LoggingManager.LogRenameEvent(theWorkflow, oldName, theUser, theSession.SessionID);
                        }

                        // From here the response carries the client's object as submitted, not a
                        // re-read copy as in add.
                        Response.Workflow = theWorkflow;
                        // The whole submitted object is written, so fields not compared above are
                        // saved exactly as the client sent them.
                        m_DataManager.ManualUpdateRecord(theWorkflow, theSession.User.ID);
                        m_LoggingManager.LogEditEvent(theWorkflow, theUser, theSession.SessionID);

                        // Notification mirrors the add branch, except no lock is held here, and a
                        // failure is again swallowed after the update and edit log are done.
                        var theModifiedWorkflows = new List<WorkFlowConstruct>();
                        theModifiedWorkflows.Add(theWorkflow);
                        try
                        {
                            if (this.USE_ASYNC_COMMBRIDGE)
                            {
                                m_CommBridge.WorkflowsModifiedAsync(theModifiedWorkflows);
                            }
                            else
                            {
                                m_CommBridge.WorkflowsModified(theModifiedWorkflows);
                            }
                        }
                        catch (Exception)
                        {
                            // Prevents Agent not connected exceptions 
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                // Only exceptions not caught by the inner handlers reach here; they are passed to
                // ExceptionManager and their message is returned to the client.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = ex.Message;
            }

            return Response;
        }               
        /// <summary>
        /// Follows the same flow as ModifyWorkflowRequest for ProcessConstruct records, using
        /// m_AddProcessLock and the process messages; the differences are noted where they occur.
        /// </summary>
        public ModifyProcessResponseMessage ModifyProcessRequest(ModifyProcessRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            var Response = new ModifyProcessResponseMessage();
            SetDefaultResponseMessage(Request, Response);

            try
            {
                if (!IsValidLicense())
                    return Response;

                var theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (theUser == null)
                {
                    Response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    Response.ResponseResultType = ResponseResultTypes.FailureUserNoLongerRegistered;
                    Response.ResponseResult = false;
                    return Response;
                }

                // As with workflows, the submitted process is echoed first so early rejections
                // return it unchanged.
                Response.Process = Request.Process;
                Response.Action = Request.Action;
                var theProcess = Request.Process;
                switch (Request.Action)
                {
                    case ActionType.Retrieve:
                        // Only the ID is used; an unknown ID yields a null Process with no failure
                        // flag set.
                        theProcess = (ProcessConstruct)m_DataManager.GetRecord(theProcess.ID, ConstructType.Process);
                        if (theProcess != null)
                            theProcess.Path = m_DataManager.GetPath(theProcess);
                        Response.Process = theProcess;
                        break;
                    case ActionType.Add:
                        if (!ValidateOperation(theProcess, theUser.ID, ItemPermissionType.Add))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToAddAProcess;
                            Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // The folder check runs outside the lock, so a rejected add never holds
                        // m_AddProcessLock.
                        if (!ValidateRootFolder(theProcess.ParentID, ConstructType.Process))
                        {
                            Response.ResponseErrorText = "This process cannot be placed in this folder";
                            Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // Serializes name selection and insert for process adds, separately from
                        // the workflow lock.
                        lock (m_AddProcessLock)
                        {
                            // As in the workflow add, the name is replaced by the lookup's result
                            // instead of being rejected.
                            var uniqueName = FindLocallyUniqueName(theProcess.ParentID, theProcess.Name, theProcess.Type);
                            var serverProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
                            theProcess.Name = uniqueName;
                            theProcess.CreatedBy = theUser.ID;
                            // The client's staging value is replaced by the server default.
                            theProcess.CompletionState = serverProperties.DefaultStaging;

                            try
                            {
                                // Unlike the workflow add, no ID is generated when blank, so the
                                // process is inserted with whatever ID the client supplied, and
                                // the re-read uses that same ID.
                                m_DataManager.CreateRecord(theProcess);
                                theProcess = (ProcessConstruct)m_DataManager.GetRecord(theProcess.ID, ConstructType.Process);
                                Response.Process = theProcess;

                                // No CommBridge notification follows a process add; the add log is
                                // the last step inside the lock.
                                m_LoggingManager.LogAddEvent(theProcess, theUser, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                // Create, re-read and log failures are all reported as
                                // FailureDuplicateData without passing the exception on.
                                Response.ResponseErrorText = Properties.Resources.ThereWasAProblemAddingTheProcess;
                                Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }
                        break;
                    case ActionType.Delete:
                        if (!ValidateOperation(theProcess, theUser.ID, ItemPermissionType.Delete))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToDeleteAProcess;
                            Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        var errorMessage = string.Empty;
                        // The stored copy decides the lock state, and its reason becomes the error
                        // text.
                        if (!ValidateAutomationConstructForLockedBy(m_DataManager.GetRecord(theProcess.ID, ConstructType.Process), theUser.ID, ref errorMessage))
                        {
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                            Response.ResponseErrorText = errorMessage;
                            return Response;
                        }

                        // Deletion goes through DeleteConstruct with the submitted process and
                        // sends no notification.
                        DeleteConstruct(theProcess, theUser, theSession.SessionID);
                        break;
                    case ActionType.Modify:
                        // Unlike the workflow branch, the stored record is not put into the
                        // response, so early rejections here return the client's submitted
                        // process; an unknown ID makes the comparisons below throw into the outer
                        // catch.
                        var databaseProcess = m_DataManager.GetRecord(theProcess.ID, ConstructType.Process);

                        // Validate that the enabled changed
                        if (theProcess.Enabled != databaseProcess.Enabled)
                        {
                            // Each field-specific permission is demanded only when that field
                            // differs from storage, in the order Enable, Staging, Lock.
                            if (!ValidateOperation(theProcess, theUser.ID, ItemPermissionType.Enable))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }                       

                        // Validate that the statging changed
                        if (theProcess.CompletionState != databaseProcess.CompletionState)
                        {
                            if (!ValidateOperation(theProcess, theUser.ID, ItemPermissionType.Staging))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsStagingSetting;
                                Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        // Validate that the locked by changed
                        if (theProcess.LockedBy != databaseProcess.LockedBy)
                        {
                            if (!ValidateOperation(theProcess, theUser.ID, ItemPermissionType.Lock))
                            {
                                Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToLockThisObject;
                                Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        // Edit permission is required for every modify, after the field-specific
                        // checks.
                        if (!ValidateOperation(theProcess, theUser.ID, ItemPermissionType.Edit))
                        {
                            Response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisProcess;
                            Response.ResponseResultType = ResponseResultTypes.FailureUserPermission;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        // The nested if has no braces: the folder check runs only when ParentID
                        // changed.
                        if (databaseProcess.ParentID != theProcess.ParentID)
                            if (!ValidateRootFolder(theProcess.ParentID, ConstructType.Process))
                            {
                                Response.ResponseErrorText = string.Format(Properties.Resources.ThisXXXCannotBePlacedInThisFolder, "process");
                                Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                                Response.ResponseResult = false;
                                return Response;
                            }

                        var message = string.Empty;
                        // The stored LockedBy is what the helper judges, not the submitted one.
                        if (!ValidateAutomationConstructForLockedBy(databaseProcess, theUser.ID, ref message))
                        {
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                            Response.ResponseErrorText = message;
                            return Response;
                        }

                        // A rename is allowed only if the lookup in the destination folder returns
                        // the requested name unchanged; a move alone skips the lookup.
                        if (theProcess.Name != databaseProcess.Name)
                        {
                            var oldName = databaseProcess.Name;
                            var validatedName = FindLocallyUniqueName(theProcess.ParentID, theProcess.Name, theProcess.Type);
                            if (theProcess.Name != validatedName)
                            {
                                Response.ResponseErrorText = Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                Response.ResponseResultType = ResponseResultTypes.FailureDuplicateData;
                                Response.ResponseResult = false;
                                return Response;
                            }

                            m_LoggingManager.LogRenameEvent(theProcess, oldName, theUser, theSession.SessionID);
                        }

                        // The response carries the submitted process, and the whole object is
                        // written as sent.
                        Response.Process = theProcess;
                        m_DataManager.ManualUpdateRecord(theProcess, theSession.User.ID);
                        // No CommBridge notification follows a process modify; the edit log is the
                        // last step.
                        m_LoggingManager.LogEditEvent(theProcess, theUser, theSession.SessionID);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions escaping the branches are passed to ExceptionManager and their
                // message becomes the error text.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = ex.Message;
            }

            return Response;
        }        
    }
}
