using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    #region Properties Messages

    /// <summary>
    /// Reads (the composite), adds, changes or deletes the properties of a workflow or the server's default workflow properties.
    /// </summary>
    public class ModifyWorkflowPropertiesRequestMessage : RequestMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The properties row (ParentID: the workflow or the server properties); for a read, what is already set.</summary>
        public WorkflowPropertiesConstruct WorkflowProperties { get; set; }

        /// <summary>The workflow whose properties are read.</summary>
        public String WorkflowID { get; set; }

        /// <summary>The server properties whose defaults the workflow inherits.</summary>
        public String ServerID { get; set; }
    }

    public class ModifyWorkflowPropertiesResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The properties (for a read: the composite properties in force).</summary>
        public WorkflowPropertiesConstruct WorkflowProperties { get; set; }
    }

    /// <summary>
    /// Reads (the composite), adds, changes or deletes the properties of a task or the server's default task properties.
    /// </summary>
    public class ModifyTaskPropertiesRequestMessage : RequestMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The properties row (ParentID: the task, agent, workflow or server properties); for a read, what is already set.</summary>
        public TaskPropertiesConstruct TaskProperties { get; set; }

        /// <summary>Whether the logon fields travel in clear; otherwise they are encrypted both ways.</summary>
        public Boolean UnsecureCredentials { get; set; }

        /// <summary>The task whose properties are read.</summary>
        public String TaskID { get; set; }

        /// <summary>The agent the task runs on.</summary>
        public String AgentID { get; set; }

        /// <summary>The workflow the task runs in.</summary>
        public String WorkflowID { get; set; }

        /// <summary>The server properties whose defaults the task inherits.</summary>
        public String ServerID { get; set; }
    }

    public class ModifyTaskPropertiesResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The properties (for a read: the composite properties in force).</summary>
        public TaskPropertiesConstruct TaskProperties { get; set; }
    }

    /// <summary>
    /// Reads (the composite), adds, changes or deletes the properties of an agent or the server's default agent properties.
    /// </summary>
    public class ModifyAgentPropertiesRequestMessage : RequestMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The properties row (ParentID: the agent or the server properties); for a read, what is already set.</summary>
        public AgentPropertiesConstruct AgentProperties { get; set; }

        /// <summary>The agent whose properties are read.</summary>
        public String AgentID { get; set; }

        /// <summary>The workflow the agent runs.</summary>
        public String WorkflowID { get; set; }

        /// <summary>The server properties whose defaults the agent inherits.</summary>
        public String ServerID { get; set; }
    }

    public class ModifyAgentPropertiesResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The properties (for a read: the composite properties in force).</summary>
        public AgentPropertiesConstruct AgentProperties { get; set; }
    }

    /// <summary>
    /// Reads (the composite), adds, changes or deletes the properties of a workflow item or the server's defaults for them.
    /// </summary>
    public class ModifyWorkflowItemPropertiesRequestMessage : RequestMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The properties row (ParentID: the workflow item or the server properties); for a read, what is already set.</summary>
        public WorkflowItemPropertiesConstruct WorkflowItemProperties { get; set; }

        /// <summary>The workflow item whose properties are read.</summary>
        public String WorkflowItemID { get; set; }

        /// <summary>The workflow the item is in.</summary>
        public String WorkflowID { get; set; }

        /// <summary>The server properties whose defaults the item inherits.</summary>
        public String ServerID { get; set; }
    }

    public class ModifyWorkflowItemPropertiesResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The properties (for a read: the composite properties in force).</summary>
        public WorkflowItemPropertiesConstruct WorkflowItemProperties { get; set; }
    }

    #endregion Properties Messages

    #region Permission and Exclusion Messages

    /// <summary>
    /// Reads, adds, changes or deletes item permissions. For a read each entry names an item (ConstructID) and,
    /// optionally, the user or user group (GroupID) whose permissions are read.
    /// </summary>
    public class ModifyItemPermissionsRequestMessage : RequestMessageBase
    {
        public ActionType Action { get; set; }

        public List<ItemPermissionsConstruct> ItemPermissions { get; set; } = new List<ItemPermissionsConstruct>();
    }

    public class ModifyItemPermissionsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The permissions read.</summary>
        public List<ItemPermissionsConstruct> ItemPermissions { get; set; } = new List<ItemPermissionsConstruct>();
    }

    /// <summary>
    /// Reads, adds, changes or deletes API permissions.
    /// </summary>
    public class ModifyApiPermissionsRequestMessage : RequestMessageBase
    {
        public ActionType Action { get; set; }

        public List<ApiPermissionsConstruct> ApiPermissions { get; set; } = new List<ApiPermissionsConstruct>();
    }

    public class ModifyApiPermissionsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The permissions read.</summary>
        public List<ApiPermissionsConstruct> ApiPermissions { get; set; } = new List<ApiPermissionsConstruct>();
    }

    /// <summary>
    /// Reads the exclusion periods in force for an item, or adds, changes or deletes exclusion periods.
    /// </summary>
    public class ModifyItemExclusionsRequestMessage : RequestMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The item whose periods are read.</summary>
        public String ConstructID { get; set; }

        /// <summary>The kind of that item.</summary>
        public ConstructType SourceType { get; set; }

        /// <summary>The workflow the item runs in.</summary>
        public String WorkflowID { get; set; }

        /// <summary>The server properties whose periods the item inherits.</summary>
        public String ServerID { get; set; }

        /// <summary>The periods to add, change or delete.</summary>
        public List<ExclusionPeriod> ItemExclusions { get; set; } = new List<ExclusionPeriod>();
    }

    public class ModifyItemExclusionsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }

        /// <summary>The periods read.</summary>
        public List<ExclusionPeriod> ItemExclusions { get; set; } = new List<ExclusionPeriod>();
    }

    #endregion Permission and Exclusion Messages

    #region Folder Messages

    /// <summary>
    /// Asks for every folder.
    /// </summary>
    public class GetAllFoldersRequestMessage : RequestMessageBase
    {
    }

    public class GetAllFoldersResponseMessage : ResponseMessageBase
    {
        /// <summary>The folders; those linked to a user say so in their MetaData.</summary>
        public List<AutomationObjectInfoConstruct> Folders { get; set; } = new List<AutomationObjectInfoConstruct>();
    }

    /// <summary>
    /// Asks for what a folder holds.
    /// </summary>
    public class GetFolderContentsRequestMessage : RequestMessageBase
    {
        public String FolderID { get; set; }

        /// <summary>Undefined or Template: templates too.</summary>
        public ConstructType ConstructType { get; set; }
    }

    public class GetFolderContentsResponseMessage : ResponseMessageBase
    {
        public List<AutomationObjectInfoConstruct> Contents { get; set; } = new List<AutomationObjectInfoConstruct>();
    }

    #endregion Folder Messages
}
