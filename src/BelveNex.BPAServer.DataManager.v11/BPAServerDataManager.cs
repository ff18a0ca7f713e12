using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using BelveNex.Constructs.v11;

namespace BelveNex.BPAServer.DataManager.v11
{
    /// <summary>
    /// The data manager over a SQL data store (schema: Schema/mariadb.sql, Schema/postgresql.sql).
    /// Constructs are kept in the "constructs" table as the XML that XmlSerializer gives for their runtime
    /// class, with their ID, kind, folder and name in columns; the stored version of a construct that is
    /// written again goes to "snapshots". Events have their own tables with one column per field.
    /// </summary>
    public class BPAServerDataManager : IBPAServerDataManager
    {
        #region Constants

        /// <summary>The schema version the data store must have.</summary>
        public const String SCHEMA_VERSION = "22.1.0.64";

        private const String CONSTRUCT_COLUMNS = "\"ID\", \"ConstructType\", \"ParentID\", \"Name\", \"ClassName\", \"ModifiedBy\", \"ModifiedOn\", \"Data\"";

        private static readonly Dictionary<Type, String[]> EVENT_TABLES = new Dictionary<Type, String[]>
        {
            { typeof(ExecutionEventConstruct), new String[] { "executionevents", "ID", "ConstructID", "StartDateTime", "ResultCode", "ResultText", "InstanceID", "AgentID", "TransactionID", "WorkflowInstanceID" } },
            { typeof(GeneralEventConstruct), new String[] { "generalevents", "ID", "EventDateTime", "EventType", "StatusType", "UserID", "ConstructID", "ConstructType", "EventText" } },
            { typeof(InstanceConstruct), new String[] { "instances", "ID", "InstanceID", "ConstructID", "ConstructType", "AgentID", "TransactionID", "WorkflowInstanceID", "StartDateTime", "EndDateTime", "Status", "ResultCode", "ResultText" } }
        };

        #endregion Constants

        #region Variables

        private DataStoreType m_DataStore;
        private String m_ConnectionString;
        private Boolean m_Initialized;
        private Int32 m_VersionTrimValue;

        #endregion Variables

        #region Properties

        /// <summary>Whether the data manager is connected to a data store with the expected schema.</summary>
        public Boolean Initialized
        {
            get { return m_Initialized; }
        }

        /// <summary>How many revisions are kept of each construct by <see cref="TrimSnapshots"/> (0: all).</summary>
        public Int32 VersionTrimValue
        {
            get { return m_VersionTrimValue; }
            set { m_VersionTrimValue = value; }
        }

        #endregion Properties

        #region Connections

        /// <summary>
        /// A new, closed connection of the provider for a data store kind. MySQL connections switch on
        /// ANSI_QUOTES each time they open, as the server's SQL quotes identifiers with double quotes.
        /// </summary>
        public static DbConnection GetConnectionByType(DataStoreType DataStore, String ConnectionString)
        {
            switch (DataStore)
            {
                case DataStoreType.Access:
                case DataStoreType.OleDb:
                    return new System.Data.OleDb.OleDbConnection(ConnectionString);
                case DataStoreType.SQLServer:
                case DataStoreType.SQLServerORM:
                    return new System.Data.SqlClient.SqlConnection(ConnectionString);
                case DataStoreType.MySQL:
                case DataStoreType.MySQLORM:
                    DbConnection aConnection = new Devart.Data.MySql.MySqlConnection(ConnectionString);
                    aConnection.StateChange += SetAnsiQuotes;
                    return aConnection;
                case DataStoreType.Oracle:
                case DataStoreType.OracleORM:
                    return new Oracle.ManagedDataAccess.Client.OracleConnection(ConnectionString);
                case DataStoreType.PostgreSQLORM:
                    return new Npgsql.NpgsqlConnection(ConnectionString);
                default:
                    throw new ArgumentException(String.Format("Unknown data store type {0}", DataStore));
            }
        }

