/*
 * Handles management-client requests that read a user's groups and folder path, check object names
 * and permissions, trim logging tables, and probe, create or migrate data stores. Each handler
 * opens the same way: it passes the session to WCFDebuggingFunnel, resets the session timeout,
 * builds a response and applies SetDefaultResponseMessage. It then runs its body inside a try
 * whose catch hands any exception to ExceptionManager.HandleServerException and still returns the
 * response. Most handlers check the license and a permission before doing work, and return early
 * with a result type and error text when either check fails. Record reads go through
 * m_DataManager, while data store work is forwarded to m_CommBridge.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using BelveNex.Communications.Server;
using BelveNex.Communications.CredentialBroker.Client;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Management.Properties;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Constructs.v11;
using BelveNex.Licensing;
using BelveNex.Messages.WCF;
using BelveNex.Revisions;
using BelveNex.Triggers;
using BelveNex.Utilities.v11;


namespace BelveNex.BPAServer.Management {
   /// <summary>
   /// The server that communicates to and from the management client.
   /// </summary>
   public partial class ManagementServer : ServerBase
                                 , IBPAManagementServer
                                 , IServiceImplementor
                                 , IManagementServer
                                 , IImportHelper
                                 , IExportHelper {

      /// <summary>
      /// Gets the report for the requested user.
      /// </summary>
      /// <param name="Request">The request.</param>
      /// <param name="theSession">The <see cref="Session"/>.</param>
      public GetReportForUserResponseMessage GetReportForUserRequest(GetReportForUserRequestMessage Request, BPAManagementServerSession theSession) {
         // SetDefaultResponseMessage runs before the first early return, so every exit path below
         // returns a response that has already been through it.
         WCFDebuggingFunnel(theSession);
         ResetSessionTimeout(theSession);
         GetReportForUserResponseMessage Response = new GetReportForUserResponseMessage();
         SetDefaultResponseMessage(Request, Response);
         try {
            // An invalid license ends the request before any record is read, and only the result
            // type is set.
            if(!IsValidLicense()) {
               Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
               return Response;
            }
            String UserId = Request.UserID;
            UserConstruct TheUser = (UserConstruct) m_DataManager.GetRecord(UserId, ConstructType.User);
            // Users may always view their own report, with the IDs compared case-insensitively.
            // For anyone else, the session user needs View permission on the target user's record.
            if(!String.Equals(UserId, theSession.User.ID, StringComparison.OrdinalIgnoreCase) && !ValidateOperation(TheUser, theSession.User.ID, ItemPermissionType.View)) {
               Response.ResponseErrorText = Resources.YouDoNotHaveTheRightsToCompleteThisAction;
               Response.ResponseResultType = ResponseResultTypes.NoRightsToComplete;
               Response.ResponseResult = false;
               return Response;
            }
            // Folders are indexed by ID so the parent walk below can look up each folder directly
            // instead of scanning the collection. A duplicate folder ID makes Add throw; the outer
            // catch then returns the response without any user data.
            Dictionary<string, FolderConstruct> FolderDictionary = new Dictionary<string, FolderConstruct>();
            ConstructCollection Folders = m_DataManager.GetAllConstructs(ConstructType.Folder);
            if (Folders != null) {
               for (int idx = 0; idx < Folders.Count; idx++) {
                  FolderConstruct Folder = (FolderConstruct)Folders[idx];
                  FolderDictionary.Add(Folder.ID, Folder);
               }
            }
            // Collects one info entry for each user group that lists this user.
            ConstructCollection UserGroups = m_DataManager.GetAllConstructs(ConstructType.UserGroup);
            List<AutomationObjectInfoConstruct> UserGroupInfos = new List<AutomationObjectInfoConstruct>();
            List<AutomationObjectInfoConstruct> FoldersInUserPath = new List<AutomationObjectInfoConstruct>();
            if (UserGroups != null) {
               for (int idx = 0; idx < UserGroups.Count; idx++) {
                  UserGroupConstruct TheUserGroup = (UserGroupConstruct)UserGroups[idx];
                  // IDs are compared lower-cased. The break stops at the first match, so a group
                  // is added once even if it lists the user more than once.
                  foreach (String theID in TheUserGroup.UserIDs) {
                     if (TheUser.ID.ToLower() == theID.ToLower()) {
                        UserGroupInfos.Add(new AutomationObjectInfoConstruct(TheUserGroup));
                        break;
                     }
                  }
               }
            }
            // Walks up from the user through parent IDs, adding the nearest folder first. Example:
            // a user under F2, with F2 under F1 and F1 under the users root, gives F2, then F1,
            // then a root entry built by hand.
            AutomationConstruct Construct = TheUser;
            while(Construct != null && !String.IsNullOrEmpty(Construct.ParentID)) {
                if (FolderDictionary.ContainsKey(Construct.ParentID)) {
                   FolderConstruct TheFolder = FolderDictionary[Construct.ParentID];
                   FoldersInUserPath.Add(new AutomationObjectInfoConstruct(TheFolder));
                   Construct = TheFolder;
                } else if (Construct.ParentID.ToLower() == StringManager.USERS_ROOTNODE_ID.ToLower()) {
                   AutomationObjectInfoConstruct TheFolder = null;
                   TheFolder = new AutomationObjectInfoConstruct();
                   TheFolder.ID = StringManager.USERS_ROOTNODE_ID;
                   TheFolder.ParentID = String.Empty;
                   TheFolder.Name = StringManager.USERS_ROOTNODE_CAPTION;
                   TheFolder.AutomationObjectType = ConstructType.Folder;
                   TheFolder.CreatedBy = ServerConstants.c_BuiltInHLUser;
                   FoldersInUserPath.Add(TheFolder);
                   Construct = null;
                }
                else {
                   // A parent that is neither a known folder nor the users root stops the walk, so
                   // the path ends at the last folder that was found.
                   Construct = null;
                }
            }

            // These three fields are set only after the walk finishes, so an exception anywhere
            // above leaves all of them unset in the returned response.
            Response.User = TheUser;
            Response.FoldersInUserPath = FoldersInUserPath;
            Response.UserGroupInfos = UserGroupInfos;
         }
            catch(Exception ex) {
            // The exception is passed along with this server's event log source name. The response
            // goes back holding whatever was set before the failure.
            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
         }
         return Response;
      }

      /// <summary>
      /// Determines whether an object exist in the system.
      /// </summary>
      /// <param name="Request">The request.</param>
      /// <param name="theSession">The <see cref="Session"/>.</param>
      public QueryDoesObjectExistResponseMessage QueryDoesObjectExistRequest(QueryDoesObjectExistRequestMessage Request, BPAManagementServerSession theSession) {
         WCFDebuggingFunnel(theSession);
         ResetSessionTimeout(theSession);
         QueryDoesObjectExistResponseMessage Response = new QueryDoesObjectExistResponseMessage();
         SetDefaultResponseMessage(Request, Response);
         try {
            if(!IsValidLicense()) {
               Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
               return Response;
            }
            // With a folder ID, the check is limited to that folder. FindLocallyUniqueName is
            // asked for a name for this type, and any return that differs from the requested name
            // is read as meaning the name is taken.
            if(!String.IsNullOrWhiteSpace(Request.FolderID)) {
               String ParentFolderId = Request.FolderID;
               ConstructType TheType = Request.Type;
               string name = Request.Name;
               string LocalName = FindLocallyUniqueName(ParentFolderId, name, TheType);
               // Example: if the call returns the requested name unchanged, Result is false; any
               // other string makes Result true.
               if(LocalName == name) Response.Result = false;
               else Response.Result = true;
            }
            else {
               // Without a folder ID, the search covers every info of the requested type. It uses
               // exact, case-sensitive name equality and stops at the first match; an empty
               // collection leaves Result false.
               Response.Result = false;
               ConstructCollection Objects = m_DataManager.GetAllConstructInfos(Request.Type);
               for(int objIdx = 0; objIdx < Objects.Count; objIdx++) {
                  AutomationObjectInfoConstruct ObjectInfo = (AutomationObjectInfoConstruct)Objects[objIdx];
                  if(ObjectInfo.Name == Request.Name) {
                     Response.Result = true;
                     break;
                  }
               }
            }
         }
         catch(Exception ex) {
            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
         }
         return Response;
      }

      /// <summary>
      /// Trims the requested logging table.
      /// </summary>
      /// <param name="Request">The request.</param>
      /// <param name="theSession">The <see cref="Session"/>.</param>
      public TrimLoggingTableResponseMessage TrimLoggingTableRequest(TrimLoggingTableRequestMessage Request, BPAManagementServerSession theSession) {
         WCFDebuggingFunnel(theSession);
         ResetSessionTimeout(theSession);
         TrimLoggingTableResponseMessage Response = new TrimLoggingTableResponseMessage();
         SetDefaultResponseMessage(Request, Response);
         try {
            if(!IsValidLicense()) {
               Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
               return Response;
            }
            // The session user is read again from the data store. An account removed since login
            // is refused with DoesNotExist before the permission check runs.
            UserConstruct SessionUser = (UserConstruct) m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
            if(SessionUser == null) {
               Response.ResponseErrorText = Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
               Response.ResponseResult = false;
               Response.ResponseResultType = ResponseResultTypes.DoesNotExist;
               return Response;
            }
            // Trimming requires the Administrator system permission, not the
            // ModifyServerProperties permission that the data store handlers below check.
            if(!ValidateSystemOperation(SessionUser.ID, SystemPermissionType.Administrator)) {
               Response.ResponseErrorText = Resources.YouDoNotHaveTheRightsToCompleteThisAction;
               Response.ResponseResultType = ResponseResultTypes.NoRightsToComplete;
               Response.ResponseResult = false;
               return Response;
            }
            // Each table kind maps to exactly one clear call, and every call is given
            // String.Empty. A value not listed here matches no case, so nothing is cleared and the
            // response keeps its defaults.
            switch(Request.TableToTrim) {
               case TableToTrim.ExecutionEvent:
                  m_DataManager.ClearExecutionEvents(String.Empty);
                  break;
               case TableToTrim.Instance:
                  m_DataManager.ClearInstances(String.Empty);
                  break;
               case TableToTrim.TaskStepEvent:
                  m_DataManager.ClearTaskStepEvents(String.Empty);
                  break;
               case TableToTrim.AuditEvent:
                  m_DataManager.ClearAuditEvents(String.Empty);
                  break;
            }
         }
         catch(Exception ex) {
            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
         }
         return Response;
      }

      /// <summary>
      /// Determines whether the requested operation requires BPAServer tables to be created.
      /// </summary>
      /// <param name="Request">The request.</param>
      /// <param name="theSession">The <see cref="Session"/>.</param>
      /// <returns></returns>
      public QueryDoTablesExistResponseMessage QueryDoTablesExistRequest(QueryDoTablesExistRequestMessage Request, BPAManagementServerSession theSession) {
         WCFDebuggingFunnel(theSession);
         ResetSessionTimeout(theSession);
         QueryDoTablesExistResponseMessage Response = new QueryDoTablesExistResponseMessage();
         SetDefaultResponseMessage(Request, Response);
         try {
            if(!IsValidLicense()) {
               Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
               return Response;
            }
            // This handler and the next three data store handlers all require
            // ModifyServerProperties.
            if(!ValidateSystemOperation(theSession.User.ID, SystemPermissionType.ModifyServerProperties)) {
               Response.ResponseErrorText = Resources.YouDoNotHaveTheRightsToCompleteThisAction;
               Response.ResponseResultType = ResponseResultTypes.NoRightsToComplete;
               Response.ResponseResult = false;
               return Response;
            }
            // The previous store settings play no part in the query. They are only echoed back
            // alongside the current settings.
            String CurrentConnectionString = Request.CurrentConnectionString;
            DataStoreType CurrentDataStoreType = Request.CurrentDataStoreType;
            String PreviousConnectionString = Request.PreviousConnectionString;
            DataStoreType PreviousDataStoreType = Request.PreviousDataStoreType;
            Boolean TablesExist = false;
            bool couldConnectToDatastore = false;
            // A failure in the bridge is swallowed. The two flags then stay false unless the
            // bridge set them before throwing, so the client sees a failed probe rather than an
            // error.
            try {
               m_CommBridge.QueryDoTablesExist(CurrentDataStoreType, CurrentConnectionString, out couldConnectToDatastore, out TablesExist);
            }
            catch(Exception) {
               // We do not need to preform exception handling, we are just testing for the existance of the tables using the
               // new data store.
            }
            Response.CurrentConnectionString = CurrentConnectionString;
            Response.CurrentDataStoreType = CurrentDataStoreType;
            Response.PreviousConnectionString = PreviousConnectionString;
            Response.PreviousDataStoreType = PreviousDataStoreType;
            // Result is false both when the store is unreachable and when it has no tables. This
            // flag is what lets the client tell those two cases apart.
            Response.CouldConnectToDatastore = couldConnectToDatastore;
            Response.Result = TablesExist;
         }
         catch(Exception ex) {
            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
         }
         return Response;
      }

      /// <summary>
      /// Requests that the database tables be created for the passed in configuration information.
      /// </summary>
      /// <param name="Request">The request.</param>
      /// <param name="theSession">The <see cref="Session"/>.</param>
      /// <returns></returns>
      public CreateDatabaseTablesResponseMessage CreateDatabaseTablesRequest(CreateDatabaseTablesRequestMessage Request, BPAManagementServerSession theSession) {
         WCFDebuggingFunnel(theSession);
         ResetSessionTimeout(theSession);
         CreateDatabaseTablesResponseMessage Response = new CreateDatabaseTablesResponseMessage();
         SetDefaultResponseMessage(Request, Response);
         try {
            if(!IsValidLicense()) {
               Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
               return Response;
            }
            if(!ValidateSystemOperation(theSession.User.ID, SystemPermissionType.ModifyServerProperties)) {
               Response.ResponseErrorText = Resources.YouDoNotHaveTheRightsToCompleteThisAction;
               Response.ResponseResultType = ResponseResultTypes.NoRightsToComplete;
               Response.ResponseResult = false;
               return Response;
            }
            String CurrentConnectionString = Request.CurrentConnectionString;
            DataStoreType CurrentDataStoreType = Request.CurrentDataStoreType;
            String PreviousConnectionString = Request.PreviousConnectionString;
            DataStoreType PreviousDataStoreType = Request.PreviousDataStoreType;
            // Unlike the existence query, a failure here is reported: the response gets Failed and
            // the exception's message. Because the echo below sits after the inner try, the
            // settings are returned on both the success path and the failure path.
            try {
               m_CommBridge.CreateDatabaseTablesRequested(CurrentDataStoreType, CurrentConnectionString);
            }
            catch(Exception ex) {
               // I do not think we should expect any errors while performing this functionality.
               // I think any errors will be serious network\system errors that cannot be dealt with from the server.
               Response.ResponseResult = false;
               Response.ResponseResultType = ResponseResultTypes.Failed;
               Response.ResponseErrorText = ex.Message;
            }
            Response.CurrentConnectionString = CurrentConnectionString;
            Response.CurrentDataStoreType = CurrentDataStoreType;
            Response.PreviousConnectionString = PreviousConnectionString;
            Response.PreviousDataStoreType = PreviousDataStoreType;
         }
         catch(Exception ex) {
            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
         }
         return Response;
      }

      /// <summary>
      /// Requests that we migrate all of the information from the preivous datastore to the current datastore.
      /// </summary>
      /// <param name="Request">The request.</param>
      /// <param name="theSession">The <see cref="Session"/>.</param>
      /// <returns></returns>
      public MigrateFromPreviousToCurrentDataStoreResponseMessage MigrateFromPreviousToCurrentDataStoreRequest(MigrateFromPreviousToCurrentDataStoreRequestMessage Request, BPAManagementServerSession theSession) {
         WCFDebuggingFunnel(theSession);
         ResetSessionTimeout(theSession);     
         MigrateFromPreviousToCurrentDataStoreResponseMessage Response = new MigrateFromPreviousToCurrentDataStoreResponseMessage();
         SetDefaultResponseMessage(Request, Response);
         try {
            // An invalid license returns the response as SetDefaultResponseMessage left it, with
            // no result type set in this method.
            if(!IsValidLicense()) {
               return Response;
            }
            if(!ValidateSystemOperation(theSession.User.ID, SystemPermissionType.ModifyServerProperties)) {
               Response.ResponseErrorText = Resources.YouDoNotHaveTheRightsToCompleteThisAction;
               Response.ResponseResultType = ResponseResultTypes.NoRightsToComplete;
               Response.ResponseResult = false;
               return Response;
            }
            String CurrentConnectionString = Request.CurrentConnectionString;
            DataStoreType CurrentDataStoreType = Request.CurrentDataStoreType;
            String PreviousConnectionString = Request.PreviousConnectionString;
            DataStoreType PreviousDataStoreType = Request.PreviousDataStoreType;
            try {
               // The current pair is passed before the previous pair. The handler itself moves no
               // data; it only forwards both stores' settings to the bridge.
               m_CommBridge.MigrateFromPreviousToCurrentDataStoreRequested(CurrentDataStoreType, CurrentConnectionString, PreviousDataStoreType, PreviousConnectionString);
            }
            catch(Exception ex) {
               // I do not think we should expect any errors while performing this functionality.
               // I think any errors will be serious network\system errors that cannot be dealt with from the server.
               Response.ResponseResult = false;
               // A bridge failure is reported the same way as in table creation, and the
               // connection settings are still echoed afterwards.
               Response.ResponseResultType = ResponseResultTypes.Failed;
               Response.ResponseErrorText = ex.Message;
            }
            Response.CurrentConnectionString = CurrentConnectionString;
            Response.CurrentDataStoreType = CurrentDataStoreType;
            Response.PreviousConnectionString = PreviousConnectionString;
            Response.PreviousDataStoreType = PreviousDataStoreType;
         }
         catch(Exception ex) {
            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
         }
         return Response;
      }

      /// <summary>
      /// Tests the connection to the datastores.
      /// </summary>
      /// <param name="Request">The request.</param>
      /// <param name="theSession">The <see cref="Session"/>.</param>
      /// <returns></returns>
      public TestConnectionToDataStoreResponseMessage TestConnectionToDataStoreRequest(TestConnectionToDataStoreRequestMessage Request, BPAManagementServerSession theSession) {
         WCFDebuggingFunnel(theSession);
         ResetSessionTimeout(theSession);
         TestConnectionToDataStoreResponseMessage Response = new TestConnectionToDataStoreResponseMessage();
         SetDefaultResponseMessage(Request, Response);
         try {
            if(!IsValidLicense()) {
               Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
               return Response;
            }
            if(!ValidateSystemOperation(theSession.User.ID, SystemPermissionType.ModifyServerProperties)) {
               Response.ResponseErrorText = Resources.YouDoNotHaveTheRightsToCompleteThisAction;
               Response.ResponseResultType = ResponseResultTypes.NoRightsToComplete;
               Response.ResponseResult = false;
               return Response;
            }
            // The connection string is decrypted with DecryptWithMostAdvanced before the bridge
            // sees it. The other data store handlers pass their strings on as received.
            String ConnectionString = StringManager.DecryptWithMostAdvanced(Request.ConnectionString);
            DataStoreType DataStoreType = Request.DataStoreType;
            Boolean Result = false;
            try {
               // Result stays false unless the bridge returns true.
               Result = m_CommBridge.TestDataStoreConnectionRequested(DataStoreType, ConnectionString);
            }
            catch(Exception) {
               // I do not think we should expect any errors while performing this functionality.
               // I think any errors will be serious network\system errors that cannot be dealt with from the server.
               // In the event that we do get an error we will offer up the servers functional state to try to determine
               // what the best operation would be to take.
               Response.ResponseResult = false;
               // A bridge failure becomes ServerCommunicationProblem with fixed text, and Result
               // is still assigned its false value below.
               Response.ResponseErrorText = "Reestablish connection to the Execution Server.";
               Response.ResponseResultType = ResponseResultTypes.ServerCommunicationProblem;

            }
            Response.Result = Result;
         }
         catch(Exception ex) {
            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
         }
         return Response;
      }

      /// <summary>
      /// Validates that the session's user has rights to complete the requested <see cref="ItemPermissionType">operation</see> on the requested item.
      /// </summary>
      /// <param name="Request">The request.</param>
      /// <param name="theSession">The <see cref="Session"/>.</param>
      public ValidateItemPermissionResponseMessage ValidateItemPermissionRequest(ValidateItemPermissionRequestMessage Request, BPAManagementServerSession theSession) {
         WCFDebuggingFunnel(theSession);
         ResetSessionTimeout(theSession);
         ValidateItemPermissionResponseMessage Response = new ValidateItemPermissionResponseMessage();
         SetDefaultResponseMessage(Request, Response);
         try {
            if(!IsValidLicense()) {
               Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
               return Response;
            }
            String ItemID = Request.ItemID;

            // Request.UserID is read but then replaced, so the check is always made for the
            // session's own user.
            String UserID = Request.UserID;
            ItemPermissionType Operation = Request.Operation;
            UserID = theSession.User.ID;
            ObjectConstruct TheObject = null;
            // The built-in root folders have no stored record. Each one gets a bare
            // FolderConstruct carrying only its ID for the permission check.
            if(ItemID == ItemFactory.WorkflowsRootFolderID || ItemID == ItemFactory.TriggersRootFolderID ||
               ItemID == ItemFactory.TasksRootFolderID || ItemID == ItemFactory.ProcessesRootFolderID 
               || ItemID == StringManager.USERS_ROOTNODE_ID || ItemID == ItemFactory.UserGroupsRootFolderID || ItemID == ItemFactory.AgentsRootFolderID || ItemID == ItemFactory.AgentProcessRootFolderID
               || ItemID == ItemFactory.AgentGroupRootFolderID) {
               TheObject = new FolderConstruct();
               TheObject.ID = ItemID;
            }
            else {   
               TheObject = m_DataManager.GetRecord(ItemID);
            }
             
            bool OperationPermitted = false; 
            // An ID with no record is treated as a folder that does not exist yet. The new
            // FolderConstruct takes the request's ItemID and ParentID, because GetRecord could not
            // supply a parent.
            if(TheObject == null) {
               // This object does not exist in the system, this can only work on new folders.
               TheObject = new FolderConstruct();
               TheObject.ID = Request.ItemID;
               TheObject.ParentID = Request.ParentID;
               OperationPermitted = ValidateOperation(TheObject, UserID, Operation);
            }
            else {
               OperationPermitted = ValidateOperation(TheObject, UserID, Operation);
            }
            // A denial sets NoRightsToComplete as well as a false Result. A permitted check leaves
            // the default result type in place.
            if(!OperationPermitted)
               Response.ResponseResultType = ResponseResultTypes.NoRightsToComplete;
            Response.Result = OperationPermitted;
         }
         catch(Exception ex) {
            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
         }
         return Response;
      }
      
      /// <summary>
      /// Validates that the session's user has rights to complete the requested <see cref="SystemPermissionType">operation</see>
      /// </summary>
      /// <param name="Request">The request.</param>
      /// <param name="theSession">The <see cref="Session"/>.</param>
      public ValidateSystemPermissionResponseMessage ValidateSystemPermissionRequest(ValidateSystemPermissionRequestMessage Request, BPAManagementServerSession theSession) {
         WCFDebuggingFunnel(theSession);
         ResetSessionTimeout(theSession);
         ValidateSystemPermissionResponseMessage Response = new ValidateSystemPermissionResponseMessage();
         SetDefaultResponseMessage(Request, Response);
         try {
            // As in the item check, Request.UserID is overwritten with the session user's ID
            // before validation, so callers cannot query another user's rights.
            String UserID = Request.UserID;
            SystemPermissionType Operation = Request.Operation;
            UserID = theSession.User.ID;
            // The answer is returned only through Result. Unlike the item check, a denial here
            // does not change the result type.
            bool result = ValidateSystemOperation(UserID, Operation);
            Response.Result = result;
         }
         catch(Exception ex) {
            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
         }
         return Response;
      }     
   }
}
