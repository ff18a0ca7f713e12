using System;
using System.Collections.Generic;

using BelveNex.Constructs.v11;

namespace BelveNex.BPAServer.DataManager.v11
{
    /// <summary>
    /// The data manager: reads and writes the repository, the events and the revisions in the data store.
    /// </summary>
    public interface IBPAServerDataManager
    {
        #region Data Adapter

        /// <summary>Whether the data manager is connected to a data store with the expected schema.</summary>
        Boolean Initialized { get; }

        /// <summary>Connects the data manager to a data store; checks that it opens and has the expected schema version.</summary>
        void LoadDataAdapter(DataStoreType DataStore, String ConnectionString);

        /// <summary>Disconnects the data manager from its data store.</summary>
        void UnloadDataAdapter();

        /// <summary>Closes the idle connections the provider keeps pooled for the data store.</summary>
        void Flush();

        /// <summary>The system row of the data store.</summary>
        BPASystemConstruct GetBPASystemConstruct();

        #endregion Data Adapter

        #region Records

        /// <summary>The repository object with the given ID and kind (any kind when Undefined), or null.</summary>
        AutomationConstruct GetRecord(String ID, ConstructType theType);

        /// <summary>The repository object with the given ID, of any kind, or null.</summary>
        AutomationConstruct GetRecord(String ID);

        /// <summary>The construct with the given ID and kind (a credential, a vault connection ...), or null.</summary>
        ObjectConstruct GetObjectConstruct(String ID, ConstructType theType);

        /// <summary>Adds a construct (events go to their own tables).</summary>
        void CreateRecord(ObjectConstruct Construct);

        /// <summary>Writes a construct, keeping the stored workflow, task, trigger or process as a revision; adds it when it is not stored yet.</summary>
        void UpdateRecord(ObjectConstruct Construct, String UserID);

        /// <summary>A change a user made: written as <see cref="UpdateRecord"/> writes it.</summary>
        void ManualUpdateRecord(ObjectConstruct Construct, String UserID);

        /// <summary>
        /// Removes a construct; with ToRecycleBin a workflow, task, trigger or process is kept in the recycle bin
        /// (by UserID). With theType Revision, ID names a revision or recycle bin entry, which is removed.
        /// </summary>
        void DeleteRecord(String ID, ConstructType theType, String UserID, Boolean ToRecycleBin);

        /// <summary>Every construct of a kind.</summary>
        ConstructCollection GetAllConstructs(ConstructType theType);

        /// <summary>The constructs of a kind (events: newest first) a condition on their table's columns selects (all when empty).</summary>
        ConstructCollection GetConstructsWithWhereClause(ConstructType theType, String WhereClause);

        /// <summary>A page of <see cref="GetConstructsWithWhereClause"/>: PageSize constructs (0: all) from the MinimumIndex-th (0 first).</summary>
        ConstructCollection GetConstructsWithPagedWhereClause(ConstructType theType, String WhereClause, Int32 PageSize, Int32 MinimumIndex);

        /// <summary>The infos (<see cref="AutomationObjectInfoConstruct"/>) of every construct of a kind, for listings.</summary>
        ConstructCollection GetAllConstructInfos(ConstructType theType);

        /// <summary>The constructs of a kind in a folder.</summary>
        ConstructCollection GetConstructsByParentID(ConstructType theType, String ParentID);

        /// <summary>The infos (<see cref="AutomationObjectInfoConstruct"/>) of the constructs of a kind in a folder.</summary>
        ConstructCollection GetConstructInfosByParentID(ConstructType theType, String ParentID);

        /// <summary>Every workflow; with WithPaths, each with its folder path filled in.</summary>
        ConstructCollection GetAllWorkflows(Boolean WithPaths);

        /// <summary>Every trigger of a trigger kind.</summary>
        ConstructCollection GetAllTriggersByType(TriggerType theTriggerType);

        /// <summary>Every credential.</summary>
        ConstructCollection GetAllCredentialConstructs();

        /// <summary>Every vault connection.</summary>
        ConstructCollection GetAllVaultConnectionConstructs();

