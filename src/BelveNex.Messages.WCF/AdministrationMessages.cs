using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;

namespace BelveNex.Messages.WCF
{
    #region Licensing Messages

    /// <summary>
    /// Asks for the licence of the server (and of the Execution Server when it differs).
    /// </summary>
    public class GetLicenseKeyInfoRequestMessage : RequestMessageBase
    {
    }

    /// <summary>
    /// The licences in force.
    /// </summary>
    public class GetLicenseKeyInfoResponseMessage : ResponseMessageBase
    {
        /// <summary>The licence of this server first, then the Execution Server's when it differs.</summary>
        public List<LicenseKeyInfo> LicenseKeyInfos { get; set; } = new List<LicenseKeyInfo>();

        /// <summary>What to send to ask for a trial licence for this machine.</summary>
        public String TrialRequestNotice { get; set; }
    }

    /// <summary>
    /// Asks to apply a licence key.
    /// </summary>
    public class ApplyLicenseKeyRequestMessage : RequestMessageBase
    {
        /// <summary>The licence key.</summary>
        public String LicenseKey { get; set; }
    }

    /// <summary>
    /// The outcome of applying a licence key.
    /// </summary>
    public class ApplyLicenseKeyResponseMessage : ResponseMessageBase
    {
        /// <summary>The licence now in force, when the key was applied.</summary>
        public List<LicenseKeyInfo> LicenseKeyInfos { get; set; } = new List<LicenseKeyInfo>();
    }

    /// <summary>
    /// Asks for a trial licence key.
    /// </summary>
    public class GetTrialLicenseKeyRequestMessage : RequestMessageBase
    {
    }

    /// <summary>
    /// The trial licence key.
    /// </summary>
    public class GetTrialLicenseKeyResponseMessage : ResponseMessageBase
    {
        /// <summary>The trial key (empty when none was given).</summary>
        public String TrialLicenseKey { get; set; }
    }

    #endregion Licensing Messages

    #region Permission Messages

    /// <summary>
    /// Asks whether the session's user holds a system permission.
    /// </summary>
    public class ValidateSystemPermissionRequestMessage : RequestMessageBase
    {
        /// <summary>The ID of the user (the session's user is checked).</summary>
        public String UserID { get; set; }

        /// <summary>The permission.</summary>
        public SystemPermissionType Operation { get; set; }
    }

    /// <summary>
    /// Whether the user holds the system permission.
    /// </summary>
    public class ValidateSystemPermissionResponseMessage : ResponseMessageBase
    {
        /// <summary>True when the user holds it.</summary>
        public Boolean Result { get; set; }
    }

    /// <summary>
    /// Asks whether the session's user may do an operation on an item.
    /// </summary>
    public class ValidateItemPermissionRequestMessage : RequestMessageBase
    {
        public String ItemID { get; set; }

        /// <summary>The ID of the item's folder (for an item not stored yet).</summary>
        public String ParentID { get; set; }

        /// <summary>The ID of the user (the session's user is checked).</summary>
        public String UserID { get; set; }

        public ItemPermissionType Operation { get; set; }
    }

    /// <summary>
    /// Whether the user may do the operation.
    /// </summary>
    public class ValidateItemPermissionResponseMessage : ResponseMessageBase
    {
        /// <summary>True when the user may.</summary>
        public Boolean Result { get; set; }
    }

    /// <summary>
    /// Reads, adds, changes or deletes system permissions.
    /// </summary>
    public class ModifySystemPermissionsRequestMessage : RequestMessageBase
    {
        public ActionType Action { get; set; }

        public List<SystemPermissionsConstruct> SystemPermissions { get; set; } = new List<SystemPermissionsConstruct>();
    }

