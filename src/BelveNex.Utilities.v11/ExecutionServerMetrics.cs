namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// A sample of the Execution Server's figures: the same process and machine figures the Management Server gathers
    /// </summary>
    public class ExecutionServerMetrics : ManagementServerMetrics
    {
    }
}
