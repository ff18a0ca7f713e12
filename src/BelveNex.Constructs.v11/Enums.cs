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
        /// <summary>A folder.</summary>
        Folder = 1,
        /// <summary>A workflow.</summary>
        Workflow = 2,
        /// <summary>Alias of <see cref="Workflow"/>.</summary>
        WorkFlow = Workflow,
        /// <summary>A task.</summary>
        Task = 3,
        /// <summary>A trigger (also called condition).</summary>
        Trigger = 4,
        /// <summary>Alias of <see cref="Trigger"/>.</summary>
        TriggerConstruct = Trigger,
        /// <summary>Alias of <see cref="Trigger"/>.</summary>
        ConditionConstruct = Trigger,
        /// <summary>A schedule trigger.</summary>
        Schedule = 5,
        /// <summary>A process.</summary>
        Process = 6,
        /// <summary>A user.</summary>
        User = 7,
        /// <summary>A user group.</summary>
        UserGroup = 8,
        /// <summary>An agent.</summary>
        Agent = 9,
        /// <summary>Alias of <see cref="Agent"/>.</summary>
        AgentConstruct = Agent,
        /// <summary>An agent group.</summary>
        AgentGroup = 10,
        /// <summary>Alias of <see cref="AgentGroup"/>.</summary>
        AgentGroupConstruct = AgentGroup,
        /// <summary>A credential.</summary>
        Credential = 11,
        /// <summary>A template.</summary>
        Template = 12,
        /// <summary>A value list.</summary>
        ValueList = 13,
        /// <summary>An execution environment.</summary>
        ExecutionEnvironment = 14,
        /// <summary>A function.</summary>
        Function = 15,
        /// <summary>An e-mail.</summary>
        Email = 16,
        /// <summary>A dashboard.</summary>
        Dashboard = 17,
        /// <summary>A data type.</summary>
        DataType = 18,
        /// <summary>An exclusion period.</summary>
        Exclusion = 19
    }

    #endregion ConstructType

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
        /// <summary>Oracle.</summary>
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
        /// <summary>The designer (developer) client.</summary>
        User = 1,
        /// <summary>The web client.</summary>
        Web = 2,
        /// <summary>The supervisor client.</summary>
        Supervisor = 3,
        /// <summary>The API, enterprise edition.</summary>
        API_Enterprise = 4,
        /// <summary>The remote API.</summary>
        API_Remote = 5,
        /// <summary>The remote API, enterprise edition.</summary>
        API_Remote_Enterprise = 6,
        /// <summary>The supervisor API.</summary>
        API_Supervisor = 7,
        /// <summary>The wizard client.</summary>
        Wizard = 8,
        /// <summary>The Execution Server.</summary>
        Execution = 9
    }

    /// <summary>
    /// System wide permissions.
    /// </summary>
    public enum SystemPermissionType
    {
        /// <summary>May read system information (licensing among it).</summary>
        AccessSystemInformation = 0,
        /// <summary>May change system settings (licensing among it).</summary>
        ModifySystemSettings = 1
    }

    /// <summary>
    /// Where reported metrics come from.
    /// </summary>
    public enum MetricsSource
    {
        /// <summary>The Management Server.</summary>
        BPAManagementServer = 0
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
        ScheduledTrigger = Schedule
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
    /// The severity of a logged event.
    /// </summary>
    public enum EventStatusType
    {
        /// <summary>Information.</summary>
        Information = 0,
        /// <summary>An error.</summary>
        Error = 1
    }

    /// <summary>
    /// The state of a running workflow item (the numbers are the result codes of execution events).
    /// </summary>
    public enum WorkFlowItemExecutionStatus
    {
        /// <summary>The item failed.</summary>
        Failed = 2
    }

    #endregion Event Enums
}
