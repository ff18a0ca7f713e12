using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    #region Users and Agents

    /// <summary>
    /// Asks to read, add, change or delete a user.
    /// </summary>
    public class ModifyUserRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public UserConstruct User { get; set; }
    }

    /// <summary>
    /// The user after the request.
    /// </summary>
    public class ModifyUserResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        public UserConstruct User { get; set; }
    }

    /// <summary>
    /// Asks to read, add, change or delete a user group.
    /// </summary>
    public class ModifyUserGroupRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public UserGroupConstruct UserGroup { get; set; }
    }

    /// <summary>
    /// The user group after the request.
    /// </summary>
    public class ModifyUserGroupResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        public UserGroupConstruct UserGroup { get; set; }
    }

    /// <summary>
    /// Asks to read, add, change or delete an agent.
    /// </summary>
    public class ModifyAgentRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public AgentConstruct Agent { get; set; }
    }

    /// <summary>
    /// The agent after the request.
    /// </summary>
    public class ModifyAgentResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        public AgentConstruct Agent { get; set; }
    }

    /// <summary>
    /// Asks to read, add, change or delete an agent group.
    /// </summary>
    public class ModifyAgentGroupRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public AgentGroupConstruct AgentGroup { get; set; }
    }

    /// <summary>
    /// The agent group after the request.
    /// </summary>
    public class ModifyAgentGroupResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        public AgentGroupConstruct AgentGroup { get; set; }
    }

    #endregion Users and Agents

    #region Names and Infos

    /// <summary>
    /// Asks to rename an item.
    /// </summary>
    public class RenameConstructRequestMessage : RequestMessageBase
    {
        /// <summary>The ID of the item.</summary>
        public String ConstructID { get; set; }

        public String NewName { get; set; }
    }

    /// <summary>
    /// The item after the rename (as it was when the rename was refused).
    /// </summary>
    public class RenameConstructResponseMessage : ResponseMessageBase
    {
        public AutomationObjectInfoConstruct ConstructInfo { get; set; }
    }

    /// <summary>
    /// Asks to read or change the infos (name, folder, staging, notes, lock, enabled) of items.
    /// </summary>
    public class ModifyConstructInfosRequestMessage : RequestMessageBase
    {
        /// <summary>What to do: Fetch or Modify.</summary>
        public ActionType Action { get; set; }

        public List<AutomationObjectInfoConstruct> ConstructInfos { get; set; } = new List<AutomationObjectInfoConstruct>();
    }

    /// <summary>
    /// The infos of the items after the request.
    /// </summary>
    public class ModifyConstructInfosResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        public List<AutomationObjectInfoConstruct> ConstructInfos { get; set; } = new List<AutomationObjectInfoConstruct>();
    }

    /// <summary>
    /// Asks to delete items (Delete is the one action carried out).
    /// </summary>
    public class ModifyConstructsRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public List<AutomationConstruct> Constructs { get; set; } = new List<AutomationConstruct>();
    }

    /// <summary>
    /// The items deleted.
    /// </summary>
    public class ModifyConstructsResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        public List<AutomationConstruct> Constructs { get; set; } = new List<AutomationConstruct>();
    }

    #endregion Names and Infos
}
