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

        #endregion Requests
    }
}
