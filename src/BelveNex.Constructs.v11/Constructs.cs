using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using BelveNex.Utilities.v11;

namespace BelveNex.Constructs.v11
{
    #region Base Constructs

    /// <summary>
    /// Root of every object the server stores: an ID and the ID of its parent.
    /// The derived constructs are named here so that XmlSerializer and DataContractSerializer
    /// handle them where a base type is declared.
    /// </summary>
    [XmlInclude(typeof(AutomationConstruct)), KnownType(typeof(AutomationConstruct))]
    [XmlInclude(typeof(AutomationObjectInfoConstruct)), KnownType(typeof(AutomationObjectInfoConstruct))]
    [XmlInclude(typeof(AgentConstruct)), KnownType(typeof(AgentConstruct))]
    [XmlInclude(typeof(AgentGroupConstruct)), KnownType(typeof(AgentGroupConstruct))]
    [XmlInclude(typeof(CredentialConstruct)), KnownType(typeof(CredentialConstruct))]
    [XmlInclude(typeof(VaultConnectionConstruct)), KnownType(typeof(VaultConnectionConstruct))]
    [XmlInclude(typeof(UserConstruct)), KnownType(typeof(UserConstruct))]
    [XmlInclude(typeof(UserGroupConstruct)), KnownType(typeof(UserGroupConstruct))]
    [XmlInclude(typeof(SystemPermissionsConstruct)), KnownType(typeof(SystemPermissionsConstruct))]
    [XmlInclude(typeof(TriggerConstruct)), KnownType(typeof(TriggerConstruct))]
    [XmlInclude(typeof(ScheduleTriggerConstruct)), KnownType(typeof(ScheduleTriggerConstruct))]
    [XmlInclude(typeof(WorkFlowConstruct)), KnownType(typeof(WorkFlowConstruct))]
    [XmlInclude(typeof(ExclusionPeriod)), KnownType(typeof(ExclusionPeriod))]
    [XmlInclude(typeof(ServerPropertiesConstruct)), KnownType(typeof(ServerPropertiesConstruct))]
    [XmlInclude(typeof(BPASystemConstruct)), KnownType(typeof(BPASystemConstruct))]
    [XmlInclude(typeof(ExecutionEventConstruct)), KnownType(typeof(ExecutionEventConstruct))]
    [XmlInclude(typeof(GeneralEventConstruct)), KnownType(typeof(GeneralEventConstruct))]
    [XmlInclude(typeof(InstanceConstruct)), KnownType(typeof(InstanceConstruct))]
    [XmlInclude(typeof(FolderConstruct)), KnownType(typeof(FolderConstruct))]
    [XmlInclude(typeof(TaskConstruct)), KnownType(typeof(TaskConstruct))]
    [XmlInclude(typeof(ProcessConstruct)), KnownType(typeof(ProcessConstruct))]
    [XmlInclude(typeof(DatabaseTriggerConstruct)), KnownType(typeof(DatabaseTriggerConstruct))]
    [XmlInclude(typeof(EmailTriggerConstruct)), KnownType(typeof(EmailTriggerConstruct))]
    [XmlInclude(typeof(EventLogTriggerConstruct)), KnownType(typeof(EventLogTriggerConstruct))]
    [XmlInclude(typeof(FileTriggerConstruct)), KnownType(typeof(FileTriggerConstruct))]
    [XmlInclude(typeof(IdleTriggerConstruct)), KnownType(typeof(IdleTriggerConstruct))]
    [XmlInclude(typeof(KeyTriggerConstruct)), KnownType(typeof(KeyTriggerConstruct))]
    [XmlInclude(typeof(PerformanceTriggerConstruct)), KnownType(typeof(PerformanceTriggerConstruct))]
    [XmlInclude(typeof(ProcessTriggerConstruct)), KnownType(typeof(ProcessTriggerConstruct))]
    [XmlInclude(typeof(ServiceTriggerConstruct)), KnownType(typeof(ServiceTriggerConstruct))]
    [XmlInclude(typeof(SharePointTriggerConstruct)), KnownType(typeof(SharePointTriggerConstruct))]
    [XmlInclude(typeof(SNMPTriggerConstruct)), KnownType(typeof(SNMPTriggerConstruct))]
    [XmlInclude(typeof(StartupTriggerConstruct)), KnownType(typeof(StartupTriggerConstruct))]
    [XmlInclude(typeof(WindowTriggerConstruct)), KnownType(typeof(WindowTriggerConstruct))]
    [XmlInclude(typeof(WMITriggerConstruct)), KnownType(typeof(WMITriggerConstruct))]
    [XmlInclude(typeof(ItemPermissionsConstruct)), KnownType(typeof(ItemPermissionsConstruct))]
    [XmlInclude(typeof(ApiPermissionsConstruct)), KnownType(typeof(ApiPermissionsConstruct))]
    [XmlInclude(typeof(TaskPropertiesConstruct)), KnownType(typeof(TaskPropertiesConstruct))]
    [XmlInclude(typeof(WorkflowPropertiesConstruct)), KnownType(typeof(WorkflowPropertiesConstruct))]
    [XmlInclude(typeof(WorkflowItemPropertiesConstruct)), KnownType(typeof(WorkflowItemPropertiesConstruct))]
    [XmlInclude(typeof(AgentPropertiesConstruct)), KnownType(typeof(AgentPropertiesConstruct))]
    [XmlInclude(typeof(ConstantConstruct)), KnownType(typeof(ConstantConstruct))]
    [XmlInclude(typeof(VariableConstruct)), KnownType(typeof(VariableConstruct))]
    [XmlInclude(typeof(SnapshotInfoConstruct)), KnownType(typeof(SnapshotInfoConstruct))]
    [XmlInclude(typeof(SnapshotConstruct)), KnownType(typeof(SnapshotConstruct))]
    public class ObjectConstruct
    {
        /// <summary>The ID of the object (a GUID in braces).</summary>
        public string ID { get; set; }

