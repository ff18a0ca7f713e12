/*
 * Runs the management server's lifecycle and answers folder-content queries against the data
 * manager. Start waits for the configured database, checks its schema version (up to ten times,
 * thirty seconds apart), loads the data and properties, imports any bundled sample package, starts
 * the background threads and then opens the WCF endpoints (and the REST service when enabled).
 * Stop sets SHUTTING_DOWN first, so that Start's wait loops can return early, and then saves,
 * flushes and closes in turn. The folder-listing helpers gather construct infos kind by kind, and
 * FindLocallyUniqueName builds on them to pick a free name inside a folder.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Diagnostics;
using System.Threading;

using BelveNex.Communications.Server;

using BelveNex.Utilities.v11;

using BelveNex.Constructs.v11;

using BelveNex.Messages.WCF;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Migration.v11;

using BelveNex.Revisions;

using BelveNex.Triggers;
using BelveNex.Triggers.Stock.Runtime;
using BelveNex.Triggers.Stock.UI;

using BelveNex.Licensing;

#endregion Using Directives

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        #region Constants

        /// <summary>
        /// 55 * 1000 milliseconds, that is 55,000 ms or 55 seconds.
        /// </summary>
        private const Int32 RECEIVE_TIMEOUT = 55 * 1000;
        private const String WAIT_FOR_DEBUGGER_INPUTFILENAME = "BPASMAN_Debug_WaitForDebugger.xml";
        private const Int32 WAIT_FOR_DEBUGGER_TIMEPERIOD = 10000; // 10 seconds
        private const String MESSAGEPROCESSING_PROFILING_INPUTFILENAME = "BPASMAN_Debug_MessageProcessingProfiling.xml";
        private const String MESSAGEPROCESSING_PROFILING_OUTPUTFILENAME = "[BPASMAN - Message Processing profile].txt";

        #endregion Constants

        #region Variables

        private BPAManagementServerWCFServer m_WCFServer;
        private BPAManagementServerWCFServerHost m_WCFServerHost;
        private BPAManagementService_REST m_RESTService;
        private ExportManager m_ExportManager;
        public RevisionManager m_RevisionManager;

        private ManagementServerPropertiesConstruct m_ManagementServerProperties;

        private CommBridgeInitThread theCommBridgeInitThread;

        private TrimMessageQueueThread theTrimMessageQueueThread;

        private ManagementServerMetricReportingThread theMetricReportingThread;

        private DatabaseKeepAliveThread theDatabaseKeepAliveThread;

        private TrimSnapshotsThread theTrimSnapshotsThread;

        /// <summary>
        /// Output window messages paired with a numeric index; m_OutputWindowMessagesMaxIndex holds
        /// the highest index handed out so far.
        /// </summary>
        private List<KeyValuePair<UInt32, MessageBase>> m_OutputWindowMessages;
        private UInt32 m_OutputWindowMessagesMaxIndex;

        /// <summary>
        /// Maps an instance ID string to its own System.Timers.Timer.
        /// </summary>
        private Dictionary<String, System.Timers.Timer> m_InstanceIDToTimer;

        private Boolean DataConnectionEstablished;

        private Boolean m_Block;

        private String m_ForecastRequestsLog;
        private Int32 m_ForecastRequestsLogCounter;

        private Boolean m_CalendarUpdating;

        private Boolean USE_ASYNC_COMMBRIDGE = true;

        #region Object Locks

        private String m_AddCredentialLock;
        private String m_AddVaultConnectionLock;
        private String m_AddFolderLock;
        private String m_AddWorkflowLock;
        private String m_AddTaskLock;
        private String m_AddTriggerLock;
        private String m_AddProcessLock;
        private String m_AddUserGroupLock;
        private String m_AddAgentGroupLock;
        private String m_AddAgentLock;
        private String m_RestoreRecycleBinLock;
        /// <summary>
        /// The only lock here that is a readonly Object; it goes with m_CalendarUpdating.
        /// </summary>
        private readonly Object m_CalendarUpdatingLock = new Object();

        #endregion Object Locks

        #region User Login Checks
        /// <summary>
        /// For each user ID, the times of that user's login attempts.
        /// </summary>
        private Dictionary<String, List<DateTime>> m_UserIDToLoginAttempts;
        #endregion

        #endregion Variables

        #region Server Base Overridden Routines

        #region Start
        /// <summary>
        /// Startup runs in a fixed order: datastore readiness and schema check (only when the data
        /// manager is not yet initialized), server properties, samples, licensing and logging,
        /// background threads, and last the network endpoints, so clients can connect only after
        /// the data is loaded.
        /// </summary>
        public override void Start()
        {
            Thread.Sleep(2);

            String aReport = String.Empty;

            // The name and version string go to the event log before any database work, so a
            // startup that hangs below can still be traced.
            aReport = String.Format("{0} (v{1}) starting...", m_EventLogSourceName, "22.1.0.64");
            StringManager.GuardedWriteToEventLog(m_EventLogSourceName, aReport, EventLogEntryType.Information);

            // Seeded with the expected version, so the check at the end of the block is skipped
            // when the data manager is already initialized.
            String aSchemaVersion = BPAServerDataManager.SCHEMA_VERSION;

            DataStoreType aDBType = m_ManagementServerProperties.DataStore;
            // Runs before the connection string is read, so the report and every connection below
            // use the corrected value.
            CorrectMySqlConnectionString(m_ManagementServerProperties);
            String aConnectionString = m_ManagementServerProperties.ConnectionString;

            aReport = GenerateDatastoreConnectionReport(aDBType, aConnectionString);
            StringManager.GuardedWriteToEventLog(m_EventLogSourceName, aReport, EventLogEntryType.Information);

            ServerPropertiesConstruct aServerProperties;

            if (!m_DataManager.Initialized)
            {
                // Each branch blocks until its kind of database can be reached. Any other
                // DataStoreType skips the wait.
                switch (aDBType)
                {
                    case DataStoreType.Access:
                    case DataStoreType.OleDb:
                        WaitForOleDbDatabaseAvailability(aConnectionString, false);
                        break;
                    case DataStoreType.SQLServer:
                        WaitForSQLDatabaseAvailability(aConnectionString, false);
                        break;
                    case DataStoreType.MySQL:
                        WaitForMySqlDatabaseAvailability(aConnectionString, false);
                        break;
                    case DataStoreType.Oracle:
                        WaitForOracleDatabaseAvailability(aConnectionString, false);
                        break;
                    default:
                        break;
                }

                // The wait above can end because Stop set SHUTTING_DOWN; in that case startup
                // quits quietly.
                if (SHUTTING_DOWN) { return; }

                Int32 aSchemaVersionCheckingAttempt = 0;

                // Up to 10 attempts. A match ends the loop at once by setting the counter to 10.
                // Each mismatch waits 30 seconds, so the longest wait is about 10 × 30 = 300
                // seconds.
                while (aSchemaVersionCheckingAttempt < 10)
                {
                    DbConnection aConnection = null;
                    DbCommand aCommand = null;
                    String aCommandText = String.Empty;

                    switch (aDBType)
                    {
                        case DataStoreType.Access:
                        case DataStoreType.OleDb:
                            aCommandText = "SELECT SchemaVersion FROM bpasystem";
                            aConnection = new System.Data.OleDb.OleDbConnection(aConnectionString);
                            aCommand = new System.Data.OleDb.OleDbCommand();
                            break;
                        case DataStoreType.SQLServer:
                            aCommandText = "SELECT SchemaVersion FROM bpasystem";
                            aConnection = new System.Data.SqlClient.SqlConnection(aConnectionString);
                            aCommand = new System.Data.SqlClient.SqlCommand();
                            break;
                        case DataStoreType.MySQL:
                            aCommandText = "SELECT SchemaVersion FROM bpasystem";
                            aConnection = new Devart.Data.MySql.MySqlConnection(aConnectionString);
                            aCommand = new Devart.Data.MySql.MySqlCommand();
                            break;
                        case DataStoreType.Oracle:
                            // Oracle needs the quoted names, because its identifiers are case
                            // sensitive only when quoted; the other providers share one plain
                            // query.
                            aCommandText = "SELECT \"SchemaVersion\" FROM \"bpasystem\"";
                            aConnection = new Oracle.ManagedDataAccess.Client.OracleConnection(aConnectionString);
                            aCommand = new Oracle.ManagedDataAccess.Client.OracleCommand();
                            break;
                    }

                    try
                    {
                        aSchemaVersion = LookupSchemaVersion(aConnection, aCommand, aCommandText);
                    }
                    catch
                    {
                        aSchemaVersion = String.Empty;
                    }
                    finally
                    {
                        // The null check covers a DataStoreType with no case above, where no
                        // connection or command is created.
                        if (aConnection != null)
                        {
                            if (aConnection.State == ConnectionState.Open) { aConnection.Close(); }
                            aConnection.Dispose();
                            aCommand.Dispose();
                        }
                    }

                    if (aSchemaVersion != BPAServerDataManager.SCHEMA_VERSION)
                    {
                        // Only the first mismatch is reported, so ten retries do not flood the
                        // event log with the same exception.
                        if (aSchemaVersionCheckingAttempt == 0) { ExceptionManager.HandleServerException(m_EventLogSourceName, new Exception("Schema version mismatch")); }

                        // The 30-second pause is 30 sleeps of one second each, so a shutdown is
                        // noticed within about a second.
                        for (Int32 i = 0; i < 30; i++)
                        {
                            if (SHUTTING_DOWN) { return; }
                            Thread.Sleep(1000);
                        }
                        aSchemaVersionCheckingAttempt++;
                    }
                    else { aSchemaVersionCheckingAttempt = 10; }
                }

                // After all attempts the version still differs: an error is logged and
                // DataMisalignedException is thrown, which stops startup before any data is
                // loaded.
                if (aSchemaVersion != BPAServerDataManager.SCHEMA_VERSION)
                {
                    aReport = String.Format(BelveNex.BPAServer.Management.Properties.Resources.CannotContinueLoadingAtThisTimeSchemaDifference, m_EventLogSourceName, "BelveNex Execution Server");
                    StringManager.GuardedWriteToEventLog(m_EventLogSourceName, aReport, EventLogEntryType.Error);

                    throw new DataMisalignedException();
                }

                // Loading happens only after the schema is confirmed, using the loader that
                // matches the datastore type.
                switch (aDBType)
                {
                    case DataStoreType.Access:
                    case DataStoreType.OleDb:
                        SafelyLoadOleDbDatabaseData(aConnectionString);
                        break;
                    case DataStoreType.SQLServer:
                        SafelyLoadSQLDatabaseData(aConnectionString);
                        break;
                    case DataStoreType.MySQL:
                        SafelyLoadMySqlDatabaseData(aConnectionString);
                        break;
                    case DataStoreType.Oracle:
                        SafelyLoadOracleDatabaseData(aConnectionString);
                        break;
                }

                aReport = BelveNex.BPAServer.Management.Properties.Resources.DataStoreConnected;
                StringManager.GuardedWriteToEventLog(m_EventLogSourceName, aReport, EventLogEntryType.Information);
            }

            LoadServerProperties();
            // The server properties are read back by their fixed GUID after loading and kept in
            // m_ServerProperties for the later steps.
            aServerProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
            m_ServerProperties = aServerProperties;

            // Runs before licensing and the network endpoints, so any sample import is finished
            // before clients can connect.
            ImportSamples();

            m_LicenseManager = new LicensingManagerCOMWrapper();
            // The logging manager is given the license manager before it starts.
            m_LoggingManager.LicenseManager = m_LicenseManager;

            m_LoggingManager.Start();

            theCommBridgeInitThread.Start();
            theTrimMessageQueueThread.Start();
            theMetricReportingThread.Start();
            theDatabaseKeepAliveThread.Start();
            theTrimSnapshotsThread.Start();


            // The SSL and certificate settings come from the loaded server properties and must be
            // set before Init, which builds the service hosts.
            m_WCFServerHost.UseSecurity = aServerProperties.UseSSL;
            m_WCFServerHost.CertStoreLocation = aServerProperties.CertStoreLocation;
            m_WCFServerHost.CertStoreName = aServerProperties.CertStoreName;
            m_WCFServerHost.CertSearchType = aServerProperties.CertSearchType;
            m_WCFServerHost.CertSearchValue = aServerProperties.CertSearchValue;
            m_WCFServerHost.Init();

            // The TCP and HTTP hosts built by the host object are handed to the WCF server, which
            // opens and closes them from here on.
            m_WCFServer.TCPServiceHost = m_WCFServerHost.TCPServiceHost;
            m_WCFServer.HTTPServiceHost = m_WCFServerHost.HTTPServiceHost;

            // Once its hosts are handed over the host object is released; after this Start, the
            // field is null.
            m_WCFServerHost = null;

            

            m_WCFServer.Open();

            // The REST service is started only when InfoManagerConstants.MASTER_SWITCH is set.
            if (InfoManagerConstants.MASTER_SWITCH)
            {
                m_RESTService.Init();
                m_RESTService.Open();
            }

            aReport = String.Format(BelveNex.BPAServer.Management.Properties.Resources.OnlineAndFullyOperational, m_EventLogSourceName);
            StringManager.GuardedWriteToEventLog(m_EventLogSourceName, aReport, EventLogEntryType.Information);
        }
        #endregion Start

        #region Stop
        /// <summary>
        /// SHUTTING_DOWN is set first, so that Start's wait and retry loops return early. Then
        /// properties are saved and data flushed before the data adapter is unloaded and the
        /// endpoints closed.
        /// </summary>
        public override void Stop()
        {
            // One try covers every step: an exception at any step skips all later steps, such as
            // stopping the threads, and is only reported.
            try
            {
                SHUTTING_DOWN = true;
            
                SaveServerProperties();
                m_DataManager.Flush();
                m_DataManager.UnloadDataAdapter();
                m_WCFServer.Close();

                m_LoggingManager.Stop();
                theCommBridgeInitThread.Stop();
                theTrimMessageQueueThread.Stop();
                theMetricReportingThread.Stop();
                theDatabaseKeepAliveThread.Stop();
                theTrimSnapshotsThread.Stop();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
        }
        #endregion Stop
        #endregion Server Base Overridden Routines

        /// <summary>
        /// Imports WorkflowSamples.ampkg from the executable folder into the workflows root folder
        /// as templates, then deletes the file so the import happens once. Nothing happens when the
        /// file is absent.
        /// </summary>
        private void ImportSamples()
        {
            String aFilename = Path.Combine(InfoManager.GetExePath(), "WorkflowSamples.ampkg");
            if (File.Exists(aFilename))
            {
                String aSamples = FileUtilities.ReadAllText(aFilename);

                List<String> anExportPackages = new List<String>();
                anExportPackages.Add(aSamples);

                ImportManager anImportManager = new ImportManager();
                anImportManager.DataManager = m_DataManager;
                anImportManager.ImportHelper = this;

                ImportPackagesRequest anImportRequest = new ImportPackagesRequest();
                anImportRequest.PackagesXml = anExportPackages;
                anImportRequest.FolderID = ItemFactory.WorkflowsRootFolderID;
                anImportRequest.FolderContentsType = ConstructType.Template;

                ImportPackagesResponse anImportResponse = null;

                // The first pass returns the conflicts it found. Each one is then set to Override
                // and the request is sent again with those resolutions, so the samples replace any
                // existing items that clash.
                anImportResponse = anImportManager.ImportPackages(anImportRequest, ServerConstants.c_BuiltInHLUser, String.Empty, false);

                foreach (ImportConflict anImportConflict in anImportResponse.ImportConflicts)
                    anImportConflict.ResolutionType = ConflictResolutionType.Override;
                anImportRequest.ImportConflicts = anImportResponse.ImportConflicts;

                anImportResponse = anImportManager.ImportPackages(anImportRequest, ServerConstants.c_BuiltInHLUser, String.Empty, false);

                // The import manager's links to the data manager and to this server are cleared
                // once the import is done.
                anImportManager.DataManager = null;
                anImportManager.ImportHelper = null;

                StringManager.GuardedWriteToEventLog(m_EventLogSourceName, "Samples imported.", EventLogEntryType.Information);

                FileUtilities.Delete(aFilename);
            }
        }

        #region Management Server Property Routines

        #region new pattern


        /// <summary>
        /// Reads the management properties from ManagementServer.config.xml in the server database
        /// folder, the same file SaveServerProperties writes.
        /// </summary>
        protected void LoadManagementServerProperties()
        {
            m_ManagementServerProperties.LoadFromXml(InfoManager.ServerDatabaseFolder + "\\ManagementServer.config.xml");
        }

        protected override void LoadServerProperties()
        {
            base.LoadServerProperties();
        }

        /// <summary>
        /// Writes only the management server properties, not the base server properties, to
        /// ManagementServer.config.xml.
        /// </summary>
        protected override void SaveServerProperties()
        {
            m_ManagementServerProperties.SaveToXml(InfoManager.ServerDatabaseFolder + "\\ManagementServer.config.xml");
        }
        #endregion

        #endregion Management Server Property Routines

        #region Old Patterns

        /// <summary>
        /// Returns ConstructName if no item of that type in the folder has it; otherwise it appends
        /// " (n)". Example: with "Report" and "Report (1)" present, the first pass moves to "Report
        /// (1)" and then on to "Report (2)". The do-while repeats whole passes until one pass finds
        /// no match, so the order of items does not matter.
        /// </summary>
        public String FindLocallyUniqueName(String FolderID, String ConstructName, ConstructType ConstructType)
        {
            // Passing the type limits most kinds fetched; folders are always fetched, so the type
            // check in the loop is still needed.
            List<AutomationObjectInfoConstruct> anAOIs = GetObjectInfosOfFolderContents(FolderID, ConstructType);

            Int32 aCount = 0;

            String aName = ConstructName;

            Boolean aFound;
            do
            {
                aFound = false;
                foreach (AutomationObjectInfoConstruct anAOI in anAOIs)
                {
                    if (anAOI.AutomationObjectType == ConstructType)
                    {
                        if (anAOI.Name == aName)
                        {
                            aCount++;
                            aName = String.Format("{0} ({1})", ConstructName, aCount.ToString());
                            aFound = true;

                        }
                    }
                }
            }
            while (aFound);

            return aName;
        }

        /// <summary>
        /// ConstructType.Undefined makes the private overload return the infos of every kind it
        /// handles.
        /// </summary>
        public List<AutomationObjectInfoConstruct> GetObjectInfosOfFolderContents(String FolderID)
        {
            return GetObjectInfosOfFolderContents(FolderID, ConstructType.Undefined);
        }
        /// <summary>
        /// Results are in a fixed order: folders first, then each other kind in turn. Folders are
        /// always included whatever theType is, and any other kind is added only when theType is
        /// that kind or Undefined.
        /// </summary>
        private List<AutomationObjectInfoConstruct> GetObjectInfosOfFolderContents(String FolderID, ConstructType theType)
        {
            List<AutomationObjectInfoConstruct> anInfos = new List<AutomationObjectInfoConstruct>();
            Dictionary<String, UserConstruct> aUserStore = null;

            ConstructCollection aContructCollection = m_DataManager.GetConstructInfosByParentID(ConstructType.Folder, FolderID);

            for (Int32 i = 0; i < aContructCollection.Count; i++)
            {
                AutomationObjectInfoConstruct anAutomationObjectInfo = (AutomationObjectInfoConstruct)aContructCollection[i];
                // The folder-to-user map is loaded lazily, only when at least one folder exists,
                // and at most once per call.
                if (aUserStore == null) { aUserStore = GetFolderIDToUser(); }
                // A folder whose ID is a key in the map is linked to a user, and that user's name
                // is put in its MetaData for display.
                if (aUserStore.ContainsKey(anAutomationObjectInfo.ID))
                {
                    UserConstruct aUserConstruct = aUserStore[anAutomationObjectInfo.ID];
                    anAutomationObjectInfo.MetaData = String.Format(BelveNex.BPAServer.Management.Properties.Resources.LinkedToUser, aUserConstruct.Name);
                }
                anInfos.Add(anAutomationObjectInfo);
            }
            if ((theType == ConstructType.Template) || (theType == ConstructType.Undefined))
            {
                ConstructCollection aContructCollectionTemplates = m_DataManager.GetConstructInfosByParentID(ConstructType.Template, FolderID);
                for (Int32 j = 0; j < aContructCollectionTemplates.Count; j++)
                {
                    AutomationObjectInfoConstruct aTemplateInfo = (AutomationObjectInfoConstruct)aContructCollectionTemplates[j];
                    anInfos.Add(aTemplateInfo);
                }
            }
            if ((theType == ConstructType.ValueList) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionValueLists = m_DataManager.GetConstructInfosByParentID(ConstructType.ValueList, FolderID);
                for (Int32 l = 0; l < aContructCollectionValueLists.Count; l++)
                {
                    AutomationObjectInfoConstruct aValueListInfo = (AutomationObjectInfoConstruct)aContructCollectionValueLists[l];
                    anInfos.Add(aValueListInfo);
                }
            }

            if ((theType == ConstructType.ExecutionEnvironment) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionExecEnv = m_DataManager.GetConstructInfosByParentID(ConstructType.ExecutionEnvironment, FolderID);
                for (Int32 l = 0; l < aContructCollectionExecEnv.Count; l++)
                {
                    AutomationObjectInfoConstruct anExecEnvInfos = (AutomationObjectInfoConstruct)aContructCollectionExecEnv[l];
                    anInfos.Add(anExecEnvInfos);
                }
            }

            if ((theType == ConstructType.Trigger) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionTriggers = m_DataManager.GetConstructInfosByParentID(ConstructType.Trigger, FolderID);
                for (Int32 m = 0; m < aContructCollectionTriggers.Count; m++)
                {
                    AutomationObjectInfoConstruct aTriggerInfo = (AutomationObjectInfoConstruct)aContructCollectionTriggers[m];
                    anInfos.Add(aTriggerInfo);
                }
            }

            // Workflows, tasks and processes are handled by one loop, added in that order, each
            // under the same type filter as the kinds above.
            foreach (ConstructType aKind in new ConstructType[] { ConstructType.Workflow, ConstructType.Task, ConstructType.Process })
            {
                if ((theType == aKind) || (theType == ConstructType.Undefined))
                {
                    foreach (AutomationObjectInfoConstruct anInfo in m_DataManager.GetConstructInfosByParentID(aKind, FolderID))
                        anInfos.Add(anInfo);
                }
            }

            if ((theType == ConstructType.User) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionUsers = m_DataManager.GetConstructInfosByParentID(ConstructType.User, FolderID);
                for (Int32 n = 0; n < aContructCollectionUsers.Count; n++)
                {
                    AutomationObjectInfoConstruct aUserInfo = (AutomationObjectInfoConstruct)aContructCollectionUsers[n];
                    anInfos.Add(aUserInfo);
                }
            }

            if ((theType == ConstructType.UserGroup) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionUserGroups = m_DataManager.GetConstructInfosByParentID(ConstructType.UserGroup, FolderID);
                for (Int32 o = 0; o < aContructCollectionUserGroups.Count; o++)
                {
                    AutomationObjectInfoConstruct aUserGroupInfo = (AutomationObjectInfoConstruct)aContructCollectionUserGroups[o];
                    anInfos.Add(aUserGroupInfo);
                }
            }

            if ((theType == ConstructType.AgentGroup) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionAgentGroups = m_DataManager.GetConstructInfosByParentID(ConstructType.AgentGroup, FolderID);
                for (Int32 p = 0; p < aContructCollectionAgentGroups.Count; p++)
                {
                    AutomationObjectInfoConstruct anAgentGroupInfo = (AutomationObjectInfoConstruct)aContructCollectionAgentGroups[p];
                    anInfos.Add(anAgentGroupInfo);
                }
            }

            if ((theType == ConstructType.Credential) || (theType == ConstructType.Undefined))
            {
                ConstructCollection aContructCollectionCredentials = m_DataManager.GetConstructInfosByParentID(ConstructType.Credential, FolderID);
                for (Int32 p = 0; p < aContructCollectionCredentials.Count; p++)
                {
                    AutomationObjectInfoConstruct aCredentialInfo = (AutomationObjectInfoConstruct)aContructCollectionCredentials[p];
                    anInfos.Add(aCredentialInfo);
                }
            }

            return anInfos;
        }

        /// <summary>
        /// Like GetObjectInfosOfFolderContents but returns full constructs from
        /// GetConstructsByParentID instead of infos. Folders are always included, and the other
        /// kinds covered here only when theType matches them or is Undefined.
        /// </summary>
        private List<AutomationConstruct> GetFolderContents(String FolderID, ConstructType theType)
        {
            List<AutomationConstruct> anAutomationConstructs = new List<AutomationConstruct>();
            Dictionary<String, UserConstruct> aUserStore = null;

            ConstructCollection aContructCollection = m_DataManager.GetConstructsByParentID(ConstructType.Folder, FolderID);

            for (Int32 i = 0; i < aContructCollection.Count; i++)
            {
                AutomationConstruct anAutomationObject = (AutomationConstruct)aContructCollection[i];
                if (aUserStore == null) { aUserStore = GetFolderIDToUser(); }
                if (aUserStore.ContainsKey(anAutomationObject.ID))
                {
                    UserConstruct aUserConstruct = aUserStore[anAutomationObject.ID];
                }
                anAutomationConstructs.Add(anAutomationObject);
            }
            if ((theType == ConstructType.Template) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionTemplates = m_DataManager.GetConstructsByParentID(ConstructType.Template, FolderID);
                for (Int32 j = 0; j < aContructCollectionTemplates.Count; j++)
                {
                    AutomationConstruct aTemplate = (AutomationConstruct)aContructCollectionTemplates[j];
                    anAutomationConstructs.Add(aTemplate);
                }
            }
            if ((theType == ConstructType.ValueList) || (theType == ConstructType.Undefined))
            {
                ConstructCollection aContructCollectionValueLists = m_DataManager.GetConstructsByParentID(ConstructType.ValueList, FolderID);
                for (Int32 l = 0; l < aContructCollectionValueLists.Count; l++)
                {
                    AutomationConstruct aList = (AutomationConstruct)aContructCollectionValueLists[l];
                    anAutomationConstructs.Add(aList);
                }
            }

            if ((theType == ConstructType.Credential) || (theType == ConstructType.Undefined))
            {
                ConstructCollection aContructCollectionCredentials = m_DataManager.GetConstructsByParentID(ConstructType.Credential, FolderID);
                for (Int32 l = 0; l < aContructCollectionCredentials.Count; l++)
                {
                    AutomationConstruct aCredential = (AutomationConstruct)aContructCollectionCredentials[l];
                    anAutomationConstructs.Add(aCredential);
                }
            }

            if ((theType == ConstructType.ExecutionEnvironment) || (theType == ConstructType.Undefined))
            {
                ConstructCollection aContructCollectionExecEnv = m_DataManager.GetConstructsByParentID(ConstructType.ExecutionEnvironment, FolderID);
                for (Int32 l = 0; l < aContructCollectionExecEnv.Count; l++)
                {
                    AutomationConstruct anExecEnv = (AutomationConstruct)aContructCollectionExecEnv[l];
                    anAutomationConstructs.Add(anExecEnv);
                }
            }

            if ((theType == ConstructType.Trigger) || (theType == ConstructType.Undefined))
            {
                ConstructCollection aContructCollectionTriggers = m_DataManager.GetConstructsByParentID(ConstructType.Trigger, FolderID);
                for (Int32 m = 0; m < aContructCollectionTriggers.Count; m++)
                {
                    AutomationConstruct aTrigger = (AutomationConstruct)aContructCollectionTriggers[m];
                    anAutomationConstructs.Add(aTrigger);
                }
            }

            if ((theType == ConstructType.User) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionUsers = m_DataManager.GetConstructsByParentID(ConstructType.User, FolderID);
                for (Int32 n = 0; n < aContructCollectionUsers.Count; n++)
                {
                    AutomationConstruct aUser = (AutomationConstruct)aContructCollectionUsers[n];
                    anAutomationConstructs.Add(aUser);
                }
            }

            if ((theType == ConstructType.UserGroup) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionUserGroups = m_DataManager.GetConstructsByParentID(ConstructType.UserGroup, FolderID);
                for (Int32 o = 0; o < aContructCollectionUserGroups.Count; o++)
                {
                    AutomationConstruct aUserGroup = (AutomationConstruct)aContructCollectionUserGroups[o];
                    anAutomationConstructs.Add(aUserGroup);
                }
            }

            if ((theType == ConstructType.AgentGroup) || (theType == ConstructType.Undefined))
            {

                ConstructCollection aContructCollectionAgentGroups = m_DataManager.GetConstructsByParentID(ConstructType.AgentGroup, FolderID);
                for (Int32 p = 0; p < aContructCollectionAgentGroups.Count; p++)
                {
                    AutomationConstruct anAgentGroup = (AutomationConstruct)aContructCollectionAgentGroups[p];
                    anAutomationConstructs.Add(anAgentGroup);
                }
            }




            return anAutomationConstructs;
        }

        /// <summary>
        /// Collects all workflows, then passes them with the trigger ID to the overload that
        /// notifies agents of the trigger change.
        /// </summary>
        private void NotifyAgentsOfTriggerChanges(string TriggerID)
        {
            // Go grab the collection of workflows
            ConstructCollection aWorkflows = m_DataManager.GetAllWorkflows(false);
            NotifyAgentsOfTriggerChanges(TriggerID, aWorkflows);
        }

        #endregion
    }
}
