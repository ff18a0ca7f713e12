namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// Figures of one agent, as the Execution Server reports them
    /// </summary>
    public class AgentMetrics
    {
        public string AgentID { get; set; }
        /// <summary>task instances running on the agent</summary>
        public int TaskInstanceCount { get; set; }
        /// <summary>triggers the agent monitors</summary>
        public int TriggersMonitoredCount { get; set; }
    }
}
