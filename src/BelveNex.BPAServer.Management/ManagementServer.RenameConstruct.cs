/*
 * Renames a stored automation construct after checking the license, that the session user still
 * exists, the user's modify permission and the construct's lock state, then applies a naming rule
 * chosen by construct type. Users, agents, agent groups and user groups need a globally unique
 * name; every other type only needs a name unique within its parent. Renaming a user also renames
 * folders tied to that user whose name still matched the old user name, by calling this same
 * method again for each one. Agent renames are handed to the communication bridge rather than
 * saved here. Outcomes are reported through the response's result, result type and error text,
 * with unexpected exceptions caught at the end.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Collections.Generic;
using System.Linq;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Communications.Server;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using BelveNex.Triggers;
using BelveNex.Triggers.Stock;
using BelveNex.Triggers.Stock.Runtime;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.BPAServer.Management.Properties;
using BelveNex.Communications.CredentialBroker.Client;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        /// <summary>
        /// Renames a construct
        /// </summary>
        /// <param name="Request">RenameConstructRequestMessage</param>
        /// <param name="theSession">Session info</param>
        /// <returns>RenameConstructResponseMessage</returns>
        public RenameConstructResponseMessage RenameConstructRequest(RenameConstructRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            // Restarts the session's idle timeout for every request, including ones rejected
            // below.
            ResetSessionTimeout(theSession);

            RenameConstructResponseMessage Response = new RenameConstructResponseMessage();
            // The success paths below only set ConstructInfo, so on success the result fields keep
            // whatever this default sets; each failure path overwrites them.
            this.SetDefaultResponseMessage(Request, Response);
            try
            {
                if (!IsValidLicense())
                {
                    Response.ResponseResultType = ResponseResultTypes.LicenseInvalid;
                    return Response;
                }

                // Reloads the user by the session's user ID instead of trusting the session, so a
                // user removed after logging in is refused with InvalidSession.
                UserConstruct User = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (User == null)
                {
                    Response.ResponseErrorText = Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    Response.ResponseResult = false;
                    Response.ResponseResultType = ResponseResultTypes.InvalidSession;
                    return Response;
                }

                AutomationConstruct Construct = m_DataManager.GetRecord(Request.ConstructID);

                // Modify rights on the target construct are checked before any lock or name check
                // is made.
                if (!ValidateOperation(Construct, User.ID, ItemPermissionType.Modifiable))
                {
                    Response.ResponseErrorText = Resources.YouDoNotHaveTheRightsToModifyThisObject;
                    Response.ResponseResultType = ResponseResultTypes.AccessDenied;
                    Response.ResponseResult = false;
                    return Response;
                }

                string LockedBy = String.Empty;

                // When this fails, the helper has filled LockedBy, and that text is returned to
                // the caller as the error message.
                if (!base.ValidateAutomationConstructForLockedBy(Construct, User.ID, ref LockedBy))
                {

                    Response.ResponseResult = false;
                    Response.ResponseResultType = ResponseResultTypes.Failed;
                    Response.ResponseErrorText = LockedBy;
                    return Response;
                }


                switch (Construct.Type)
                {
                    case ConstructType.User:
                        LicenseKeyInfo licenseInfoForUser = null;
                        // Renaming users requires both a primary management server license and the
                        // users feature; either flag being false refuses the request.
                        m_LicenseManager.GetLicenseKeyInfo(ref licenseInfoForUser);
                        if (!licenseInfoForUser.PrimaryManagementServer || !licenseInfoForUser.UsersEnabled)
                        {
                            Response.ResponseErrorText = Resources.YourLicenseDoesNotAllowYouToManageUsers;
                            Response.ResponseResultType = ResponseResultTypes.AccessDenied;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        string FoundName = String.Empty;

                        string OldName = Construct.Name;
                        // A case-only change such as "bob" to "Bob" skips the global search and is
                        // accepted as requested.
                        if (OldName.ToLower() == Request.NewName.ToLower())
                            FoundName = Request.NewName;
                        else
                            FoundName = base.FindGloballyUniqueName(Request.NewName, Construct.Type);

                        // If the search returns anything other than the requested name (ignoring
                        // case), the name is treated as taken and nothing is saved.
                        if (Request.NewName.ToLower() != FoundName.ToLower())
                        {
                            Response.ConstructInfo = new AutomationObjectInfoConstruct(Construct);
                            Response.ResponseErrorText = Resources.AnItemWithThatNameAlreadyExistsPleaseTryAnotherName;
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.Failed;
                            return Response;
                        }

                        Construct.Name = Request.NewName;
                        // The record is saved under the session user's ID, and the rename is
                        // logged with the old name for the audit trail.
                        m_DataManager.ManualUpdateRecord(Construct, theSession.User.ID);
                        m_LoggingManager.LogRenameEvent(Construct, OldName, User, theSession.SessionID);
                        Response.ConstructInfo = new AutomationObjectInfoConstruct(Construct);
                        // Folders are scanned for entries mapped to the renamed user so that a
                        // user's folder can follow the user's name.
                        Dictionary<string, UserConstruct> FolderIDToUser = GetFolderIDToUser();
                        ConstructCollection Folders = m_DataManager.GetAllConstructInfos(ConstructType.Folder);

                        string NewFolderName = Request.NewName;
                        foreach (var entry in FolderIDToUser)
                        {
                            if (entry.Value.ID != Construct.ID)
                                continue;
                            var userFolderInfo = Folders.SingleOrDefault(x => x.ID == entry.Key);
                            // Only a folder whose name still equals the old user name, ignoring
                            // case, is renamed; a folder already given some other name is left
                            // alone.
                            if (userFolderInfo.Name.ToLower() == OldName.ToLower())       
                            {
                                var parentFolderId = Folders.Single(x => x.ID == entry.Key).ParentID;
                                var childFolders = m_DataManager.GetConstructsByParentID(ConstructType.Folder, parentFolderId);
                                // The folder name is made unique among its siblings under the same
                                // parent, so it can differ from the user's new name when a sibling
                                // already uses it.
                                NewFolderName = FindLocallyUniqueName(parentFolderId, Request.NewName, ConstructType.Folder);

                                var msg = new RenameConstructRequestMessage()
                                {
                                    ConstructID = entry.Key,
                                    NewName = NewFolderName
                                };
                                // The recursive call runs the full license, permission, lock and
                                // default-branch name checks for the folder; its response is not
                                // read, so a failed folder rename does not change the user
                                // rename's result.
                                var response = RenameConstructRequest(msg, theSession);
                            }

                        }

                        break;
                    case ConstructType.Agent:
                        string GloballyUniqueName = String.Empty;

                        string OldAgentName = Construct.Name;
                        // Same case-only shortcut as for users: "agent1" to "Agent1" skips the
                        // global uniqueness search.
                        if (OldAgentName.ToLower() == Request.NewName.ToLower())
                            GloballyUniqueName = Request.NewName;
                        else
                            GloballyUniqueName = base.FindGloballyUniqueName(Request.NewName, Construct.Type);

                        if (Request.NewName.ToLower() != GloballyUniqueName.ToLower())
                        {
                            Response.ConstructInfo = new AutomationObjectInfoConstruct(Construct);
                            Response.ResponseErrorText = Resources.AnAgentWithThatNameAlreadyExists;
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.Failed;
                            return Response;
                        }

                        // There is no ManualUpdateRecord or log call in this branch; the construct
                        // carrying its new name is passed to the communication bridge, and that
                        // call's response fields are copied into this one.
                        Construct.Name = Request.NewName;

                        RenameConstructResponseMessage AgentMessage = null;
                        try
                        {
                            // The construct is cast to AgentConstruct here, which holds because
                            // this branch is only reached for ConstructType.Agent.
                            AgentMessage = m_CommBridge.RenameAgentRequested((AgentConstruct)Construct, User.ID, theSession.SessionID);
                        }
                        catch (Exception e)
                        {
                            // A bridge exception is handled locally, so AgentMessage stays null
                            // and these failure fields are what the caller sees instead of
                            // UnhandledException.
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.Failed;
                            Response.ResponseErrorText = e.Message;
                        }

                        if (AgentMessage != null)
                        {
                            Response.ResponseErrorText = AgentMessage.ResponseErrorText;
                            Response.ResponseResult = AgentMessage.ResponseResult;
                            Response.ResponseResultType = AgentMessage.ResponseResultType;
                        }

                        // ConstructInfo is built from the construct with its new name whether the
                        // bridge call succeeded or failed.
                        Response.ConstructInfo = new AutomationObjectInfoConstruct(Construct);
                        break;
                    case ConstructType.AgentGroup:
                    case ConstructType.UserGroup:
                        string Name = String.Empty;

                        // Only user groups need the user-management license flags; agent groups go
                        // straight to the name check.
                        if(Construct.Type == ConstructType.UserGroup)
                        {
                            LicenseKeyInfo licenseInfo = null;
                            m_LicenseManager.GetLicenseKeyInfo(ref licenseInfo);
                            if (licenseInfo.PrimaryManagementServer == false || licenseInfo.UsersEnabled == false)
                            {
                                Response.ResponseErrorText = Resources.YourLicenseDoesNotAllowYouToManageUsers;
                                Response.ResponseResultType = ResponseResultTypes.AccessDenied;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        string OriginalName = Construct.Name;
                        // Same case-only shortcut and global uniqueness rule as users and agents,
                        // shared here by both group types.
                        if (OriginalName.ToLower() == Request.NewName.ToLower())
                            Name = Request.NewName;
                        else
                            Name = base.FindGloballyUniqueName(Request.NewName, Construct.Type);

                        if (Request.NewName.ToLower() != Name.ToLower())
                        {
                            Response.ConstructInfo = new AutomationObjectInfoConstruct(Construct);
                            Response.ResponseErrorText = Resources.AnItemWithThatNameAlreadyExistsPleaseTryAnotherName;
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.Failed;
                            return Response;
                        }

                        Construct.Name = Request.NewName;
                        m_DataManager.ManualUpdateRecord(Construct, theSession.User.ID);
                        m_LoggingManager.LogRenameEvent(Construct, OriginalName, User, theSession.SessionID);
                        Response.ConstructInfo = new AutomationObjectInfoConstruct(Construct);
                        break;
                    default:
                        string oldName = Construct.Name;
                        // For all other types a name only has to be free within the construct's
                        // parent, so two items in different folders may share a name.
                        string locallyUniqueName = FindLocallyUniqueName(Construct.ParentID, Request.NewName, Construct.Type);
                        // Any difference from the requested name, ignoring case, means a sibling
                        // already uses it, and the rename is refused.
                        if (Request.NewName.ToLower() != locallyUniqueName.ToLower())
                        {
                            Response.ConstructInfo = new AutomationObjectInfoConstruct(Construct);
                            Response.ResponseErrorText = Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.Failed;
                            return Response;
                        }

                        Construct.Name = Request.NewName;
                        m_DataManager.ManualUpdateRecord(Construct, theSession.User.ID);
                        m_LoggingManager.LogRenameEvent(Construct, oldName, User, theSession.SessionID);
                        Response.ConstructInfo = new AutomationObjectInfoConstruct(Construct);
                        break;
                }
            }
            catch (Exception e)
            {
                // Unexpected errors are logged under the server's event log source and returned as
                // UnhandledException carrying the exception message.
                ExceptionManager.HandleServerException(m_EventLogSourceName, e);
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = e.Message;
            }

            // Reached after any completed branch or handled exception; the early returns above
            // leave before this point.
            return Response;
        }
    }
}