        /// <summary>The ID of the parent object (for repository objects: the folder).</summary>
        public string ParentID { get; set; }

        /// <summary>The name of the object.</summary>
        public string Name { get; set; }

        /// <summary>Gives the object a new ID (a new GUID in braces).</summary>
        public void NewID()
        {
            // Overwrites any ID already set; ParentID and the other members are kept. Children
            // whose ParentID holds the old ID are not updated.
            ID = GenerateID();
        }

        /// <summary>A new ID (a new GUID in braces).</summary>
        public static string GenerateID()
        {
            return InfoManager.NewGUID();
        }
    }

    /// <summary>
    /// A list of constructs as the data manager hands them out.
    /// </summary>
    public class ConstructCollection : List<ObjectConstruct>
    {
    }

    /// <summary>
    /// A repository object (folder, workflow, task, trigger, user, agent ...).
    /// </summary>
    public class AutomationConstruct : ObjectConstruct
    {
        /// <summary>The folder path of the object, filled in where the server builds it.</summary>
        public string Path { get; set; }

        /// <summary>The kind of the object.</summary>
        public ConstructType Type { get; set; }

        /// <summary>Whether the object is enabled.</summary>
        public bool Enabled { get; set; }

        /// <summary>The user who created the object.</summary>
        public string CreatedBy { get; set; }

        /// <summary>The user who holds the object locked; empty when nobody does.</summary>
        public string LockedBy { get; set; }

        /// <summary>The staging state of the object; new objects take the server properties' DefaultStaging.</summary>
        public int CompletionState { get; set; }

        /// <summary>When the object was last written to the data store (the data manager sets it).</summary>
        public DateTime ModifiedOn { get; set; }

        /// <summary>When the object last started running.</summary>
        public DateTime StartedOn { get; set; }

        /// <summary>When the object last ended running.</summary>
        public DateTime EndedOn { get; set; }

        /// <summary>The result code of the object's last run.</summary>
        public int ResultCode { get; set; }

        /// <summary>The result text of the object's last run.</summary>
        public string ResultText { get; set; }

        /// <summary>The user's notes on the object.</summary>
        public string Notes { get; set; }

        /// <summary>The revision number of the object.</summary>
        public int Version { get; set; }

        /// <summary>When the revision was made.</summary>
        public DateTime VersionDate { get; set; }

        /// <summary>Whether the object has nothing set up yet.</summary>
        public bool Empty { get; set; }

        /// <summary>The same value as <see cref="ModifiedOn"/>.</summary>
        [XmlIgnore, IgnoreDataMember]
        internal DateTime LastModifiedOn
        {
            // An alias with no storage of its own, so setting either name changes both. Both
            // serializers ignore it, so the value travels once, as ModifiedOn.
            get { return ModifiedOn; }
            set { ModifiedOn = value; }
        }
    }

    /// <summary>
    /// The short form of a repository object as listings hand it out.
    /// </summary>
    public class AutomationObjectInfoConstruct : AutomationConstruct
    {
        /// <summary>
        /// Declaring the copying constructor removes the implicit parameterless one. XmlSerializer
        /// needs this one to create the object.
        /// </summary>
        public AutomationObjectInfoConstruct()
        {
        }

