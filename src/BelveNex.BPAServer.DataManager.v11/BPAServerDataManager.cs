using System;
using System.Collections;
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

        /// <summary>The ID of the server properties.</summary>
        public const String BPASERVERPROPERTIESGUID = "{F910794D-0969-409d-9096-BB9A5BF3D5FE}";

        private const String CONSTRUCT_COLUMNS = "\"ID\", \"ConstructType\", \"ParentID\", \"Name\", \"ClassName\", \"ModifiedBy\", \"ModifiedOn\", \"Data\"";

        /// <summary>Per event class: its table, the column it is ordered by (newest first), then its columns (named as its properties).</summary>
        private static readonly Dictionary<Type, String[]> EVENT_TABLES = new Dictionary<Type, String[]>
        {
            { typeof(ExecutionEventConstruct), new String[] { "executionevents", "StartDateTime", "ID", "ConstructID", "Type", "StartDateTime", "EndDateTime", "ResultCode", "ResultText", "InstanceID", "AgentID", "TransactionID", "WorkflowInstanceID" } },
            { typeof(GeneralEventConstruct), new String[] { "generalevents", "EventDateTime", "ID", "EventDateTime", "EventType", "StatusType", "UserID", "ConstructID", "ConstructType", "EventText" } },
            { typeof(InstanceConstruct), new String[] { "instances", "StartDateTime", "ID", "InstanceID", "ConstructID", "ConstructType", "AgentID", "TransactionID", "WorkflowInstanceID", "StartDateTime", "EndDateTime", "Status", "ResultCode", "ResultText" } }
        };

        #endregion Constants

        #region Variables

        private DataStoreType m_DataStore;
        private String m_ConnectionString;
        private Boolean m_Initialized;
        private Int32 m_VersionTrimValue;
        private VersioningBehavior m_VersionBehavior;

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

        /// <summary>When revisions of constructs are kept (the server properties' setting).</summary>
        public VersioningBehavior VersionBehavior
        {
            get { return m_VersionBehavior; }
            set { m_VersionBehavior = value; }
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
                ServerPropertiesConstruct aProperties = GetServerProperties(BPASERVERPROPERTIESGUID);
                if (aProperties != null)
                {
                    m_VersionTrimValue = aProperties.VersionTrimValue;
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
            return Select(null, WhereClause, 0, 0, Values);
        }

        /// <summary>
        /// Reads the constructs (EventClass null: from "constructs", by name) or the events of a class (newest first)
        /// a WHERE clause selects: PageSize of them (0: all) from the MinimumIndex-th. Text the caller gives goes after
        /// the @Name markers, so an @ in it is not taken for one.
        /// </summary>
        private ConstructCollection Select(Type EventClass, String WhereClause, Int32 PageSize, Int32 MinimumIndex, params Object[] Values)
        {
            String[] aTable = EventClass == null ? null : EVENT_TABLES[EventClass];
            String aCommandText = aTable == null
                ? "SELECT \"ClassName\", \"Data\", \"ParentID\" FROM \"constructs\" " + WhereClause + " ORDER BY \"Name\", \"ID\""
                : "SELECT \"" + String.Join("\", \"", aTable, 2, aTable.Length - 2) + "\" FROM \"" + aTable[0] + "\" " + WhereClause + " ORDER BY \"" + aTable[1] + "\" DESC, \"ID\"";
            Int32 aSkip = 0;
            MinimumIndex = Math.Max(MinimumIndex, 0);
            if (PageSize > 0)
            {
                switch (m_DataStore)
                {
                    case DataStoreType.MySQL:
                    case DataStoreType.MySQLORM:
                    case DataStoreType.PostgreSQLORM:
                        aCommandText += String.Format(" LIMIT {0} OFFSET {1}", PageSize, MinimumIndex);
                        break;
                    case DataStoreType.SQLServer:
                    case DataStoreType.SQLServerORM:
                    case DataStoreType.Oracle:
                    case DataStoreType.OracleORM:
                        aCommandText += String.Format(" OFFSET {1} ROWS FETCH NEXT {0} ROWS ONLY", PageSize, MinimumIndex);
                        break;
                    default:
                        aSkip = MinimumIndex;
                        break;
                }
            }
            ConstructCollection aConstructs = new ConstructCollection();
            using (DbConnection aConnection = OpenConnection())
            using (DbCommand aCommand = CreateCommand(aConnection, aCommandText, Values))
            using (DbDataReader aReader = aCommand.ExecuteReader())
            {
                while ((PageSize <= 0 || aConstructs.Count < PageSize) && aReader.Read())
                {
                    if (aSkip > 0)
                    {
                        aSkip--;
                        continue;
                    }
                    ObjectConstruct aConstruct = aTable == null ? Deserialise(aReader.GetString(0), aReader.GetString(1)) : (ObjectConstruct)Activator.CreateInstance(EventClass);
                    if (aTable == null && aConstruct.ParentID == null) { aConstruct.ParentID = aReader.GetString(2); }
                    for (Int32 i = 2; aTable != null && i < aTable.Length; i++)
                    {
                        PropertyInfo aProperty = EventClass.GetProperty(aTable[i]);
                        Object aValue = aReader.GetValue(i - 2);
                        if (aProperty == null || aValue is DBNull) { continue; }
                        Type aType = aProperty.PropertyType;
                        aProperty.SetValue(aConstruct, aType.IsEnum ? Enum.ToObject(aType, Convert.ToInt32(aValue)) : Convert.ChangeType(aValue, aType), null);
                    }
                    aConstructs.Add(aConstruct);
                }
            }
            return aConstructs;
        }

        /// <summary>The stored constructs of a class; with ConstructID, those whose ConstructID is it.</summary>
        private List<T> SelectByClass<T>(String ConstructID = null) where T : ObjectConstruct
        {
            PropertyInfo aProperty = typeof(T).GetProperty("ConstructID");
            List<T> aConstructs = new List<T>();
            foreach (T aConstruct in SelectConstructs("WHERE \"ClassName\" = @ClassName", typeof(T).FullName))
            {
                if (ConstructID == null || String.Equals((String)aProperty.GetValue(aConstruct, null), ConstructID, StringComparison.OrdinalIgnoreCase)) { aConstructs.Add(aConstruct); }
            }
            return aConstructs;
        }

        /// <summary>A caller's condition (which may begin with WHERE itself), or one that always holds when it is empty.</summary>
        private static String Condition(String WhereClause)
        {
            WhereClause = (WhereClause ?? String.Empty).Trim();
            if (WhereClause.StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase)) { WhereClause = WhereClause.Substring(6); }
            return WhereClause.Length == 0 ? "1 = 1" : WhereClause;
        }

        /// <summary>The current UTC time, set as the ModifiedOn of a repository object about to be written.</summary>
        private static DateTime Stamp(AutomationConstruct Construct)
        {
            DateTime aNow = DateTime.UtcNow;
            if (Construct != null) { Construct.ModifiedOn = aNow; }
            return aNow;
        }

        /// <summary>
        /// The repository object with the given ID and kind, or null. Undefined takes any kind; Trigger takes schedule triggers too.
        /// </summary>
        public AutomationConstruct GetRecord(String ID, ConstructType theType)
        {
            return GetConstruct(ID, theType) as AutomationConstruct;
        }

        /// <summary>The construct (of any class) with the given ID and kind, or null.</summary>
        private ObjectConstruct GetConstruct(String ID, ConstructType theType)
        {
            ConstructCollection aConstructs = theType == ConstructType.Undefined
                ? SelectConstructs("WHERE \"ID\" = @ID", ID)
                : SelectConstructs("WHERE \"ID\" = @ID AND \"ConstructType\" IN (@Type, @Also)", ID, theType, AlsoOfKind(theType));
            return aConstructs.Count == 0 ? null : aConstructs[0];
        }

        /// <summary>The repository object with the given ID, of any kind, or null.</summary>
        public AutomationConstruct GetRecord(String ID)
        {
            return GetRecord(ID, ConstructType.Undefined);
        }

        /// <summary>The construct with the given ID and kind (a credential, a vault connection ...), or null.</summary>
        public ObjectConstruct GetObjectConstruct(String ID, ConstructType theType)
        {
            return GetConstruct(ID, theType);
        }

        /// <summary>Adds a construct; execution events, audit events and instances go to their own tables.</summary>
        public void CreateRecord(ObjectConstruct Construct)
        {
            if (String.IsNullOrEmpty(Construct.ID)) { Construct.ID = ObjectConstruct.GenerateID(); }
            String[] aTable;
            if (EVENT_TABLES.TryGetValue(Construct.GetType(), out aTable))
            {
                List<Object> aValues = new List<Object>();
                StringBuilder aColumns = new StringBuilder();
                StringBuilder aMarkers = new StringBuilder();
                for (Int32 i = 2; i < aTable.Length; i++)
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
            PropertyInfo aKind = Construct.GetType().GetProperty("Type", typeof(ConstructType));
            DateTime aNow = Stamp(anAutomationConstruct);
            ExecuteNonQuery("INSERT INTO \"constructs\" (" + CONSTRUCT_COLUMNS + ") VALUES (@ID, @Type, @ParentID, @Name, @ClassName, @ModifiedBy, @ModifiedOn, @Data)",
                Construct.ID, aKind == null ? ConstructType.Undefined : aKind.GetValue(Construct, null), Construct.ParentID,
                anAutomationConstruct == null ? String.Empty : anAutomationConstruct.Name, Construct.GetType().FullName, String.Empty, aNow, Serialise(Construct));
        }

        /// <summary>
        /// Writes a construct. The stored version of a workflow, task, trigger or process is kept in "snapshots"
        /// first (a revision, by UserID); a construct that is not stored yet is added.
        /// </summary>
        public void UpdateRecord(ObjectConstruct Construct, String UserID)
        {
            AutomationConstruct anAutomationConstruct = Construct as AutomationConstruct;
            PropertyInfo aKind = Construct.GetType().GetProperty("Type", typeof(ConstructType));
            KeepRevision(Construct.ID, UserID, false);
            DateTime aNow = Stamp(anAutomationConstruct);
            if (ExecuteNonQuery("UPDATE \"constructs\" SET \"ConstructType\" = @Type, \"ParentID\" = @ParentID, \"Name\" = @Name, \"ClassName\" = @ClassName, \"ModifiedBy\" = @UserID, \"ModifiedOn\" = @Now, \"Data\" = @Data WHERE \"ID\" = @ID",
                aKind == null ? ConstructType.Undefined : aKind.GetValue(Construct, null), Construct.ParentID,
                anAutomationConstruct == null ? String.Empty : anAutomationConstruct.Name, Construct.GetType().FullName, UserID, aNow, Serialise(Construct), Construct.ID) == 0)
            {
                CreateRecord(Construct);
            }
        }

        /// <summary>A change a user made: written as <see cref="UpdateRecord"/> writes it (keeping a revision).</summary>
        public void ManualUpdateRecord(ObjectConstruct Construct, String UserID)
        {
            UpdateRecord(Construct, UserID);
        }

        /// <summary>
        /// Removes a construct; with ToRecycleBin a workflow, task, trigger or process is first kept in "snapshots" as a
        /// recycle bin entry (by UserID). With theType Revision, ID names a revision or recycle bin entry, which is removed.
        /// </summary>
        public void DeleteRecord(String ID, ConstructType theType, String UserID, Boolean ToRecycleBin)
        {
            if (theType == ConstructType.Revision)
            {
                ExecuteNonQuery("DELETE FROM \"snapshots\" WHERE \"ID\" = @ID", ID);
                return;
            }
            if (ToRecycleBin) { KeepRevision(ID, UserID, true); }
            ExecuteNonQuery("DELETE FROM \"constructs\" WHERE \"ID\" = @ID", ID);
        }

        /// <summary>Copies the stored version of a workflow, task, trigger or process to "snapshots" (a revision or, with RecycleBin, a recycle bin entry).</summary>
        private void KeepRevision(String ID, String UserID, Boolean RecycleBin)
        {
            ExecuteNonQuery("INSERT INTO \"snapshots\" (\"ID\", \"ConstructID\", \"ConstructType\", \"ParentID\", \"Name\", \"ClassName\", \"CreatedBy\", \"CreatedOn\", \"RecycleBin\", \"Data\") " +
                "SELECT @SnapshotID, \"ID\", \"ConstructType\", \"ParentID\", \"Name\", \"ClassName\", @UserID, @Now, @RecycleBin, \"Data\" FROM \"constructs\" " +
                "WHERE \"ID\" = @ID AND \"ConstructType\" IN (@Workflow, @Task, @Trigger, @Schedule, @Process)",
                ObjectConstruct.GenerateID(), UserID, DateTime.UtcNow, RecycleBin, ID, ConstructType.Workflow, ConstructType.Task, ConstructType.Trigger, ConstructType.Schedule, ConstructType.Process);
        }

        /// <summary>Every construct of a kind (triggers: schedules too).</summary>
        public ConstructCollection GetAllConstructs(ConstructType theType)
        {
            return SelectConstructs("WHERE \"ConstructType\" IN (@Type, @Also)", theType, AlsoOfKind(theType));
        }

        /// <summary>The kind kept beside theType that is of its kind too: schedules are triggers.</summary>
        private static ConstructType AlsoOfKind(ConstructType theType)
        {
            return theType == ConstructType.Trigger ? ConstructType.Schedule : theType;
        }

        /// <summary>The constructs of a kind (events: newest first) a condition on their table's columns selects (all when empty).</summary>
        public ConstructCollection GetConstructsWithWhereClause(ConstructType theType, String WhereClause)
        {
            return GetConstructsWithPagedWhereClause(theType, WhereClause, 0, 0);
        }

        /// <summary>
        /// A page of <see cref="GetConstructsWithWhereClause"/>: PageSize constructs (0: all) from the MinimumIndex-th (0 first).
        /// Execution and audit events come from their tables; other kinds from "constructs", by name.
        /// </summary>
        public ConstructCollection GetConstructsWithPagedWhereClause(ConstructType theType, String WhereClause, Int32 PageSize, Int32 MinimumIndex)
        {
            Type anEventClass = theType == ConstructType.ExecutionEvent ? typeof(ExecutionEventConstruct) : theType == ConstructType.GeneralEvent ? typeof(GeneralEventConstruct) : null;
            if (anEventClass != null) { return Select(anEventClass, "WHERE " + Condition(WhereClause), PageSize, MinimumIndex); }
            return Select(null, "WHERE \"ConstructType\" = @Type AND (" + Condition(WhereClause) + ")", PageSize, MinimumIndex, theType);
        }

        /// <summary>The infos (<see cref="AutomationObjectInfoConstruct"/>) of every construct of a kind, for listings.</summary>
        public ConstructCollection GetAllConstructInfos(ConstructType theType)
        {
            return ToInfos(GetAllConstructs(theType));
        }

        /// <summary>The constructs of a kind in a folder (or, for properties, owned by a construct).</summary>
        public ConstructCollection GetConstructsByParentID(ConstructType theType, String ParentID)
        {
            return SelectConstructs("WHERE \"ConstructType\" IN (@Type, @Also) AND \"ParentID\" = @ParentID", theType, AlsoOfKind(theType), ParentID);
        }

        /// <summary>The infos (<see cref="AutomationObjectInfoConstruct"/>) of the constructs of a kind in a folder.</summary>
        public ConstructCollection GetConstructInfosByParentID(ConstructType theType, String ParentID)
        {
            return ToInfos(GetConstructsByParentID(theType, ParentID));
        }

        private static ConstructCollection ToInfos(ConstructCollection Constructs)
        {
            ConstructCollection anInfos = new ConstructCollection();
            foreach (ObjectConstruct aConstruct in Constructs)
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
            return SelectConstructs("WHERE \"ClassName\" = @ClassName", typeof(VaultConnectionConstruct).FullName);
        }

        /// <summary>Every grant of system permissions (to users and user groups).</summary>
        public List<SystemPermissionsConstruct> GetAllSystemPermissions()
        {
            return SelectByClass<SystemPermissionsConstruct>();
        }

        /// <summary>The item permissions granted on an item (to users and user groups); they are kept under the item as their parent.</summary>
        public List<ItemPermissionsConstruct> GetAllItemPermissionsForItem(String ConstructID)
        {
            return SelectConstructs("WHERE \"ClassName\" = @ClassName AND \"ParentID\" = @ConstructID", typeof(ItemPermissionsConstruct).FullName, ConstructID).ConvertAll(aConstruct => (ItemPermissionsConstruct)aConstruct);
        }

        /// <summary>The item permissions granted on an item to a user or user group (not case sensitive), or null.</summary>
        public ItemPermissionsConstruct GetItemPermissionsByItemAndGroup(String ConstructID, String GroupID)
        {
            return GetAllItemPermissionsForItem(ConstructID).Find(aPermissions => String.Equals(aPermissions.GroupID, GroupID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Every grant of API permissions (to users and user groups).</summary>
        public List<ApiPermissionsConstruct> GetAllApiPermissions()
        {
            return SelectByClass<ApiPermissionsConstruct>();
        }

        /// <summary>The exclusion periods that apply to an item (IDs are unique across kinds, so the ID alone selects them).</summary>
        public List<ExclusionPeriod> GetAllItemExclusionsForItem(String ConstructID, ConstructType theType)
        {
            return SelectByClass<ExclusionPeriod>(ConstructID ?? String.Empty);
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
            return (ServerPropertiesConstruct)GetConstruct(ID, ConstructType.Undefined);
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

        /// <summary>The folder path of an object info ("\Workflows\Sub"), built from a folder dictionary.</summary>
        public String BuildFolderPath(AutomationObjectInfoConstruct ObjectInfo, Dictionary<String, AutomationConstruct> FolderIDToFolder)
        {
            return BuildFolderPathV2(ObjectInfo, FolderIDToFolder);
        }

        /// <summary>The folder path of a construct ("\Workflows\Sub").</summary>
        public String GetPath(ObjectConstruct Construct)
        {
            return BuildFolderPathV2(Construct, BuildFolderDictionary());
        }

        #endregion Folders

        #region Revisions and Events

        /// <summary>Removes the oldest revisions of each construct beyond <see cref="VersionTrimValue"/> (none when it is 0); the recycle bin stays.</summary>
        public void TrimSnapshots()
        {
            TrimSnapshots(m_VersionBehavior, m_VersionTrimValue);
        }

        /// <summary>
        /// Removes the oldest revisions of each construct beyond TrimValue (none when it is 0); the recycle bin stays.
        /// Revisions are kept by number under every versioning behaviour there is (Manual), so Behavior leaves the rule as it is.
        /// </summary>
        public void TrimSnapshots(VersioningBehavior Behavior, Int32 TrimValue)
        {
            if (TrimValue <= 0) { return; }
            List<String> anOldIDs = new List<String>();
            using (DbConnection aConnection = OpenConnection())
            {
                using (DbCommand aCommand = CreateCommand(aConnection, "SELECT \"ID\", \"ConstructID\" FROM \"snapshots\" WHERE \"RecycleBin\" = @No ORDER BY \"ConstructID\", \"CreatedOn\" DESC, \"ID\"", false))
                using (DbDataReader aReader = aCommand.ExecuteReader())
                {
                    String aConstructID = null;
                    Int32 aCount = 0;
                    while (aReader.Read())
                    {
                        if (aReader.GetString(1) != aConstructID) { aConstructID = aReader.GetString(1); aCount = 0; }
                        if (++aCount > TrimValue) { anOldIDs.Add(aReader.GetString(0)); }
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

        /// <summary>A revision or recycle bin entry, without its package, or null.</summary>
        public SnapshotInfoConstruct GetSnapshotInfo(String SnapshotID)
        {
            List<SnapshotInfoConstruct> aSnapshots = SelectSnapshots(false, "WHERE \"ID\" = @ID", SnapshotID);
            return aSnapshots.Count == 0 ? null : aSnapshots[0];
        }

        /// <summary>A revision or recycle bin entry with its package (holding the construct as it was), or null.</summary>
        public SnapshotConstruct GetSnapshot(String SnapshotID)
        {
            List<SnapshotInfoConstruct> aSnapshots = SelectSnapshots(true, "WHERE \"ID\" = @ID", SnapshotID);
            return aSnapshots.Count == 0 ? null : (SnapshotConstruct)aSnapshots[0];
        }

        /// <summary>The revisions of a construct (not its recycle bin entries), without their packages, newest first; every revision is listed whoever asks (UserID).</summary>
        public List<SnapshotInfoConstruct> GetConstructSnapshotInfos(String ConstructID, String UserID)
        {
            return SelectSnapshots(false, "WHERE \"ConstructID\" = @ConstructID AND \"RecycleBin\" = @No", ConstructID, false);
        }

        /// <summary>Sets the comments of a revision.</summary>
        public void UpdateSnapshot(String SnapshotID, String Comments)
        {
            ExecuteNonQuery("UPDATE \"snapshots\" SET \"Comments\" = @Comments WHERE \"ID\" = @ID", Comments, SnapshotID);
        }

        /// <summary>The recycle bin entries of a kind of construct (all when Undefined; triggers: schedules too), without their packages, newest first.</summary>
        public List<SnapshotInfoConstruct> GetRecycleBinContents(ConstructType theType)
        {
            return theType == ConstructType.Undefined ? SelectSnapshots(false, "WHERE \"RecycleBin\" = @Yes", true)
                : SelectSnapshots(false, "WHERE \"RecycleBin\" = @Yes AND \"ConstructType\" IN (@Type, @Also)", true, theType, AlsoOfKind(theType));
        }

        /// <summary>
        /// The "snapshots" rows a WHERE clause selects (parameters as @Name), newest first (a schedule counts as a trigger);
        /// WithPackage: as <see cref="SnapshotConstruct"/>s with their package.
        /// </summary>
        private List<SnapshotInfoConstruct> SelectSnapshots(Boolean WithPackage, String WhereClause, params Object[] Values)
        {
            List<SnapshotInfoConstruct> aSnapshots = new List<SnapshotInfoConstruct>();
            using (DbConnection aConnection = OpenConnection())
            using (DbCommand aCommand = CreateCommand(aConnection, "SELECT \"ID\", \"ConstructID\", \"ConstructType\", \"ParentID\", \"CreatedOn\", \"RecycleBin\", \"Name\", \"Comments\", \"ClassName\", "
                + (WithPackage ? "\"Data\"" : "''") + " FROM \"snapshots\" " + WhereClause + " ORDER BY \"CreatedOn\" DESC, \"ID\"", Values))
            using (DbDataReader aReader = aCommand.ExecuteReader())
            {
                while (aReader.Read())
                {
                    SnapshotInfoConstruct aSnapshot = WithPackage ? new SnapshotConstruct() : new SnapshotInfoConstruct();
                    aSnapshot.ID = aReader.GetString(0);
                    aSnapshot.ConstructID = aReader.GetString(1);
                    aSnapshot.ConstructType = (ConstructType)Convert.ToInt32(aReader.GetValue(2));
                    if (aSnapshot.ConstructType == ConstructType.Schedule) { aSnapshot.ConstructType = ConstructType.Trigger; }
                    aSnapshot.ConstructParentID = aReader.GetString(3);
                    aSnapshot.ArchivedOn = DateTime.SpecifyKind(Convert.ToDateTime(aReader.GetValue(4)), DateTimeKind.Utc);
                    aSnapshot.RecycleBin = Convert.ToBoolean(aReader.GetValue(5));
                    aSnapshot.ConstructName = aReader.GetString(6);
                    aSnapshot.Comments = aReader.GetString(7);
                    if (WithPackage)
                    {
                        PackageConstruct1100 aPackage = new PackageConstruct1100();
                        ArrayList aList = aSnapshot.ConstructType == ConstructType.Workflow ? aPackage.WorkFlows : aSnapshot.ConstructType == ConstructType.Task ? aPackage.Tasks
                            : aSnapshot.ConstructType == ConstructType.Trigger ? aPackage.Triggers : aPackage.Processes;
                        aList.Add(Deserialise(aReader.GetString(8), aReader.GetString(9)));
                        ((SnapshotConstruct)aSnapshot).Snapshot = aPackage.SerializeToXml();
                    }
                    aSnapshots.Add(aSnapshot);
                }
            }
            return aSnapshots;
        }

        /// <summary>Removes the execution events a condition selects (all when empty).</summary>
        public void ClearExecutionEvents(String WhereClause)
        {
            ExecuteNonQuery("DELETE FROM \"executionevents\" WHERE " + Condition(WhereClause));
        }

        /// <summary>Removes the instances a condition selects (all when empty).</summary>
        public void ClearInstances(String WhereClause)
        {
            ExecuteNonQuery("DELETE FROM \"instances\" WHERE " + Condition(WhereClause));
        }

        /// <summary>Removes the task step events a condition selects (all when empty).</summary>
        public void ClearTaskStepEvents(String WhereClause)
        {
            ExecuteNonQuery("DELETE FROM \"taskstepevents\" WHERE " + Condition(WhereClause));
        }

        /// <summary>Removes the audit events a condition selects (all when empty).</summary>
        public void ClearAuditEvents(String WhereClause)
        {
            ExecuteNonQuery("DELETE FROM \"generalevents\" WHERE " + Condition(WhereClause));
        }

        #endregion Revisions and Events
    }
}
