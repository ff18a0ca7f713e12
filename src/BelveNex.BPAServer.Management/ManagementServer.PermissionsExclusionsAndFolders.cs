/*
 * Serves management requests that read or change system permission records, API permission records
 * and per-item exclusion periods, and that list folders and folder contents. Every handler runs in
 * the same order: a debugging hook, a session timeout reset, a default response built from the
 * request, then a license check inside a try block. The modifying handlers next reload the calling
 * user and check rights before writing anything. Any failure returns early with error fields set,
 * and exceptions go to ExceptionManager before the response is returned. All handlers share the
 * partial class's m_DataManager, m_LoggingManager and m_EventLogSourceName fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Communications.Server;
using BelveNex.Messages.WCF;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;
using BelveNex.Communications.CredentialBroker.Client;
using BelveNex.Messages;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase
    {
        /// <summary>
        /// Reads or changes system permission records in bulk for the session's user. A Read needs
        /// ViewSystemPermissions, and every other action needs ModifySystemPermissions. Each record
        /// in the request then goes through ValidateSystemPermissionAction before any write. If one
        /// record fails, the whole batch stops with nothing written. Create, Delete and Update each
        /// write one record per entry and log a single edit event for the whole batch.
        /// </summary>
        public BelveNex.Messages.WCF.ModifySystemPermissionsResponseMessage ModifySystemPermissionsRequest(BelveNex.Messages.WCF.ModifySystemPermissionsRequestMessage Request, BelveNex.Communications.Server.BPAManagementServerSession theSession)
        {
            // These two calls and the response construction sit outside the try, so an exception
            // from them is not handled by the catch below.
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            BelveNex.Messages.WCF.ModifySystemPermissionsResponseMessage response = new BelveNex.Messages.WCF.ModifySystemPermissionsResponseMessage ();
            // The defaults set here are what the caller receives whenever a later step returns
            // early or the catch runs before any field was assigned.
            this.SetDefaultResponseMessage(Request, response);

            try
            {
                // On an invalid license only the result type is changed, and every other field
                // keeps its default from the previous line.
                if (!this.IsValidLicense())
                {
                    response.ResponseResultType = ResponseResultTypes.InvalideLicenseFileError;
                    return response;
                }

                // The user is reloaded from the data manager by the session's user ID rather than
                // taken from the session object, so an account removed after login is found
                // missing here.
                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

                if (user == null)
                {
                    response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    response.ResponseResult = false;
                    response.ResponseResultType = ResponseResultTypes.ItemDoesNotExist;
                    return response;
                }

                // The action is copied before the rights checks, so the rights-error responses
                // below also carry it.
                response.Action = Request.Action;

                // Only Read counts as viewing. Any other action value needs the modify right,
                // including a value that no case in the switch below handles.
                if (Request.Action == ActionType.Read)
                {
                    if (!this.ValidateSystemOperation(user.ID, SystemPermissionType.ViewSystemPermissions))
                    {
                        response.ResponseErrorText = "You do not have the rights to view System Permissions";
                        response.ResponseResult = false;
                        response.ResponseResultType = ResponseResultTypes.RightsError;
                        return response;
                    }
                }
                else
                {
                    if (!this.ValidateSystemOperation(user.ID, SystemPermissionType.ModifySystemPermissions))
                    {
                        response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifySystemPermissions;
                        response.ResponseResult = false;
                        response.ResponseResultType = ResponseResultTypes.RightsError;
                        return response;
                    }
                }

                // This pass runs for every action, Read included, and always before any write. The
                // response object is passed in, and on a false result it is returned as is, so any
                // error detail comes from that call. A null SystemPermissions list makes the
                // foreach throw inside the try, and the catch then returns the response.
                foreach (SystemPermissionsConstruct sp in Request.SystemPermissions)
                {
                    if (!this.ValidateSystemPermissionAction(response, sp, Request.Action))
                    {
                        return response;
                    }
                }

                // An action value that matches no case writes nothing and returns the response
                // with only Action changed beyond its defaults.
                switch (Request.Action)
                {
                    case ActionType.Read:
                        {
                            // Records with a null or empty ID are dropped. For example, three
                            // stored entries whose IDs are A, B and null give a response list of
                            // two.
                            response.SystemPermissions = m_DataManager.GetAllSystemPermissions().Where(s => !(String.IsNullOrEmpty(s.ID))).ToList();
                            break;
                        }
                    case ActionType.Create:
                        {
                            foreach (SystemPermissionsConstruct sp in Request.SystemPermissions)
                            {
                                // Records are written one at a time. If the third of five throws,
                                // nothing here undoes the first two calls, and the edit event
                                // below is not logged.
                                m_DataManager.CreateRecord(sp);
                            }
                            // One log entry is written per request, not per record, and only after
                            // every write call has returned.
                            m_LoggingManager.LogSystemPermissionsEditEvent(user, theSession.SessionID);
                            break;
                        }
                    case ActionType.Delete:
                        {
                            foreach (SystemPermissionsConstruct sp in Request.SystemPermissions)
                            {
                                // Each delete uses the entry's own ID and Type, together with the
                                // session user's ID.
                                m_DataManager.DeleteRecord(sp.ID, sp.Type, theSession.User.ID, true);
                            }
                            m_LoggingManager.LogSystemPermissionsEditEvent(user, theSession.SessionID);
                            break;
                        }
                    case ActionType.Update:
                        {
                            foreach (SystemPermissionsConstruct sp in Request.SystemPermissions)
                            {
                                // The session user's ID is the same value used for the user lookup
                                // above, so it matches user.ID here.
                                m_DataManager.UpdateRecord(sp, theSession.User.ID);
                            }
                            m_LoggingManager.LogSystemPermissionsEditEvent(user, theSession.SessionID);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // After the exception is handed to ExceptionManager under this server's event log
                // source, control falls through to the return. The caller therefore gets a
                // response rather than an exception, with whatever fields were set before the
                // throw.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return response;
        }

        /// <summary>
        /// Follows the same flow as the system permission handler, but for API permission records,
        /// and gates on the same ViewSystemPermissions and ModifySystemPermissions rights. There is
        /// no per-record validation pass, so after the rights check the entries go straight to the
        /// data manager.
        /// </summary>
        public BelveNex.Messages.WCF.ModifyApiPermissionsResponseMessage ModifyApiPermissionsRequest(BelveNex.Messages.WCF.ModifyApiPermissionsRequestMessage Request, BelveNex.Communications.Server.BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            BelveNex.Messages.WCF.ModifyApiPermissionsResponseMessage response = new BelveNex.Messages.WCF.ModifyApiPermissionsResponseMessage ();
            this.SetDefaultResponseMessage(Request, response);

            try
            {
                if (!this.IsValidLicense())
                {
                    response.ResponseResultType = ResponseResultTypes.InvalideLicenseFileError;
                    return response;
                }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

                if (user == null)
                {
                    response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    response.ResponseResult = false;
                    response.ResponseResultType = ResponseResultTypes.ItemDoesNotExist;
                    return response;
                }

                response.Action = Request.Action;

                // The rights and error texts are the same ones used for system permissions, so one
                // right covers both record kinds.
                if (Request.Action == ActionType.Read)
                {
                    if (!this.ValidateSystemOperation(user.ID, SystemPermissionType.ViewSystemPermissions))
                    {
                        response.ResponseErrorText = "You do not have the rights to view System Permissions";
                        response.ResponseResult = false;
                        response.ResponseResultType = ResponseResultTypes.RightsError;
                        return response;
                    }
                }
                else
                {
                    if (!this.ValidateSystemOperation(user.ID, SystemPermissionType.ModifySystemPermissions))
                    {
                        response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifySystemPermissions;
                        response.ResponseResult = false;
                        response.ResponseResultType = ResponseResultTypes.RightsError;
                        return response;
                    }
                }

                // As with system permissions, an action no case matches writes nothing.
                switch (Request.Action)
                {
                    case ActionType.Read:
                        {
                            // The same filter applies: entries with a null or empty ID are not
                            // returned.
                            response.ApiPermissions = m_DataManager.GetAllApiPermissions().Where(s => !(String.IsNullOrEmpty(s.ID))).ToList();
                            break;
                        }
                    case ActionType.Create:
                        {
                            // Writes happen in request order. A throw part way through leaves the
                            // earlier calls done and skips the log entry below.
                            foreach (ApiPermissionsConstruct ap in Request.ApiPermissions)
                            {
                                m_DataManager.CreateRecord(ap);
                            }
                            // One API permissions edit event is logged per request, after all
                            // creates have returned.
                            m_LoggingManager.LogApiPermissionsEditEvent(user, theSession.SessionID);
                            break;
                        }
                    case ActionType.Delete:
                        {
                            foreach (ApiPermissionsConstruct ap in Request.ApiPermissions)
                            {
                                // Each delete relies on the entry's own ID and Type.
                                m_DataManager.DeleteRecord(ap.ID, ap.Type, theSession.User.ID, true);
                            }
                            m_LoggingManager.LogApiPermissionsEditEvent(user, theSession.SessionID);
                            break;
                        }
                    case ActionType.Update:
                        {
                            foreach (ApiPermissionsConstruct ap in Request.ApiPermissions)
                            {
                                // Each entry is updated with the session user's ID, one call per
                                // record.
                                m_DataManager.UpdateRecord(ap, theSession.User.ID);
                            }
                            m_LoggingManager.LogApiPermissionsEditEvent(user, theSession.SessionID);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // The response is returned with the fields set before the exception.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return response;
        }

        /// <summary>
        /// Reads, creates, deletes or updates exclusion periods attached to automation constructs.
        /// Writes happen in two passes. First, each exclusion's target construct is loaded, then
        /// checked for locks and for rights. Only if every entry passes are the exclusions written,
        /// followed by one properties-edit event per distinct construct that was found. The server
        /// properties ID is gated by a system permission rather than by item rights.
        /// </summary>
        public BelveNex.Messages.WCF.ModifyItemExclusionsResponseMessage ModifyItemExclusionsRequest(BelveNex.Messages.WCF.ModifyItemExclusionsRequestMessage Request, BelveNex.Communications.Server.BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            BelveNex.Messages.WCF.ModifyItemExclusionsResponseMessage response = new BelveNex.Messages.WCF.ModifyItemExclusionsResponseMessage ();
            this.SetDefaultResponseMessage(Request, response);

            try
            {

                if (!this.IsValidLicense())
                {
                    response.ResponseResultType = ResponseResultTypes.InvalideLicenseFileError;
                    return response;
                }

                UserConstruct user = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

                if (user == null)
                {
                    response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    // Unlike the permission handlers, a missing user is reported here as an
                    // EditError rather than ItemDoesNotExist.
                    response.ResponseResultType = ResponseResultTypes.EditError;
                    response.ResponseResult = false;
                    return response;
                }

                response.Action = Request.Action;

                switch (Request.Action)
                {
                    case ActionType.Read:
                        {
                            // This branch checks no user rights. It passes the request's
                            // construct, workflow, server and source type through to
                            // GetCompositeExclusions with a fixed false argument.
                            List<ExclusionPeriod> exclusions = this.GetCompositeExclusions(Request.ConstructID, Request.WorkflowID, Request.ServerID, false, Request.SourceType);

                            // AddRange appends to the list the response already holds. If that
                            // list is null, the call throws and the catch returns the response.
                            response.ItemExclusions.AddRange(exclusions);

                            break;
                        }
                    case ActionType.Create:
                        {
                            // Caching constructs by ID means several exclusions on the same
                            // construct cost one lookup and produce one log event. Only constructs
                            // that exist in the data manager are cached.
                            Dictionary<string, AutomationConstruct> allConstructs = new Dictionary<string, AutomationConstruct>();

                            foreach (ExclusionPeriod exclusion in Request.ItemExclusions)
                            {
                                string constructID = exclusion.ConstructID;

                                AutomationConstruct item = null;
                                if (!allConstructs.ContainsKey(constructID))
                                {
                                    // When no record is found, a new info construct holding only
                                    // the ID is used for the checks below. It is not cached, so
                                    // each exclusion with that ID triggers another lookup, and it
                                    // is never logged.
                                    item = m_DataManager.GetRecord(constructID);
                                    if (item == null)
                                    {
                                        item = new AutomationObjectInfoConstruct();
                                        item.ID = constructID;
                                    }
                                    else
                                    {
                                        allConstructs.Add(constructID, item);
                                    }
                                }
                                else
                                {
                                    item = allConstructs[constructID];
                                }

                                string msg = string.Empty;
                                // The lock check runs before the rights check. Its message comes
                                // back through the ref argument and becomes the error text.
                                if (!ValidateAutomationConstructForLockedBy(item, user.ID, ref msg))
                                {
                                    response.ResponseResult = false;
                                    response.ResponseResultType = ResponseResultTypes.EditError;
                                    response.ResponseErrorText = msg;
                                    return response;
                                }

                                // The server properties record is recognised by a fixed ID and
                                // needs the ModifyServerProperties system right. Every other
                                // construct needs the Manage item right.
                                if (constructID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                                {
                                    if (!this.ValidateSystemOperation(user.ID, SystemPermissionType.ModifyServerProperties))
                                    {
                                        response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                        response.ResponseResultType = Messages.WCF.ResponseResultTypes.RightsError;
                                        response.ResponseResult = false;
                                        return response;
                                    }
                                }
                                else
                                {
                                    if (!this.ValidateOperation(item, user.ID, ItemPermissionType.Manage))
                                    {
                                        response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToAddPermissionsToThisObject;
                                        response.ResponseResultType = Messages.WCF.ResponseResultTypes.RightsError;
                                        response.ResponseResult = false;
                                        return response;
                                    }
                                }
                            }

                            // This point is reached only when every exclusion passed both checks,
                            // so one rejected entry anywhere in the batch means none are created.
                            foreach (ExclusionPeriod exclusion in Request.ItemExclusions)
                            {
                                m_DataManager.CreateRecord(exclusion);
                            }

                            // One event is logged per distinct existing construct. For example,
                            // exclusions on constructs A, A, B and a missing C log events for A
                            // and B only.
                            foreach (AutomationConstruct item in allConstructs.Values)
                            {
                                m_LoggingManager.LogPropertiesEditEvent(item, user.ID, theSession.SessionID);
                            }

                            break;
                        }
                    // Delete mirrors Create, including the Manage requirement. Only the rights
                    // error text differs.
                    case ActionType.Delete:
                        {
                            Dictionary<string, AutomationConstruct> allConstructs = new Dictionary<string, AutomationConstruct>();

                            foreach (ExclusionPeriod exclusion in Request.ItemExclusions)
                            {
                                string constructID = exclusion.ConstructID;

                                AutomationConstruct item = null;
                                if (!allConstructs.ContainsKey(constructID))
                                {
                                    item = m_DataManager.GetRecord(constructID);
                                    if (item == null)
                                    {
                                        item = new AutomationObjectInfoConstruct();
                                        item.ID = constructID;
                                    }
                                    else
                                    {
                                        allConstructs.Add(constructID, item);
                                    }
                                }
                                else
                                {
                                    item = allConstructs[constructID];
                                }

                                string msg = string.Empty;
                                if (!ValidateAutomationConstructForLockedBy(item, user.ID, ref msg))
                                {
                                    response.ResponseResult = false;
                                    response.ResponseResultType = ResponseResultTypes.EditError;
                                    response.ResponseErrorText = msg;
                                    return response;
                                }

                                if (constructID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                                {
                                    if (!this.ValidateSystemOperation(user.ID, SystemPermissionType.ModifyServerProperties))
                                    {
                                        response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                        response.ResponseResultType = Messages.WCF.ResponseResultTypes.RightsError;
                                        response.ResponseResult = false;
                                        return response;
                                    }
                                }
                                else
                                {
                                    if (!this.ValidateOperation(item, user.ID, ItemPermissionType.Manage))
                                    {
                                        response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToRemovePermissionsForThisObject;
                                        response.ResponseResultType = Messages.WCF.ResponseResultTypes.RightsError;
                                        response.ResponseResult = false;
                                        return response;
                                    }
                                }
                            }


                            foreach (ExclusionPeriod exclusion in Request.ItemExclusions)
                            {
                                // The exclusion is deleted by its own ID and Type. Its ConstructID
                                // is used only for the checks in the first pass.
                                m_DataManager.DeleteRecord(exclusion.ID, exclusion.Type, theSession.User.ID, true);
                            }

                            foreach (AutomationConstruct item in allConstructs.Values)
                            {
                                // As with Create, constructs that were not found were never
                                // cached, so they are not logged.
                                m_LoggingManager.LogPropertiesEditEvent(item, user.ID, theSession.SessionID);
                            }

                            break;
                        }
                    // Update follows the same two passes, but ordinary constructs need
                    // EditProperties instead of Manage. The server properties ID still needs
                    // ModifyServerProperties.
                    case ActionType.Update:
                        {
                            Dictionary<string, AutomationConstruct> allConstructs = new Dictionary<string, AutomationConstruct>();

                            foreach (ExclusionPeriod exclusion in Request.ItemExclusions)
                            {
                                string constructID = exclusion.ConstructID;

                                AutomationConstruct item = null;
                                if (!allConstructs.ContainsKey(constructID))
                                {
                                    item = m_DataManager.GetRecord(constructID);
                                    if (item == null)
                                    {
                                        item = new AutomationObjectInfoConstruct();
                                        item.ID = constructID;
                                    }
                                    else
                                    {
                                        allConstructs.Add(constructID, item);
                                    }
                                }
                                else
                                {
                                    item = allConstructs[constructID];
                                }

                                string msg = string.Empty;
                                if (!ValidateAutomationConstructForLockedBy(item, user.ID, ref msg))
                                {
                                    response.ResponseResult = false;
                                    response.ResponseResultType = ResponseResultTypes.EditError;
                                    response.ResponseErrorText = msg;
                                    return response;
                                }

                                if (constructID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                                {
                                    if (!this.ValidateSystemOperation(user.ID, SystemPermissionType.ModifyServerProperties))
                                    {
                                        response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
                                        response.ResponseResultType = Messages.WCF.ResponseResultTypes.RightsError;
                                        response.ResponseResult = false;
                                        return response;
                                    }
                                }
                                else
                                {
                                    // Here EditProperties is enough, so a user without Manage can
                                    // update existing exclusions but cannot create or delete them.
                                    if (!this.ValidateOperation(item, user.ID, ItemPermissionType.EditProperties))
                                    {
                                        response.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToEditPermissionsForThisObject;
                                        response.ResponseResultType = Messages.WCF.ResponseResultTypes.RightsError;
                                        response.ResponseResult = false;
                                        return response;
                                    }
                                }
                            }


                            foreach (ExclusionPeriod exclusion in Request.ItemExclusions)
                            {
                                // Each exclusion is updated with the session user's ID, only after
                                // the whole batch passed validation.
                                m_DataManager.UpdateRecord(exclusion, theSession.User.ID);
                            }

                            foreach (AutomationConstruct item in allConstructs.Values)
                            {
                                m_LoggingManager.LogPropertiesEditEvent(item, user.ID, theSession.SessionID);
                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either pass end up here. Writes completed before the throw are
                // not undone in this method.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return response;

        }

        /// <summary>
        /// Lists the info construct of every folder. When a folder is linked to a user, its
        /// MetaData is set to a formatted text with that user's name. Only the license is checked,
        /// and no user lookup or rights check is made.
        /// </summary>
        public BelveNex.Messages.WCF.GetAllFoldersResponseMessage GetAllFoldersRequest(BelveNex.Messages.WCF.GetAllFoldersRequestMessage Request, BelveNex.Communications.Server.BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            BelveNex.Messages.WCF.GetAllFoldersResponseMessage response = new BelveNex.Messages.WCF.GetAllFoldersResponseMessage ();
            this.SetDefaultResponseMessage(Request, response);

            try
            {
                if (!this.IsValidLicense())
                {
                    response.ResponseResultType = ResponseResultTypes.InvalideLicenseFileError;
                    return response;
                }

                // The list is created before the loop, so an empty folder set returns an empty
                // list. An exception mid-loop returns the folders added so far.
                response.Folders = new List<AutomationObjectInfoConstruct>();

                Dictionary<string, UserConstruct> folderIDToUser = null;

                ConstructCollection folderInfos = m_DataManager.GetAllConstructInfos(ConstructType.Folder);
                for (int index = 0; index < folderInfos.Count; index++)
                {
                    AutomationObjectInfoConstruct folderInfo = (AutomationObjectInfoConstruct)folderInfos[index];

                    // The folder-to-user map is built on the first folder only. With no folders it
                    // is never built, and otherwise it is built once.
                    if (folderIDToUser == null)
                        folderIDToUser = this.GetFolderIDToUser();

                    if (folderIDToUser.ContainsKey(folderInfo.ID))
                    {
                        UserConstruct linkedUser = folderIDToUser[folderInfo.ID];
                        // The resource template is filled with the user's name, and the result
                        // overwrites any MetaData already on the info object returned by the data
                        // manager.
                        folderInfo.MetaData = String.Format(Properties.Resources.LinkedToUser, linkedUser.Name);
                    }

                    response.Folders.Add(folderInfo);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return response;
        }

        /// <summary>
        /// Returns the info constructs for a folder's contents, filtered by the requested construct
        /// type through GetObjectInfosOfFolderContents. Only the license is checked, and no user or
        /// rights lookup is made.
        /// </summary>
        public BelveNex.Messages.WCF.GetFolderContentsResponseMessage GetFolderContentsRequest(BelveNex.Messages.WCF.GetFolderContentsRequestMessage Request, BelveNex.Communications.Server.BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            BelveNex.Messages.WCF.GetFolderContentsResponseMessage response = new BelveNex.Messages.WCF.GetFolderContentsResponseMessage ();
            this.SetDefaultResponseMessage(Request, response);

            try
            {
                if (!this.IsValidLicense())
                {
                    response.ResponseResultType = ResponseResultTypes.InvalideLicenseFileError;
                    return response;
                }

                // If the helper throws, Contents keeps whatever value the defaults gave it, and
                // the catch returns the response.
                response.Contents = this.GetObjectInfosOfFolderContents(Request.FolderID, Request.ConstructType);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return response;
        }

    }
}
