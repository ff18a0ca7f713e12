// STAND-IN for the link to the BelveNex Execution Server (the server that runs workflows on agents), which is not
// part of this program and cannot be had here. It connects in-process and answers plainly from its own state:
// no agents are connected to it, so no agent metrics, no connected agents, no running instances and no monitored
// triggers; a workflow, task or process start fails as no agent is connected; commands for instances or agents (upgrade,
// rename) fail as there are none (stopping all instances stops nothing); it holds no licence key, applies none and gets
// no trial key; it tests data store connections and looks for the server's tables, but does not create or migrate
// data stores (the schema scripts shipped with the program do that). It keeps the Execution Server properties it is
// given and the endpoints it is bound at, and answers with them. Messages it is asked to pass on to clients go to
// the Management Server's own sessions of that kind of client.
using System;
using System.Collections.Generic;
using System.Data.Common;

using BelveNex.BPAServer.DataManager.v11;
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
        private ExecutionServerPropertiesConstruct m_Properties = new ExecutionServerPropertiesConstruct();
        private readonly List<AutomationServerEndpoint> m_BoundEndpoints = new List<AutomationServerEndpoint>();

        #endregion Variables

        #region Initialization

        /// <summary>
        /// creates the (not yet connected) link of the server ServiceImplementor; the in-process Execution Server starts with
        /// the data store and inter-server port of the server's settings
        /// </summary>
        public ExecutionServerLink(IServiceImplementor ServiceImplementor, ManagementServerPropertiesConstruct Settings)
            : base(ServiceImplementor)
        {
            m_Properties.DataStore = Settings.DataStore;
            m_Properties.ConnectionString = Settings.ConnectionString;
            m_Properties.InterServerPort = Settings.InterServerPort;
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

        /// <summary>takes note of changed agent properties: with no agents connected there is no agent to pass them on to</summary>
        public override void AgentPropertiesModified(AgentPropertiesConstruct AgentProperties)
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

        /// <summary>no agents are connected</summary>
        public override List<ConnectionInformation> GetConnectedAgentInfoListRequested()
        {
            CheckConnected();
            return new List<ConnectionInformation>();
        }

        /// <summary>nothing runs: no workflow instances</summary>
        public override List<RunningWorkflowItemInstanceInfo> RunningWorkflowInstancesRequested()
        {
            CheckConnected();
            return new List<RunningWorkflowItemInstanceInfo>();
        }

        /// <summary>nothing runs: no task instances</summary>
        public override List<RunningWorkflowItemInstanceInfo> RunningTaskInstancesRequested()
        {
            CheckConnected();
            return new List<RunningWorkflowItemInstanceInfo>();
        }

        /// <summary>nothing runs: no process instances</summary>
        public override List<RunningWorkflowItemInstanceInfo> RunningProcessInstancesRequested()
        {
            CheckConnected();
            return new List<RunningWorkflowItemInstanceInfo>();
        }

        /// <summary>fails: no agent is connected to upgrade</summary>
        public override void UpgradeAgentRequested(string AgentID, UserConstruct User)
        {
            CheckConnected();
            throw new InvalidOperationException(String.Format("Agent {0} is not connected to the Execution Server.", AgentID));
        }

        /// <summary>refused: no agent is connected to take the new name</summary>
        public override RenameConstructResponseMessage RenameAgentRequested(AgentConstruct Agent, string UserID, string SessionID)
        {
            CheckConnected();
            RenameConstructResponseMessage aResponse = new RenameConstructResponseMessage();
            aResponse.ResponseResult = false;
            aResponse.ResponseResultType = ResponseResultTypes.Failed;
            aResponse.ResponseErrorText = String.Format("Agent {0} is not connected to the Execution Server: it was not renamed.", Agent.ID);
            return aResponse;
        }

        #endregion Requests

        #region Execution Control

        /// <summary>fails: nothing has run, so no workflow has failed</summary>
        public override void ResumeFailedWorkflowRequested(string WorkflowID)
        {
            CheckConnected();
            throw new InvalidOperationException(String.Format("No failed instance of workflow {0} is known to the Execution Server.", WorkflowID));
        }

        /// <summary>fails: no workflow instance is running</summary>
        public override void ResumeWorkflowItemInstanceRequested(string WorkflowInstanceID, string WorkflowItemInstanceID)
        {
            throw NotRunning(WorkflowInstanceID);
        }

        /// <summary>fails: no workflow instance is running</summary>
        public override void StepWorkflowItemRequested(string WorkflowInstanceID, string WorkflowItemID)
        {
            throw NotRunning(WorkflowInstanceID);
        }

        /// <summary>fails: no workflow instance is running</summary>
        public override void AddWorkflowBreakpointRequested(string WorkflowInstanceID, string WorkflowItemID, BreakpointType theBreakpointType)
        {
            throw NotRunning(WorkflowInstanceID);
        }

        /// <summary>fails: no workflow instance is running</summary>
        public override void RemoveWorkflowBreakpointRequested(string WorkflowInstanceID, string WorkflowItemID)
        {
            throw NotRunning(WorkflowInstanceID);
        }

        /// <summary>fails: no agent is connected to run the workflow's items</summary>
        public override List<string> StartWorkflowFromGUIRequested(WorkFlowConstruct Workflow, Dictionary<string, List<WorkflowBreakpoint>> Breakpoints, List<string> StartingItemIDs,
            string SessionID, bool ResumeFromFailure, string RequestID, UserConstruct User, Dictionary<string, string> Variables)
        {
            CheckConnected();
            throw new InvalidOperationException(String.Format("Workflow '{0}' cannot start: no agent is connected to the Execution Server.", Workflow.Name));
        }

        /// <summary>fails: no workflow instance is running</summary>
        public override void StopWorkflowInstanceRequested(string WorkflowInstanceID)
        {
            throw NotRunning(WorkflowInstanceID);
        }

        /// <summary>stops nothing: no workflow instance is running</summary>
        public override void StopAllWorkflowInstancesRequested()
        {
            CheckConnected();
        }

        /// <summary>fails: no workflow instance is running</summary>
        public override void StopWorkflowItemInstanceRequested(string WorkflowInstanceID, string WorkflowItemInstanceID)
        {
            throw NotRunning(WorkflowInstanceID);
        }

        /// <summary>fails: no workflow instance is running</summary>
        public override void PauseWorkflowInstanceRequested(string WorkflowInstanceID)
        {
            throw NotRunning(WorkflowInstanceID);
        }

        /// <summary>fails: no workflow instance is running</summary>
        public override void PauseWorkflowItemInstanceRequested(string WorkflowInstanceID, string WorkflowItemInstanceID)
        {
            throw NotRunning(WorkflowInstanceID);
        }

        /// <summary>fails: no workflow instance is running</summary>
        public override void ResumeWorkflowInstanceRequested(string WorkflowInstanceID)
        {
            throw NotRunning(WorkflowInstanceID);
        }

        private Exception NotRunning(string WorkflowInstanceID)
        {
            CheckConnected();
            return new InvalidOperationException(String.Format("Workflow instance {0} is not running on the Execution Server.", WorkflowInstanceID));
        }

        #endregion Execution Control

        #region Licensing

        /// <summary>refused: the Execution Server holds no licence key</summary>
        public override GetLicenseKeyInfoResponseMessage GetLicenseKeyInfoRequested(GetLicenseKeyInfoRequestMessage Request)
        {
            return Refuse<GetLicenseKeyInfoResponseMessage>(Request, "The Execution Server holds no licence key.");
        }

        /// <summary>refused: the Execution Server does not apply licence keys</summary>
        public override ApplyLicenseKeyResponseMessage ApplyLicenseKeyRequested(ApplyLicenseKeyRequestMessage Request)
        {
            return Refuse<ApplyLicenseKeyResponseMessage>(Request, "The Execution Server holds no licence: the key was not applied.");
        }

        /// <summary>refused: the Execution Server gets no trial key</summary>
        public override GetTrialLicenseKeyResponseMessage GetTrialLicenseKeyRequested(GetTrialLicenseKeyRequestMessage Request)
        {
            return Refuse<GetTrialLicenseKeyResponseMessage>(Request, "The Execution Server cannot request a trial licence key.");
        }

        private T Refuse<T>(RequestMessageBase Request, string ErrorText) where T : ResponseMessageBase, new()
        {
            CheckConnected();
            T aResponse = new T();
            aResponse.MessageID = Request.MessageID;
            aResponse.ConnectionID = Request.ConnectionID;
            aResponse.ResponseResult = false;
            aResponse.ResponseResultType = ResponseResultTypes.Failed;
            aResponse.ResponseErrorText = ErrorText;
            return aResponse;
        }

        #endregion Licensing

        #region Data Store Administration

        /// <summary>whether a connection to the data store opens</summary>
        public override bool TestDataStoreConnectionRequested(DataStoreType theDataStoreType, string ConnectionString)
        {
            bool aCouldConnect, aTablesExist;
            QueryDoTablesExist(theDataStoreType, ConnectionString, out aCouldConnect, out aTablesExist);
            return aCouldConnect;
        }

        /// <summary>whether a connection to the data store opens, and whether it holds the server's system table</summary>
        public override void QueryDoTablesExist(DataStoreType theDataStoreType, string ConnectionString, out bool CouldConnect, out bool TablesExist)
        {
            CheckConnected();
            CouldConnect = false;
            TablesExist = false;
            try
            {
                using (DbConnection aConnection = BPAServerDataManager.GetConnectionByType(theDataStoreType, ConnectionString))
                {
                    aConnection.Open();
                    CouldConnect = true;
                    using (DbCommand aCommand = aConnection.CreateCommand())
                    {
                        aCommand.CommandText = "SELECT COUNT(*) FROM bpasystem";
                        aCommand.ExecuteScalar();
                        TablesExist = true;
                    }
                }
            }
            catch (Exception)
            {
                // the connection or the table is missing: the flags say which
            }
        }

        /// <summary>fails: this stand-in does not create tables (the schema scripts shipped with the program do)</summary>
        public override void CreateDatabaseTablesRequested(DataStoreType theDataStoreType, string ConnectionString)
        {
            CheckConnected();
            throw new InvalidOperationException("The Execution Server stand-in does not create data store tables: run the schema script shipped with the program.");
        }

        /// <summary>fails: this stand-in does not migrate data stores</summary>
        public override void MigrateFromPreviousToCurrentDataStoreRequested(DataStoreType CurrentDataStoreType, string CurrentConnectionString, DataStoreType PreviousDataStoreType, string PreviousConnectionString)
        {
            CheckConnected();
            throw new InvalidOperationException("The Execution Server stand-in does not migrate data stores.");
        }

        #endregion Data Store Administration

        #region Execution Server Properties

        /// <summary>the properties last given, with the endpoints the Execution Server is bound at</summary>
        public override ExecutionServerPropertiesConstruct GetExecutionServerPropertiesRequested()
        {
            CheckConnected();
            lock (m_BoundEndpoints)
            {
                ExecutionServerPropertiesConstruct aProperties = new ExecutionServerPropertiesConstruct();
                aProperties.DataStore = m_Properties.DataStore;
                aProperties.ConnectionString = m_Properties.ConnectionString;
                aProperties.InterServerPort = m_Properties.InterServerPort;
                aProperties.ExecutionServerDnsNames.AddRange(m_BoundEndpoints);
                return aProperties;
            }
        }

        /// <summary>keeps the new properties</summary>
        public override void ExecutionServerPropertiesModified(ExecutionServerPropertiesConstruct Properties, string ConnectionID)
        {
            CheckConnected();
            lock (m_BoundEndpoints)
            {
                m_Properties = Properties;
            }
        }

        /// <summary>adds the endpoint to those the Execution Server is bound at</summary>
        public override void BindExecutionServer(string Host, int Port, string ConnectionID)
        {
            CheckConnected();
            lock (m_BoundEndpoints)
            {
                if (!m_BoundEndpoints.Exists(anEndpoint => anEndpoint.Host == Host && anEndpoint.Port == Port))
                    m_BoundEndpoints.Add(new AutomationServerEndpoint { Host = Host, Port = Port });
            }
        }

        /// <summary>removes the endpoint from those the Execution Server is bound at</summary>
        public override void UnbindExecutionServer(string Host, int Port)
        {
            CheckConnected();
            lock (m_BoundEndpoints)
            {
                m_BoundEndpoints.RemoveAll(anEndpoint => anEndpoint.Host == Host && anEndpoint.Port == Port);
            }
        }

        #endregion Execution Server Properties
    }
}
