using System;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    #region Workflows and Processes

    /// <summary>
    /// Asks to read, add, change or delete a workflow.
    /// </summary>
    public class ModifyWorkflowRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public WorkFlowConstruct Workflow { get; set; }
    }

    /// <summary>
    /// The workflow after the request.
    /// </summary>
    public class ModifyWorkflowResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        /// <summary>The workflow as stored.</summary>
        public WorkFlowConstruct Workflow { get; set; }
    }

    /// <summary>
    /// Asks to read, add, change or delete a process.
    /// </summary>
    public class ModifyProcessRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public ProcessConstruct Process { get; set; }
    }

    /// <summary>
    /// The process after the request.
    /// </summary>
    public class ModifyProcessResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        /// <summary>The process as stored.</summary>
        public ProcessConstruct Process { get; set; }
    }

    #endregion Workflows and Processes

    #region Tasks and Triggers

    /// <summary>
    /// Asks to read (Extended), add, change or delete a task.
    /// </summary>
    public class ModifyTaskRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public TaskConstruct Task { get; set; }
    }

    /// <summary>
    /// The task after the request.
    /// </summary>
    public class ModifyTaskResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        /// <summary>The task as stored.</summary>
        public TaskConstruct Task { get; set; }
    }

    /// <summary>
    /// Asks to read (Extended), add, change or delete a trigger (condition).
    /// </summary>
    public class ModifyTriggerRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        public TriggerConstruct Trigger { get; set; }

        /// <summary>True when an e-mail trigger's credentials travel in clear; otherwise they travel secured both ways.</summary>
        public Boolean UnsecureCredentials { get; set; }
    }

    /// <summary>
    /// The trigger after the request.
    /// </summary>
    public class ModifyTriggerResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        /// <summary>The trigger as stored.</summary>
        public TriggerConstruct Trigger { get; set; }
    }

    #endregion Tasks and Triggers
}
