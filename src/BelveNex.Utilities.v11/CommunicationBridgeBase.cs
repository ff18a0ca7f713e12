using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// The Management Server's link to the Execution Server, which runs workflows on agents:
    /// what the server asks of it and tells it. Messages the Execution Server passes back reach the server through
    /// its <see cref="IServiceImplementor"/>.
    /// </summary>
    public abstract class CommunicationBridgeBase
    {
        #region Variables

        /// <summary>
        /// the server the link passes messages back to
        /// </summary>
        protected readonly IServiceImplementor m_ServiceImplementor;

        #endregion Variables

        #region Initialization

        /// <summary>
        /// creates the link of the server ServiceImplementor
        /// </summary>
        protected CommunicationBridgeBase(IServiceImplementor ServiceImplementor)
        {
            m_ServiceImplementor = ServiceImplementor;
        }

        #endregion Initialization

        #region Connection

        /// <summary>whether the link is up</summary>
        public abstract bool Connected { get; }

        /// <summary>connects to the Execution Server</summary>
        public abstract void Connect();

        /// <summary>introduces this server to the Execution Server once connected</summary>
        public abstract void InitConnection();

        /// <summary>ends the connection</summary>
        public abstract void Disconnect();

        #endregion Connection

        #region Requests

        /// <summary>has the Execution Server pass Message on to all its clients of a kind</summary>
        public abstract void SendMessageToAllClientsOfTypeRequested(MessageBase Message, ClientType theClientType);

        /// <summary>tells the Execution Server (and through it the agents) that workflows changed</summary>
        public abstract void WorkflowsModified(List<WorkFlowConstruct> WorkFlows);

        /// <summary>
        /// <see cref="WorkflowsModified"/> on a pool thread, so the caller does not wait for the agents
        /// </summary>
        public Task WorkflowsModifiedAsync(List<WorkFlowConstruct> WorkFlows)
        {
            return Task.Run(() => WorkflowsModified(WorkFlows));
        }

        /// <summary>the metrics of every connected agent</summary>
        public abstract List<AgentMetrics> GetAllAgentMetricsRequested();

        /// <summary>the instances running on an agent</summary>
        public abstract List<InstanceConstruct> GetInstancesRunningOnAgentRequested(string AgentID);

        /// <summary>the triggers an agent monitors</summary>
        public abstract List<TriggerConstruct> GetTriggersAssignedToAgentRequested(string AgentID);

        /// <summary>the Execution Server's metrics</summary>
        public abstract ExecutionServerMetrics GetExecutionServerMetricsRequested();

        /// <summary>the connections of the agents connected to the Execution Server</summary>
        public abstract List<ConnectionInformation> GetConnectedAgentInfoListRequested();

        /// <summary>the running workflow instances</summary>
        public abstract List<RunningWorkflowItemInstanceInfo> RunningWorkflowInstancesRequested();

        /// <summary>the running task instances</summary>
        public abstract List<RunningWorkflowItemInstanceInfo> RunningTaskInstancesRequested();

        /// <summary>the running process instances</summary>
        public abstract List<RunningWorkflowItemInstanceInfo> RunningProcessInstancesRequested();

        /// <summary>has an agent upgraded, for the user</summary>
        public abstract void UpgradeAgentRequested(string AgentID, UserConstruct User);

        /// <summary>has the Execution Server rename an agent (Agent carries the new name), for the user UserID</summary>
        public abstract RenameConstructResponseMessage RenameAgentRequested(AgentConstruct Agent, string UserID, string SessionID);

        #endregion Requests

        #region Execution Control

        /// <summary>resumes a failed workflow</summary>
        public abstract void ResumeFailedWorkflowRequested(string WorkflowID);

        /// <summary>resumes a paused item instance of a workflow instance</summary>
        public abstract void ResumeWorkflowItemInstanceRequested(string WorkflowInstanceID, string WorkflowItemInstanceID);

        /// <summary>runs the next item of a workflow instance stopped at a breakpoint</summary>
        public abstract void StepWorkflowItemRequested(string WorkflowInstanceID, string WorkflowItemID);

        /// <summary>sets a breakpoint on an item of a workflow instance</summary>
        public abstract void AddWorkflowBreakpointRequested(string WorkflowInstanceID, string WorkflowItemID, BreakpointType theBreakpointType);

        /// <summary><see cref="AddWorkflowBreakpointRequested"/> on a pool thread</summary>
        public Task AddWorkflowBreakpointRequestedAsync(string WorkflowInstanceID, string WorkflowItemID, BreakpointType theBreakpointType)
        {
            return Task.Run(() => AddWorkflowBreakpointRequested(WorkflowInstanceID, WorkflowItemID, theBreakpointType));
        }

        /// <summary>removes the breakpoint from an item of a workflow instance</summary>
        public abstract void RemoveWorkflowBreakpointRequested(string WorkflowInstanceID, string WorkflowItemID);

        /// <summary><see cref="RemoveWorkflowBreakpointRequested"/> on a pool thread</summary>
        public Task RemoveWorkflowBreakpointRequestedAsync(string WorkflowInstanceID, string WorkflowItemID)
        {
            return Task.Run(() => RemoveWorkflowBreakpointRequested(WorkflowInstanceID, WorkflowItemID));
        }

        /// <summary>
        /// starts a workflow for a client's session (at StartingItemIDs when there are any, with its breakpoints by item ID and
        /// the values of its variables); gives the IDs of the instances started
        /// </summary>
        public abstract List<string> StartWorkflowFromGUIRequested(WorkFlowConstruct Workflow, Dictionary<string, List<WorkflowBreakpoint>> Breakpoints, List<string> StartingItemIDs,
            string SessionID, bool ResumeFromFailure, string RequestID, UserConstruct User, Dictionary<string, string> Variables);

        /// <summary>stops a workflow instance</summary>
        public abstract void StopWorkflowInstanceRequested(string WorkflowInstanceID);

        /// <summary>stops every running workflow instance</summary>
        public abstract void StopAllWorkflowInstancesRequested();

        /// <summary>stops an item instance of a workflow instance</summary>
        public abstract void StopWorkflowItemInstanceRequested(string WorkflowInstanceID, string WorkflowItemInstanceID);

        /// <summary>pauses a workflow instance</summary>
        public abstract void PauseWorkflowInstanceRequested(string WorkflowInstanceID);

        /// <summary>pauses an item instance of a workflow instance</summary>
        public abstract void PauseWorkflowItemInstanceRequested(string WorkflowInstanceID, string WorkflowItemInstanceID);

        /// <summary>resumes a paused workflow instance</summary>
        public abstract void ResumeWorkflowInstanceRequested(string WorkflowInstanceID);

        #endregion Execution Control

        #region Licensing

        /// <summary>the licence keys the Execution Server knows of</summary>
        public abstract GetLicenseKeyInfoResponseMessage GetLicenseKeyInfoRequested(GetLicenseKeyInfoRequestMessage Request);

        /// <summary>has the Execution Server apply a licence key</summary>
        public abstract ApplyLicenseKeyResponseMessage ApplyLicenseKeyRequested(ApplyLicenseKeyRequestMessage Request);

        /// <summary>has the Execution Server request a trial licence key</summary>
        public abstract GetTrialLicenseKeyResponseMessage GetTrialLicenseKeyRequested(GetTrialLicenseKeyRequestMessage Request);

        #endregion Licensing

        #region Data Store Administration

        /// <summary>whether the Execution Server can connect to a data store</summary>
        public abstract bool TestDataStoreConnectionRequested(DataStoreType theDataStoreType, string ConnectionString);

        /// <summary>whether the Execution Server can connect to a data store and finds the server's tables there</summary>
        public abstract void QueryDoTablesExist(DataStoreType theDataStoreType, string ConnectionString, out bool CouldConnect, out bool TablesExist);

        /// <summary>has the Execution Server create the server's tables in a data store</summary>
        public abstract void CreateDatabaseTablesRequested(DataStoreType theDataStoreType, string ConnectionString);

        /// <summary>has the Execution Server copy the server's data from the previous data store to the current one</summary>
        public abstract void MigrateFromPreviousToCurrentDataStoreRequested(DataStoreType CurrentDataStoreType, string CurrentConnectionString, DataStoreType PreviousDataStoreType, string PreviousConnectionString);

        #endregion Data Store Administration

        #region Execution Server Properties

        /// <summary>the Execution Server's properties</summary>
        public abstract ExecutionServerPropertiesConstruct GetExecutionServerPropertiesRequested();

        /// <summary>gives the Execution Server new properties</summary>
        public abstract void ExecutionServerPropertiesModified(ExecutionServerPropertiesConstruct Properties, string ConnectionID);

        /// <summary>binds the Execution Server at an endpoint</summary>
        public abstract void BindExecutionServer(string Host, int Port, string ConnectionID);

        /// <summary>unbinds the Execution Server from an endpoint</summary>
        public abstract void UnbindExecutionServer(string Host, int Port);

        #endregion Execution Server Properties
    }
}