        /// <summary>Every grant of system permissions (to users and user groups).</summary>
        List<SystemPermissionsConstruct> GetAllSystemPermissions();

        /// <summary>The item permissions granted on an item (to users and user groups).</summary>
        List<ItemPermissionsConstruct> GetAllItemPermissionsForItem(String ConstructID);

        /// <summary>The item permissions granted on an item to a user or user group, or null.</summary>
        ItemPermissionsConstruct GetItemPermissionsByItemAndGroup(String ConstructID, String GroupID);

        /// <summary>Every grant of API permissions (to users and user groups).</summary>
        List<ApiPermissionsConstruct> GetAllApiPermissions();

        /// <summary>The exclusion periods that apply to an item.</summary>
        List<ExclusionPeriod> GetAllItemExclusionsForItem(String ConstructID, ConstructType theType);

        /// <summary>The user with the given name, or null.</summary>
        UserConstruct GetUserByUsername(String Username);

        /// <summary>The user a login names, or null; the caller checks the password so failures count toward lockout.</summary>
        UserConstruct GetUserByUsernameAndPassword(String Username, String Password);

        /// <summary>The server properties with the given ID, or null.</summary>
        ServerPropertiesConstruct GetServerProperties(String ID);

        #endregion Records

        #region Folders

        /// <summary>Every folder by its ID.</summary>
        FolderDictionaryConstruct BuildFolderDictionary();

        /// <summary>The folder path of a construct ("\Workflows\Sub"), built from a folder dictionary.</summary>
        String BuildFolderPathV2(ObjectConstruct Construct, Dictionary<String, AutomationConstruct> FolderIDToFolder);

        /// <summary>The folder path of an object info ("\Workflows\Sub"), built from a folder dictionary.</summary>
        String BuildFolderPath(AutomationObjectInfoConstruct ObjectInfo, Dictionary<String, AutomationConstruct> FolderIDToFolder);

        /// <summary>The folder path of a construct ("\Workflows\Sub").</summary>
        String GetPath(ObjectConstruct Construct);

        #endregion Folders

        #region Revisions and Events

        /// <summary>How many revisions are kept of each construct by <see cref="TrimSnapshots"/> (0: all).</summary>
        Int32 VersionTrimValue { get; set; }

        /// <summary>When revisions of constructs are kept (the server properties' setting).</summary>
        VersioningBehavior VersionBehavior { get; set; }

        /// <summary>Removes the oldest revisions of each construct beyond <see cref="VersionTrimValue"/>.</summary>
        void TrimSnapshots();

        /// <summary>Removes the oldest revisions of each construct beyond TrimValue (0: none), for the versioning behaviour Behavior.</summary>
        void TrimSnapshots(VersioningBehavior Behavior, Int32 TrimValue);

        /// <summary>The revisions of a construct (not its recycle bin entries), without their packages, newest first.</summary>
        List<SnapshotInfoConstruct> GetConstructSnapshotInfos(String ConstructID, String UserID);

        /// <summary>Sets the comments of a revision.</summary>
        void UpdateSnapshot(String SnapshotID, String Comments);

        /// <summary>The recycle bin entries of a kind of construct (all when Undefined), without their packages, newest first.</summary>
        List<SnapshotInfoConstruct> GetRecycleBinContents(ConstructType theType);

        /// <summary>A revision or recycle bin entry, without its package, or null.</summary>
        SnapshotInfoConstruct GetSnapshotInfo(String SnapshotID);

        /// <summary>A revision or recycle bin entry with its package (the construct as it was), or null.</summary>
        SnapshotConstruct GetSnapshot(String SnapshotID);

        /// <summary>Removes the execution events a condition selects (all when empty).</summary>
        void ClearExecutionEvents(String WhereClause);

        /// <summary>Removes the instances a condition selects (all when empty).</summary>
        void ClearInstances(String WhereClause);

        /// <summary>Removes the task step events a condition selects (all when empty).</summary>
        void ClearTaskStepEvents(String WhereClause);

        /// <summary>Removes the audit events a condition selects (all when empty).</summary>
        void ClearAuditEvents(String WhereClause);

        #endregion Revisions and Events
    }
}
