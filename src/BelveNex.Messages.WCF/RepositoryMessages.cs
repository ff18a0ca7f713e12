using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    #region Repository Lists

    /// <summary>
    /// Asks for the folders, workflows, tasks, triggers and processes of the repository.
    /// </summary>
    public class GetAllRepositoryContentsRequestMessage : RequestMessageBase
    {
    }

    public class GetAllRepositoryContentsResponseMessage : ResponseMessageBase
    {
        /// <summary>The folders, workflows, tasks, triggers and processes.</summary>
        public List<AutomationObjectInfoConstruct> Contents { get; set; } = new List<AutomationObjectInfoConstruct>();
    }

    /// <summary>
    /// Asks for all the agents.
    /// </summary>
    public class GetAllAgentsRequestMessage : RequestMessageBase
    {
    }

    public class GetAllAgentsResponseMessage : ResponseMessageBase
    {
        public List<AgentConstruct> Agents { get; set; } = new List<AgentConstruct>();
    }

    /// <summary>
    /// Asks for the agents connected to the Execution Server.
    /// </summary>
    public class GetAllConnectedAgentsRequestMessage : RequestMessageBase
    {
    }

    /// <summary>
    /// The agents connected to the Execution Server.
    /// </summary>
    public class GetAllConnectedAgentsResponseMessage : ResponseMessageBase
    {
        /// <summary>One entry a connected agent.</summary>
        public List<ConnectionInformation> ConnectionInformationList { get; set; } = new List<ConnectionInformation>();
    }

    /// <summary>
    /// Asks for all the agent groups.
    /// </summary>
    public class GetAllAgentGroupsRequestMessage : RequestMessageBase
    {
    }

    public class GetAllAgentGroupsResponseMessage : ResponseMessageBase
    {
        public List<AgentGroupConstruct> AgentGroups { get; set; } = new List<AgentGroupConstruct>();
    }

    /// <summary>
    /// Asks for all the users.
    /// </summary>
    public class GetAllUsersRequestMessage : RequestMessageBase
    {
    }

    public class GetAllUsersResponseMessage : ResponseMessageBase
    {
        public List<UserConstruct> Users { get; set; } = new List<UserConstruct>();
    }

    /// <summary>
    /// Asks for all the user groups.
    /// </summary>
    public class GetAllUserGroupsRequestMessage : RequestMessageBase
    {
    }

    public class GetAllUserGroupsResponseMessage : ResponseMessageBase
    {
        public List<UserGroupConstruct> UserGroups { get; set; } = new List<UserGroupConstruct>();
    }

    #endregion Repository Lists

    #region Repository Items

    /// <summary>
    /// Asks whether an item of a kind and name exists (in a folder, or anywhere when no folder is given).
    /// </summary>
    public class QueryDoesObjectExistRequestMessage : RequestMessageBase
    {
        /// <summary>The folder to look in; empty to look everywhere.</summary>
        public String FolderID { get; set; }

        /// <summary>The name looked for.</summary>
        public String Name { get; set; }

        /// <summary>The kind of item.</summary>
        public ConstructType Type { get; set; }
    }

    /// <summary>
    /// Whether the item exists.
    /// </summary>
    public class QueryDoesObjectExistResponseMessage : ResponseMessageBase
    {
        /// <summary>True when it exists.</summary>
        public Boolean Result { get; set; }
    }

    /// <summary>
    /// Asks to read, add, change or delete a folder.
    /// </summary>
    public class ModifyFolderRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public FolderConstruct Folder { get; set; }

        /// <summary>True to have the answer queued for the session too.</summary>
        public Boolean Timeout { get; set; }
    }

    /// <summary>
    /// The folder after the request.
    /// </summary>
    public class ModifyFolderResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        /// <summary>The folder as stored.</summary>
        public FolderConstruct Folder { get; set; }
    }

    /// <summary>
    /// Asks to move items into a folder.
    /// </summary>
    public class MoveConstructsRequestMessage : RequestMessageBase
    {
        /// <summary>The IDs of the items to move.</summary>
        public List<String> ConstructIDs { get; set; } = new List<String>();

        /// <summary>The ID of the folder to move them into.</summary>
        public String DestFolderID { get; set; }
    }

    /// <summary>
    /// The outcome of a move.
    /// </summary>
    public class MoveConstructsResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to delete items (a folder with everything in it); none is deleted when one cannot be.
    /// </summary>
    public class DeleteConstructsRequestMessage : RequestMessageBase
    {
        /// <summary>The IDs of the items to delete.</summary>
        public List<String> ConstructIDs { get; set; } = new List<String>();
    }

    /// <summary>
    /// The outcome of a delete.
    /// </summary>
    public class DeleteConstructsResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to store changed server properties.
    /// </summary>
    public class ModifyServerPropertiesRequestMessage : RequestMessageBase
    {
        /// <summary>What to do: AddRecord reads the properties, Modify stores them.</summary>
        public ActionType Action { get; set; }

        /// <summary>The server properties to store.</summary>
        public ServerPropertiesConstruct ServerProperties { get; set; }

        /// <summary>The Management Server's settings to save.</summary>
        public ManagementServerPropertiesConstruct ManagementServerProperties { get; set; }

        /// <summary>The Execution Server's properties to pass on to it.</summary>
        public ExecutionServerPropertiesConstruct ExecutionServerProperties { get; set; }
    }

    /// <summary>
    /// The server properties after the request: those in the data store, the Management Server's settings and the Execution Server's properties.
    /// </summary>
    public class ModifyServerPropertiesResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        public ServerPropertiesConstruct ServerProperties { get; set; }

        public ManagementServerPropertiesConstruct ManagementServerProperties { get; set; }

        public ExecutionServerPropertiesConstruct ExecutionServerProperties { get; set; }
    }

    #endregion Repository Items

    #region Reports

    /// <summary>
    /// Asks for the report of a user.
    /// </summary>
    public class GetReportForUserRequestMessage : RequestMessageBase
    {
        public String UserID { get; set; }
    }

    public class GetReportForUserResponseMessage : ResponseMessageBase
    {
        public UserConstruct User { get; set; }

        /// <summary>The folders above the user, nearest first.</summary>
        public List<AutomationObjectInfoConstruct> FoldersInUserPath { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The user groups holding the user.</summary>
        public List<AutomationObjectInfoConstruct> UserGroupInfos { get; set; } = new List<AutomationObjectInfoConstruct>();
    }

    /// <summary>
    /// Asks for the report of a task.
    /// </summary>
    public class GetReportForTaskRequestMessage : RequestMessageBase
    {
        public String TaskID { get; set; }
    }

    public class GetReportForTaskResponseMessage : ResponseMessageBase
    {
        public TaskConstruct Task { get; set; }

        /// <summary>The folders above the task, nearest first.</summary>
        public List<AutomationObjectInfoConstruct> FoldersInTaskPath { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The workflows using the task.</summary>
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The agents the task runs on.</summary>
        public List<AutomationObjectInfoConstruct> AgentInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The agent groups the task runs on.</summary>
        public List<AutomationObjectInfoConstruct> AgentGroupInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The latest execution of the task (null when it never ran).</summary>
        public ExecutionEventConstruct LatestEvent { get; set; }

        /// <summary>The agent of the latest execution (null when not known).</summary>
        public AutomationObjectInfoConstruct LatestAgentInfo { get; set; }
    }

    /// <summary>
    /// Asks for the differences between two revisions.
    /// </summary>
    public class GetDifferenceReportRequestMessage : RequestMessageBase
    {
        /// <summary>The ID of one revision.</summary>
        public String Snapshot1ID { get; set; }

        /// <summary>The ID of the other revision.</summary>
        public String Snapshot2ID { get; set; }
    }

    /// <summary>
    /// The differences between two revisions.
    /// </summary>
    public class GetDifferenceReportResponseMessage : ResponseMessageBase
    {
        /// <summary>One line a difference, older revision to newer.</summary>
        public String DifferenceReport { get; set; }
    }

    #endregion Reports

    #region Revisions and Import

    /// <summary>
    /// Asks to import packages into a folder.
    /// </summary>
    public class ImportPackagesRequestMessage : RequestMessageBase
    {
        public List<String> PackagesXml { get; set; } = new List<String>();

        /// <summary>The folder that receives the packages' items.</summary>
        public String FolderID { get; set; }

        /// <summary>The kind of item the folder holds.</summary>
        public ConstructType FolderContentsType { get; set; }

        /// <summary>The conflicts of an earlier call, settled.</summary>
        public List<ImportConflict> ImportConflicts { get; set; } = new List<ImportConflict>();

        /// <summary>True when an earlier revision is imported.</summary>
        public Boolean IsPreviousVersion { get; set; }
    }

    /// <summary>
    /// The outcome of an import.
    /// </summary>
    public class ImportPackagesResponseMessage : ResponseMessageBase
    {
        /// <summary>The ID of the request answered.</summary>
        public String ResponseToMessageID { get; set; }

        /// <summary>The authentication of the session the import ran in.</summary>
        public AuthenticationResult AuthenticationResult { get; set; }

        /// <summary>The packages imported (XML).</summary>
        public List<String> Packages { get; set; } = new List<String>();

        /// <summary>The conflicts still to be settled.</summary>
        public List<ImportConflict> ImportConflicts { get; set; } = new List<ImportConflict>();

        /// <summary>The names of the tasks imported without the credentials the user may not use.</summary>
        public List<String> SanitizedTasks { get; set; } = new List<String>();
    }

    /// <summary>
    /// Asks to export items (a folder with everything in it) as a package.
    /// </summary>
    public class ExportConstructsRequestMessage : RequestMessageBase
    {
        /// <summary>The IDs of the items to export.</summary>
        public List<String> ConstructIDs { get; set; } = new List<String>();
    }

    /// <summary>
    /// The package of an export.
    /// </summary>
    public class ExportConstructsResponseMessage : ResponseMessageBase
    {
        /// <summary>The package (XML) that <see cref="ImportPackagesRequestMessage"/> takes back.</summary>
        public String PackageXml { get; set; }

        /// <summary>The file name suggested for the package.</summary>
        public String Filename { get; set; }

        /// <summary>The names of the items left out because the user may not see them.</summary>
        public List<String> NamesOfConstructsNotExported { get; set; } = new List<String>();
    }

    /// <summary>
    /// Asks to restore a revision (or an item from the recycle bin).
    /// </summary>
    public class RestoreSnapshotRequestMessage : RequestMessageBase
    {
        /// <summary>The ID of the revision.</summary>
        public String SnapshotID { get; set; }

        /// <summary>The ID of the item to restore.</summary>
        public String ConstructID { get; set; }

        /// <summary>The folder to restore into.</summary>
        public String FolderID { get; set; }

        /// <summary>The packages to restore (XML); empty to take the revision's.</summary>
        public List<String> PackagesXml { get; set; } = new List<String>();

        /// <summary>The conflicts of an earlier call, settled.</summary>
        public List<ImportConflict> ImportConflicts { get; set; } = new List<ImportConflict>();

        /// <summary>True when an earlier revision is restored.</summary>
        public Boolean IsPreviousVersion { get; set; }
    }

    /// <summary>
    /// The outcome of a restore.
    /// </summary>
    public class RestoreSnapshotResponseMessage : ResponseMessageBase
    {
        /// <summary>The ID of the request answered.</summary>
        public String ResponseToMessageID { get; set; }

        /// <summary>The authentication of the session the restore ran in.</summary>
        public AuthenticationResult AuthenticationResult { get; set; }

        /// <summary>The packages restored (XML).</summary>
        public List<String> Packages { get; set; } = new List<String>();

        /// <summary>The conflicts left.</summary>
        public List<ImportConflict> ImportConflicts { get; set; } = new List<ImportConflict>();
    }

    #endregion Revisions and Import
}
