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

        /// <summary>The construct with the given ID, or null.</summary>
        ObjectConstruct GetRecord(String ID, ConstructType theType);

        /// <summary>Adds a construct (events go to their own tables).</summary>
        void CreateRecord(ObjectConstruct Construct);

        /// <summary>Writes a construct, keeping the stored one as a revision; adds it when it is not stored yet.</summary>
        void UpdateRecord(ObjectConstruct Construct, String UserID);

        /// <summary>Every construct of a kind.</summary>
        ConstructCollection GetAllConstructs(ConstructType theType);

        /// <summary>Every construct of a kind, for listings.</summary>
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

        #endregion Folders

        #region Revisions and Events

        /// <summary>How many revisions are kept of each construct by <see cref="TrimSnapshots"/> (0: all).</summary>
        Int32 VersionTrimValue { get; set; }

        /// <summary>Removes the oldest revisions of each construct beyond <see cref="VersionTrimValue"/>.</summary>
        void TrimSnapshots();

        /// <summary>Removes the execution events a WHERE clause selects (all when empty).</summary>
        void ClearExecutionEvents(String WhereClause);

        /// <summary>Removes the instances a WHERE clause selects (all when empty).</summary>
        void ClearInstances(String WhereClause);

        /// <summary>Removes the task step events a WHERE clause selects (all when empty).</summary>
        void ClearTaskStepEvents(String WhereClause);

        /// <summary>Removes the audit events a WHERE clause selects (all when empty).</summary>
        void ClearAuditEvents(String WhereClause);

        #endregion Revisions and Events
    }
}
