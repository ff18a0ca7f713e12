using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    #region Running Instances

    /// <summary>
    /// Asks the Execution Server for the running workflow instances.
    /// </summary>
    public class GetAllRunningWorkflowsRequestMessage : RequestMessageBase
    {
    }

    /// <summary>
    /// The running workflow instances.
    /// </summary>
    public class GetAllRunningWorkflowsResponseMessage : ResponseMessageBase
    {
        /// <summary>The instances.</summary>
        public List<RunningWorkflowItemInstanceInfo> RunningWorkflows { get; set; } = new List<RunningWorkflowItemInstanceInfo>();
    }

    /// <summary>
    /// Asks the Execution Server for the running task instances.
    /// </summary>
    public class GetAllRunningTasksRequestMessage : RequestMessageBase
    {
    }

    /// <summary>
    /// The running task instances.
    /// </summary>
    public class GetAllRunningTasksResponseMessage : ResponseMessageBase
    {
        /// <summary>The instances.</summary>
        public List<RunningWorkflowItemInstanceInfo> RunningTasks { get; set; } = new List<RunningWorkflowItemInstanceInfo>();
    }

    /// <summary>
    /// Asks the Execution Server for the running process instances.
    /// </summary>
    public class GetAllRunningProcessesRequestMessage : RequestMessageBase
    {
    }

    /// <summary>
    /// The running process instances.
    /// </summary>
    public class GetAllRunningProcessesResponseMessage : ResponseMessageBase
    {
        /// <summary>The instances.</summary>
        public List<RunningWorkflowItemInstanceInfo> RunningProcesses { get; set; } = new List<RunningWorkflowItemInstanceInfo>();
    }

    #endregion Running Instances

    #region Debugging

    /// <summary>
    /// Asks to resume paused workflow items (the first of each list is resumed).
    /// </summary>
    public class ResumeWorkflowItemsRequestMessage : RequestMessageBase
    {
        public List<String> WorkflowInstanceIDs { get; set; } = new List<String>();

        public List<String> WorkflowItemInstanceIDs { get; set; } = new List<String>();
    }

    /// <summary>
    /// Answers a resume request.
    /// </summary>
    public class ResumeWorkflowItemsResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to run one step of a paused workflow.
    /// </summary>
    public class StepWorkflowItemRequestMessage : RequestMessageBase
    {
        public String WorkflowInstanceID { get; set; }

        public String WorkflowItemID { get; set; }
    }

    /// <summary>
    /// Answers a step request.
    /// </summary>
    public class StepWorkflowItemResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to set a breakpoint on a workflow item.
    /// </summary>
    public class AddWorkflowBreakpointRequestMessage : RequestMessageBase
    {
        public String WorkflowInstanceID { get; set; }

        public String WorkflowItemID { get; set; }

        /// <summary>When the breakpoint stops the instance.</summary>
        public BreakpointType BreakpointType { get; set; }
    }

    /// <summary>
    /// Answers a request to set a breakpoint.
    /// </summary>
    public class AddWorkflowBreakpointResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to remove a breakpoint from a workflow item.
    /// </summary>
    public class RemoveWorkflowBreakpointRequestMessage : RequestMessageBase
    {
        public String WorkflowInstanceID { get; set; }

        public String WorkflowItemID { get; set; }
    }

    /// <summary>
    /// Answers a request to remove a breakpoint.
    /// </summary>
    public class RemoveWorkflowBreakpointResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to resume a failed workflow.
    /// </summary>
    public class ResumeFailedWorkflowRequestMessage : RequestMessageBase
    {
        public String WorkflowID { get; set; }
    }

    /// <summary>
    /// Answers a request to resume a failed workflow.
    /// </summary>
    public class ResumeFailedWorkflowResponseMessage : ResponseMessageBase
    {
    }

    #endregion Debugging

    #region Agents and Schedules

    /// <summary>
    /// Asks the Execution Server to upgrade an agent.
    /// </summary>
    public class UpgradeAgentRequestMessage : RequestMessageBase
    {
        public String AgentID { get; set; }
    }

    /// <summary>
    /// Answers an upgrade request.
    /// </summary>
    public class UpgradeAgentResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks when the scheduled workflows will run within a period.
    /// </summary>
    public class QueryScheduleForecastRequestMessage : RequestMessageBase
    {
        /// <summary>The start of the period.</summary>
        public DateTime BeginPeriod { get; set; }

        public DateTime EndPeriod { get; set; }

        /// <summary>The IDs of the workflows; empty for all.</summary>
        public List<String> ConstructIDs { get; set; } = new List<String>();
    }

    /// <summary>
    /// The runs foreseen (at most 1000).
    /// </summary>
    public class QueryScheduleForecastResponseMessage : ResponseMessageBase
    {
        /// <summary>One event a foreseen run.</summary>
        public List<ExecutionEventConstruct> ExecutionEvents { get; set; } = new List<ExecutionEventConstruct>();
    }

    #endregion Agents and Schedules
}
