using System;
using System.Collections.Generic;
using System.Reflection;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Licensing;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// Base of the BelveNex servers: the parts a server holds and the checks its handlers share
    /// </summary>
    public abstract class ServerBase
    {
        #region Variables

        /// <summary>
        /// the kinds of construct kept in folders
        /// </summary>
        private static readonly ConstructType[] FOLDER_CONTENT_TYPES = { ConstructType.Folder, ConstructType.Workflow, ConstructType.Task, ConstructType.Trigger,
            ConstructType.Schedule, ConstructType.Process, ConstructType.User, ConstructType.UserGroup, ConstructType.Agent, ConstructType.AgentGroup };

        /// <summary>
        /// The field is static, so every server in the process shares one data manager.
        /// </summary>
        protected static IBPAServerDataManager m_DataManager = null;
        protected CommunicationBridgeBase m_CommBridge = null;
        protected LicensingManagerCOMWrapper m_LicenseManager = null;
        protected LoggingManager m_LoggingManager = null;
        protected String m_EventLogSourceName = String.Empty;
        protected ServerPropertiesConstruct m_ServerProperties = null;

        /// <summary>
        /// the WCF server holding the sessions of the server's clients (set when the server is made)
        /// </summary>
        protected BPAManagementServerWCFServer m_SessionServer = null;

        /// <summary>
        /// the settings of the credential broker (loaded by <see cref="LoadCredentialBrokerInfo"/>)
        /// </summary>
        protected CredentialBrokerPropertiesConstruct m_CredentialBrokerPropertiesConstruct = null;

        /// <summary>
        /// how long the credential broker client waits for the broker, in seconds (from the credential broker settings)
        /// </summary>
        protected Int32 m_CredentialBrokerClientTimeout;

        /// <summary>
        /// reported when the credential broker settings cannot be loaded or the broker cannot be asked
        /// </summary>
        protected const String CredentialBrokerClientErrorMessage = "The credential broker could not be reached or its settings could not be loaded: the credentials kept in vaults are not available.";

        /// <summary>
        /// set once the server is stopping; waits and retries give up when it is set
        /// </summary>
        protected volatile Boolean SHUTTING_DOWN = false;

        #endregion Variables

        #region Server Routines

        /// <summary>
        /// starts the server
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// stops the server
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// loads the server properties from the data store
        /// </summary>
        protected virtual void LoadServerProperties()
        {
            m_ServerProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
        }

        /// <summary>
        /// saves the server's settings
        /// </summary>
        protected abstract void SaveServerProperties();

        /// <summary>
        /// loads the settings of the credential broker into m_CredentialBrokerPropertiesConstruct
        /// </summary>
        protected abstract void LoadCredentialBrokerInfo();

        #endregion Server Routines

        #region Response Messages

        /// <summary>
        /// answers Request: copies its IDs to Response and marks Response as successful
        /// </summary>
        protected void SetDefaultResponseMessage(MessageBase Request, ResponseMessageBase Response)
        {
            // The MessageID and ConnectionID are copied so the client can pair the response with
            // its request.
            Response.MessageID = Request.MessageID;
            Response.ConnectionID = Request.ConnectionID;
            Response.ResponseResult = true;
            Response.ResponseResultType = ResponseResultTypes.Success;
            Response.ResponseErrorText = String.Empty;
        }

        /// <summary>
        /// sets the outcome of an open session request: accepted when Reason is NoConnectionRefusal, refused for Reason otherwise
        /// </summary>
        protected void ConfigOpenSessionResponseMessage(ref OpenSessionResponseMessage Response, ConnectionRefusedReason Reason)
        {
            // Only NoConnectionRefusal accepts; every other reason, licence ones included, reports
            // LoginInvalid and Failed.
            Boolean anAccepted = (Reason == ConnectionRefusedReason.NoConnectionRefusal);
            Response.ConnectionRefusedReason = Reason;
            Response.ResponseResult = anAccepted;
            Response.ResponseResultType = anAccepted ? ResponseResultTypes.Success : ResponseResultTypes.LoginInvalid;
            Response.AuthenticationResultCode = anAccepted ? AuthenticationResult.Success : AuthenticationResult.Failed;

            switch (Reason)
            {
                case ConnectionRefusedReason.NoConnectionRefusal:
                    Response.ResponseErrorText = String.Empty;
                    break;
                case ConnectionRefusedReason.InvalidUser:
                    Response.ResponseErrorText = "Unknown user name or wrong password.";
                    break;
                case ConnectionRefusedReason.ExcessivePasswordFailures:
                    Response.ResponseErrorText = "Too many wrong passwords: the user is locked out.";
                    break;
                case ConnectionRefusedReason.UserConnectionsDisabled:
                    Response.ResponseErrorText = "The user is disabled.";
                    break;
                case ConnectionRefusedReason.ConcurrentLoginDisabled:
                    Response.ResponseErrorText = "The user is already logged in from another session.";
                    break;
                case ConnectionRefusedReason.InvalidClient:
                    Response.ResponseErrorText = "This kind of client may not connect.";
                    break;
                case ConnectionRefusedReason.NoLicensesAvailable:
                case ConnectionRefusedReason.MaximumUserSeats:
                    Response.ResponseErrorText = "No licence is available for this connection.";
                    break;
                // Any reason not listed above, including ones added later to
                // ConnectionRefusedReason, gets this generic text.
                default:
                    Response.ResponseErrorText = "The connection failed.";
                    break;
            }
        }

        #endregion Response Messages

        #region Permission Checks

        /// <summary>
        /// whether the user holds the system permission Operation, itself or through a user group it belongs to
        /// </summary>
        protected Boolean ValidateSystemOperation(String UserID, SystemPermissionType Operation)
        {
            HashSet<String> aHolderIDs = GetPermissionHolderIDs(UserID);
            // The user holds the permission if any row held by the user or by one of its groups
            // lists it.
            return m_DataManager.GetAllSystemPermissions().Exists(aPermissions => aHolderIDs.Contains(aPermissions.GroupID) && aPermissions.Permissions.Contains(Operation));
        }

        /// <summary>
        /// whether the user holds the API permission Operation, itself or through a user group it belongs to
        /// </summary>
        protected Boolean ValidateAPIOperation(String UserID, ApiPermissionType Operation)
        {
            HashSet<String> aHolderIDs = GetPermissionHolderIDs(UserID);
            return m_DataManager.GetAllApiPermissions().Exists(aPermissions => aHolderIDs.Contains(aPermissions.GroupID) && aPermissions.Permissions.Contains(Operation));
        }

        /// <summary>
        /// whether the user may carry out Operation on Construct. The item permissions granted on the construct to the user and
        /// to the user groups holding it decide (FullControl grants every operation); a construct with no permission row of its
        /// own takes those of its folder, and so on up the folder tree. A missing construct (null) is refused.
        /// </summary>
        protected Boolean ValidateOperation(ObjectConstruct Construct, String UserID, ItemPermissionType Operation)
        {
            if (Construct == null)
                return false;

            HashSet<String> aHolderIDs = GetPermissionHolderIDs(UserID);
            HashSet<String> aVisitedIDs = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            String anItemID = Construct.ID;
            // The first step uses the construct's own ParentID because the construct itself need
            // not be a folder.
            String aParentID = Construct.ParentID;
            while (true)
            {
                if (!String.IsNullOrEmpty(anItemID))
                {
                    List<ItemPermissionsConstruct> aPermissions = m_DataManager.GetAllItemPermissionsForItem(anItemID);
                    // The nearest item with any permission rows decides alone. If its rows grant
                    // nothing to the user's holders, the answer is false and the folders above are
                    // not consulted.
                    if (aPermissions.Count > 0)
                        return aPermissions.Exists(aPermission => aHolderIDs.Contains(aPermission.GroupID)
                            && (aPermission.Permissions.Contains(Operation) || aPermission.Permissions.Contains(ItemPermissionType.FullControl)));
                }
                // The walk ends refused at a construct with no parent, or at a folder already
                // visited (a loop in the folder tree). Rows found nowhere mean no access.
                if (String.IsNullOrEmpty(aParentID) || !aVisitedIDs.Add(aParentID))
                    return false;
                anItemID = aParentID;
                // From here on only stored folders are followed; a parent that is not a stored
                // folder gives null and ends the walk.
                aParentID = GetParentFolderID(anItemID);
            }
        }

        /// <summary>
        /// whether the user may change Construct as far as its lock goes: it is not locked, or locked by the user;
        /// otherwise Message says who holds the lock
        /// </summary>
        protected Boolean ValidateAutomationConstructForLockedBy(AutomationConstruct Construct, String UserID, ref String Message)
        {
            // A null construct, an unlocked one, or one locked by this user (ID compared ignoring
            // case) passes, and Message is left untouched.
            if (Construct == null || String.IsNullOrEmpty(Construct.LockedBy) || String.Equals(Construct.LockedBy, UserID, StringComparison.OrdinalIgnoreCase))
                return true;

            UserConstruct aLocker = m_DataManager.GetRecord(Construct.LockedBy, ConstructType.User) as UserConstruct;
            // The lock holder's raw ID is shown when no user record exists for it.
            Message = String.Format("'{0}' is locked by {1}.", Construct.Name, aLocker == null ? Construct.LockedBy : aLocker.Name);
            return false;
        }

        /// <summary>
        /// whether the licence enables the API
        /// </summary>
        protected Boolean chkAPIEnabled()
        {
            LicenseKeyInfo anInfo = null;
            // The call is expected to fill anInfo; it starts as null.
            m_LicenseManager.GetLicenseKeyInfo(ref anInfo);
            return anInfo.ApiEnabled;
        }

        /// <summary>
        /// the user and the user groups it belongs to: the holders whose permissions count for it
        /// </summary>
        private HashSet<String> GetPermissionHolderIDs(String UserID)
        {
            // User ID and group IDs share one set compared ignoring case, because permission rows
            // name either kind of holder in GroupID.
            HashSet<String> aHolderIDs = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            aHolderIDs.Add(UserID);

            ConstructCollection aUserGroups = m_DataManager.GetAllConstructs(ConstructType.UserGroup);
            for (Int32 i = 0; i < aUserGroups.Count; i++)
            {
                // Every construct returned for ConstructType.UserGroup must be a
                // UserGroupConstruct, or the cast throws.
                UserGroupConstruct aUserGroup = (UserGroupConstruct)aUserGroups[i];
                if (aUserGroup.UserIDs.Exists(anID => String.Equals(anID, UserID, StringComparison.OrdinalIgnoreCase)))
                    aHolderIDs.Add(aUserGroup.ID);
            }
            return aHolderIDs;
        }

        #endregion Permission Checks

        #region Folders

        /// <summary>
        /// the root folder of the tree a folder is in (the folder itself when it is a root or not stored)
        /// </summary>
        protected String FindRootFolderID(String FolderParentID)
        {
            HashSet<String> aVisitedIDs = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            String aFolderID = FolderParentID;
            // The visited set stops the walk on a loop in the folder tree, and the folder reached
            // last is returned. For example, F3 in F2 in F1, where F1 has no parent, gives F1. A
            // null or empty ID is returned as it is.
            while (!String.IsNullOrEmpty(aFolderID) && aVisitedIDs.Add(aFolderID))
            {
                String aParentID = GetParentFolderID(aFolderID);
                if (String.IsNullOrEmpty(aParentID))
                    break;
                aFolderID = aParentID;
            }
            return aFolderID;
        }

        /// <summary>
        /// whether a construct of a type may be placed in a folder: the folder must be in the tree of the type's root folder
        /// (a folder may be in any tree)
        /// </summary>
        protected Boolean ValidateRootFolder(String FolderID, ConstructType theType)
        {
            String aRootID = FindRootFolderID(FolderID);
            String[] aRootIDs;
            switch (theType)
            {
                case ConstructType.Folder:
                    aRootIDs = new String[] { ItemFactory.WorkflowsRootFolderID, ItemFactory.TasksRootFolderID, ItemFactory.TriggersRootFolderID,
                        ItemFactory.ProcessesRootFolderID, ItemFactory.UsersRootFolderID, ItemFactory.UserGroupsRootFolderID,
                        ItemFactory.AgentsRootFolderID, ItemFactory.AgentProcessRootFolderID, ItemFactory.AgentGroupRootFolderID };
                    break;
                case ConstructType.Workflow:
                    aRootIDs = new String[] { ItemFactory.WorkflowsRootFolderID };
                    break;
                case ConstructType.Task:
                    aRootIDs = new String[] { ItemFactory.TasksRootFolderID };
                    break;
                case ConstructType.Trigger:
                case ConstructType.Schedule:
                    aRootIDs = new String[] { ItemFactory.TriggersRootFolderID };
                    break;
                case ConstructType.Process:
                    aRootIDs = new String[] { ItemFactory.ProcessesRootFolderID };
                    break;
                case ConstructType.User:
                    aRootIDs = new String[] { ItemFactory.UsersRootFolderID };
                    break;
                case ConstructType.UserGroup:
                    aRootIDs = new String[] { ItemFactory.UserGroupsRootFolderID };
                    break;
                case ConstructType.Agent:
                    aRootIDs = new String[] { ItemFactory.AgentsRootFolderID, ItemFactory.AgentProcessRootFolderID };
                    break;
                case ConstructType.AgentGroup:
                    aRootIDs = new String[] { ItemFactory.AgentGroupRootFolderID };
                    break;
                default:
                    return false;
            }
            // IDs are compared ignoring case. A type not listed above is never allowed in any
            // folder.
            return Array.Exists(aRootIDs, anID => String.Equals(anID, aRootID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// a name no construct of a type has anywhere (case ignored): Name itself when it is free, otherwise "Name (n)" with the lowest n that is
        /// </summary>
        protected String FindGloballyUniqueName(String Name, ConstructType theType)
        {
            HashSet<String> aTakenNames = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            foreach (ObjectConstruct aConstruct in m_DataManager.GetAllConstructs(theType))
                aTakenNames.Add(aConstruct.Name ?? String.Empty);

            String aName = Name;
            // Each numbered candidate is built from Name, not from the previous candidate. With
            // "Report" and "Report (1)" taken, the loop gives "Report (2)" rather than "Report (1)
            // (1)".
            for (Int32 aCount = 1; aTakenNames.Contains(aName); aCount++)
                aName = String.Format("{0} ({1})", Name, aCount);
            return aName;
        }

        /// <summary>
        /// the parent of a stored folder (null when the folder is not stored)
        /// </summary>
        private String GetParentFolderID(String FolderID)
        {
            ObjectConstruct aFolder = m_DataManager.GetRecord(FolderID, ConstructType.Folder);
            return aFolder == null ? null : aFolder.ParentID;
        }

        #endregion Folders

        #region Records

        /// <summary>
        /// the open session with the ID, or null
        /// </summary>
        protected BPAManagementServerSession FindSession(String SessionID)
        {
            // Returns null when no open session has the ID.
            return m_SessionServer.GetSessionFromSessionID(SessionID);
        }

        /// <summary>
        /// writes a construct for the user; when it is the server's properties, the server goes on with the new ones
        /// </summary>
        protected void UpdateRecord(ObjectConstruct Construct, String UserID)
        {
            // The data store is written before the in-memory properties change.
            m_DataManager.UpdateRecord(Construct, UserID);
            ServerPropertiesConstruct aServerProperties = Construct as ServerPropertiesConstruct;
            // The properties in use are replaced only when Construct has the ID of the ones
            // loaded, and then by that same object rather than a copy.
            if (aServerProperties != null && m_ServerProperties != null && String.Equals(aServerProperties.ID, m_ServerProperties.ID, StringComparison.OrdinalIgnoreCase))
                m_ServerProperties = aServerProperties;
        }

        /// <summary>
        /// deletes a construct for the user (a folder with everything in it) and logs each deletion; false when it failed
        /// </summary>
        protected Boolean DeleteConstruct(AutomationConstruct Construct, UserConstruct User, String SessionID)
        {
            return DeleteConstruct(Construct, User, SessionID, false);
        }

        /// <summary>
        /// deletes a construct for the user (a folder with everything in it) and logs each deletion; with Permanently it is
        /// deleted for good, else it goes to the recycle bin; false when it failed
        /// </summary>
        protected Boolean DeleteConstruct(AutomationConstruct Construct, UserConstruct User, String SessionID, Boolean Permanently)
        {
            try
            {
                // Contents are deleted before their folder, depth first, in the order of
                // FOLDER_CONTENT_TYPES. The first failing child stops the walk with false, and the
                // deletions already made stay.
                for (Int32 aKind = 0; Construct.Type == ConstructType.Folder && aKind < FOLDER_CONTENT_TYPES.Length; aKind++)
                {
                    foreach (AutomationConstruct aContent in m_DataManager.GetConstructsByParentID(FOLDER_CONTENT_TYPES[aKind], Construct.ID))
                    {
                        if (!DeleteConstruct(aContent, User, SessionID, Permanently))
                            return false;
                    }
                }
                // The last argument is the opposite of Permanently: true sends the construct to
                // the recycle bin.
                m_DataManager.DeleteRecord(Construct.ID, Construct.Type, User.ID, !Permanently);
                // The log entry is written only after the record is deleted, so a failed deletion
                // is not logged.
                m_LoggingManager.LogDeleteEvent(Construct, User, SessionID);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                return false;
            }
        }

        #endregion Records

        #region Properties

        /// <summary>
        /// the task properties in force for a task run by a workflow on an agent: each group of properties comes from
        /// Prototype when specified there, otherwise from the first of the task, the agent, the workflow and the server that specifies it
        /// </summary>
        protected TaskPropertiesConstruct GetCompositeTaskProperties(String TaskID, String AgentID, String WorkflowID, String ServerID, TaskPropertiesConstruct Prototype)
        {
            return GetCompositeProperties(ConstructType.TaskProperties, Prototype, TaskID, AgentID, WorkflowID, ServerID);
        }

        /// <summary>
        /// the workflow properties in force for a workflow: each group of properties comes from Prototype when specified there,
        /// otherwise from the first of the workflow and the server that specifies it
        /// </summary>
        protected WorkflowPropertiesConstruct GetCompositeWorkflowProperties(String WorkflowID, String ServerID, WorkflowPropertiesConstruct Prototype)
        {
            return GetCompositeProperties(ConstructType.WorkflowProperties, Prototype, WorkflowID, ServerID);
        }

        /// <summary>
        /// the agent properties in force for an agent running a workflow: each group of properties comes from Prototype when
        /// specified there, otherwise from the first of the agent, the workflow and the server that specifies it
        /// </summary>
        protected AgentPropertiesConstruct GetCompositeAgentProperties(String AgentID, String WorkflowID, String ServerID, AgentPropertiesConstruct Prototype)
        {
            return GetCompositeProperties(ConstructType.AgentProperties, Prototype, AgentID, WorkflowID, ServerID);
        }

        /// <summary>
        /// the workflow item properties in force for an item of a workflow: each group of properties comes from Prototype when
        /// specified there, otherwise from the first of the item, the workflow and the server that specifies it
        /// </summary>
        protected WorkflowItemPropertiesConstruct GetCompositeWorkflowItemProperties(String WorkflowItemID, String WorkflowID, String ServerID, WorkflowItemPropertiesConstruct Prototype)
        {
            return GetCompositeProperties(ConstructType.WorkflowItemProperties, Prototype, WorkflowItemID, WorkflowID, ServerID);
        }

        /// <summary>
        /// composes properties group by group. A group G is the properties named G..., flagged by GPropertiesSpecified;
        /// GPropertiesInheritancePath names the owner a group was taken from (empty when it comes from Prototype).
        /// </summary>
        private T GetCompositeProperties<T>(ConstructType PropertiesType, T Prototype, params String[] OwnerIDs) where T : ObjectConstruct, new()
        {
            // When Prototype is given, it is the object filled in and returned, so the caller's
            // instance is changed. Only a null Prototype gets a fresh T.
            T aComposite = Prototype ?? new T();
            foreach (PropertyInfo aSpecified in typeof(T).GetProperties())
            {
                if (!aSpecified.Name.EndsWith("PropertiesSpecified") || aSpecified.PropertyType != typeof(Boolean))
                    continue;

                // For example, "XPropertiesSpecified" gives the group "X".
                String aGroup = aSpecified.Name.Substring(0, aSpecified.Name.Length - "PropertiesSpecified".Length);
                PropertyInfo anInheritancePath = typeof(T).GetProperty(aGroup + "PropertiesInheritancePath");
                // Every Boolean GPropertiesSpecified needs a matching GPropertiesInheritancePath
                // on T. The path is cleared first, so a group kept from Prototype, or found on no
                // owner, reports empty.
                anInheritancePath.SetValue(aComposite, String.Empty, null);
                if ((Boolean)aSpecified.GetValue(aComposite, null))
                    continue;

                foreach (String anOwnerID in OwnerIDs)
                {
                    // A null or empty owner ID is skipped without asking the data store, so
                    // callers may pass one for an owner that does not apply.
                    ConstructCollection aStored = String.IsNullOrEmpty(anOwnerID) ? null : m_DataManager.GetConstructsByParentID(PropertiesType, anOwnerID);
                    // Only the first stored properties record of an owner is read. An owner with
                    // no record, or whose record leaves the group unspecified, is passed over.
                    if (aStored == null || aStored.Count == 0 || !(Boolean)aSpecified.GetValue(aStored[0], null))
                        continue;

                    foreach (PropertyInfo aMember in typeof(T).GetProperties())
                    {
                        // Members are matched by name prefix. For a group X, a member XLevel is
                        // copied, but XPropertiesSpecified and XPropertiesInheritancePath are not.
                        // The composite's flag therefore stays as it was, and only the path shows
                        // the group was inherited. Group names must not be the start of one
                        // another, or one group would pull in the other's members.
                        if (aMember.Name.StartsWith(aGroup) && aMember.CanWrite && !aMember.Name.StartsWith(aGroup + "Properties"))
                            aMember.SetValue(aComposite, aMember.GetValue(aStored[0], null), null);
                    }
                    // The first owner in OwnerIDs order that specifies the group wins, and later
                    // owners are not read. The argument order of the callers (for example task,
                    // agent, workflow, server) is the precedence.
                    anInheritancePath.SetValue(aComposite, anOwnerID, null);
                    break;
                }
            }
            return aComposite;
        }

        #endregion Properties
    }
}
