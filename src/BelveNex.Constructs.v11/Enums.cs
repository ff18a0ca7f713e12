namespace BelveNex.Constructs.v11
{
    #region ConstructType

    /// <summary>
    /// The kinds of objects kept in the repository. Spellings that mean the same kind are aliases of one value.
    /// The values are fixed, because they are stored in the data store.
    /// </summary>
    public enum ConstructType
    {
        /// <summary>No particular kind (all kinds where a filter is asked for).</summary>
        Undefined = 0,
        /// <summary>
        /// A folder. Undefined is 0, so an unset ConstructType field reads as no kind rather than
        /// as a folder. Each alias below has the same number as its main value, so the two compare
        /// equal. ToString on such a value may give either name, so compare values, not names.
        /// </summary>
        Folder = 1,
        /// <summary>Alias of <see cref="Folder"/>.</summary>
        FolderConstruct = Folder,
        /// <summary>
        /// A workflow. The properties of a workflow and of its items are the separate kinds
        /// WorkflowProperties and WorkflowItemProperties.
        /// </summary>
        Workflow = 2,
        /// <summary>Alias of <see cref="Workflow"/>.</summary>
        WorkFlow = Workflow,
        /// <summary>
        /// A task. It is 3 here but 0 in AgentType. The enums are numbered apart, so casting one to
        /// the other changes the meaning.
        /// </summary>
        Task = 3,
        /// <summary>Alias of <see cref="Task"/>.</summary>
        TaskConstruct = Task,
        /// <summary>A trigger (also called condition).</summary>
        Trigger = 4,
        /// <summary>Alias of <see cref="Trigger"/>.</summary>
        TriggerConstruct = Trigger,
        /// <summary>Alias of <see cref="Trigger"/>.</summary>
        ConditionConstruct = Trigger,
        /// <summary>A schedule trigger.</summary>
        Schedule = 5,
        /// <summary>Alias of <see cref="Schedule"/>.</summary>
        ScheduleTrigger = Schedule,
        /// <summary>
        /// A process. It is 6 here, while AgentType.Process is 1. Keep the two apart for the same
        /// reason as Task.
        /// </summary>
        Process = 6,
        /// <summary>Alias of <see cref="Process"/>.</summary>
        AgentProcessDefinition = Process,
        /// <summary>Alias of <see cref="Process"/>.</summary>
        BelvenexProcess = Process,
        /// <summary>Alias of <see cref="Process"/>.</summary>
        ProcessConstruct = Process,
        /// <summary>
        /// A user. This is not ClientType.User, which names the designer client.
        /// </summary>
        User = 7,
        /// <summary>Alias of <see cref="User"/>.</summary>
        UserConstruct = User,
        /// <summary>
        /// A group of users.
        /// </summary>
        UserGroup = 8,
        /// <summary>Alias of <see cref="UserGroup"/>.</summary>
        UserGroupConstruct = UserGroup,
        /// <summary>
        /// An agent. What it runs is given by AgentType, not by this kind.
        /// </summary>
        Agent = 9,
        /// <summary>Alias of <see cref="Agent"/>.</summary>
        AgentConstruct = Agent,
        /// <summary>Alias of <see cref="Agent"/> (a bot runs automation).</summary>
        BOT = Agent,
        /// <summary>
        /// A group of agents.
        /// </summary>
        AgentGroup = 10,
        /// <summary>Alias of <see cref="AgentGroup"/>.</summary>
        AgentGroupConstruct = AgentGroup,
        /// <summary>
        /// A credential. The credential messages carry these, and the vault connections are the
        /// separate kind VaultConnection.
        /// </summary>
        Credential = 11,
        /// <summary>Alias of <see cref="Credential"/>.</summary>
        CredentialConstruct = Credential,
        /// <summary>
        /// A template.
        /// </summary>
        Template = 12,
        /// <summary>
        /// A list of values.
        /// </summary>
        ValueList = 13,
        /// <summary>
        /// An execution environment.
        /// </summary>
        ExecutionEnvironment = 14,
        /// <summary>
        /// A function.
        /// </summary>
        Function = 15,
        /// <summary>An e-mail.</summary>
        Email = 16,
        /// <summary>
        /// A dashboard.
        /// </summary>
        Dashboard = 17,
        /// <summary>
        /// A data type.
        /// </summary>
        DataType = 18,
        /// <summary>An exclusion period.</summary>
        Exclusion = 19,
        /// <summary>An automation object of no more particular kind.</summary>
        Automation = 20,
        /// <summary>
        /// An execution event, logged when a construct runs. EventTypes.ExecutionEvent is 2 and
        /// TableToTrim.ExecutionEvent is 0, so the number depends on the enum used.
        /// </summary>
        ExecutionEvent = 21,
        /// <summary>A general (audit) event.</summary>
        GeneralEvent = 22,
        /// <summary>A revision (snapshot) of a construct.</summary>
        Revision = 23,
        /// <summary>Alias of <see cref="Revision"/>.</summary>
        ConstructGeneric = Revision,
        /// <summary>
        /// The properties of a task, as a kind of its own apart from Task.
        /// </summary>
        TaskProperties = 24,
        /// <summary>Alias of <see cref="TaskProperties"/>.</summary>
        TaskPropertiesConstruct = TaskProperties,
        /// <summary>
        /// The properties of a workflow, as a kind of its own apart from Workflow.
        /// </summary>
        WorkflowProperties = 25,
        /// <summary>Alias of <see cref="WorkflowProperties"/>.</summary>
        WorkflowPropertiesConstruct = WorkflowProperties,
        /// <summary>
        /// The properties of an item of a workflow.
        /// </summary>
        WorkflowItemProperties = 26,
        /// <summary>Alias of <see cref="WorkflowItemProperties"/>.</summary>
        WorkflowItemPropertiesConstruct = WorkflowItemProperties,
        /// <summary>
        /// The properties of an agent, as a kind of its own apart from Agent.
        /// </summary>
        AgentProperties = 27,
        /// <summary>Alias of <see cref="AgentProperties"/>.</summary>
        AgentPropertiesConstruct = AgentProperties,
        /// <summary>A connection to a credential vault.</summary>
        VaultConnection = 28
    }

    #endregion ConstructType

    #region AgentType

    /// <summary>
    /// What an agent runs.
    /// </summary>
    public enum AgentType
    {
        /// <summary>A task agent.</summary>
        Task = 0,
        /// <summary>Alias of <see cref="Task"/> (an agent that works through tasks).</summary>
        WorkAgent = Task,
        /// <summary>A process agent.</summary>
        Process = 1
    }

    #endregion AgentType

    #region Server Enums

    /// <summary>
    /// The kinds of data store the server can keep its repository in.
    /// </summary>
    public enum DataStoreType
    {
        /// <summary>Microsoft Access through OleDb.</summary>
        Access = 0,
        /// <summary>Any OleDb provider.</summary>
        OleDb = 1,
        /// <summary>Microsoft SQL Server.</summary>
        SQLServer = 2,
        /// <summary>MySQL / MariaDB.</summary>
        MySQL = 3,
        /// <summary>
        /// Oracle, classic layout. The ORM layouts are separate values, so a stored 4 never selects
        /// OracleORM.
        /// </summary>
        Oracle = 4,
        /// <summary>Microsoft SQL Server, ORM layout.</summary>
        SQLServerORM = 5,
        /// <summary>MySQL / MariaDB, ORM layout.</summary>
        MySQLORM = 6,
        /// <summary>Oracle, ORM layout.</summary>
        OracleORM = 7,
        /// <summary>PostgreSQL, ORM layout.</summary>
        PostgreSQLORM = 8
    }

    /// <summary>
    /// The kinds of client that connect to the server.
    /// </summary>
    public enum ClientType
    {
        /// <summary>The administration console.</summary>
        Admin = 0,
        /// <summary>Alias of <see cref="Admin"/>.</summary>
        Administrator = Admin,
        /// <summary>Alias of <see cref="Admin"/>.</summary>
        ManagementConsole = Admin,
        /// <summary>The designer (developer) client.</summary>
        User = 1,
        /// <summary>Alias of <see cref="User"/>.</summary>
        AssetConfigurationManager = User,
        /// <summary>The web client.</summary>
        Web = 2,
        /// <summary>The supervisor client.</summary>
        Supervisor = 3,
        /// <summary>The API, enterprise edition.</summary>
        API_Enterprise = 4,
        /// <summary>
        /// The remote API. It is apart from API_Remote_Enterprise, so the edition is told by the
        /// value alone.
        /// </summary>
        API_Remote = 5,
        /// <summary>The remote API, enterprise edition.</summary>
        API_Remote_Enterprise = 6,
        /// <summary>
        /// The API of the supervisor client.
        /// </summary>
        API_Supervisor = 7,
        /// <summary>The wizard client.</summary>
        Wizard = 8,
        /// <summary>The Execution Server.</summary>
        Execution = 9,
        /// <summary>Alias of <see cref="Execution"/>.</summary>
        Server = Execution
    }

    /// <summary>
    /// System wide permissions.
    /// </summary>
    public enum SystemPermissionType
    {
        /// <summary>May read system information (licensing and the system permissions among it).</summary>
        AccessSystemInformation = 0,
        /// <summary>Alias of <see cref="AccessSystemInformation"/>.</summary>
        ViewSystemPermissions = AccessSystemInformation,
        /// <summary>May change system settings (licensing, server properties and system permissions among them).</summary>
        ModifySystemSettings = 1,
        /// <summary>Alias of <see cref="ModifySystemSettings"/>.</summary>
        Modify = ModifySystemSettings,
        /// <summary>Alias of <see cref="ModifySystemSettings"/>.</summary>
        ModifyServerProperties = ModifySystemSettings,
        /// <summary>Alias of <see cref="ModifySystemSettings"/>.</summary>
        ReadWrite = ModifySystemSettings,
        /// <summary>Alias of <see cref="ModifySystemSettings"/>.</summary>
        ModifySystemPermissions = ModifySystemSettings,
        /// <summary>May do the administrator's tasks (trimming the logs and revisions among them).</summary>
        Administrator = 2,
        /// <summary>Alias of <see cref="Administrator"/>.</summary>
        AdministratorPermissions = Administrator,
        /// <summary>May apply licence keys.</summary>
        ManageLicenseKeys = 3,
        /// <summary>May switch the triggering of the whole server on and off.</summary>
        ToggleServerTriggering = 4,
        /// <summary>May change how revisions are kept.</summary>
        ModifyRevisionManagement = 5
    }

    /// <summary>
    /// Permissions on an item of the repository (and, through folders, on what they hold).
    /// </summary>
    public enum ItemPermissionType
    {
        /// <summary>May see the item.</summary>
        View = 0,
        /// <summary>Alias of <see cref="View"/>: reading the item needs no more.</summary>
        None = View,
        /// <summary>May change the item.</summary>
        Modify = 1,
        /// <summary>Alias of <see cref="Modify"/>.</summary>
        Edit = Modify,
        /// <summary>Alias of <see cref="Modify"/>.</summary>
        Write = Modify,
        /// <summary>Alias of <see cref="Modify"/>.</summary>
        Modifiable = Modify,
        /// <summary>May create items in the folder.</summary>
        Create = 2,
        /// <summary>May delete the item.</summary>
        Delete = 3,
        /// <summary>May run the item (and move items into the folder).</summary>
        Execute = 4,
        /// <summary>Alias of <see cref="Execute"/>.</summary>
        Start = Execute,
        /// <summary>May enable and disable the item.</summary>
        EnableDisable = 5,
        /// <summary>Alias of <see cref="EnableDisable"/>.</summary>
        Enable = EnableDisable,
        /// <summary>Alias of <see cref="EnableDisable"/>.</summary>
        Disable = EnableDisable,
        /// <summary>Alias of <see cref="EnableDisable"/>.</summary>
        ToggleEnabled = EnableDisable,
        /// <summary>May lock and unlock the item.</summary>
        LockUnlock = 6,
        /// <summary>Alias of <see cref="LockUnlock"/>.</summary>
        Lock = LockUnlock,
        /// <summary>Alias of <see cref="LockUnlock"/>.</summary>
        CheckOut = LockUnlock,
        /// <summary>May do everything with the item.</summary>
        FullControl = 7,
        /// <summary>May add users, agents and other items to the folder.</summary>
        Add = 8,
        /// <summary>May remove users or agents.</summary>
        Remove = 9,
        /// <summary>May change the settings of users and agents.</summary>
        ModifyUserAgentSettings = 10,
        /// <summary>May restore revisions of the item and change their comments.</summary>
        VersionControl = 11,
        /// <summary>Alias of <see cref="VersionControl"/>.</summary>
        UpdateVersion = VersionControl,
        /// <summary>May restore the item from the recycle bin.</summary>
        RestoreDeleted = 12,
        /// <summary>May change the folder the item is in (an import that overwrites the item places it in the import's folder).</summary>
        ManageParents = 13,
        /// <summary>May change the item's settings: its properties, permissions and exclusion periods.</summary>
        WriteSettings = 14,
        /// <summary>Alias of <see cref="WriteSettings"/>.</summary>
        EditSettings = WriteSettings,
        /// <summary>Alias of <see cref="WriteSettings"/>.</summary>
        EditProperties = WriteSettings,
        /// <summary>Alias of <see cref="WriteSettings"/>.</summary>
        Manage = WriteSettings,
        /// <summary>May delete revisions of the item.</summary>
        DeleteRevisions = 15,
        /// <summary>May delete the item from the recycle bin for good.</summary>
        DeleteFromRecycleBin = 16,
        /// <summary>May change the staging state of the item.</summary>
        Staging = 17,
        /// <summary>Alias of <see cref="Staging"/>.</summary>
        Stage = Staging,
        /// <summary>Alias of <see cref="Staging"/>.</summary>
        ModifyStaging = Staging,
        /// <summary>Alias of <see cref="Staging"/>.</summary>
        ToggleStaging = Staging,
        /// <summary>May start a workflow at an item other than its first.</summary>
        StartAtItem = 18,
        /// <summary>May stop, pause and resume running instances of the item.</summary>
        Stop = 19
    }

    /// <summary>
    /// Permissions on the operations of the API.
    /// </summary>
    public enum ApiPermissionType
    {
        /// <summary>May use every operation of the API.</summary>
        FullControl = 0
    }

    /// <summary>
    /// What a request does with the objects it carries.
    /// </summary>
    public enum ActionType
    {
        /// <summary>Reads the objects.</summary>
        Read = 0,
        /// <summary>Alias of <see cref="Read"/>.</summary>
        Get = Read,
        /// <summary>Alias of <see cref="Read"/>.</summary>
        Retrieve = Read,
        /// <summary>Alias of <see cref="Read"/>.</summary>
        Fetch = Read,
        /// <summary>Alias of <see cref="Read"/> (the record is read back).</summary>
        AddRecord = Read,
        /// <summary>Lists every object of the kind.</summary>
        List = 1,
        /// <summary>Creates the objects.</summary>
        Add = 2,
        /// <summary>Alias of <see cref="Add"/>.</summary>
        Create = Add,
        /// <summary>Changes the objects.</summary>
        Edit = 3,
        /// <summary>Alias of <see cref="Edit"/>.</summary>
        Update = Edit,
        /// <summary>Alias of <see cref="Edit"/>.</summary>
        Write = Edit,
        /// <summary>Alias of <see cref="Edit"/>.</summary>
        Modify = Edit,
        /// <summary>Deletes the objects.</summary>
        Delete = 4,
        /// <summary>Reads the objects with what is kept beside them (their folder path).</summary>
        Extended = 5
    }

    /// <summary>
    /// The tables of logged events that can be emptied.
    /// </summary>
    public enum TableToTrim
    {
        /// <summary>
        /// The execution events. The number picks the table to empty and is not the ConstructType
        /// or EventTypes number of the same name.
        /// </summary>
        ExecutionEvent = 0,
        /// <summary>
        /// The instances.
        /// </summary>
        Instance = 1,
        /// <summary>
        /// The events of task steps.
        /// </summary>
        TaskStepEvent = 2,
        /// <summary>The general (audit) events.</summary>
        AuditEvent = 3
    }

    /// <summary>
    /// Where a search term was found.
    /// </summary>
    public enum SearchTypes
    {
        /// <summary>In the value of a property.</summary>
        Property = 0,
        /// <summary>In an argument (a property's value) of the object.</summary>
        ArgumentSearch = 1
    }

    /// <summary>
    /// When revisions of constructs are kept.
    /// </summary>
    public enum VersioningBehavior
    {
        /// <summary>Only when a user asks for one.</summary>
        Manual = 0
    }

    /// <summary>
    /// Where reported metrics come from.
    /// </summary>
    public enum MetricsSource
    {
        /// <summary>The Management Server.</summary>
        BPAManagementServer = 0
    }

    /// <summary>
    /// The protocol a client speaks to a service over HTTP (the credential broker).
    /// </summary>
    public enum HttpProtocol
    {
        /// <summary>None named: the client's own choice.</summary>
        NotSpecified = 0
    }

    #endregion Server Enums

    #region Trigger Enums

    /// <summary>
    /// The kinds of trigger.
    /// </summary>
    public enum TriggerType
    {
        /// <summary>A schedule trigger.</summary>
        Schedule = 0,
        /// <summary>Alias of <see cref="Schedule"/>.</summary>
        ScheduledTrigger = Schedule,
        /// <summary>Alias of <see cref="Schedule"/>.</summary>
        ScheduleTrigger = Schedule,
        /// <summary>
        /// A database trigger. TriggerType is numbered apart from ConstructType: a schedule is 0
        /// here but 5 there, so never cast between them.
        /// </summary>
        DatabaseTrigger = 1,
        /// <summary>
        /// An e-mail trigger.
        /// </summary>
        EmailTrigger = 2,
        /// <summary>
        /// An event log trigger.
        /// </summary>
        EventLogTrigger = 3,
        /// <summary>A file or folder trigger.</summary>
        FileTrigger = 4,
        /// <summary>Alias of <see cref="FileTrigger"/>.</summary>
        FileFolder = FileTrigger,
        /// <summary>
        /// A trigger that fires when the machine is idle.
        /// </summary>
        IdleTrigger = 5,
        /// <summary>
        /// A key trigger.
        /// </summary>
        KeyTrigger = 6,
        /// <summary>
        /// A performance trigger.
        /// </summary>
        PerformanceTrigger = 7,
        /// <summary>
        /// A process trigger.
        /// </summary>
        ProcessTrigger = 8,
        /// <summary>
        /// A service trigger.
        /// </summary>
        ServiceTrigger = 9,
        /// <summary>
        /// An SNMP trigger.
        /// </summary>
        SNMPTrigger = 10,
        /// <summary>
        /// A trigger that fires at startup.
        /// </summary>
        StartupTrigger = 11,
        /// <summary>
        /// A window trigger.
        /// </summary>
        WindowTrigger = 12,
        /// <summary>
        /// A WMI trigger.
        /// </summary>
        WMITrigger = 13,
        /// <summary>
        /// A SharePoint trigger.
        /// </summary>
        SharePointTrigger = 14,
        /// <summary>A trigger that fires when it is run by hand.</summary>
        Run = 15
    }

    /// <summary>
    /// How a schedule trigger repeats.
    /// </summary>
    public enum ScheduleType
    {
        /// <summary>Launches once, at the start.</summary>
        Once = 0,
        /// <summary>Launches every interval from the start.</summary>
        Interval = 1,
        /// <summary>Launches every week on the weekday and time of the start.</summary>
        Weekly = 2,
        /// <summary>Launches every month on the day and time of the start.</summary>
        MonthlyStaticDate = 3,
        /// <summary>Launches on listed holiday dates.</summary>
        Holidays = 4
    }

    #endregion Trigger Enums

    #region Event Enums

    /// <summary>
    /// The kinds of logged event.
    /// </summary>
    public enum EventTypes
    {
        /// <summary>An operation that succeeded.</summary>
        OperationSuccessful = 0,
        /// <summary>An operation that failed.</summary>
        OperationFailed = 1,
        /// <summary>A construct ran on an agent.</summary>
        ExecutionEvent = 2
    }

    /// <summary>
    /// What a logged general event records, where its kind alone does not tell.
    /// </summary>
    public enum GeneralEventCode
    {
        /// <summary>A user was added to a user group.</summary>
        AddedUserToUserGroup = 0,
        /// <summary>A user was removed from a user group.</summary>
        RemovedUserFromUserGroup = 1
    }

    /// <summary>
    /// Whether a session receives the events of a kind.
    /// </summary>
    public enum EventSubscriptionTypes
    {
        /// <summary>The session receives them.</summary>
        Subscribe = 0,
        /// <summary>The session no longer receives them.</summary>
        Unsubscribe = 1
    }

    /// <summary>
    /// The severity of a logged event.
    /// </summary>
    public enum EventStatusType
    {
        /// <summary>
        /// Information is 0, so an event whose severity was never set reads as information, not as
        /// an error.
        /// </summary>
        Information = 0,
        /// <summary>
        /// An error.
        /// </summary>
        Error = 1
    }

    /// <summary>
    /// The state of a running workflow item (the numbers are the result codes of execution events).
    /// </summary>
    public enum WorkFlowItemExecutionStatus
    {
        /// <summary>The item is running.</summary>
        Running = 0,
        /// <summary>The item failed.</summary>
        Failed = 2
    }

    #endregion Event Enums

    #region Import Enums

    /// <summary>
    /// Why a construct of an imported package conflicts with the stored constructs.
    /// </summary>
    public enum ImportConflictType
    {
        /// <summary>The construct is stored already; importing it overwrites the stored one.</summary>
        ConflictOverwrite = 0,
        /// <summary>A construct the imported one depends on is stored already.</summary>
        Dependent = 1,
        /// <summary>The construct is not stored: it is imported as new.</summary>
        None = 2,
        /// <summary>As <see cref="ConflictOverwrite"/>, but the stored construct was written after the imported one.</summary>
        LaterCreatedVersion = 3,
        /// <summary>A <see cref="ConflictOverwrite"/> the user has not the rights to carry out: the construct is not imported.</summary>
        ConflictCancel = 4,
        /// <summary>A <see cref="LaterCreatedVersion"/> the user has not the rights to carry out: the construct is not imported.</summary>
        LaterCreatedVersionNoAccess = 5
    }

    /// <summary>
    /// How a conflict between a construct of a package and the stored construct with the same ID is settled.
    /// </summary>
    public enum ConflictResolutionType
    {
        /// <summary>Not settled yet: the stored construct stays.</summary>
        None = 0,
        /// <summary>The package's construct replaces the stored one.</summary>
        Override = 1,
        /// <summary>The package's construct is imported under a name unique in its folder.</summary>
        RenameImport = 2,
        /// <summary>
        /// Restoring from the recycle bin while constructs it depends on are stored: those stay as stored (their import
        /// is cancelled) and the restored construct takes a name unique in its folder.
        /// </summary>
        CancelImportRestoreRevisionFromRecycleBin = 3
    }

    #endregion Import Enums
}
