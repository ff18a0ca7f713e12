/*
 * Builds and wires the Management Server, then provides the routines that bring its data store
 * online and the lookups used while it runs. The constructor loads the settings first, because the
 * data manager, the WCF and REST services and the Execution Server link are all built from them.
 * It then hands shared references to the helper thread objects: the same data manager, message
 * list and link the server itself uses. The data store routines normalise MySQL connection strings
 * and report connections with the password masked. They also poll until a connection opens, and
 * retry loading the data adapter until it succeeds or SHUTTING_DOWN is set. The helpers map
 * folders to their owning users and gather every exclusion period that applies to a construct.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;

using BelveNex.Communications.Server;
using BelveNex.Utilities.v11;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Revisions;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Triggers;

#endregion Using Directives

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        #region Initialization

        /// <summary>
        /// Creates the Management Server and wires its parts: settings, data manager, logging, WCF, the Execution Server link and the helper threads.
        /// </summary>
        public ManagementServer()
        {
            m_EventLogSourceName = "BelveNex Management Server";

            m_AddCredentialLock = "AddCredentialLock";
            m_AddVaultConnectionLock = "AddVaultConnectionLock";
            m_AddFolderLock = "AddFolderLock";
            m_AddWorkflowLock = "AddWorkflowLock";
            m_AddTaskLock = "AddTaskLock";
            m_AddTriggerLock = "AddTriggerLock";
            m_AddProcessLock = "AddProcessLock";
            m_AddUserGroupLock = "AddUserGroupLock";
            m_AddAgentGroupLock = "AddAgentGroupLock";
            m_AddAgentLock = "AddAgentLock";
            m_RestoreRecycleBinLock = "RestoreRecycleBinLock";

            m_UserIDToLoginAttempts = new Dictionary<String, List<DateTime>>();
            m_OutputWindowMessages = new List<KeyValuePair<UInt32, MessageBase>>();
            m_InstanceIDToTimer = new Dictionary<String, System.Timers.Timer>();

            m_ManagementServerProperties = new ManagementServerPropertiesConstruct();
            // Must run before anything below reads m_ManagementServerProperties, since DataStore,
            // ConnectionString and every service built from the properties depend on what it
            // loads.
            LoadManagementServerProperties();
            LoadCredentialBrokerInfo();
            // Reads the construct filled by LoadCredentialBrokerInfo, so the two calls must stay
            // in this order.
            m_CredentialBrokerClientTimeout = m_CredentialBrokerPropertiesConstruct.CredentialBrokerClientTimeout;

            m_DataManager = new BPAServerDataManager();
            // Any data store type not listed here falls through with no case, and its adapter is
            // not loaded in the constructor.
            switch (m_ManagementServerProperties.DataStore)
            {
                case DataStoreType.MySQLORM:
                case DataStoreType.SQLServerORM:
                case DataStoreType.OracleORM:
                case DataStoreType.PostgreSQLORM:
                    // Start waits for and loads only the other data stores: these are loaded here.
                    m_DataManager.LoadDataAdapter(m_ManagementServerProperties.DataStore, m_ManagementServerProperties.ConnectionString);
                    break;
            }
            m_RevisionManager = new RevisionManager();
            m_ExportManager = new ExportManager();

            m_WCFServer = new BPAManagementServerWCFServer();
            // Both fields hold the same object, so session handling and the WCF server share one
            // instance.
            m_SessionServer = m_WCFServer;
            // One service instance backs both the WCF host and the REST service, so both front
            // ends act on this server through the same object.
            BPAManagementService aService = new BPAManagementService(this, m_WCFServer);
            m_WCFServerHost = new BPAManagementServerWCFServerHost(aService, m_ManagementServerProperties);
            m_RESTService = new BPAManagementService_REST(aService, m_ManagementServerProperties, m_WCFServer);
            // Needs the data manager created above, so it cannot move before that line.
            m_LoggingManager = new LoggingManager(m_DataManager, this);
            m_CommBridge = new ExecutionServerLink(this, m_ManagementServerProperties);

            theCommBridgeInitThread = new CommBridgeInitThread();
            theCommBridgeInitThread.CommBridge = m_CommBridge;

            theTrimMessageQueueThread = new TrimMessageQueueThread();
            // The thread gets the server's own list rather than a copy, so its trimming changes
            // the messages the server holds.
            theTrimMessageQueueThread.OutputWindowMessages = m_OutputWindowMessages;

            theMetricReportingThread = new ManagementServerMetricReportingThread();
            theMetricReportingThread.CommBridge = m_CommBridge;
            theMetricReportingThread.EventLogSourceName = m_EventLogSourceName;

            theDatabaseKeepAliveThread = new DatabaseKeepAliveThread();
            theDatabaseKeepAliveThread.DataManager = m_DataManager;

            theTrimSnapshotsThread = new TrimSnapshotsThread();
            theTrimSnapshotsThread.DataManager = m_DataManager;
        }

        #endregion Initialization

        #region Data Store Start Routines

        /// <summary>
        /// Renames connection string keys to the names used for MySQL, and returns at once for any
        /// other data store.
        /// </summary>
        private void CorrectMySqlConnectionString(ManagementServerPropertiesConstruct Properties)
        {
            if (Properties.DataStore != DataStoreType.MySQL && Properties.DataStore != DataStoreType.MySQLORM) { return; }

            DbConnectionStringBuilder aBuilder = new DbConnectionStringBuilder();
            aBuilder.ConnectionString = Properties.ConnectionString;

            DbConnectionStringBuilder aCorrected = new DbConnectionStringBuilder();
            // Keys are matched without regard to case, and unknown keys are copied unchanged. For
            // example, Server=db1;Uid=app gives Host=db1 and User Id=app. If two source keys map
            // to one name, such as Server and Data Source, the value of the later key wins.
            foreach (String aKey in aBuilder.Keys)
            {
                String aName = aKey;
                switch (aKey.ToLowerInvariant())
                {
                    case "server":
                    case "data source":
                    case "datasource":
                        aName = "Host";
                        break;
                    case "uid":
                    case "user":
                    case "username":
                    case "user name":
                        aName = "User Id";
                        break;
                    case "pwd":
                        aName = "Password";
                        break;
                    case "initial catalog":
                        aName = "Database";
                        break;
                }
                aCorrected[aName] = aBuilder[aKey];
            }
            Properties.ConnectionString = aCorrected.ConnectionString;
        }

        private String GenerateDatastoreConnectionReport(DataStoreType DBType, String ConnectionString)
        {
            DbConnectionStringBuilder aBuilder = new DbConnectionStringBuilder();
            aBuilder.ConnectionString = ConnectionString;
            foreach (String aKey in new String[] { "Password", "Pwd" })
            {
                // Only the values of Password or Pwd are masked, so Pwd=secret is reported as
                // Pwd=*****. The rest of the connection string is shown as it is.
                if (aBuilder.ContainsKey(aKey)) { aBuilder[aKey] = "*****"; }
            }
            return String.Format("Data store: {0}, connection: {1}", DBType, aBuilder.ConnectionString);
        }

        private void WaitForOleDbDatabaseAvailability(String ConnectionString, Boolean Quiet)
        {
            WaitForDatabaseAvailability(DataStoreType.OleDb, ConnectionString, Quiet);
        }

        private void WaitForSQLDatabaseAvailability(String ConnectionString, Boolean Quiet)
        {
            WaitForDatabaseAvailability(DataStoreType.SQLServer, ConnectionString, Quiet);
        }

        private void WaitForMySqlDatabaseAvailability(String ConnectionString, Boolean Quiet)
        {
            WaitForDatabaseAvailability(DataStoreType.MySQL, ConnectionString, Quiet);
        }

        private void WaitForOracleDatabaseAvailability(String ConnectionString, Boolean Quiet)
        {
            WaitForDatabaseAvailability(DataStoreType.Oracle, ConnectionString, Quiet);
        }

        /// <summary>
        /// Waits until a connection to the data store can be opened, or the server shuts down.
        /// </summary>
        private void WaitForDatabaseAvailability(DataStoreType DBType, String ConnectionString, Boolean Quiet)
        {
            // With Quiet true nothing is ever logged. Otherwise only the first failure is written
            // to the event log, so a long outage gives one warning and not one per second.
            Boolean aReported = Quiet;
            while (!SHUTTING_DOWN)
            {
                try
                {
                    using (DbConnection aConnection = BPAServerDataManager.GetConnectionByType(DBType, ConnectionString))
                    {
                        aConnection.Open();
                        // The using block disposes the test connection; only the fact that it
                        // opened matters. If SHUTTING_DOWN is set, the loop also ends without a
                        // connection, and the caller gets no sign of which case happened.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    if (!aReported)
                    {
                        StringManager.GuardedWriteToEventLog(m_EventLogSourceName, String.Format("Waiting for the {0} data store: {1}", DBType, ex.Message), EventLogEntryType.Warning);
                        aReported = true;
                    }
                }
                // Polls once a second, so a shutdown is noticed within about a second plus the
                // time of the last connection attempt.
                Thread.Sleep(1000);
            }
        }

        private String LookupSchemaVersion(DbConnection Connection, DbCommand Command, String CommandText)
        {
            // Expects a closed connection and leaves it open, so the caller owns closing or
            // disposing it.
            Connection.Open();
            Command.Connection = Connection;
            Command.CommandText = CommandText;
            Object aValue = Command.ExecuteScalar();
            // A NULL result or no rows both give an empty string, so callers cannot tell an empty
            // version table from a blank value.
            return (aValue == null || aValue == DBNull.Value) ? String.Empty : aValue.ToString();
        }

        private void SafelyLoadOleDbDatabaseData(String ConnectionString)
        {
            SafelyLoadDatabaseData(DataStoreType.OleDb, ConnectionString);
        }

        private void SafelyLoadSQLDatabaseData(String ConnectionString)
        {
            SafelyLoadDatabaseData(DataStoreType.SQLServer, ConnectionString);
        }

        private void SafelyLoadMySqlDatabaseData(String ConnectionString)
        {
            SafelyLoadDatabaseData(DataStoreType.MySQL, ConnectionString);
        }

        private void SafelyLoadOracleDatabaseData(String ConnectionString)
        {
            SafelyLoadDatabaseData(DataStoreType.Oracle, ConnectionString);
        }

        /// <summary>
        /// Loads the data manager from the data store, retrying while the data store is unavailable.
        /// </summary>
        private void SafelyLoadDatabaseData(DataStoreType DBType, String ConnectionString)
        {
            while (!SHUTTING_DOWN)
            {
                try
                {
                    // Returns as soon as the adapter loads. Each failure is logged, and the next
                    // attempt waits until a plain connection opens. If the connection opens at
                    // once, the load is retried with no pause.
                    m_DataManager.LoadDataAdapter(DBType, ConnectionString);
                    return;
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                    WaitForDatabaseAvailability(DBType, ConnectionString, true);
                }
            }
        }

        #endregion Data Store Start Routines

        #region Helpers

        private Dictionary<String, UserConstruct> GetFolderIDToUser()
        {
            Dictionary<String, UserConstruct> aFolderIDToUser = new Dictionary<String, UserConstruct>();
            ConstructCollection aUsers = m_DataManager.GetAllConstructs(ConstructType.User);
            for (Int32 i = 0; i < aUsers.Count; i++)
            {
                UserConstruct aUser = (UserConstruct)aUsers[i];
                // Each user owns up to four folders. Null or empty IDs are skipped, and if two
                // users list the same folder ID, the user later in the collection wins.
                foreach (String aFolderID in new String[] { aUser.WorkflowFolderID, aUser.TaskFolderID, aUser.ConditionFolderID, aUser.ProcessFolderID })
                {
                    if (!String.IsNullOrEmpty(aFolderID)) { aFolderIDToUser[aFolderID] = aUser; }
                }
            }
            return aFolderIDToUser;
        }

        /// <summary>
        /// The exclusion periods in force for a construct: its own, those of the workflow it runs in, those of the server
        /// and, when IncludeParentFolders, those of the folders above it.
        /// </summary>
        private List<ExclusionPeriod> GetCompositeExclusions(String ConstructID, String WorkflowID, String ServerID, Boolean IncludeParentFolders, ConstructType SourceType)
        {
            // The list is built in order: the construct's own exclusions, then its workflow's,
            // then the server's. Empty WorkflowID or ServerID values skip that source.
            List<ExclusionPeriod> anExclusions = new List<ExclusionPeriod>(m_DataManager.GetAllItemExclusionsForItem(ConstructID, SourceType));
            if (!String.IsNullOrEmpty(WorkflowID)) { anExclusions.AddRange(m_DataManager.GetAllItemExclusionsForItem(WorkflowID, ConstructType.Workflow)); }
            // Server exclusions are looked up with ConstructType.Undefined, since a server is not
            // one of the typed constructs.
            if (!String.IsNullOrEmpty(ServerID)) { anExclusions.AddRange(m_DataManager.GetAllItemExclusionsForItem(ServerID, ConstructType.Undefined)); }

            if (IncludeParentFolders)
            {
                // When the construct itself is not found, no folder exclusions are added.
                ObjectConstruct aConstruct = m_DataManager.GetRecord(ConstructID, SourceType);
                String aParentID = aConstruct == null ? null : aConstruct.ParentID;
                // Walks upward from the nearest folder. For a task in F2 inside F1, whose ParentID
                // is empty, it adds the exclusions of F2 and then F1. The walk also stops at a
                // folder record that cannot be found.
                while (!String.IsNullOrEmpty(aParentID))
                {
                    anExclusions.AddRange(m_DataManager.GetAllItemExclusionsForItem(aParentID, ConstructType.Folder));
                    ObjectConstruct aFolder = m_DataManager.GetRecord(aParentID, ConstructType.Folder);
                    aParentID = aFolder == null ? null : aFolder.ParentID;
                }
            }
            return anExclusions;
        }

        private Boolean IsTriggerTypeLicensed(TriggerType theTriggerType)
        {
            return IsValidLicense();
        }

        #endregion Helpers
    }
}