    /// <summary>
    /// The outcome of a change of system permissions.
    /// </summary>
    public class ModifySystemPermissionsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The permissions read.</summary>
        public List<SystemPermissionsConstruct> SystemPermissions { get; set; } = new List<SystemPermissionsConstruct>();
    }

    #endregion Permission Messages

    #region Data Store Messages

    /// <summary>
    /// Asks the Execution Server whether the tables exist in a data store.
    /// </summary>
    public class QueryDoTablesExistRequestMessage : RequestMessageBase
    {
        /// <summary>The kind of the data store to check.</summary>
        public DataStoreType CurrentDataStoreType { get; set; }

        /// <summary>The connection string of the data store to check.</summary>
        public String CurrentConnectionString { get; set; }

        /// <summary>The kind of the data store in use before.</summary>
        public DataStoreType PreviousDataStoreType { get; set; }

        /// <summary>The connection string of the data store in use before.</summary>
        public String PreviousConnectionString { get; set; }
    }

    /// <summary>
    /// Whether the tables exist.
    /// </summary>
    public class QueryDoTablesExistResponseMessage : ResponseMessageBase
    {
        /// <summary>The kind of the data store checked.</summary>
        public DataStoreType CurrentDataStoreType { get; set; }

        /// <summary>The connection string of the data store checked.</summary>
        public String CurrentConnectionString { get; set; }

        /// <summary>The kind of the data store in use before.</summary>
        public DataStoreType PreviousDataStoreType { get; set; }

        /// <summary>The connection string of the data store in use before.</summary>
        public String PreviousConnectionString { get; set; }

        /// <summary>True when the data store could be reached.</summary>
        public Boolean CouldConnectToDatastore { get; set; }

        /// <summary>True when the tables exist.</summary>
        public Boolean Result { get; set; }
    }

    /// <summary>
    /// Asks the Execution Server to create the tables in a data store.
    /// </summary>
    public class CreateDatabaseTablesRequestMessage : RequestMessageBase
    {
        /// <summary>The kind of the data store to create them in.</summary>
        public DataStoreType CurrentDataStoreType { get; set; }

        /// <summary>The connection string of the data store to create them in.</summary>
        public String CurrentConnectionString { get; set; }

        /// <summary>The kind of the data store in use before.</summary>
        public DataStoreType PreviousDataStoreType { get; set; }

        /// <summary>The connection string of the data store in use before.</summary>
        public String PreviousConnectionString { get; set; }
    }

    /// <summary>
    /// Answers a request to create the tables.
    /// </summary>
    public class CreateDatabaseTablesResponseMessage : ResponseMessageBase
    {
        /// <summary>The kind of the data store.</summary>
        public DataStoreType CurrentDataStoreType { get; set; }

        /// <summary>The connection string of the data store.</summary>
        public String CurrentConnectionString { get; set; }

        /// <summary>The kind of the data store in use before.</summary>
        public DataStoreType PreviousDataStoreType { get; set; }

        /// <summary>The connection string of the data store in use before.</summary>
        public String PreviousConnectionString { get; set; }
    }

    /// <summary>
    /// Asks the Execution Server to copy everything from the previous data store into the current one.
    /// </summary>
    public class MigrateFromPreviousToCurrentDataStoreRequestMessage : RequestMessageBase
    {
        /// <summary>The kind of the data store copied into.</summary>
        public DataStoreType CurrentDataStoreType { get; set; }

        /// <summary>The connection string of the data store copied into.</summary>
        public String CurrentConnectionString { get; set; }

        /// <summary>The kind of the data store copied from.</summary>
        public DataStoreType PreviousDataStoreType { get; set; }

        /// <summary>The connection string of the data store copied from.</summary>
        public String PreviousConnectionString { get; set; }
    }

    /// <summary>
    /// Answers a request to copy the data store.
    /// </summary>
    public class MigrateFromPreviousToCurrentDataStoreResponseMessage : ResponseMessageBase
    {
        /// <summary>The kind of the data store copied into.</summary>
        public DataStoreType CurrentDataStoreType { get; set; }

        /// <summary>The connection string of the data store copied into.</summary>
        public String CurrentConnectionString { get; set; }

        /// <summary>The kind of the data store copied from.</summary>
        public DataStoreType PreviousDataStoreType { get; set; }

        /// <summary>The connection string of the data store copied from.</summary>
        public String PreviousConnectionString { get; set; }
    }

    /// <summary>
    /// Asks the Execution Server whether a data store can be reached.
    /// </summary>
    public class TestConnectionToDataStoreRequestMessage : RequestMessageBase
    {
        /// <summary>The kind of the data store.</summary>
        public DataStoreType DataStoreType { get; set; }

        /// <summary>The connection string (encrypted).</summary>
        public String ConnectionString { get; set; }
    }

    /// <summary>
    /// Whether the data store can be reached.
    /// </summary>
    public class TestConnectionToDataStoreResponseMessage : ResponseMessageBase
    {
        /// <summary>True when it can.</summary>
        public Boolean Result { get; set; }
    }

    #endregion Data Store Messages

    #region Log Messages

    /// <summary>
    /// Asks a page of the server log (the general events that are not plain successes).
    /// </summary>
    public class GetLogEventsRequestMessage : RequestMessageBase
    {
        /// <summary>The condition the events meet (SQL).</summary>
        public String WhereClause { get; set; }

        /// <summary>The number of events a page.</summary>
        public Int32 PageSize { get; set; }

        /// <summary>The index of the first event of the page.</summary>
        public Int32 MinimumIndex { get; set; }
    }

    /// <summary>
    /// A page of the server log.
    /// </summary>
    public class GetLogEventsResponseMessage : ResponseMessageBase
    {
        public List<GeneralEventConstruct> GeneralEvents { get; set; } = new List<GeneralEventConstruct>();
    }

    /// <summary>
    /// Asks a page of the execution events.
    /// </summary>
    public class GetExecutedConstructsEventsRequestMessage : RequestMessageBase
    {
        /// <summary>The condition the events meet (SQL).</summary>
        public String WhereClause { get; set; }

        /// <summary>The number of events a page.</summary>
        public Int32 PageSize { get; set; }

        /// <summary>The index of the first event of the page.</summary>
        public Int32 MinimumIndex { get; set; }
    }

    /// <summary>
    /// A page of the execution events.
    /// </summary>
    public class GetExecutedConstructsEventsResponseMessage : ResponseMessageBase
    {
        public List<ExecutionEventConstruct> ExecutionEvents { get; set; } = new List<ExecutionEventConstruct>();
    }

    /// <summary>
    /// Asks to empty a logging table.
    /// </summary>
    public class TrimLoggingTableRequestMessage : RequestMessageBase
    {
        public TableToTrim TableToTrim { get; set; }
    }

    /// <summary>
    /// The outcome of emptying a logging table.
    /// </summary>
    public class TrimLoggingTableResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to subscribe the session to a kind of event, or to end the subscription.
    /// </summary>
    public class ModifyEventSubscriptionRequestMessage : RequestMessageBase
    {
        /// <summary>The kind of event.</summary>
        public EventTypes EventType { get; set; }

        /// <summary>Subscribe or end the subscription.</summary>
        public EventSubscriptionTypes SubscriptionType { get; set; }
    }

    /// <summary>
    /// The outcome of a change of subscription.
    /// </summary>
    public class ModifyEventSubscriptionResponseMessage : ResponseMessageBase
    {
    }

    #endregion Log Messages
}
