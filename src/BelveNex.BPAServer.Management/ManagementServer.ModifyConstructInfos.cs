/*
 * Handles two management requests for a signed-in session: one reads or edits the summary fields
 * of stored constructs, and the other deletes constructs. Both methods start the same way: a debug
 * funnel, a session timeout reset, a default response, a license check and a session user check.
 * Each then switches on the requested action and rejects unsupported actions with a validation
 * error. Stored records come from m_DataManager.GetRecord, permissions and locks are checked with
 * ValidateOperation and ValidateAutomationConstructForLockedBy, and audit entries go to
 * m_LoggingManager. Every validation pass over the request finishes before the first record is
 * written, and caught exceptions go to ExceptionManager.HandleServerException so a response is
 * still returned.
 */
#region Using directives
using System;
using System.Diagnostics;
using System.Threading;
using System.Xml.XPath;
using System.Collections.Generic;
using System.ServiceModel;

using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;

using BelveNex.Communications.Server;
using BelveNex.BPAServer.DataManager;
using BelveNex.Messages.WCF;
using BelveNex.BPAServer.Management.Properties;
using System.Net.Sockets;
using BelveNex.Constructs.v11.Licensing;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Triggers;
#endregion

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        /// <summary>
        /// Handles the summary-info request. Fetch returns fresh info for each requested ID and
        /// Type. Modify runs five passes over the same request list, one after another: permissions
        /// and locks, name uniqueness, the fixed-ID disable rule, then the license user rule. Only
        /// after all of them succeed does it copy the incoming fields onto each stored record, save
        /// it, log events and notify agents or brokers. The response carries one info per item,
        /// rebuilt from the saved record.
        /// </summary>
        public ModifyConstructInfosResponseMessage ModifyConstructInfosRequest(ModifyConstructInfosRequestMessage Request, BPAManagementServerSession theSession)
        {
            // be sure Logger property is populated if in 'debug' mode
            WCFDebuggingFunnel(theSession);

            // Reset Session Timeout
            ResetSessionTimeout(theSession);

            // SetDefaultResponseMessage runs before any early return, so every exit path below
            // sends back a response built on these defaults.
            ModifyConstructInfosResponseMessage theResponse = new ModifyConstructInfosResponseMessage();
            SetDefaultResponseMessage(Request, theResponse);
            try
            {
                if (!IsValidLicense())
                {
                    // Only the result type is set here; ResponseResult and the error text keep
                    // whatever the defaults at 38 gave them.
                    theResponse.ResponseResultType = ResponseResultTypes.LicenseError;
                    return theResponse;
                }
                // A session user that is null or not a UserConstruct ends the call with an
                // authentication error. Its ID is used by every permission and lock check below.
                UserConstruct theUser = theSession.User as UserConstruct;
                if (theUser == null)
                {
	                theResponse.ResponseResult = false;
	                theResponse.ResponseErrorText = Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
	                theResponse.ResponseResultType = ResponseResultTypes.AuthenticationError;
	                return theResponse;
                }

                // The requested action is echoed on the response for every path past this point,
                // including the rejections.
                theResponse.Action = Request.Action;
                switch (Request.Action)
                {
                    case ActionType.Fetch:
                        // The client's info only supplies ID and Type here. Each returned info is
                        // built from the stored record, so the other incoming fields are ignored.
                        foreach (AutomationObjectInfoConstruct theObjectInfo in Request.ConstructInfos)
                        {
                            AutomationConstruct theConstruct = m_DataManager.GetRecord(theObjectInfo.ID, theObjectInfo.Type);
                            AutomationObjectInfoConstruct theResponseInfo = new AutomationObjectInfoConstruct(theConstruct);
                            theResponse.ConstructInfos.Add(theResponseInfo);
                        }
                        break;
                    // Add and Delete are not handled by this request. They return a validation
                    // error with no ConstructInfos filled.
                    case ActionType.Add:
                        {
                            theResponse.ResponseErrorText = "Add is not a supported action on ModifyObjectInfosRequestMessage";
                            theResponse.ResponseResult = false;
                            theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                            return theResponse;
                        }
                    case ActionType.Delete:
                        {
                            theResponse.ResponseErrorText = "Delete is not a supported action on ModifyObjectInfosRequestMessage";
                            theResponse.ResponseResult = false;
                            theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                            return theResponse;
                        }
                    case ActionType.Modify:
                        {
                            #region Validate User has rights to modify object(s)

                            // Pass 1 compares each incoming info with its stored record and asks
                            // for a specific permission only for the fields that differ. For
                            // example, an item whose only change is Enabled needs the Enable
                            // permission and nothing else. The first failing item ends the whole
                            // request before anything is saved.
                            foreach (AutomationObjectInfoConstruct theObjectInfo in Request.ConstructInfos)
                            {
                                AutomationConstruct existingConstruct =
                                    m_DataManager.GetRecord(theObjectInfo.ID, theObjectInfo.Type);

                                // validate enabled flag
                                if (theObjectInfo.Enabled != existingConstruct.Enabled)
                                {
                                    // Enable is checked against the stored record, not the
                                    // incoming info.
                                    if (!this.ValidateOperation(existingConstruct, theUser.ID, ItemPermissionType.Enable))
                                    {
                                        theResponse.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                        theResponse.ResponseResultType = ResponseResultTypes.AuthorizationError;
                                        theResponse.ResponseResult = false;
                                        return theResponse;
                                    }
                                }

                                // validate staging state
                                if (theObjectInfo.CompletionState != existingConstruct.CompletionState)
                                {
                                    // A change of CompletionState needs the Stage permission.
                                    if (!this.ValidateOperation(existingConstruct, theUser.ID, ItemPermissionType.Stage))
                                    {
                                        theResponse.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyThisObjectsStagingSetting;
                                        theResponse.ResponseResultType = ResponseResultTypes.AuthorizationError;
                                        theResponse.ResponseResult = false;
                                        return theResponse;
                                    }
                                }

                                // validate lock owner
                                if (theObjectInfo.LockedBy != existingConstruct.LockedBy)
                                {
                                    // Changing LockedBy in either direction needs the CheckOut
                                    // permission.
                                    if (!this.ValidateOperation(existingConstruct, theUser.ID, ItemPermissionType.CheckOut))
                                    {
                                        theResponse.ResponseErrorText = Resources.YouDoNotHaveTheRightsToLockThisObject;
                                        theResponse.ResponseResultType = ResponseResultTypes.AuthorizationError;
                                        theResponse.ResponseResult = false;
                                        return theResponse;
                                    }
                                }

                                // validate no other user holds the lock, before any object is saved
                                string strLockMessage = string.Empty;
                                // This lock check runs for every item, even when nothing changed.
                                // strLockMessage receives the text that is returned to the client.
                                if (this.ValidateAutomationConstructForLockedBy(existingConstruct, theUser.ID, ref strLockMessage) == false)
                                {
                                    theResponse.ResponseResult = false;
                                    theResponse.ResponseErrorText = strLockMessage;
                                    theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                                    return theResponse;
                                }

                                // Only Name, Notes, ParentID and Empty decide whether the Modify
                                // permission is needed. Changes to other fields such as Version or
                                // ModifiedOn alone do not trigger it.
                                if (theObjectInfo.Name == existingConstruct.Name &&
                                    theObjectInfo.Notes == existingConstruct.Notes &&
                                    theObjectInfo.ParentID == existingConstruct.ParentID &&
                                    theObjectInfo.Empty == existingConstruct.Empty)
                                {
                                    // its all the same, continue
                                }
                                else
                                {
                                    // something has changed, validate the user can actually modify this object
                                    if (!this.ValidateOperation(theObjectInfo, theUser.ID, ItemPermissionType.Modify))
                                    {
                                        // Modify is checked against the incoming info rather than
                                        // the stored record, so the requested values, such as a
                                        // new ParentID, are what ValidateOperation sees.
                                        theResponse.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyAtLeastOneOfTheseObjects;
                                        theResponse.ResponseResultType = ResponseResultTypes.AuthorizationError;
                                        theResponse.ResponseResult = false;
                                        return theResponse;
                                    }
                                }
                            }
                            #endregion

                            #region Validate the new names are valid and unique
                            // Pass 2 runs only for items whose name changed. A move to another
                            // folder with the same name is not checked here.
                            foreach (AutomationObjectInfoConstruct theObjectInfo in Request.ConstructInfos)
                            {
                                AutomationConstruct existingConstruct =
                                    m_DataManager.GetRecord(theObjectInfo.ID, theObjectInfo.Type);
                                AutomationObjectInfoConstruct theExistingInfo = null;

                                // if the name has changed, make sure the new name doesn't already exist in the parent folder
   
                                if (theObjectInfo.Name != existingConstruct.Name)
                                {
                                    string strOldName = existingConstruct.Name;
                                    string strUniqueName = string.Empty;
             
                                    // The scope is chosen by the stored record's Type. BOT,
                                    // AgentGroup and UserGroup names must be unique across all
                                    // records; every other type only within the requested
                                    // ParentID.
                                    switch (existingConstruct.Type)
                                    {
                                        case ConstructType.BOT:
                                        case ConstructType.AgentGroup:
                                        case ConstructType.UserGroup:
                                            strUniqueName = FindGloballyUniqueName(theObjectInfo.Name, theObjectInfo.Type);
                                            break;
                                        default:
                                            strUniqueName =
                                                this.FindLocallyUniqueName(theObjectInfo.ParentID, theObjectInfo.Name,
                                                                           theObjectInfo.Type);
                                            break;
                                    }

                                    // A helper result that differs from the requested name means
                                    // the name is already taken in that scope. For example,
                                    // renaming to "Report" in a folder that already holds "Report"
                                    // fails here, and nothing has been saved yet.
                                    if (theObjectInfo.Name != strUniqueName)
                                    {
                                        theExistingInfo = new AutomationObjectInfoConstruct(existingConstruct);

                                        theResponse.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                        theResponse.ResponseResult = false;
                                        theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                                        return theResponse;
                                    }
                                }
                            }
                            #endregion
                            #region Validate the Admin user can't be disabled
                            // Pass 3 applies only to items of Type User. It rejects the request
                            // when the fixed ID below is being set to disabled.
                            foreach (AutomationObjectInfoConstruct theObjectInfo in Request.ConstructInfos)
                            {
                                if (theObjectInfo.Type == ConstructType.User)
                                {
                                    AutomationConstruct theConstruct = m_DataManager.GetRecord(theObjectInfo.ID, theObjectInfo.Type);
                                    // The ID is compared as an exact string, so the same ID
                                    // written with a different case or without braces does not
                                    // match.
                                    if (theObjectInfo.ID == "{6AD627E8-373B-4104-81B7-9670A9D2F430}" && theObjectInfo.Enabled == false)
                                    {
                                        theResponse.ResponseErrorText = Resources.TheAdministratorUserCannotBeDisabled;
                                        theResponse.ResponseResult = false;
                                        theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                                        return theResponse;
                                    }
                                }
                            }
                            #endregion
                            #region Verify that the login changes
                            // The license info is filled through the ref argument once and read
                            // for every item in the loop below.
                            LicenseKeyInfo theLicenseInfo = null;
                            m_LicenseManager.GetLicenseKeyInfo(ref theLicenseInfo);

                            // if there is no user management, I am going to deny changes to user info
                            foreach (AutomationObjectInfoConstruct theObjectInfo in Request.ConstructInfos)
                            {
                                // When UsersEnabled is false, a User item may still change Notes,
                                // ParentID and the other fields. Only a change of Enabled,
                                // LockedBy or Name is refused.
                                if (theLicenseInfo.UsersEnabled == false)
                                {
                                    if (theObjectInfo.Type == ConstructType.User)
                                    {
                                        AutomationConstruct theConstruct = m_DataManager.GetRecord(theObjectInfo.ID, theObjectInfo.Type);
                                        if (theObjectInfo.Enabled != theConstruct.Enabled ||
                                            theObjectInfo.LockedBy != theConstruct.LockedBy ||
                                            theObjectInfo.Name != theConstruct.Name)
                                        {
                                            theResponse.ResponseErrorText = Resources.YourLicenseDoesNotAllowYouToManageUsers;
                                            theResponse.ResponseResultType = ResponseResultTypes.AuthorizationError;
                                            theResponse.ResponseResult = false;
                                            return theResponse;
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region Process Modifications
                            // cache workflows to can check to see if one is used for a trigger
                            ConstructCollection Workflows = null;

                            // Pass 4 writes. Each item is saved in turn, so a failure or exception
                            // on a later item leaves the earlier ones saved.
                            foreach (AutomationObjectInfoConstruct theObjectInfo in Request.ConstructInfos)
                            {
                                AutomationConstruct existingConstruct =
                                    m_DataManager.GetRecord(theObjectInfo.ID, theObjectInfo.Type);

                                string strMessageDescription = string.Empty;
                                // The lock is checked again just before saving this record. A
                                // failure here returns after any earlier items in this loop have
                                // already been saved.
                                if (this.ValidateAutomationConstructForLockedBy(existingConstruct, theUser.ID, ref strMessageDescription) == false)
                                {
                                    theResponse.ResponseResult = false;
                                    theResponse.ResponseErrorText = strMessageDescription;
                                    theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                                    return theResponse;
                                }

                                // The old name and the change flags must be captured before the
                                // copies at 260 and 276-284 overwrite the stored values. Otherwise
                                // LogRenameEvent would receive the new name, and the enable flags
                                // would never be set.
                                string strPreviousName = existingConstruct.Name;
                                bool bIsRename = false;
                                if (theObjectInfo.Name != existingConstruct.Name)
                                {
                                    // this is a rename
                                    existingConstruct.Name = theObjectInfo.Name;
                                    bIsRename = true;
                                }

                                // Exactly one of the two flags is set when Enabled changes: true
                                // to false sets bDisableEvent, false to true sets bEnableEvent.
                                bool bDisableEvent = false;
                                bool bEnableEvent = false;
                                if (theObjectInfo.Enabled != existingConstruct.Enabled)
                                {
                                    if (theObjectInfo.Enabled == true)
                                        bEnableEvent = true;
                                    else
                                        bDisableEvent = true;
                                }

                                AutomationObjectInfoConstruct theInfoToSend = null;

                                // Every listed field is taken from the client as sent, including
                                // ModifiedOn, Version and VersionDate. Fields not listed here keep
                                // their stored values.
                                existingConstruct.ParentID = theObjectInfo.ParentID;
                                existingConstruct.CompletionState = theObjectInfo.CompletionState;
                                existingConstruct.Notes = theObjectInfo.Notes;
                                existingConstruct.ModifiedOn = theObjectInfo.ModifiedOn;
                                existingConstruct.Version = theObjectInfo.Version;
                                existingConstruct.VersionDate = theObjectInfo.VersionDate;
                                existingConstruct.Empty = theObjectInfo.Empty;
                                existingConstruct.Enabled = theObjectInfo.Enabled;
                                existingConstruct.LockedBy = theObjectInfo.LockedBy;
                                
                                // The record is saved before the events are logged and before
                                // agents or brokers are notified.
                                m_DataManager.ManualUpdateRecord(existingConstruct, theSession.User.ID);

                                // log the rename event
                                if (bIsRename)
                                    m_LoggingManager.LogRenameEvent(existingConstruct, strPreviousName, theUser, theSession.SessionID);
                                if (bEnableEvent)
                                    m_LoggingManager.LogEnableEvent(existingConstruct, theUser, theSession.SessionID);
                                if (bDisableEvent)
                                    m_LoggingManager.LogDisableEvent(existingConstruct, theUser, theSession.SessionID);


                                if (existingConstruct.Type == ConstructType.Trigger)
                                {
                                    // Only a change of Enabled on a Trigger notifies agents. All
                                    // workflows are loaded the first time this is needed and then
                                    // reused for later triggers in the same request.
                                    if (bEnableEvent || bDisableEvent)
                                    {
                                        // check if this is a resume or pause
                                        if (Workflows == null)
                                            // cache it
                                            Workflows = m_DataManager.GetAllWorkflows(false);

                                        NotifyAgentsOfTriggerChanges(existingConstruct.ID, Workflows);
                                    }
                                }

                                // For a WorkFlow whose Enabled changed, the cast relies on the
                                // stored record of that type being a WorkFlowConstruct.
                                if (existingConstruct.Type == ConstructType.WorkFlow)
                                {
                                    WorkFlowConstruct thisflowOnly;
                                    if (bEnableEvent || bDisableEvent)
                                    {
                                        //cache it and check if this is a resume or pause, only so we dont have to check everything but the current item
                                        thisflowOnly = (WorkFlowConstruct)existingConstruct;

                                        //send to all communicators
                                        try
                                        {
                                            // Only this one workflow is sent to WorkflowsModified.
                                            // Any exception from it is swallowed, so a broadcast
                                            // failure does not fail the request; the record is
                                            // already saved by then.
                                            List<WorkFlowConstruct> flowsOnly = new List<WorkFlowConstruct>();
                                            flowsOnly.Add(thisflowOnly);
                                            // send to all broker
                                            m_CommBridge.WorkflowsModified(flowsOnly);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }

                                // send results to the user
                                // I needed to recreate theInfoToSend when finished because if you did multiple edits, they will not show
                                // up unless the constructs are clones
                                theInfoToSend = new AutomationObjectInfoConstruct(existingConstruct);
                                // Items are added in request order, one per saved record.
                                theResponse.ConstructInfos.Add(theInfoToSend);
                            }
                            #endregion
                            break;
                        }
                }

            }
            catch (Exception Ex)
            {
                // The exception is logged, and the response reports UnhandledException with the
                // exception message. Records saved before the exception stay saved.
                ExceptionManager.HandleServerException(this.m_EventLogSourceName, Ex);
                theResponse.ResponseResult = false;
                theResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
                theResponse.ResponseErrorText = Ex.Message;
            }
            return theResponse;
        }

        /// <summary>
        /// Handles the construct request. Only Delete is accepted. Delete first runs four
        /// validation passes over the request: permission and lock, the fixed ID, folders linked to
        /// users, and the license user rule. Any single failure rejects the whole request before
        /// anything is deleted. Each construct is then handed to DeleteConstruct, and the response
        /// lists only those it reports as deleted. Stopwatch timings of the two phases are
        /// collected in Mesage.
        /// </summary>
        public ModifyConstructsResponseMessage ModifyConstructsRequest(ModifyConstructsRequestMessage Request, BPAManagementServerSession theSession)
        {
            // be sure Logger property is populated if in 'debug' mode
            WCFDebuggingFunnel(theSession);

            // Reset Session Timeout
            ResetSessionTimeout(theSession);

            ModifyConstructsResponseMessage theResponse = new ModifyConstructsResponseMessage();
            SetDefaultResponseMessage(Request, theResponse);
            try
            {
                // As in the other method, only the result type is set on a license failure.
                if (!IsValidLicense())
                {
                    theResponse.ResponseResultType = ResponseResultTypes.LicenseError;
                    return theResponse;
                }

                UserConstruct theUser = theSession.User as UserConstruct;
                if (theUser == null)
                {
	                theResponse.ResponseResult = false;
	                theResponse.ResponseErrorText = Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
	                theResponse.ResponseResultType = ResponseResultTypes.AuthenticationError;
	                return theResponse;
                }
  
                theResponse.Action = Request.Action;

                // Fetch, Add and Modify are rejected with a validation error. Only Delete does any
                // work.
                switch (Request.Action)
                {
                    case ActionType.Fetch:
                        // not a supported action
                        theResponse.ResponseErrorText = "Fetch is not a supported action on ModifyConstructsRequestMessage";
                        theResponse.ResponseResult = false;
                        theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                        return theResponse;

                    case ActionType.Add:
                        // not a supported action
                        theResponse.ResponseErrorText = "Add is not a supported action on ModifyConstructsRequestMessage";
                        theResponse.ResponseResult = false;
                        theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                        return theResponse;

                    case ActionType.Delete:
                        // The stopwatch measures the validation phase and the delete phase
                        // separately. Restart sets it to zero before each phase.
                        Stopwatch deletestopwatch = new Stopwatch();
                        deletestopwatch.Restart();
                        string Mesage = String.Empty;
                        #region Validate the user has permissions to delete the object(s)

                        // Each request construct is looked up by ID and Type. IDs with no stored
                        // record skip the permission and lock checks, keep the caller's Type and
                        // Name, and still reach DeleteConstruct.
                        foreach (AutomationConstruct theConstruct in Request.Constructs)
                        {
                            AutomationConstruct toValidate = m_DataManager.GetRecord(theConstruct.ID, theConstruct.Type);
                            if (toValidate != null)
                            {
                                // this call may not have had the type in it
                                theConstruct.Type = toValidate.Type;
                                // Copying the stored Type and Name onto the request construct
                                // means the folder, user and license checks below, the error text
                                // at 465 and DeleteConstruct all work with the stored values.
                                theConstruct.Name = toValidate.Name;
                                if (!this.ValidateOperation(toValidate, theUser.ID, ItemPermissionType.Delete))
                                {
                                    // The wording depends on the request size: one construct gets
                                    // the single-object message, two or more get the "at least
                                    // one" message.
                                    if (Request.Constructs.Count == 1)
                                        theResponse.ResponseErrorText = Resources.YouDoNotHaveTheRightsToDeleteThisObject;
                                    else
                                        theResponse.ResponseErrorText = Resources.YouDoNotHaveTheRightsToDeleteAtLeastOneOfTheseObjects;
                                    theResponse.ResponseResultType = ResponseResultTypes.AuthorizationError;
                                    theResponse.ResponseResult = false;
                                    return theResponse;
                                }

                                string strMessageDescription = string.Empty;
                                // A construct held by another user's lock rejects the whole
                                // request, with the text filled in by the call.
                                if (this.ValidateAutomationConstructForLockedBy(toValidate, theUser.ID, ref strMessageDescription) == false)
                                {
                                    theResponse.ResponseResult = false;
                                    theResponse.ResponseErrorText = strMessageDescription;
                                    theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                                    return theResponse;
                                }

                            }

                        }
                        #endregion
                        #region validate deleteing the Admin user
                        foreach (AutomationConstruct theConstruct in Request.Constructs)
                        {
                            // The fixed ID is refused whatever Type the construct has. A request
                            // containing it deletes nothing.
                            if (theConstruct.ID == "{6AD627E8-373B-4104-81B7-9670A9D2F430}")
                            {
                                theResponse.ResponseErrorText = Resources.TheAdministratorUserCannotBeDeleted;
                                theResponse.ResponseResult = false;
                                theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                                return theResponse;
                            }
                        }
                        #endregion
                        #region Validate no folder linked to a user is deleted
                        // The folder-to-user map is fetched at most once per request, and only
                        // when a Folder is present. Requests without folders never load it.
                        Dictionary<string, UserConstruct> ownerIDToOwnerUser = null;
                        foreach (AutomationConstruct ac in Request.Constructs)
                        {
                            if (ac.Type == ConstructType.Folder)
                            {
                                // fetch the ownerIDtoUser if necessary
                                if (ownerIDToOwnerUser == null)
                                    ownerIDToOwnerUser = GetFolderIDToUser();

                                // see if the cache contains the folder, which means its the Private folder for a user
                                // and should therefore not be deleted
                                if (ownerIDToOwnerUser.ContainsKey(ac.ID))
                                {
                                    // The error names the first linked folder found and its
                                    // owner's name, then stops the request.
                                    UserConstruct ownerOfThisFolder = ownerIDToOwnerUser[ac.ID];
                                    theResponse.ResponseResult = false;
                                    theResponse.ResponseErrorText = $"The folder '{ac.Name}' is linked to user '{ownerOfThisFolder.Name}' and cannot be removed.";
                                    theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                                    return theResponse;
                                }
                            }
                        }
                        #endregion
                        #region Checking Licenses
                        LicenseKeyInfo theLicenseInfo = null;
                        m_LicenseManager.GetLicenseKeyInfo(ref theLicenseInfo);

                        // When either license flag is false, any User or UserGroup in the request
                        // stops the whole request. Other types can still be deleted.
                        if (!theLicenseInfo.PrimaryManagementServer || !theLicenseInfo.UsersEnabled)
                        {
                            // check and make sure no users are deleted
                            foreach (AutomationConstruct theConstruct in Request.Constructs)
                            {
                                if (theConstruct.Type == ConstructType.User || theConstruct.Type == ConstructType.UserGroup)
                                {
                                    theResponse.ResponseErrorText = Resources.YourLicenseDoesNotAllowYouToManageUsers;
                                    theResponse.ResponseResultType = ResponseResultTypes.AuthorizationError;
                                    theResponse.ResponseResult = false;
                                    return theResponse;
                                }
                            }
                        }
                        #endregion
                        deletestopwatch.Stop();
                        // D4 pads the elapsed time to four digits: 37 ms becomes "0037 ms", while
                        // 12345 ms stays "12345 ms".
                        Mesage += ($"ModifyConstructsRequest - part 1: {deletestopwatch.ElapsedMilliseconds:D4} ms\n");
                        deletestopwatch.Restart();
                        #region Delete the objects
                        // Deletion happens one construct at a time in request order. Ones already
                        // deleted stay deleted if a later one throws.
                        foreach (AutomationConstruct theConstruct in Request.Constructs)
                        {
                            // A construct is added to the response only when DeleteConstruct
                            // returns true. The client can find the ones that were not deleted by
                            // comparing the response list with its own.
                            bool deleted = this.DeleteConstruct(theConstruct, theUser, theSession.SessionID);
                            if (deleted == true)
                                theResponse.Constructs.Add(theConstruct);
                        }
                        #endregion
                        deletestopwatch.Stop();
                        Mesage += ($"ModifyConstructsRequest - part 2: {deletestopwatch.ElapsedMilliseconds:D4} ms\n");
                        break;

                    // Modify is refused here; summary edits go through
                    // ModifyConstructInfosRequest.
                    case ActionType.Modify:
                        // not a supported action
                        theResponse.ResponseErrorText = "Modify is not a supported action on ModifyConstructsRequestMessage";
                        theResponse.ResponseResult = false;
                        theResponse.ResponseResultType = ResponseResultTypes.ValidationError;
                        return theResponse;
                }
            }
            catch (Exception Ex)
            {
                // The exception is logged, and the response is returned with whatever it held at
                // that point, including any constructs already added by the delete loop.
                ExceptionManager.HandleServerException(this.m_EventLogSourceName, Ex);
            }
            return theResponse;
        }
    }
}