        /// <summary>
        /// Creates the info of a construct: copies what it has as an <see cref="AutomationConstruct"/>.
        /// </summary>
        public AutomationObjectInfoConstruct(AutomationConstruct theConstruct)
        {
            // Copies only the AutomationConstruct members. Members of a subclass (AML, Items,
            // Password ...) are not carried over, and MetaData stays null. A null construct throws
            // NullReferenceException.
            ID = theConstruct.ID;
            ParentID = theConstruct.ParentID;
            Name = theConstruct.Name;
            Path = theConstruct.Path;
            Type = theConstruct.Type;
            Enabled = theConstruct.Enabled;
            CreatedBy = theConstruct.CreatedBy;
            LockedBy = theConstruct.LockedBy;
            CompletionState = theConstruct.CompletionState;
            ModifiedOn = theConstruct.ModifiedOn;
            StartedOn = theConstruct.StartedOn;
            EndedOn = theConstruct.EndedOn;
            ResultCode = theConstruct.ResultCode;
            ResultText = theConstruct.ResultText;
            Notes = theConstruct.Notes;
            Version = theConstruct.Version;
            VersionDate = theConstruct.VersionDate;
            Empty = theConstruct.Empty;
        }

        /// <summary>The kind of the object (the same value as <see cref="AutomationConstruct.Type"/>).</summary>
        [XmlIgnore, IgnoreDataMember]
        public ConstructType AutomationObjectType
        {
            // An alias of Type with no storage of its own. Both serializers ignore it, so the kind
            // travels once, as Type.
            get { return Type; }
            set { Type = value; }
        }

        /// <summary>Extra text shown with the object (e.g. the user a folder is linked to).</summary>
        public string MetaData { get; set; }
    }

    /// <summary>
    /// The folders of the repository by their ID.
    /// </summary>
    public class FolderDictionaryConstruct : Dictionary<string, AutomationConstruct>
    {
    }

    #endregion Base Constructs

    #region Repository Constructs

    /// <summary>
    /// A folder of the repository.
    /// </summary>
    public class FolderConstruct : AutomationConstruct
    {
        public FolderConstruct()
        {
            // The constructor sets the kind for objects made in code and by XmlSerializer, which
            // then overwrites it from the data. DataContractSerializer creates objects without
            // running constructors or member initializers. There, Type and the initialized lists
            // hold only what the data gives, and a missing list is null.
            Type = ConstructType.Folder;
        }
    }

    /// <summary>
    /// A task of the repository. CredentialConstruct.SanitizeText can strip the %credential:Name%
    /// references in its AML.
    /// </summary>
    public class TaskConstruct : AutomationConstruct
    {
        public TaskConstruct()
        {
            Type = ConstructType.Task;
        }

        /// <summary>The steps of the task (AML); %credential:Name% stands for the credential Name.</summary>
        public string AML { get; set; }
    }

    public class ProcessConstruct : AutomationConstruct
    {
        public ProcessConstruct()
        {
            Type = ConstructType.Process;
        }

        /// <summary>The command line the process runs.</summary>
        public string CommandLine { get; set; }
    }

    public class AgentConstruct : AutomationConstruct
    {
        public AgentConstruct()
        {
            Type = ConstructType.Agent;
        }

        /// <summary>Whether the agent runs tasks or processes.</summary>
        public AgentType AgentType { get; set; }
    }

    public class AgentGroupConstruct : AutomationConstruct
    {
        public AgentGroupConstruct()
        {
            // AgentIDs starts empty for a new group. Nothing here keeps the same agent ID from
            // being added twice.
            Type = ConstructType.AgentGroup;
        }

        /// <summary>The IDs of the agents in the group.</summary>
        public List<string> AgentIDs { get; set; } = new List<string>();
    }

    /// <summary>
    /// A stored credential.
    /// </summary>
    public class CredentialConstruct : AutomationConstruct
    {
        public CredentialConstruct()
        {
            // AllowedUsers starts as an empty string, not null. Under DataContractSerializer it is
            // null when the data omits it (see FolderConstruct).
            Type = ConstructType.Credential;
        }

        /// <summary>The IDs of the users and user groups that may use the credential, in one text (the users root folder: everyone).</summary>
        public string AllowedUsers { get; set; } = string.Empty;

        /// <summary>The kind of vault the credential is kept in (empty for a credential stored here).</summary>
        public string VaultType { get; set; }

        /// <summary>The value of the credential (for a key of the credential broker: its name there).</summary>
        public string Value { get; set; }

        /// <summary>A comment on the credential.</summary>
        public string Comment { get; set; }

