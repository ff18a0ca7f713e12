/*
 * Handles a management console's request to get, add, delete or modify a user record, always
 * answering with a ModifyUserResponseMessage rather than throwing. Each call refreshes the
 * session, checks the server license, then reloads the requesting user from m_DataManager before
 * dispatching on the requested action. Adding a user also creates four personal folders
 * (workflows, tasks, triggers, processes), grants the new user every permission on each, and
 * stores their IDs on the user before the user record is written. Modifying a user can rename
 * those personal folders through RenameConstructRequest when they still carry the user's old name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using System.ServiceModel.Channels;

namespace BelveNex.BPAServer.Management
{
  /// <summary>
  /// This object handles user management requests from management consoles.
  /// </summary>
  public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, Migration.v11.IImportHelper, Migration.v11.IExportHelper
  {
    /// <summary>
    /// Returns the response early on each failed check, with ResponseResult, ResponseResultType and
    /// ResponseErrorText set; any exception thrown inside the try is turned into an
    /// UnhandledException response.
    /// </summary>
    public ModifyUserResponseMessage ModifyUserRequest(
      ModifyUserRequestMessage Request,
      BPAManagementServerSession theSession)
    {
      WCFDebuggingFunnel(theSession);
      ResetSessionTimeout(theSession);

      ModifyUserResponseMessage Response =
        new ModifyUserResponseMessage();

      // Runs before any check, so the early license return below still sends back whatever
      // defaults this sets.
      SetDefaultResponseMessage(
        Request,
        Response);

      try
      {
        // An invalid license returns the defaulted response unchanged; nothing is read or written.
        if (!IsValidLicense())
        {
          return Response;
        }

        // The requestor is reloaded from storage instead of trusting the session object, so a user
        // deleted after logging in is caught here.
        Constructs.v11.UserConstruct Requestor =
          (Constructs.v11.UserConstruct)m_DataManager.GetRecord(
            theSession.User.ID,
            Constructs.v11.ConstructType.User);

        if (Requestor == null)
        {
          // this user no longer exists (and a subsequent GetRecord on the user_id
          // returned nothing
          Response.ResponseResult = false;
          Response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
          Response.ResponseResultType = ResponseResultTypes.NonSpecificFailure;
          return Response;
        }

        // Echoes the request's user and action so every early return carries them back to the
        // console.
        Response.User = Request.User;
        Response.Action = Request.Action;
        Constructs.v11.UserConstruct UserToManage = Request.User;

        switch (Request.Action)
        {
          case Constructs.v11.ActionType.Get:
            {
              // Get replaces the client-supplied user with the stored record; if no record exists,
              // Response.User becomes null.
              UserToManage = (Constructs.v11.UserConstruct)m_DataManager.GetRecord(
                UserToManage.ID,
                Constructs.v11.ConstructType.User);

              // Path is filled only for a found user, since GetPath needs a real record.
              if (UserToManage != null)
                UserToManage.Path = m_DataManager.GetPath(UserToManage);
              
              Response.User = UserToManage;
              break;
            }
          case Constructs.v11.ActionType.Add:
            {
              // Add needs Create permission, then a license that is both primary management server
              // and users-enabled, then a valid parent folder, each checked in that order.
              if (!ValidateOperation(
                UserToManage,
                Requestor.ID,
                Constructs.v11.ItemPermissionType.Create))
              {
                Response.ResponseErrorText = 
                  Properties.Resources.YouDoNotHaveTheRightsToAddAUser;
                Response.ResponseResultType = ResponseResultTypes.Unauthorized;
                Response.ResponseResult = false;
                return Response;
              }

              Constructs.v11.Licensing.LicenseKeyInfo licenseInfo = null;
              m_LicenseManager.GetLicenseKeyInfo(ref licenseInfo);
              if (!licenseInfo.PrimaryManagementServer || !licenseInfo.UsersEnabled)
              {
                Response.ResponseErrorText = 
                  Properties.Resources.YourLicenseDoesNotAllowYouToManageUsers;
                Response.ResponseResultType = ResponseResultTypes.Unauthorized;
                Response.ResponseResult = false;
                return Response;
              }

              if (!ValidateRootFolder(UserToManage.ParentID, Constructs.v11.ConstructType.User))
              {
                Response.ResponseErrorText = "This user cannot be placed in this folder";
                Response.ResponseResultType = ResponseResultTypes.InvalidData;
                Response.ResponseResult = false;
                return Response;
              }

              // FindGloballyUniqueName is used only as a test: any result other than the requested
              // username means the name is already in use, and the add is refused.
              string GloballyUniqueName = FindGloballyUniqueName(UserToManage.Username, UserToManage.Type);
              if (GloballyUniqueName != UserToManage.Username)
              {
                Response.ResponseErrorText = Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                Response.ResponseResultType = ResponseResultTypes.Unauthorized;
                Response.ResponseResult = false;
                return Response;
              }
              // The server-wide properties supply the default staging value copied into the new
              // user's CompletionState.
              Constructs.v11.ServerPropertiesConstruct props = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);

              UserToManage.CreatedBy = Requestor.ID;
              UserToManage.CompletionState = props.DefaultStaging;
              // The public properties of ItemPermissionsConstruct are read once by reflection and
              // reused for all four permission records below.
              System.Type type = new Constructs.v11.ItemPermissionsConstruct().GetType();
              System.Reflection.PropertyInfo[] propertyInfo = type.GetProperties();

              // Each personal folder is created before the user record so its generated ID can be
              // stored on the user when the user is finally written.
              BelveNex.Constructs.v11.FolderConstruct workflowFolder = new Constructs.v11.FolderConstruct();
              workflowFolder.ParentID = ItemFactory.WorkflowsRootFolderID;
              // The folder name is the user's Name made unique within the workflows root; for
              // example, an existing folder of the same name there leads to whatever alternative
              // FindLocallyUniqueName returns.
              workflowFolder.Name = FindLocallyUniqueName(ItemFactory.WorkflowsRootFolderID, UserToManage.Name, BelveNex.Constructs.v11.ConstructType.Folder);
              workflowFolder.CreatedBy = Requestor.ID;
              m_DataManager.CreateRecord(workflowFolder);

              Constructs.v11.ItemPermissionsConstruct perm = new Constructs.v11.ItemPermissionsConstruct();
              perm.ConstructID = workflowFolder.ID;
              // GroupID uses the user ID the request already carries, because the user record
              // itself is not created until the end of this case.
              perm.GroupID = UserToManage.ID;

              // Every property whose name ends in "Permission" is set to true, giving the new user
              // full rights on their own folder.
              foreach (System.Reflection.PropertyInfo p in propertyInfo)
                if (p.Name.EndsWith("Permission"))
                  p.SetValue(perm, true, null);

              m_DataManager.CreateRecord(perm);

              // The same folder, permission and ID steps repeat for tasks, triggers and processes;
              // each folder's ID ends up in its own field on the user.
              UserToManage.WorkflowFolderID = workflowFolder.ID;

              Constructs.v11.FolderConstruct taskFolder = new Constructs.v11.FolderConstruct();
              taskFolder.ParentID = ItemFactory.TasksRootFolderID;
              taskFolder.Name = FindLocallyUniqueName(ItemFactory.TasksRootFolderID, UserToManage.Name, BelveNex.Constructs.v11.ConstructType.Folder);
              taskFolder.CreatedBy = Requestor.ID;
              m_DataManager.CreateRecord(taskFolder);

              perm = new Constructs.v11.ItemPermissionsConstruct();
              perm.ConstructID = taskFolder.ID;
              perm.GroupID = UserToManage.ID;

              foreach (System.Reflection.PropertyInfo p in propertyInfo)
                if (p.Name.EndsWith("Permission"))
                  p.SetValue(perm, true, null);

              m_DataManager.CreateRecord(perm);

              UserToManage.TaskFolderID = taskFolder.ID;

              BelveNex.Constructs.v11.FolderConstruct condFolder = new Constructs.v11.FolderConstruct();
              condFolder.ParentID = ItemFactory.TriggersRootFolderID;
              condFolder.Name = FindLocallyUniqueName(ItemFactory.TriggersRootFolderID, UserToManage.Name, BelveNex.Constructs.v11.ConstructType.Folder);
              condFolder.CreatedBy = Requestor.ID;
              m_DataManager.CreateRecord(condFolder);

              perm = new Constructs.v11.ItemPermissionsConstruct();
              perm.ConstructID = condFolder.ID;
              perm.GroupID = UserToManage.ID;

              foreach (System.Reflection.PropertyInfo p in propertyInfo)
                if (p.Name.EndsWith("Permission"))
                  p.SetValue(perm, true, null);

              m_DataManager.CreateRecord(perm);

              UserToManage.ConditionFolderID = condFolder.ID;
              // ConditionFolderID holds the folder created under the triggers root.
              Constructs.v11.FolderConstruct processFolder = new Constructs.v11.FolderConstruct();
              processFolder.ParentID = ItemFactory.ProcessesRootFolderID;
              processFolder.Name = FindLocallyUniqueName(ItemFactory.ProcessesRootFolderID, UserToManage.Name, BelveNex.Constructs.v11.ConstructType.Folder);
              processFolder.CreatedBy = Requestor.ID;
              m_DataManager.CreateRecord(processFolder);

              perm = new Constructs.v11.ItemPermissionsConstruct();
              perm.ConstructID = processFolder.ID;
              perm.GroupID = UserToManage.ID;

              foreach (System.Reflection.PropertyInfo p in propertyInfo)
                if (p.Name.EndsWith("Permission"))
                  p.SetValue(perm, true, null);

              m_DataManager.CreateRecord(perm);

              UserToManage.ProcessFolderID = processFolder.ID;

              // Written last, after all four folder IDs are set on the user.
              m_DataManager.CreateRecord(UserToManage);

              // The add is logged against the requestor and the session that made the request.
              m_LoggingManager.LogAddEvent(UserToManage, Requestor, theSession.SessionID);

              break;
            }
          case Constructs.v11.ActionType.Delete:
            {
              // Delete checks Delete permission, then the same license conditions as Add, then
              // refuses the fixed administrator ID.
              if (!ValidateOperation(
                UserToManage,
                Requestor.ID,
                Constructs.v11.ItemPermissionType.Delete))
              {
                Response.ResponseErrorText = 
                  Properties.Resources.YouDoNotHaveTheRightsToDeleteAUser;
                Response.ResponseResultType = ResponseResultTypes.Unauthorized;
                Response.ResponseResult = false;
                return Response;
              }

              Constructs.v11.Licensing.LicenseKeyInfo licenseInfo = null;
              m_LicenseManager.GetLicenseKeyInfo(ref licenseInfo);
              if (!licenseInfo.PrimaryManagementServer || !licenseInfo.UsersEnabled)
              {
                Response.ResponseErrorText = 
                  Properties.Resources.YourLicenseDoesNotAllowYouToManageUsers;
                Response.ResponseResultType = ResponseResultTypes.Unauthorized;
                Response.ResponseResult = false;
                return Response;
              }
              // This fixed ID is the one the code protects with the
              // TheAdministratorUserCannotBeDeleted error.
              if (UserToManage.ID == "{6AD627E8-373B-4104-81B7-9670A9D2F430}")
              {
                Response.ResponseErrorText =
                  Properties.Resources.TheAdministratorUserCannotBeDeleted;
                Response.ResponseResultType = ResponseResultTypes.InvalidData;
                Response.ResponseResult = false;
                return Response;
              }
              // When DeleteConstruct reports false, the response goes back as it stands; no
              // failure fields are set here.
              if (!DeleteConstruct(UserToManage, Requestor, theSession.SessionID))
                return Response;
              break;
            }
          case Constructs.v11.ActionType.Modify:
            {
              // The stored user is the baseline that the incoming changes are compared against.
              Constructs.v11.AutomationConstruct existingUser = 
                m_DataManager.GetRecord(UserToManage.ID, Constructs.v11.ConstructType.User);

              // Enable permission is demanded only when the Enabled flag actually changes; Write
              // permission is demanded for every modify.
              if (UserToManage.Enabled != existingUser.Enabled)
              {
                if (
                  !ValidateOperation(
                  UserToManage,
                  Requestor.ID,
                  Constructs.v11.ItemPermissionType.Enable))
                {
                  Response.ResponseErrorText =
                    Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                  Response.ResponseResultType = ResponseResultTypes.Unauthorized;
                  Response.ResponseResult = false;
                  return Response;
                }
              }

              if (
                !ValidateOperation(
                UserToManage,
                Requestor.ID,
                Constructs.v11.ItemPermissionType.Write))
              {
                Response.ResponseErrorText =
                  Properties.Resources.YouDoNotHaveTheRightsToModifyThisUser;
                Response.ResponseResultType = ResponseResultTypes.Unauthorized;
                Response.ResponseResult = false;
                return Response;
              }

              Constructs.v11.Licensing.LicenseKeyInfo licenseInfo = null;
              m_LicenseManager.GetLicenseKeyInfo(ref licenseInfo);
              // For modify, the license limits apply to every user except the fixed administrator
              // ID, which stays editable under any license.
              if (!licenseInfo.PrimaryManagementServer || !licenseInfo.UsersEnabled)
              {
                if (existingUser.ID != "{6AD627E8-373B-4104-81B7-9670A9D2F430}")
                {
                  Response.ResponseErrorText =
                    Properties.Resources.YourLicenseDoesNotAllowYouToManageUsers;
                  Response.ResponseResultType = ResponseResultTypes.Unauthorized;
                  Response.ResponseResult = false;
                  return Response;
                }
              }

              // The parent folder is validated only when the user is being moved.
              if (existingUser.ParentID != UserToManage.ParentID)
              {
                if (!ValidateRootFolder(UserToManage.ParentID, Constructs.v11.ConstructType.User))
                {
                  Response.ResponseErrorText = string.Format(Properties.Resources.ThisXXXCannotBePlacedInThisFolder, "user");
                  Response.ResponseResultType = ResponseResultTypes.InvalidData;
                  Response.ResponseResult = false;
                  return Response;
                }
              }

              // The administrator may be edited but never saved in a disabled state.
              if (UserToManage.ID == "{6AD627E8-373B-4104-81B7-9670A9D2F430}" && !UserToManage.Enabled)
              {
                Response.ResponseErrorText = Properties.Resources.TheAdministratorUserCannotBeDisabled;
                Response.ResponseResultType = ResponseResultTypes.InvalidData;
                Response.ResponseResult = false;
                return Response;
              }

              // verify no name conflicts
              string GloballyUniqueName = string.Empty;
              // The old name is captured before the update so the rename loop below can find
              // folders still named after it.
              string OldName = existingUser.Name;
              // A case-only change, such as "Alice" to "alice", keeps the requested name without a
              // uniqueness lookup, since the only clash would be with the user itself.
              if (OldName.ToLower() == Request.User.Name.ToLower())
                GloballyUniqueName = Request.User.Name;
              else
                GloballyUniqueName = FindGloballyUniqueName(Request.User.Name, Constructs.v11.ConstructType.User);

              // The comparison is case-insensitive, so a lookup result differing only in case
              // still counts as the same name.
              if (Request.User.Name.ToLower() != GloballyUniqueName.ToLower())
              {
                Response.ResponseErrorText = Properties.Resources.AnItemWithThatNameAlreadyExistsPleaseTryAnotherName;
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.InvalidData;
                return Response;
              }
              
              Response.User = UserToManage;
              // The update is recorded under the session user's ID.
              m_DataManager.ManualUpdateRecord(UserToManage, theSession.User.ID);

              m_LoggingManager.LogEditEvent(UserToManage, Requestor, theSession.SessionID);

              // Maps folder IDs to the users that own them; only this user's entries are acted on
              // below.
              Dictionary<string, Constructs.v11.UserConstruct> folderIDs = GetFolderIDToUser();
              Constructs.v11.ConstructCollection constructs = 
                m_DataManager.GetAllConstructInfos(Constructs.v11.ConstructType.Folder);

              // Starts as the new user name and is replaced by a locally unique variant for each
              // folder that gets renamed.
              string uniqueName = GloballyUniqueName;

              foreach (KeyValuePair<string, Constructs.v11.UserConstruct> entry in folderIDs)
              {
                if (entry.Value.ID != UserToManage.ID)
                  continue;

                Constructs.v11.ObjectConstruct folderConstruct = constructs.SingleOrDefault(x => x.ID == entry.Key);
                // Only folders whose name still equals the old user name, ignoring case, are
                // renamed; folders the user has already renamed are left alone.
                if (folderConstruct.Name.ToLower() == OldName.ToLower())
                {
                  string parentID = constructs.Single(x => x.ID == entry.Key).ParentID;
                  Constructs.v11.ConstructCollection folders = m_DataManager.GetConstructsByParentID(Constructs.v11.ConstructType.Folder, parentID);
                  // The new folder name is made unique among the folder's siblings, so two root
                  // folders can end up with different variants of the same user name.
                  uniqueName = FindLocallyUniqueName(parentID, GloballyUniqueName, Constructs.v11.ConstructType.Folder);

                  RenameConstructRequestMessage renameRequest = new RenameConstructRequestMessage
                  {
                    ConstructID = entry.Key,
                    NewName = uniqueName
                  };

                  // Renaming goes through the normal rename request handler with the caller's
                  // session rather than writing the folder record directly.
                  RenameConstructResponseMessage renameResponse = RenameConstructRequest(renameRequest, theSession);
                }
              }

              break;
            }
        } // end switch
      } // end try
      catch (Exception ex)
      {
        // The exception is handed to the server's exception handler first, and its message is
        // returned to the console as the error text.
        ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
        Response.ResponseResult = false;
        Response.ResponseResultType = ResponseResultTypes.UnhandledException;
        Response.ResponseErrorText = ex.Message;
      }
      // Reached after a successful action or after a caught exception; early failures have already
      // returned.
      return Response;
    }
  }
}
