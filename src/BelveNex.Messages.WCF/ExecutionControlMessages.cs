using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    #region Run

    /// <summary>
    /// A breakpoint set on a workflow item when the workflow is started (kept under the item's ID).
    /// </summary>
    public class WorkflowBreakpoint
    {
    }

    /// <summary>
    /// Asks to run a workflow: the client's own copy, or a stored one named by ID, by name, or by name and path.
    /// </summary>
    public class RunWorkflowRequestMessage : RequestMessageBase
    {
        /// <summary>Whether LocalWorkflow is run rather than a stored workflow.</summary>
        public Boolean UseLocalWorkflow { get; set; }

        public WorkFlowConstruct LocalWorkflow { get; set; }

        public String WorkFlowID { get; set; }

        public String WorkFlowName { get; set; }

        /// <summary>The folder path of the workflow ("\Workflows\Sub"); empty to look for the name in every folder.</summary>
        public String WorkFlowPath { get; set; }

        /// <summary>The items to start at; empty to start at the beginning.</summary>
        public List<String> StartingItemIDs { get; set; } = new List<String>();

        /// <summary>The breakpoints by workflow item ID.</summary>
        public Dictionary<String, List<WorkflowBreakpoint>> Breakpoints { get; set; } = new Dictionary<String, List<WorkflowBreakpoint>>();

        /// <summary>Whether the workflow resumes from where it failed.</summary>
        public Boolean ResumeFromFailure { get; set; }

        /// <summary>The values of workflow variables by name.</summary>
        public Dictionary<String, String> Variables { get; set; } = new Dictionary<String, String>();
    }

    /// <summary>
    /// The instances started; where the name was not unique, the paths of the workflows that have it.
    /// </summary>
    public class RunWorkflowResponseMessage : ResponseMessageBase
    {
        public List<String> InstanceIDs { get; set; } = new List<String>();

        public List<String> PathsOfNonuniqueWorkflows { get; set; } = new List<String>();
    }

    /// <summary>
    /// Asks to run tasks, named by ID or by name (with the path from the tasks root folder), on agents or agent groups.
    /// </summary>
    public class RunTasksRequestMessage : RequestMessageBase
    {
        public List<String> TaskIDs { get; set; } = new List<String>();

        public List<String> TaskNames { get; set; } = new List<String>();

        /// <summary>The folder paths of the named tasks ("\Tasks\Sub"); empty to look for the names in every folder.</summary>
        public List<String> TaskPaths { get; set; } = new List<String>();

        public List<String> AgentIDs { get; set; } = new List<String>();

        public List<String> AgentGroupIDs { get; set; } = new List<String>();

        /// <summary>The values of variables by name.</summary>
        public Dictionary<String, String> Variables { get; set; } = new Dictionary<String, String>();
    }

    /// <summary>
    /// The instances started; where a name was not unique, the paths of the tasks that have it.
    /// </summary>
    public class RunTasksResponseMessage : ResponseMessageBase
    {
        public List<String> InstanceIDs { get; set; } = new List<String>();

        public List<String> PathsOfNonuniqueTasks { get; set; } = new List<String>();
    }

    /// <summary>
    /// Asks to run processes, named by ID or by name (with the path from the processes root folder), on agents or agent groups.
    /// </summary>
    public class RunProcessesRequestMessage : RequestMessageBase
    {
        public List<String> ProcessIDs { get; set; } = new List<String>();

        public List<String> ProcessNames { get; set; } = new List<String>();

        /// <summary>The folder paths of the named processes ("\Processes\Sub"); empty to look for the names in every folder.</summary>
        public List<String> ProcessPaths { get; set; } = new List<String>();

        public List<String> AgentIDs { get; set; } = new List<String>();

        public List<String> AgentGroupIDs { get; set; } = new List<String>();
    }

    /// <summary>
    /// The instances started; where a name was not unique, the paths of the processes that have it.
    /// </summary>
    public class RunProcessesResponseMessage : ResponseMessageBase
    {
        public List<String> InstanceIDs { get; set; } = new List<String>();

        public List<String> PathsOfNonuniqueProcesses { get; set; } = new List<String>();
    }

    #endregion Run

    #region Stop, Pause and Resume

    /// <summary>
    /// Asks to stop workflow instances.
    /// </summary>
    public class StopWorkflowsRequestMessage : RequestMessageBase
    {
        public List<String> WorkflowInstanceIDs { get; set; } = new List<String>();
    }

    /// <summary>
    /// Answers a stop request.
    /// </summary>
    public class StopWorkflowsResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to stop every running workflow instance.
    /// </summary>
    public class StopAllWorkflowsRequestMessage : RequestMessageBase
    {
    }

    /// <summary>
    /// Answers a request to stop every workflow instance.
    /// </summary>
    public class StopAllWorkflowsResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to stop workflow item instances (the i-th item instance of the i-th workflow instance).
    /// </summary>
    public class StopWorkflowItemsRequestMessage : RequestMessageBase
    {
        public List<String> WorkflowInstanceIDs { get; set; } = new List<String>();

        public List<String> WorkflowItemInstanceIDs { get; set; } = new List<String>();
    }

    /// <summary>
    /// Answers a request to stop workflow items.
    /// </summary>
    public class StopWorkflowItemsResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to pause a workflow instance.
    /// </summary>
    public class PauseWorkflowRequestMessage : RequestMessageBase
    {
        public String InstanceID { get; set; }
    }

    /// <summary>
    /// Answers a pause request.
    /// </summary>
    public class PauseWorkflowResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to pause a workflow item instance (the first of each list).
    /// </summary>
    public class PauseWorkflowItemsRequestMessage : RequestMessageBase
    {
        public List<String> WorkflowInstanceIDs { get; set; } = new List<String>();

        public List<String> WorkflowItemInstanceIDs { get; set; } = new List<String>();
    }

    /// <summary>
    /// Answers a request to pause workflow items.
    /// </summary>
    public class PauseWorkflowItemsResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to resume a paused workflow instance.
    /// </summary>
    public class ResumeWorkflowRequestMessage : RequestMessageBase
    {
        public String InstanceID { get; set; }
    }

    /// <summary>
    /// Answers a resume request.
    /// </summary>
    public class ResumeWorkflowResponseMessage : ResponseMessageBase
    {
    }

    #endregion Stop, Pause and Resume
}