        private static void SetAnsiQuotes(Object sender, StateChangeEventArgs e)
        {
            if (e.CurrentState != ConnectionState.Open) { return; }
            using (DbCommand aCommand = ((DbConnection)sender).CreateCommand())
            {
                aCommand.CommandText = "SET SESSION sql_mode = CONCAT(@@SESSION.sql_mode, ',ANSI_QUOTES')";
                aCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Connects the data manager to a data store: opens it, checks its schema version and reads the revision settings.
        /// </summary>
        public void LoadDataAdapter(DataStoreType DataStore, String ConnectionString)
        {
            m_Initialized = false;
            m_DataStore = DataStore;
            m_ConnectionString = ConnectionString;
            m_Initialized = true;
            try
            {
                String aVersion = GetBPASystemConstruct().SchemaVersion;
                if (aVersion != SCHEMA_VERSION)
                {
                    throw new DataException(String.Format("The data store has schema version {0}, {1} is needed", aVersion, SCHEMA_VERSION));
                }
            }
            catch
            {
                m_Initialized = false;
                throw;
            }
        }

        /// <summary>Disconnects the data manager from its data store and closes its pooled connections.</summary>
        public void UnloadDataAdapter()
        {
            if (!m_Initialized) { return; }
            Flush();
            m_Initialized = false;
            m_ConnectionString = null;
        }

        /// <summary>Closes the idle connections the provider keeps pooled for the data store.</summary>
        public void Flush()
        {
            if (!m_Initialized) { return; }
            switch (m_DataStore)
            {
                case DataStoreType.Access:
                case DataStoreType.OleDb:
                    System.Data.OleDb.OleDbConnection.ReleaseObjectPool();
                    break;
                case DataStoreType.SQLServer:
                case DataStoreType.SQLServerORM:
                    System.Data.SqlClient.SqlConnection.ClearAllPools();
                    break;
                case DataStoreType.MySQL:
                case DataStoreType.MySQLORM:
                    MySqlConnector.MySqlConnection.ClearAllPools();
                    break;
                case DataStoreType.PostgreSQLORM:
                    Npgsql.NpgsqlConnection.ClearAllPools();
                    break;
            }
        }

        private DbConnection OpenConnection()
        {
            if (!m_Initialized) { throw new InvalidOperationException("The data manager is not connected to a data store"); }
            DbConnection aConnection = GetConnectionByType(m_DataStore, m_ConnectionString);
            try
            {
                aConnection.Open();
            }
            catch
            {
                aConnection.Dispose();
                throw;
            }
            return aConnection;
        }

        /// <summary>
        /// A command whose text names parameters as @Name and quotes identifiers with double quotes, rewritten for
        /// the provider: OleDb takes positional ? markers and [Name] identifiers, Oracle :Name markers. The values
        /// are bound in the order the markers appear; text in single quotes is left as it is.
        /// </summary>
        private DbCommand CreateCommand(DbConnection Connection, String CommandText, params Object[] Values)
        {
            Boolean anOleDb = (m_DataStore == DataStoreType.Access || m_DataStore == DataStoreType.OleDb);
            DbCommand aCommand = Connection.CreateCommand();
            StringBuilder aText = new StringBuilder();
            Boolean anInLiteral = false;
            Boolean anInIdentifier = false;
            Int32 anIndex = 0;
            for (Int32 i = 0; i < CommandText.Length; i++)
            {
                Char aChar = CommandText[i];
                if (aChar == '\'' && !anInIdentifier) { anInLiteral = !anInLiteral; }
                if (anInLiteral || (aChar != '@' && aChar != '"') || (aChar == '@' && anIndex >= Values.Length))
                {
                    aText.Append(aChar);
                    continue;
                }
                if (aChar == '"')
                {
                    anInIdentifier = !anInIdentifier;
                    aText.Append(anOleDb ? (anInIdentifier ? '[' : ']') : aChar);
                    continue;
                }
                while (i + 1 < CommandText.Length && Char.IsLetterOrDigit(CommandText[i + 1])) { i++; }
                String aName = "p" + anIndex.ToString();
                if (anOleDb) { aText.Append('?'); }
                else if (m_DataStore == DataStoreType.Oracle || m_DataStore == DataStoreType.OracleORM) { aText.Append(':').Append(aName); }
                else { aText.Append('@').Append(aName); }
                Object aValue = Values[anIndex++];
                if (aValue == null) { aValue = String.Empty; }
                else if (aValue is Enum) { aValue = Convert.ToInt32(aValue); }
                else if (aValue is DateTime) { aValue = DateTime.SpecifyKind((DateTime)aValue, DateTimeKind.Unspecified); }
                DbParameter aParameter = aCommand.CreateParameter();
                aParameter.ParameterName = aName;
                aParameter.Value = aValue;
                aCommand.Parameters.Add(aParameter);
            }
            aCommand.CommandText = aText.ToString();
            return aCommand;
        }

        private Int32 ExecuteNonQuery(String CommandText, params Object[] Values)
        {
            using (DbConnection aConnection = OpenConnection())
            using (DbCommand aCommand = CreateCommand(aConnection, CommandText, Values))
            {
                return aCommand.ExecuteNonQuery();
            }
        }

        #endregion Connections

        #region Serialisation

        private static String Serialise(ObjectConstruct Construct)
        {
            XmlSerializerNamespaces aNamespaces = new XmlSerializerNamespaces();
            aNamespaces.Add(String.Empty, String.Empty);
            StringBuilder aBuilder = new StringBuilder();
            using (XmlWriter aWriter = XmlWriter.Create(aBuilder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(Construct.GetType()).Serialize(aWriter, Construct, aNamespaces);
            }
            return aBuilder.ToString();
        }

        private static ObjectConstruct Deserialise(String ClassName, String Data)
        {
            Type aType = typeof(ObjectConstruct).Assembly.GetType(ClassName, true);
            using (StringReader aReader = new StringReader(Data))
            {
                return (ObjectConstruct)new XmlSerializer(aType).Deserialize(aReader);
            }
        }

        #endregion Serialisation

        #region Records

        /// <summary>
        /// Reads the constructs a WHERE clause over the "constructs" table selects (parameters as @Name).
        /// </summary>
        private ConstructCollection SelectConstructs(String WhereClause, params Object[] Values)
        {
            ConstructCollection aConstructs = new ConstructCollection();
            using (DbConnection aConnection = OpenConnection())
            using (DbCommand aCommand = CreateCommand(aConnection, "SELECT \"ParentID\", \"ClassName\", \"Data\" FROM \"constructs\" " + WhereClause + " ORDER BY \"Name\"", Values))
            using (DbDataReader aReader = aCommand.ExecuteReader())
            {
                while (aReader.Read())
                {
                    ObjectConstruct aConstruct = Deserialise(aReader.GetString(1), aReader.GetString(2));
                    if (aConstruct.ParentID == null) { aConstruct.ParentID = aReader.GetString(0); }
                    aConstructs.Add(aConstruct);
                }
            }
            return aConstructs;
        }

        private ConstructCollection SelectByClass(Type theClass)
        {
            return SelectConstructs("WHERE \"ClassName\" = @ClassName", theClass.FullName);
        }

        /// <summary>The construct with the given ID, or null (IDs are unique across kinds, so the ID alone selects it).</summary>
        public ObjectConstruct GetRecord(String ID, ConstructType theType)
        {
            ConstructCollection aConstructs = SelectConstructs("WHERE \"ID\" = @ID", ID);
            return aConstructs.Count == 0 ? null : aConstructs[0];
        }

        /// <summary>Adds a construct; execution events, audit events and instances go to their own tables.</summary>
        public void CreateRecord(ObjectConstruct Construct)
        {
            if (String.IsNullOrEmpty(Construct.ID)) { Construct.ID = "{" + Guid.NewGuid().ToString().ToUpper() + "}"; }
            String[] aTable;
            if (EVENT_TABLES.TryGetValue(Construct.GetType(), out aTable))
            {
                List<Object> aValues = new List<Object>();
                StringBuilder aColumns = new StringBuilder();
                StringBuilder aMarkers = new StringBuilder();
                for (Int32 i = 1; i < aTable.Length; i++)
                {
                    PropertyInfo aProperty = Construct.GetType().GetProperty(aTable[i]);
                    if (aProperty == null) { continue; }
                    aColumns.Append(aColumns.Length == 0 ? "" : ", ").Append('"').Append(aTable[i]).Append('"');
                    aMarkers.Append(aMarkers.Length == 0 ? "@" : ", @").Append(aTable[i]);
                    aValues.Add(aProperty.GetValue(Construct, null));
                }
                ExecuteNonQuery(String.Format("INSERT INTO \"{0}\" ({1}) VALUES ({2})", aTable[0], aColumns, aMarkers), aValues.ToArray());
                return;
            }
            AutomationConstruct anAutomationConstruct = Construct as AutomationConstruct;
            ExecuteNonQuery("INSERT INTO \"constructs\" (" + CONSTRUCT_COLUMNS + ") VALUES (@ID, @Type, @ParentID, @Name, @ClassName, @ModifiedBy, @ModifiedOn, @Data)",
                Construct.ID, anAutomationConstruct == null ? ConstructType.Undefined : anAutomationConstruct.Type, Construct.ParentID,
                anAutomationConstruct == null ? String.Empty : anAutomationConstruct.Name, Construct.GetType().FullName, String.Empty, DateTime.UtcNow, Serialise(Construct));
        }

        /// <summary>
        /// Writes a construct. The stored version is kept in "snapshots" first (a revision, by UserID);
        /// a construct that is not stored yet is added.
        /// </summary>
        public void UpdateRecord(ObjectConstruct Construct, String UserID)
        {
            AutomationConstruct anAutomationConstruct = Construct as AutomationConstruct;
            DateTime aNow = DateTime.UtcNow;
            using (DbConnection aConnection = OpenConnection())
            {
                using (DbCommand aCommand = CreateCommand(aConnection,
                    "INSERT INTO \"snapshots\" (\"ID\", \"ConstructID\", \"ConstructType\", \"ParentID\", \"Name\", \"ClassName\", \"CreatedBy\", \"CreatedOn\", \"Data\") " +
                    "SELECT @SnapshotID, \"ID\", \"ConstructType\", \"ParentID\", \"Name\", \"ClassName\", @UserID, @Now, \"Data\" FROM \"constructs\" WHERE \"ID\" = @ID",
                    "{" + Guid.NewGuid().ToString().ToUpper() + "}", UserID, aNow, Construct.ID))
                {
                    if (aCommand.ExecuteNonQuery() == 0)
                    {
                        CreateRecord(Construct);
                        return;
                    }
                }
                using (DbCommand aCommand = CreateCommand(aConnection,
                    "UPDATE \"constructs\" SET \"ConstructType\" = @Type, \"ParentID\" = @ParentID, \"Name\" = @Name, \"ClassName\" = @ClassName, \"ModifiedBy\" = @UserID, \"ModifiedOn\" = @Now, \"Data\" = @Data WHERE \"ID\" = @ID",
                    anAutomationConstruct == null ? ConstructType.Undefined : anAutomationConstruct.Type, Construct.ParentID,
                    anAutomationConstruct == null ? String.Empty : anAutomationConstruct.Name, Construct.GetType().FullName, UserID, aNow, Serialise(Construct), Construct.ID))
                {
                    aCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Every construct of a kind.</summary>
        public ConstructCollection GetAllConstructs(ConstructType theType)
        {
            return SelectConstructs("WHERE \"ConstructType\" = @Type", theType);
        }

        /// <summary>Every construct of a kind, for listings (the constructs themselves, as the listings read their fields).</summary>
        public ConstructCollection GetAllConstructInfos(ConstructType theType)
        {
            return GetAllConstructs(theType);
        }

        /// <summary>The constructs of a kind in a folder.</summary>
        public ConstructCollection GetConstructsByParentID(ConstructType theType, String ParentID)
        {
            return SelectConstructs("WHERE \"ConstructType\" = @Type AND \"ParentID\" = @ParentID", theType, ParentID);
        }

        /// <summary>The infos (<see cref="AutomationObjectInfoConstruct"/>) of the constructs of a kind in a folder.</summary>
        public ConstructCollection GetConstructInfosByParentID(ConstructType theType, String ParentID)
        {
            ConstructCollection anInfos = new ConstructCollection();
            foreach (ObjectConstruct aConstruct in GetConstructsByParentID(theType, ParentID))
            {
                anInfos.Add(new AutomationObjectInfoConstruct((AutomationConstruct)aConstruct));
            }
            return anInfos;
        }

        /// <summary>Every workflow; with WithPaths, each with its folder path filled in.</summary>
        public ConstructCollection GetAllWorkflows(Boolean WithPaths)
        {
            ConstructCollection aWorkflows = GetAllConstructs(ConstructType.Workflow);
            if (WithPaths)
            {
                FolderDictionaryConstruct aFolders = BuildFolderDictionary();
                foreach (WorkFlowConstruct aWorkflow in aWorkflows)
                {
                    aWorkflow.Path = BuildFolderPathV2(aWorkflow, aFolders);
                }
            }
            return aWorkflows;
        }

        /// <summary>Every trigger (kept as Trigger or Schedule constructs) of a trigger kind.</summary>
        public ConstructCollection GetAllTriggersByType(TriggerType theTriggerType)
        {
            ConstructCollection aTriggers = new ConstructCollection();
            foreach (ObjectConstruct aConstruct in SelectConstructs("WHERE \"ConstructType\" IN (@Trigger, @Schedule)", ConstructType.Trigger, ConstructType.Schedule))
            {
                TriggerConstruct aTrigger = aConstruct as TriggerConstruct;
                if (aTrigger != null && aTrigger.TriggerType == theTriggerType) { aTriggers.Add(aTrigger); }
            }
            return aTriggers;
        }

        /// <summary>Every credential.</summary>
        public ConstructCollection GetAllCredentialConstructs()
        {
            return GetAllConstructs(ConstructType.Credential);
        }

        /// <summary>Every vault connection.</summary>
        public ConstructCollection GetAllVaultConnectionConstructs()
        {
            return SelectByClass(typeof(VaultConnectionConstruct));
        }

        /// <summary>Every grant of system permissions (to users and user groups).</summary>
        public List<SystemPermissionsConstruct> GetAllSystemPermissions()
        {
            List<SystemPermissionsConstruct> aPermissions = new List<SystemPermissionsConstruct>();
            foreach (SystemPermissionsConstruct aPermission in SelectByClass(typeof(SystemPermissionsConstruct)))
            {
                aPermissions.Add(aPermission);
            }
            return aPermissions;
        }

        /// <summary>The exclusion periods that apply to an item (IDs are unique across kinds, so the ID alone selects them).</summary>
        public List<ExclusionPeriod> GetAllItemExclusionsForItem(String ConstructID, ConstructType theType)
        {
            List<ExclusionPeriod> anExclusions = new List<ExclusionPeriod>();
            foreach (ExclusionPeriod anExclusion in SelectByClass(typeof(ExclusionPeriod)))
            {
                if (String.Equals(anExclusion.ConstructID, ConstructID, StringComparison.OrdinalIgnoreCase)) { anExclusions.Add(anExclusion); }
            }
            return anExclusions;
        }

        /// <summary>The user with the given name (not case sensitive), or null.</summary>
        public UserConstruct GetUserByUsername(String Username)
        {
            return GetUserByUsernameAndPassword(Username, null);
        }

        /// <summary>
        /// The user a login names (not case sensitive), or null; where several users have the name, the one
        /// the password fits. The caller checks the password, so that failures count toward lockout.
        /// </summary>
        public UserConstruct GetUserByUsernameAndPassword(String Username, String Password)
        {
            ConstructCollection aUsers = SelectConstructs("WHERE \"ConstructType\" = @Type AND LOWER(\"Name\") = LOWER(@Name)", ConstructType.User, Username);
            foreach (UserConstruct aUser in aUsers)
            {
                if (Password != null && aUser.ValidatePassword(Password)) { return aUser; }
            }
            return aUsers.Count == 0 ? null : (UserConstruct)aUsers[0];
        }

        /// <summary>The server properties with the given ID, or null.</summary>
        public ServerPropertiesConstruct GetServerProperties(String ID)
        {
            return (ServerPropertiesConstruct)GetRecord(ID, ConstructType.Undefined);
        }

        /// <summary>The system row of the data store (its schema version).</summary>
        public BPASystemConstruct GetBPASystemConstruct()
        {
            using (DbConnection aConnection = OpenConnection())
            using (DbCommand aCommand = CreateCommand(aConnection, "SELECT \"ID\", \"SchemaVersion\" FROM \"bpasystem\""))
            using (DbDataReader aReader = aCommand.ExecuteReader())
            {
                if (!aReader.Read()) { throw new DataException("The data store has no bpasystem row"); }
                BPASystemConstruct aSystem = new BPASystemConstruct();
                aSystem.ID = aReader.GetString(0);
                aSystem.SchemaVersion = aReader.GetString(1);
                return aSystem;
            }
        }

        #endregion Records

        #region Folders

        /// <summary>Every folder by its ID.</summary>
        public FolderDictionaryConstruct BuildFolderDictionary()
        {
            FolderDictionaryConstruct aFolders = new FolderDictionaryConstruct();
            foreach (AutomationConstruct aFolder in GetAllConstructs(ConstructType.Folder))
            {
                aFolders[aFolder.ID] = aFolder;
            }
            return aFolders;
        }

        /// <summary>The folder path of a construct ("\Workflows\Sub"): the names of the folders above it, from the root.</summary>
        public String BuildFolderPathV2(ObjectConstruct Construct, Dictionary<String, AutomationConstruct> FolderIDToFolder)
        {
            String aPath = String.Empty;
            String aParentID = Construct.ParentID;
            AutomationConstruct aFolder;
            for (Int32 aDepth = 0; aDepth <= FolderIDToFolder.Count && !String.IsNullOrEmpty(aParentID) && FolderIDToFolder.TryGetValue(aParentID, out aFolder); aDepth++)
            {
                aPath = "\\" + aFolder.Name + aPath;
                aParentID = aFolder.ParentID;
            }
            return aPath;
        }

        #endregion Folders

        #region Revisions and Events

        /// <summary>Removes the oldest revisions of each construct beyond <see cref="VersionTrimValue"/> (none when it is 0).</summary>
        public void TrimSnapshots()
        {
            if (m_VersionTrimValue <= 0) { return; }
            List<String> anOldIDs = new List<String>();
            using (DbConnection aConnection = OpenConnection())
            {
                using (DbCommand aCommand = CreateCommand(aConnection, "SELECT \"ID\", \"ConstructID\" FROM \"snapshots\" ORDER BY \"ConstructID\", \"CreatedOn\" DESC"))
                using (DbDataReader aReader = aCommand.ExecuteReader())
                {
                    String aConstructID = null;
                    Int32 aCount = 0;
                    while (aReader.Read())
                    {
                        if (aReader.GetString(1) != aConstructID) { aConstructID = aReader.GetString(1); aCount = 0; }
                        if (++aCount > m_VersionTrimValue) { anOldIDs.Add(aReader.GetString(0)); }
                    }
                }
                foreach (String anID in anOldIDs)
                {
                    using (DbCommand aCommand = CreateCommand(aConnection, "DELETE FROM \"snapshots\" WHERE \"ID\" = @ID", anID))
                    {
                        aCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>Removes the execution events a WHERE clause selects (all when empty).</summary>
        public void ClearExecutionEvents(String WhereClause)
        {
            ExecuteNonQuery("DELETE FROM \"executionevents\" " + WhereClause);
        }

        /// <summary>Removes the instances a WHERE clause selects (all when empty).</summary>
        public void ClearInstances(String WhereClause)
        {
            ExecuteNonQuery("DELETE FROM \"instances\" " + WhereClause);
        }

        /// <summary>Removes the task step events a WHERE clause selects (all when empty).</summary>
        public void ClearTaskStepEvents(String WhereClause)
        {
            ExecuteNonQuery("DELETE FROM \"taskstepevents\" " + WhereClause);
        }

        /// <summary>Removes the audit events a WHERE clause selects (all when empty).</summary>
        public void ClearAuditEvents(String WhereClause)
        {
            ExecuteNonQuery("DELETE FROM \"generalevents\" " + WhereClause);
        }

        #endregion Revisions and Events
    }
}
