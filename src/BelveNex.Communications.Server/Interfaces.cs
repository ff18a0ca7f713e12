using System;
using System.Collections.Generic;

using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The request handlers of the Management Server that the WCF service calls
    /// </summary>
    public interface IBPAManagementServer
    {
        /// <summary>logs the client of theSession on</summary>
        OpenSessionResponseMessage OpenSessionRequest(OpenSessionRequestMessage Request, ref BPAManagementServerSession theSession);

        /// <summary>ends theSession</summary>
        void CloseSessionRequest(BPAManagementServerSession theSession);
    }

    /// <summary>
    /// What the Management Server does for the communication bridge and the logging manager: passing messages on to its clients
    /// </summary>
    public interface IServiceImplementor
    {
        /// <summary>passes a logged general event on to the sessions subscribed to it</summary>
        void SendGeneralEventLoggedMessageRequested(GeneralEventConstruct GeneralEvent, EventTypes theEventType, string ConnectionID);

        /// <summary>passes a logged execution event on to the sessions subscribed to it</summary>
        void SendExecutionEventLoggedMessageRequested(RunningWorkflowItemInstanceInfo ItemInstanceInfo, string ConnectionID);

        /// <summary>queues Message for every session of a kind of client</summary>
        void SendMessageToAllClientsOfTypeRequested(MessageBase Message, ClientType AgentType);

        /// <summary>queues Message for one session</summary>
        void SendMessageToSpecificClientRequested(MessageBase Message, string SessionID);
    }

    /// <summary>
    /// The public methods of the Management Server that other parts call
    /// </summary>
    public interface IManagementServer
    {
        /// <summary>a name for a new construct that no construct of its type in the folder has yet</summary>
        String FindLocallyUniqueName(String FolderID, String ConstructName, ConstructType ConstructType);

        /// <summary>the infos of the constructs in a folder</summary>
        List<AutomationObjectInfoConstruct> GetObjectInfosOfFolderContents(String FolderID);

        /// <summary>the IDs of a folder's subfolders, at every depth</summary>
        List<string> GetListOfSubfolderIDs(string FolderID);

        /// <summary>the constructs of one type</summary>
        List<AutomationConstruct> GetAllConstructsOfAType(ConstructType theType);

        /// <summary>the workflows, agents, agent groups and schedule triggers that use a construct</summary>
        List<Dictionary<string, AutomationConstruct>> GetWhereConstructIsUsed(string ConstructID);

        /// <summary>the workflows, agents, agent groups and triggers that use a trigger (condition)</summary>
        List<Dictionary<string, AutomationConstruct>> GetWhereTriggerIsUsed(string ConditionID);

        /// <summary>the triggers an agent monitors</summary>
        List<TriggerConstruct> GetWhereTriggerIsUsedByAgent(string AgentID);

        /// <summary>the user with a user name</summary>
        UserConstruct GetUserRequest(string Username);

        /// <summary>the metrics of every connected agent</summary>
        List<AgentMetrics> GetMetricsForAllAgents();

        /// <summary>the metrics of one agent</summary>
        AgentMetrics GetMetricsForAgent(string AgentID);

        /// <summary>the instances running on an agent</summary>
        List<InstanceConstruct> GetAgentInstances(string AgentID);

        /// <summary>the latest metrics of the Execution Server</summary>
        ExecutionServerMetrics GetMetricsFromExecutionServer();

        /// <summary>the latest metrics of the Management Server</summary>
        ManagementServerMetrics GetMetricsFromManagementServer();

        /// <summary>a page of the output window's lines</summary>
        List<OutputLineItem> GetOutputMessages(uint StartIndex, uint PageSize, bool ErrorsOnly, out uint LastIndexReturned);

        /// <summary>the schedule launches in a period</summary>
        List<CalendarEventConstruct> QueryCalendar(DateTime BeginPeriod, DateTime EndPeriod, string FolderID, string theScheduleType);

        /// <summary>the instances of a folder's constructs in a period</summary>
        List<InstanceConstruct> GetInstances(string FolderID, DateTime RangeStart, DateTime RangeEnd);

        /// <summary>the instances of a construct in a period</summary>
        List<InstanceConstruct> GetInstances(string ConstructID, string FolderID, DateTime RangeStart, DateTime RangeEnd);

        /// <summary>the instances of transactions</summary>
        List<InstanceConstruct> GetInstances(List<string> TransactionIDs);

        /// <summary>the queued instances of a folder's constructs in a period</summary>
        List<InstanceConstruct> GetQueuedInstances(string FolderID, DateTime RangeStart, DateTime RangeEnd);

        /// <summary>whether a user may use the API</summary>
        bool IsValidAPIUser(string userName);

        /// <summary>whether the licence allows the API</summary>
        bool IsValidAPILicense();
    }
}
