// STAND-IN for the link to the BelveNex Execution Server (the server that runs workflows on agents), which is not
// part of this program and cannot be had here. It connects in-process and answers plainly from its own state:
// no agents are connected to it, so no agent metrics, no running instances and no monitored triggers; messages it is
// asked to pass on to clients go to the Management Server's own sessions of that kind of client.
using System;
using System.Collections.Generic;

using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// Stand-in for the Execution Server link: an in-process Execution Server with no agents
    /// </summary>
    public class ExecutionServerLink : CommunicationBridgeBase
    {
        #region Variables

        private volatile bool m_Connected = false;
        private volatile bool m_Initialized = false;
        private DateTime m_ConnectedSince = DateTime.MinValue;

        #endregion Variables

        #region Initialization

        /// <summary>
        /// creates the (not yet connected) link of the server ServiceImplementor
        /// </summary>
        public ExecutionServerLink(IServiceImplementor ServiceImplementor)
            : base(ServiceImplementor)
        {
        }

        #endregion Initialization

        #region Connection

        /// <summary>whether the link is connected and introduced</summary>
        public override bool Connected
        {
            get { return m_Connected && m_Initialized; }
        }

        /// <summary>connects (in-process, so it always succeeds)</summary>
        public override void Connect()
        {
            m_Connected = true;
            m_ConnectedSince = DateTime.UtcNow;
        }

        /// <summary>introduces the server; the link must be connected</summary>
        public override void InitConnection()
        {
            if (!m_Connected)
                throw new InvalidOperationException("The Execution Server link is not connected.");
            m_Initialized = true;
        }

        /// <summary>ends the connection</summary>
        public override void Disconnect()
        {
            m_Connected = false;
            m_Initialized = false;
        }

        private void CheckConnected()
        {
            if (!Connected)
                throw new InvalidOperationException("The Execution Server link is not connected.");
        }

        #endregion Connection

        #region Requests

        /// <summary>passes Message on to the Management Server's sessions of that kind of client; while the link is down there is no one to pass it to</summary>
        public override void SendMessageToAllClientsOfTypeRequested(MessageBase Message, ClientType theClientType)
        {
            if (!Connected)
                return;
            m_ServiceImplementor.SendMessageToAllClientsOfTypeRequested(Message, theClientType);
        }

        /// <summary>takes note of changed workflows: with no agents connected there is no agent to pass them on to</summary>
        public override void WorkflowsModified(List<WorkFlowConstruct> WorkFlows)
        {
            CheckConnected();
        }

        /// <summary>no agents are connected: no metrics</summary>
        public override List<AgentMetrics> GetAllAgentMetricsRequested()
        {
            CheckConnected();
            return new List<AgentMetrics>();
        }

        /// <summary>no agents are connected: nothing runs on the agent</summary>
        public override List<InstanceConstruct> GetInstancesRunningOnAgentRequested(string AgentID)
        {
            CheckConnected();
            return new List<InstanceConstruct>();
        }

        /// <summary>no agents are connected: the agent monitors no triggers</summary>
        public override List<TriggerConstruct> GetTriggersAssignedToAgentRequested(string AgentID)
        {
            CheckConnected();
            return new List<TriggerConstruct>();
        }

        /// <summary>the figures of this in-process Execution Server: this process and machine, no clients</summary>
        public override ExecutionServerMetrics GetExecutionServerMetricsRequested()
        {
            CheckConnected();
            ExecutionServerMetrics aMetrics = new ExecutionServerMetrics();
            aMetrics.TimeStamp = DateTime.UtcNow;
            aMetrics.SetUptime(aMetrics.TimeStamp - m_ConnectedSince);
            aMetrics.GatherMetrics();
            aMetrics.CommBridgeConnected = true;
            return aMetrics;
        }

        #endregion Requests
    }
}
