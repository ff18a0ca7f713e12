using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    #region Search

    /// <summary>
    /// Asks for the objects whose properties hold the words or "quoted phrases" of a query (case ignored); folders are always searched.
    /// </summary>
    public class SearchRequestMessage : RequestMessageBase
    {
        /// <summary>The words and quoted phrases to find.</summary>
        public String Query { get; set; }

        public Boolean SearchWorkflows { get; set; }

        public Boolean SearchTasks { get; set; }

        public Boolean SearchProcesses { get; set; }

        /// <summary>Whether triggers (conditions) are searched.</summary>
        public Boolean SearchConditions { get; set; }

        public Boolean SearchUsers { get; set; }

        public Boolean SearchUserGroups { get; set; }

        /// <summary>Whether agents (with their properties) are searched.</summary>
        public Boolean SearchTaskAgents { get; set; }

        public Boolean SearchAgentGroups { get; set; }
    }

    public class SearchResponseMessage : ResponseMessageBase
    {
        /// <summary>One result an object found, with its matches.</summary>
        public List<ObjectSearchResult> Results { get; set; } = new List<ObjectSearchResult>();
    }

    #endregion Search

    #region Reports

    /// <summary>
    /// Asks for the report of a process.
    /// </summary>
    public class GetReportForProcessRequestMessage : RequestMessageBase
    {
        public String ProcessID { get; set; }
    }

    public class GetReportForProcessResponseMessage : ResponseMessageBase
    {
        public ProcessConstruct Process { get; set; }

        /// <summary>The folders above the process, nearest first, up to the repository root node.</summary>
        public List<AutomationObjectInfoConstruct> FoldersInTaskPath { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The workflows using the process.</summary>
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The agents the process runs on.</summary>
        public List<AutomationObjectInfoConstruct> AgentInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The agent groups the process runs on.</summary>
        public List<AutomationObjectInfoConstruct> AgentGroupInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The latest execution of the process (null when it never ran).</summary>
        public ExecutionEventConstruct LatestEvent { get; set; }

        /// <summary>The agent of the latest execution (null when not known).</summary>
        public AutomationObjectInfoConstruct LatestAgentInfo { get; set; }
    }

    /// <summary>
    /// Asks for the report of a workflow.
    /// </summary>
    public class GetReportForWorkflowRequestMessage : RequestMessageBase
    {
        public String WorkflowID { get; set; }
    }

    public class GetReportForWorkflowResponseMessage : ResponseMessageBase
    {
        public WorkFlowConstruct Workflow { get; set; }

        /// <summary>The folders above the workflow, nearest first, up to the workflows root node.</summary>
        public List<AutomationObjectInfoConstruct> FoldersInWorkflowPath { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The workflows using the workflow.</summary>
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The latest execution of the workflow (null when it never ran).</summary>
        public ExecutionEventConstruct LatestEvent { get; set; }
    }

    /// <summary>
    /// Asks for the report of a trigger.
    /// </summary>
    public class GetReportForTriggerRequestMessage : RequestMessageBase
    {
        public String TriggerID { get; set; }
    }

    public class GetReportForTriggerResponseMessage : ResponseMessageBase
    {
        public TriggerConstruct Trigger { get; set; }

        /// <summary>The folders above the trigger, nearest first, up to the repository root node.</summary>
        public List<AutomationObjectInfoConstruct> FoldersInTriggerPath { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The workflows using the trigger.</summary>
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The agents the trigger watches on.</summary>
        public List<AutomationObjectInfoConstruct> AgentInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The agent groups the trigger watches on.</summary>
        public List<AutomationObjectInfoConstruct> AgentGroupInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The latest event of the trigger (null when it never fired).</summary>
        public ExecutionEventConstruct LatestEvent { get; set; }

        /// <summary>The agent of the latest event (null when not known).</summary>
        public AutomationObjectInfoConstruct LatestAgentInfo { get; set; }
    }

    /// <summary>
    /// Asks for the report of an agent.
    /// </summary>
    public class GetReportForAgentRequestMessage : RequestMessageBase
    {
        public String AgentID { get; set; }
    }

    public class GetReportForAgentResponseMessage : ResponseMessageBase
    {
        public AgentConstruct Agent { get; set; }

        /// <summary>The folders above the agent, nearest first.</summary>
        public List<AutomationObjectInfoConstruct> FoldersInAgentPath { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The agent groups holding the agent.</summary>
        public List<AutomationObjectInfoConstruct> AgentGroupInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The workflows with tasks or triggers on the agent or its groups.</summary>
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The tasks that run on the agent or its groups.</summary>
        public List<AutomationObjectInfoConstruct> TaskInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The triggers that watch on the agent or its groups.</summary>
        public List<AutomationObjectInfoConstruct> TriggerInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The latest task execution on the agent (null when none).</summary>
        public ExecutionEventConstruct LatestTaskEvent { get; set; }

        /// <summary>The task of that execution.</summary>
        public AutomationObjectInfoConstruct LatestTaskInfo { get; set; }

        /// <summary>The latest trigger event on the agent (null when none).</summary>
        public ExecutionEventConstruct LatestTriggerEvent { get; set; }

        /// <summary>The trigger of that event.</summary>
        public AutomationObjectInfoConstruct LatestTriggerInfo { get; set; }
    }

    /// <summary>
    /// Asks for the report of an agent group.
    /// </summary>
    public class GetReportForAgentGroupRequestMessage : RequestMessageBase
    {
        public String AgentGroupID { get; set; }
    }

    public class GetReportForAgentGroupResponseMessage : ResponseMessageBase
    {
        public AgentGroupConstruct AgentGroup { get; set; }

        /// <summary>The folders above the agent group, nearest first.</summary>
        public List<AutomationObjectInfoConstruct> FoldersInAgentGroupPath { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The workflows with tasks or triggers on the group.</summary>
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The tasks that run on the group.</summary>
        public List<AutomationObjectInfoConstruct> TaskInfos { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>The triggers that watch on the group.</summary>
        public List<AutomationObjectInfoConstruct> TriggerInfos { get; set; } = new List<AutomationObjectInfoConstruct>();
    }

    #endregion Reports
}