        /// <summary>
        /// Removes from Text each %credential:Name% whose Name is not in AllowedNames (case ignored); gives how many were removed.
        /// </summary>
        public static int SanitizeText(ref string Text, List<string> AllowedNames)
        {
            // Counts each removed occurrence, so the same disallowed name appearing twice gives 2.
            int aRemoved = 0;
            // A null or empty text is left as it is and gives 0 without reading AllowedNames.
            // Otherwise AllowedNames must not be null once the text holds a reference.
            if (!string.IsNullOrEmpty(Text))
            {
                // A reference is %credential: followed by any characters but %, up to the next %,
                // and the prefix matches in any case. An unclosed %credential:Db is no match and
                // stays. Example: "a %credential:Db% b %Credential:Mail%" with AllowedNames ["db"]
                // becomes "a %credential:Db% b " and gives 1.
                Text = Regex.Replace(Text, "%credential:([^%]*)%", aMatch =>
                {
                    // Names compare ordinally, ignoring case. An empty reference %credential:% is
                    // kept only when AllowedNames holds an empty string.
                    if (AllowedNames.Exists(aName => string.Equals(aName, aMatch.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
                    {
                        // An allowed reference stays word for word, in its own casing.
                        return aMatch.Value;
                    }
                    aRemoved++;
                    // Only the reference goes; the text around it, spaces included, is kept.
                    return string.Empty;
                }, RegexOptions.IgnoreCase);
            }
            return aRemoved;
        }
    }

    /// <summary>
    /// A connection to a credential vault.
    /// </summary>
    public class VaultConnectionConstruct : AutomationConstruct
    {
        public VaultConnectionConstruct()
        {
            Type = ConstructType.VaultConnection;
        }
    }

    /// <summary>
    /// A user who may log in.
    /// </summary>
    public class UserConstruct : AutomationConstruct
    {
        public UserConstruct()
        {
            Type = ConstructType.User;
        }

        /// <summary>
        /// The stored password: the SHA-256 hash of the UTF-8 bytes of the password, as 64 lower-case
        /// hex digits (what <see cref="HashPassword"/> gives; in SQL: MariaDB SHA2(pw, 256),
        /// PostgreSQL encode(sha256(convert_to(pw, 'UTF8')), 'hex')). The clear password is never kept.
        /// </summary>
        public string Password { get; set; }

        /// <summary>The user name the user logs in with (the same value as <see cref="ObjectConstruct.Name"/>; not public, so lists and searches of properties do not show it twice).</summary>
        internal string Username
        {
            // Username shares its storage with Name, so setting it renames the user.
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>The user's own workflow folder (empty when none).</summary>
        public string WorkflowFolderID { get; set; }

        /// <summary>The user's own task folder (empty when none).</summary>
        public string TaskFolderID { get; set; }

        /// <summary>The user's own trigger (condition) folder (empty when none).</summary>
        public string ConditionFolderID { get; set; }

        /// <summary>The user's own process folder (empty when none).</summary>
        public string ProcessFolderID { get; set; }

        /// <summary>When the user was locked out (UTC); InfoManager.GetMinDateTime() when never.</summary>
        public DateTime LockedOutOn { get; set; } = InfoManager.GetMinDateTime();

        /// <summary>
        /// Gives the SHA-256 hash of a password as stored in <see cref="Password"/>.
        /// </summary>
        public static string HashPassword(string thePassword)
        {
            // SHA256 is disposable, and the using block releases it on every path.
            using (SHA256 aSha = SHA256.Create())
            {
                // null hashes like an empty password, so HashPassword(null) equals
                // HashPassword(""). The bytes are UTF-8, the encoding the Password format names,
                // so non-ASCII passwords must be hashed the same way elsewhere.
                byte[] aHash = aSha.ComputeHash(Encoding.UTF8.GetBytes(thePassword ?? string.Empty));
                // 32 hash bytes give 64 characters.
                StringBuilder aBuilder = new StringBuilder(aHash.Length * 2);
                foreach (byte aByte in aHash)
                {
                    // x2 writes two lower-case digits and keeps the leading zero, e.g. 10 as 0a
                    // and 255 as ff, so the length stays at 64.
                    aBuilder.Append(aByte.ToString("x2"));
                }
                return aBuilder.ToString();
            }
        }

        /// <summary>
        /// Tells whether a clear password is the user's password (compares its hash with <see cref="Password"/>).
        /// </summary>
        public bool ValidatePassword(string thePassword)
        {
            // With no stored hash no password matches, not even an empty one, so such a user
            // cannot log in by password.
            if (string.IsNullOrEmpty(Password))
            {
                return false;
            }
            // Case is ignored, so a hash stored in upper-case hex still matches the lower-case one
            // computed here.
            return string.Equals(Password, HashPassword(thePassword), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class UserGroupConstruct : AutomationConstruct
    {
        public UserGroupConstruct()
        {
            Type = ConstructType.UserGroup;
        }

        /// <summary>The IDs of the users in the group.</summary>
        public List<string> UserIDs { get; set; } = new List<string>();
    }

    /// <summary>
    /// The system permissions granted to a user or user group.
    /// </summary>
    public class SystemPermissionsConstruct : ObjectConstruct
    {
        /// <summary>The kind of the construct (none of its own: Undefined), under which the data manager stores it.</summary>
        public ConstructType Type { get; set; }

        /// <summary>The user or user group the permissions are granted to.</summary>
        public string GroupID { get; set; }

        /// <summary>The permissions granted.</summary>
        public List<SystemPermissionType> Permissions { get; set; } = new List<SystemPermissionType>();
    }

    /// <summary>
    /// A trigger (condition) that starts workflows.
    /// </summary>
    public class TriggerConstruct : AutomationConstruct
    {
        public TriggerConstruct()
        {
            // Trigger subclasses without a constructor of their own, such as
            // DatabaseTriggerConstruct, keep Type Trigger and the default TriggerType.
            Type = ConstructType.Trigger;
        }

        /// <summary>The kind of the trigger.</summary>
        public TriggerType TriggerType { get; set; }

        /// <summary>A readable description of what the trigger watches.</summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Trigger kinds with no members of their own. Only the type name, which the serializers write
    /// for a derived object, tells them apart.
    /// </summary>
    public class DatabaseTriggerConstruct : TriggerConstruct
    {
    }

    /// <summary>An e-mail trigger.</summary>
    public class EmailTriggerConstruct : TriggerConstruct
    {
        /// <summary>The user name the trigger logs on to the mailbox with.</summary>
        public string Username { get; set; }

        /// <summary>The password the trigger logs on to the mailbox with.</summary>
        public string Password { get; set; }

        /// <summary>The filters the e-mails are matched with.</summary>
        public List<EmailFilter> EmailFilters { get; set; } = new List<EmailFilter>();
    }

    /// <summary>A filter of an e-mail trigger.</summary>
    public class EmailFilter
    {
        public string ID { get; set; }

        /// <summary>The e-mail trigger the filter belongs to.</summary>
        public string EmailTriggerID { get; set; }
    }

    public class EventLogTriggerConstruct : TriggerConstruct
    {
    }

    public class FileTriggerConstruct : TriggerConstruct
    {
    }

    public class IdleTriggerConstruct : TriggerConstruct
    {
    }

    public class KeyTriggerConstruct : TriggerConstruct
    {
    }

    public class PerformanceTriggerConstruct : TriggerConstruct
    {
    }

    public class ProcessTriggerConstruct : TriggerConstruct
    {
    }

    public class ServiceTriggerConstruct : TriggerConstruct
    {
    }

    public class SharePointTriggerConstruct : TriggerConstruct
    {
    }

    /// <summary>An SNMP trigger.</summary>
    public class SNMPTriggerConstruct : TriggerConstruct
    {
    }

    public class StartupTriggerConstruct : TriggerConstruct
    {
    }

    public class WindowTriggerConstruct : TriggerConstruct
    {
    }

    /// <summary>A WMI trigger.</summary>
    public class WMITriggerConstruct : TriggerConstruct
    {
    }

    /// <summary>
    /// A schedule trigger. Dates are kept as text in the invariant culture.
    /// </summary>
    public class ScheduleTriggerConstruct : TriggerConstruct
    {
        public ScheduleTriggerConstruct()
        {
            // Runs after the TriggerConstruct constructor, so Type ends up Schedule in place of
            // Trigger.
            Type = ConstructType.Schedule;
            TriggerType = TriggerType.Schedule;
        }

        /// <summary>How the schedule repeats.</summary>
        public ScheduleType ScheduleType { get; set; }

        /// <summary>The first launch (date and time).</summary>
        public string Start { get; set; }

        /// <summary>The date and time after which the schedule no longer launches; empty when it never ends.</summary>
        public string End { get; set; }

        /// <summary>Minutes between launches of an <see cref="ScheduleType.Interval"/> schedule.</summary>
        public int Interval { get; set; }

        /// <summary>The dates of a <see cref="ScheduleType.Holidays"/> schedule (launched at the time of day of the start).</summary>
        public List<DateTime> HolidayDates { get; set; } = new List<DateTime>();

        /// <summary>The instance the schedule runs as in a schedule chain.</summary>
        public string InstanceID { get; set; }

        /// <summary>The periods in which the schedule does not launch.</summary>
        public List<ExclusionPeriod> ExclusionSchedules { get; set; } = new List<ExclusionPeriod>();
    }

    /// <summary>
    /// A period in which a construct does not run.
    /// </summary>
    public class ExclusionPeriod : ObjectConstruct
    {
        public ExclusionPeriod()
        {
            // ExclusionPeriod is not an AutomationConstruct, so Type is a property of its own
            // here. The constructor sets it as FolderConstruct's does, with the same serializer
            // rule.
            Type = ConstructType.Exclusion;
        }

        /// <summary>The kind of the construct (Exclusion), under which the data manager stores it.</summary>
        public ConstructType Type { get; set; }

        /// <summary>The construct the period applies to.</summary>
        public string ConstructID { get; set; }

        /// <summary>The beginning of the period.</summary>
        public DateTime Start { get; set; }

        /// <summary>The end of the period.</summary>
        public DateTime End { get; set; }
    }

    /// <summary>
    /// A workflow: items run on agents, started by triggers.
    /// </summary>
    public class WorkFlowConstruct : AutomationConstruct
    {
        /// <summary>
        /// Creates a workflow.
        /// </summary>
        public WorkFlowConstruct()
        {
            // Items, Triggers, Links and Variables start empty for a new workflow. Triggers sit in
            // their own list even though WorkFlowTriggerConstruct derives from
            // WorkFlowItemConstruct.
            Type = ConstructType.Workflow;
        }

        /// <summary>The steps of the workflow.</summary>
        public List<WorkFlowItemConstruct> Items { get; set; } = new List<WorkFlowItemConstruct>();

        /// <summary>The triggers that start the workflow.</summary>
        public List<WorkFlowTriggerConstruct> Triggers { get; set; } = new List<WorkFlowTriggerConstruct>();

        /// <summary>The links between the items and triggers.</summary>
        public List<WorkFlowLinkConstruct> Links { get; set; } = new List<WorkFlowLinkConstruct>();

        /// <summary>The variables of the workflow.</summary>
        public List<VariableConstruct> Variables { get; set; } = new List<VariableConstruct>();
    }

    /// <summary>
    /// A step of a workflow: a construct run on an agent or agent group.
    /// </summary>
    public class WorkFlowItemConstruct : ObjectConstruct
    {
        /// <summary>The workflow the step belongs to.</summary>
        public string WorkflowID { get; set; }

        /// <summary>The construct the step runs.</summary>
        public string ConstructID { get; set; }

        /// <summary>The kind of that construct.</summary>
        public ConstructType ConstructType { get; set; }

        /// <summary>The agent or agent group the step runs on.</summary>
        public string AgentID { get; set; }
    }

    /// <summary>
    /// A trigger placed in a workflow.
    /// </summary>
    public class WorkFlowTriggerConstruct : WorkFlowItemConstruct
    {
        /// <summary>The kind of the trigger.</summary>
        public TriggerType TriggerType { get; set; }

        /// <summary>Whether the trigger is active in the workflow.</summary>
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// A link from one item (or trigger) of a workflow to the next.
    /// </summary>
    public class WorkFlowLinkConstruct : ObjectConstruct
    {
        /// <summary>The workflow the link belongs to.</summary>
        public string WorkflowID { get; set; }

        /// <summary>The item the link starts from.</summary>
        public string SourceID { get; set; }

        /// <summary>The item the link leads to.</summary>
        public string DestinationID { get; set; }
    }

    #endregion Repository Constructs

    #region Permissions and Properties

    /// <summary>
    /// The permissions granted to a user or user group on an item (ParentID, also named ConstructID).
    /// </summary>
    public class ItemPermissionsConstruct : ObjectConstruct
    {
        /// <summary>The item the permissions are on (the same value as <see cref="ObjectConstruct.ParentID"/>).</summary>
        [XmlIgnore, IgnoreDataMember]
        public string ConstructID
        {
            // No storage of its own, so ConstructID and ParentID are always the same value. Both
            // serializers ignore it, so it travels as ParentID.
            get { return ParentID; }
            set { ParentID = value; }
        }

        /// <summary>The kind of the construct (none of its own: Undefined), under which the data manager stores it.</summary>
        public ConstructType Type { get; set; }

        /// <summary>The user or user group the permissions are granted to.</summary>
        public string GroupID { get; set; }

        /// <summary>The permissions granted.</summary>
        public List<ItemPermissionType> Permissions { get; set; } = new List<ItemPermissionType>();

        /// <summary>Whether <see cref="ItemPermissionType.FullControl"/> (every permission) is granted; set to grant or withdraw it.</summary>
        [XmlIgnore, IgnoreDataMember]
        public bool FullControlPermission
        {
            // True whenever the list holds FullControl, whatever else it holds.
            get { return Permissions.Contains(ItemPermissionType.FullControl); }
            set
            {
                // Removing first keeps at most one FullControl entry. Setting true twice still
                // leaves one, and setting false removes every copy, including duplicates read from
                // the data. Other permissions are left as they are, and granting FullControl does
                // not add them to the list.
                Permissions.RemoveAll(aPermission => aPermission == ItemPermissionType.FullControl);
                if (value)
                    Permissions.Add(ItemPermissionType.FullControl);
            }
        }
    }

    /// <summary>
    /// The API permissions granted to a user or user group.
    /// </summary>
    public class ApiPermissionsConstruct : ObjectConstruct
    {
        /// <summary>The kind of the construct (none of its own: Undefined), under which the data manager stores it.</summary>
        public ConstructType Type { get; set; }

        /// <summary>The user or user group the permissions are granted to.</summary>
        public string GroupID { get; set; }

        /// <summary>The permissions granted.</summary>
        public List<ApiPermissionType> Permissions { get; set; } = new List<ApiPermissionType>();
    }

    /// <summary>
    /// The properties of a task (ParentID: the task, workflow or agent they are set on, or the server properties for the defaults).
    /// Each group G of properties is the members named G..., with GPropertiesSpecified set where this row sets the group and
    /// GPropertiesInheritancePath naming, in a composite, the construct the group was taken from.
    /// </summary>
    public class TaskPropertiesConstruct : ObjectConstruct
    {
        public TaskPropertiesConstruct()
        {
            // Type is set here for new objects and taken from the data when read, under the same
            // serializer rule as FolderConstruct.
            Type = ConstructType.TaskProperties;
        }

        /// <summary>The kind of the construct (TaskProperties), under which the data manager stores it.</summary>
        public ConstructType Type { get; set; }

        /// <summary>The constants set with the properties.</summary>
        public List<ConstantConstruct> Constants { get; set; } = new List<ConstantConstruct>();

        /// <summary>The user who created the properties.</summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Group Logon: LogonUsername, LogonDomain and LogonPassword.
        /// </summary>
        public bool LogonPropertiesSpecified { get; set; }

        public string LogonPropertiesInheritancePath { get; set; }

        /// <summary>The account the task runs as: user name, domain and password (encrypted on the way to and from clients).</summary>
        public string LogonUsername { get; set; }

        public string LogonDomain { get; set; }

        public string LogonPassword { get; set; }

        public bool PriorityPropertiesSpecified { get; set; }

        public string PriorityPropertiesInheritancePath { get; set; }

        public bool ErrorNotificationPropertiesSpecified { get; set; }

        public string ErrorNotificationPropertiesInheritancePath { get; set; }
    }

    /// <summary>The properties of a workflow (ParentID: the workflow they are set on); groups as in <see cref="TaskPropertiesConstruct"/>.</summary>
    public class WorkflowPropertiesConstruct : ObjectConstruct
    {
        public WorkflowPropertiesConstruct()
        {
            Type = ConstructType.WorkflowProperties;
        }

        /// <summary>The kind of the construct (WorkflowProperties), under which the data manager stores it.</summary>
        public ConstructType Type { get; set; }

        /// <summary>The constants set with the properties.</summary>
        public List<ConstantConstruct> Constants { get; set; } = new List<ConstantConstruct>();

        /// <summary>The user who created the properties.</summary>
        public string CreatedBy { get; set; }

        public bool ErrorNotificationPropertiesSpecified { get; set; }

        public string ErrorNotificationPropertiesInheritancePath { get; set; }

        public bool DefaultAgentPropertiesSpecified { get; set; }

        public string DefaultAgentPropertiesInheritancePath { get; set; }
    }

    /// <summary>The properties of a workflow item (ParentID: the item, or the workflow or server properties for defaults); groups as in <see cref="TaskPropertiesConstruct"/>.</summary>
    public class WorkflowItemPropertiesConstruct : ObjectConstruct
    {
        public WorkflowItemPropertiesConstruct()
        {
            Type = ConstructType.WorkflowItemProperties;
        }

        /// <summary>The kind of the construct (WorkflowItemProperties), under which the data manager stores it.</summary>
        public ConstructType Type { get; set; }

        /// <summary>The user who created the properties.</summary>
        public string CreatedBy { get; set; }

        public bool ErrorCausesPropertiesSpecified { get; set; }

        public string ErrorCausesPropertiesInheritancePath { get; set; }

        public bool OnErrorPropertiesSpecified { get; set; }

        public string OnErrorPropertiesInheritancePath { get; set; }

        public bool DistributionPropertiesSpecified { get; set; }

        public string DistributionPropertiesInheritancePath { get; set; }
    }

    /// <summary>The configuration an agent is given with its properties.</summary>
    public class ConfigurationConstruct
    {
    }

    /// <summary>The properties of an agent (ParentID: the agent); groups as in <see cref="TaskPropertiesConstruct"/>.</summary>
    public class AgentPropertiesConstruct : ObjectConstruct
    {
        public AgentPropertiesConstruct()
        {
            Type = ConstructType.AgentProperties;
        }

        /// <summary>The kind of the construct (AgentProperties), under which the data manager stores it.</summary>
        public ConstructType Type { get; set; }

        /// <summary>The constants set with the properties.</summary>
        public List<ConstantConstruct> Constants { get; set; } = new List<ConstantConstruct>();

        /// <summary>The SQL connection strings set with the properties, as constants.</summary>
        public List<ConstantConstruct> SqlConnectionConstants { get; set; } = new List<ConstantConstruct>();

        /// <summary>The user who created the row.</summary>
        public string CreatedBy { get; set; }

        /// <summary>The agent's configuration.</summary>
        public ConfigurationConstruct ConfigurationConstruct { get; set; }

        public bool DefaultUserPropertiesSpecified { get; set; }

        public string DefaultUserPropertiesInheritancePath { get; set; }

        public bool IndicatorsPropertiesSpecified { get; set; }

        public string IndicatorsPropertiesInheritancePath { get; set; }

        public bool SNMPPropertiesSpecified { get; set; }

        public string SNMPPropertiesInheritancePath { get; set; }

        public bool SystemPropertiesSpecified { get; set; }

        public string SystemPropertiesInheritancePath { get; set; }

        public bool SMTPPropertiesSpecified { get; set; }

        public string SMTPPropertiesInheritancePath { get; set; }

        public bool ProxyPropertiesSpecified { get; set; }

        public string ProxyPropertiesInheritancePath { get; set; }
    }

    /// <summary>
    /// A server constant: %Name% in a construct's text stands for its value.
    /// </summary>
    public class ConstantConstruct : ObjectConstruct
    {
        /// <summary>The value of the constant.</summary>
        public string Value { get; set; }

        /// <summary>Whether the constant is in use.</summary>
        public bool Enabled { get; set; }
    }

    /// <summary>A variable of a workflow.</summary>
    public class VariableConstruct : ObjectConstruct
    {
    }

    #endregion Permissions and Properties

    #region Listings

    /// <summary>
    /// An object in which a search found its terms, with the places found.
    /// </summary>
    public class ObjectSearchResult
    {
        /// <summary>
        /// AutomationObjectInfoConstruct carries only the AutomationConstruct members and MetaData,
        /// so subclass content such as AML is not part of a result.
        /// </summary>
        public AutomationObjectInfoConstruct ObjectInfo { get; set; }

        /// <summary>The folder path of the object.</summary>
        public string FolderPath { get; set; }

        /// <summary>The places the terms were found.</summary>
        public List<SearchResult> Matches { get; set; } = new List<SearchResult>();
    }

    /// <summary>
    /// One place a search term was found.
    /// </summary>
    public class SearchResult
    {
        /// <summary>Where the term was found.</summary>
        public SearchTypes MatchingCriteria { get; set; }

        /// <summary>The property (with the path to it) that holds the term.</summary>
        public string MatchingPropertyName { get; set; }

        /// <summary>The part of the property's value around the term.</summary>
        public string MatchingPropertyValue { get; set; }

        /// <summary>The term found.</summary>
        public string MatchingSearchTerm { get; set; }
    }

    /// <summary>
    /// An agent connected to the Execution Server.
    /// </summary>
    public class ConnectionInformation
    {
        /// <summary>The agent connected.</summary>
        public string AgentID { get; set; }
    }

    #endregion Listings

    #region System Constructs

    /// <summary>
    /// The system row of the data store.
    /// </summary>
    public class BPASystemConstruct : ObjectConstruct
    {
        /// <summary>The schema version of the data store.</summary>
        public string SchemaVersion { get; set; }
    }

    #endregion System Constructs
}
