using System;

namespace BelveNex.Constructs.v11
{
    #region Logged Events

    /// <summary>
    /// One execution event: a step of an instance as the Execution Server logged it.
    /// </summary>
    public class ExecutionEventConstruct : ObjectConstruct
    {
        /// <summary>The construct that ran.</summary>
        public string ConstructID { get; set; }

        /// <summary>The kind of the construct that ran.</summary>
        public ConstructType Type { get; set; }

        /// <summary>When the event happened.</summary>
        public DateTime StartDateTime { get; set; }

        /// <summary>When the step ended.</summary>
        public DateTime EndDateTime { get; set; }

        /// <summary>The result code (3 completed, 2 error, 6 disabled, 4 stopped, 1 cancelled, 11 queued ...).</summary>
        public int ResultCode { get; set; }

        /// <summary>The text of the event.</summary>
        public string ResultText { get; set; }

        /// <summary>The instance the event belongs to.</summary>
        public string InstanceID { get; set; }

        /// <summary>The agent that ran the construct.</summary>
        public string AgentID { get; set; }

        /// <summary>The transaction the instance belongs to.</summary>
        public string TransactionID { get; set; }

        /// <summary>The instance of the workflow that ran the construct.</summary>
        public string WorkflowInstanceID { get; set; }
    }

    /// <summary>
    /// A general (audit) event.
    /// </summary>
    public class GeneralEventConstruct : ObjectConstruct
    {
        public string EventText { get; set; }

        /// <summary>The severity of the event.</summary>
        public EventStatusType StatusType { get; set; }

        /// <summary>When the event happened (UTC).</summary>
        public DateTime EventDateTime { get; set; }

        /// <summary>The kind of event.</summary>
        public EventTypes EventType { get; set; }

        /// <summary>The user the event is recorded for.</summary>
        public string UserID { get; set; }

        /// <summary>The construct the event is about, if any.</summary>
        public string ConstructID { get; set; }

        /// <summary>The type of that construct.</summary>
        public ConstructType ConstructType { get; set; }
    }

    #endregion Logged Events

    #region Instances

    /// <summary>
    /// One run of a construct, put together from its execution events.
    /// </summary>
    public class InstanceConstruct : ObjectConstruct
    {
        public string InstanceID { get; set; }

        /// <summary>The transaction the instance belongs to.</summary>
        public string TransactionID { get; set; }

        /// <summary>The instance of the workflow that ran the construct.</summary>
        public string WorkflowInstanceID { get; set; }

        /// <summary>The construct that ran.</summary>
        public string ConstructID { get; set; }

        /// <summary>The name of that construct.</summary>
        public string ConstructName { get; set; }

        /// <summary>The folder path of that construct.</summary>
        public string ConstructPath { get; set; }

        /// <summary>The kind of that construct.</summary>
        public ConstructType ConstructType { get; set; }

        /// <summary>Whether that construct is enabled.</summary>
        public bool ConstructEnabled { get; set; }

        /// <summary>The agent the instance ran on.</summary>
        public string AgentID { get; set; }

        /// <summary>The name of that agent.</summary>
        public string AgentName { get; set; }

        /// <summary>The folder path of that agent.</summary>
        public string AgentPath { get; set; }

        /// <summary>The result code of the latest event.</summary>
        public int Status { get; set; }

        /// <summary>The result code of the latest event; -1 while the instance runs.</summary>
        public int ResultCode { get; set; }

        /// <summary>The text of the latest event.</summary>
        public string ResultText { get; set; }

        /// <summary>When the instance started.</summary>
        public DateTime StartDateTime { get; set; }

        /// <summary>When the instance ended (its latest event).</summary>
        public DateTime EndDateTime { get; set; }

        /// <summary>When the instance or one of its sub-instances last changed.</summary>
        public DateTime LastChanged { get; set; }

        /// <summary>How long the instance ran (or runs so far).</summary>
        public long DurationInSeconds { get; set; }

        /// <summary>Whether a trigger started the instance.</summary>
        public bool Triggered { get; set; }

        /// <summary>Whether a user started the instance by hand.</summary>
        public bool ManuallyRun { get; set; }

        /// <summary>Whether the workflow has a schedule trigger.</summary>
        public bool Scheduled { get; set; }

        /// <summary>Whether the workflow has a trigger other than a schedule.</summary>
        public bool Reactive { get; set; }

        /// <summary>The function the instance is in (while it runs).</summary>
        public string CurrentFunctionName { get; set; }

        /// <summary>The step number the instance is at (while it runs).</summary>
        public int CurrentStepNumber { get; set; }

        /// <summary>The step the instance is at (while it runs).</summary>
        public string CurrentStepDescription { get; set; }
    }

    /// <summary>
    /// A running workflow item as the Execution Server reports it.
    /// </summary>
    public class RunningWorkflowItemInstanceInfo
    {
        /// <summary>The construct the item runs.</summary>
        public string ConstructID { get; set; }

        /// <summary>The kind of that construct (Workflow for a workflow instance itself).</summary>
        public ConstructType ConstructType { get; set; }

        /// <summary>The workflow instance the item runs in.</summary>
        public string WorkflowInstanceID { get; set; }

        /// <summary>The instance of the item.</summary>
        public string WorkflowItemInstanceID { get; set; }

        /// <summary>The state of the item.</summary>
        public WorkFlowItemExecutionStatus Status { get; set; }

        /// <summary>What happened.</summary>
        public string Notes { get; set; }
    }

    #endregion Instances

    #region Calendar and Output

    /// <summary>
    /// A launch of a workflow by a schedule, as the calendar shows it.
    /// </summary>
    public class CalendarEventConstruct
    {
        /// <summary>The workflow launched.</summary>
        public string WorkflowID { get; set; }

        public string WorkflowName { get; set; }

        /// <summary>The folder path of the workflow.</summary>
        public string WorkflowPath { get; set; }

        /// <summary>When the launch happens (UTC).</summary>
        public DateTime NextRunTime { get; set; }

        /// <summary>The schedule that launches.</summary>
        public string ScheduleID { get; set; }

        public string ScheduleName { get; set; }

        /// <summary>The folder path of the schedule.</summary>
        public string SchedulePath { get; set; }

        /// <summary>The kind of the schedule (the ScheduleType name).</summary>
        public string ScheduleType { get; set; }

        /// <summary>A readable description of the schedule.</summary>
        public string ScheduleDescription { get; set; }
    }

    /// <summary>
    /// A line of the server's output window.
    /// </summary>
    public class OutputLineItem
    {
        /// <summary>When the line was logged (UTC).</summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>The text of the line.</summary>
        public string Text { get; set; }

        /// <summary>0 for information, 1 for an error.</summary>
        public int Type { get; set; }
    }

    #endregion Calendar and Output
}
