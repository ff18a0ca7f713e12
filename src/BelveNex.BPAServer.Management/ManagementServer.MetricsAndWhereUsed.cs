/*
 * Server-side management calls that report agent metrics and running instances, page through the
 * output-window log, find which workflows, agents, agent groups and triggers reference a given
 * construct or trigger, and fan messages out to client sessions. Live agent data comes from
 * m_CommBridge, while stored constructs, users and folder paths come from m_DataManager. The
 * where-used searches load their lookup tables on parallel tasks and join them only after all the
 * tasks finish. AddMessagesToMessageQueue is the shared path for outbound messages: it appends
 * them to each target session's MessagesToClient queue and copies event messages into
 * m_OutputWindowMessages, which GetOutputMessages later reads by index. Both shared collections
 * are locked while they are touched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Revisions;
using BelveNex.Triggers.Stock.UI;
using BelveNex.Utilities.v11;
using BelveNex.BPAServer.Migration.v11;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        /// <summary>
        /// Returns the metrics list from the communication bridge after filling in, for each agent,
        /// how many instances run on it and how many triggers it monitors. A failed bulk fetch
        /// yields an empty list rather than an exception.
        /// </summary>
        public List<AgentMetrics> GetMetricsForAllAgents()
        {
            List<AgentMetrics> ListOfMetrics = null;
            try
            {
                ListOfMetrics = m_CommBridge.GetAllAgentMetricsRequested();
            }
            catch (Exception ex)
            {
                // Callers get an empty list, not null, when the agents cannot be queried, so a
                // failure looks the same as having no agents.
                return new List<AgentMetrics>();
            }

            foreach (AgentMetrics TheMetric in ListOfMetrics)
            {
                // Each count is fetched in its own try, so a failed instance query does not stop
                // the trigger count and one failing agent does not stop the rest; on failure or a
                // null reply the count keeps whatever value the metric already held.
                try
                {
                    List<InstanceConstruct> Instances = m_CommBridge.GetInstancesRunningOnAgentRequested(TheMetric.AgentID);
                    if (Instances != null) TheMetric.TaskInstanceCount = Instances.Count();
                }
                catch (Exception)
                {
                }

                try
                {
                    List<TriggerConstruct> Triggers = m_CommBridge.GetTriggersAssignedToAgentRequested(TheMetric.AgentID);
                    if (Triggers != null) TheMetric.TriggersMonitoredCount = Triggers.Count();
                }
                catch (Exception)
                {
                }
            }

            return ListOfMetrics;
        }

        /// <summary>
        /// Finds the metrics of one agent by comparing IDs ignoring case, so "AGENT1" matches
        /// "agent1". It returns the first match, or null when no agent matches or the bridge call
        /// fails, because a failure becomes an empty list to search. Unlike GetMetricsForAllAgents,
        /// the instance and trigger counts are not filled in here.
        /// </summary>
        public AgentMetrics GetMetricsForAgent(string AgentID)
        {
            AgentMetrics TheMetric = null;
            List<AgentMetrics> ListOfMetrics = null;
            try
            {
                ListOfMetrics = m_CommBridge.GetAllAgentMetricsRequested();
            }
            catch (Exception ex)
            {
                ListOfMetrics = new List<AgentMetrics>();
            }

            foreach (AgentMetrics AM in ListOfMetrics)
            {
                // ToLower is called on both sides, so AgentID must not be null or this line
                // throws.
                if (AM.AgentID.ToLower() == AgentID.ToLower())
                {
                    TheMetric = AM;
                    break;
                }
            }

            return TheMetric;
        }

        /// <summary>
        /// Returns the stored records of the instances an agent reports as running, each updated
        /// with the agent's live progress. It asks the bridge for the running instances, fetches
        /// their stored records with one IN query through GetInstances_Old, then copies the current
        /// function, step and change time onto each record. The result follows the agent's order,
        /// and instances with no stored record are left out. A failure and an empty reply both give
        /// an empty list.
        /// </summary>
        public List<InstanceConstruct> GetAgentInstances(string AgentID)
        {
            List<InstanceConstruct> ListOfInstances = new List<InstanceConstruct>();
            List<InstanceConstruct> theInstances = null;
            try
            {
                theInstances = m_CommBridge.GetInstancesRunningOnAgentRequested(AgentID);
                if (theInstances.Count == 0) return ListOfInstances;
            }
            catch (Exception ex)
            {
                return ListOfInstances;
            }

            // If we made it down here, we have some instances running on the agent
            // Convert the instances into a lookup string we can use to get them from the server, and structure the query

            string Filter = null;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("WHERE InstanceID in ");
            sb.AppendLine("( ");

            // Each ID is quoted and its single quotes doubled so it stays one SQL string literal,
            // and a null ID becomes ''. For IDs a and b'c the clause reads WHERE InstanceID in (
            // 'a', 'b''c' ) spread over lines. The first ID is written without a leading comma and
            // the loop adds ", " before each later one, which needs at least one item, as checked
            // above.
            sb.AppendFormat("'{0}'", (theInstances[0].InstanceID ?? "").Replace("'", "''"));
            for (int i = 1; i < theInstances.Count ; i++)
                sb.AppendFormat(", '{0}'", (theInstances[i].InstanceID ?? "").Replace("'", "''"));
            
            sb.AppendLine();
            sb.AppendLine(") ");

            // Filter is still null here, so the lookup rests only on the WHERE clause built above.
            List<InstanceConstruct> theProxiedInstances = GetInstances_Old(Filter, sb.ToString());

            // Keyed by InstanceID for quick matching below; Add throws if the stored results hold
            // the same InstanceID twice.
            Dictionary<string, InstanceConstruct> ProxiedInstances = new Dictionary<string, InstanceConstruct>();
            foreach (InstanceConstruct ic in theProxiedInstances)
                ProxiedInstances.Add(ic.InstanceID, ic);

            foreach (InstanceConstruct ic in theInstances)
            {
                InstanceConstruct theInstance = null;
                // Dictionary keys are case-sensitive here, so the agent's IDs must match the
                // stored IDs exactly, unlike the lowered comparisons used elsewhere in this class.
                if (ProxiedInstances.ContainsKey(ic.InstanceID)) theInstance = ProxiedInstances[ic.InstanceID];
                if (theInstance != null)
                {
                    ListOfInstances.Add(theInstance);

                    // The stored record supplies the instance's full details, while only the agent
                    // knows where execution currently is, so these four fields are taken from the
                    // live copy.
                    theInstance.CurrentFunctionName = ic.CurrentFunctionName;
                    theInstance.CurrentStepNumber = ic.CurrentStepNumber;
                    theInstance.CurrentStepDescription = ic.CurrentStepDescription;
                    theInstance.LastChanged = ic.LastChanged;
                }
            }

            return ListOfInstances;
        }

        public List<OutputLineItem> GetOutputMessages(uint StartIndex, uint PageSize, bool ErrorsOnly, out uint LastIndexReturned)
        {
            LastIndexReturned = 0;
            List<OutputLineItem> OutputLines = new List<OutputLineItem>();

            // Held for the whole scan because AddMessagesToMessageQueue appends to the same
            // collection under this lock from other calls.
            lock (m_OutputWindowMessages)
            {
                foreach (KeyValuePair <uint, MessageBase> TheMessage in m_OutputWindowMessages)
                {
                    if (TheMessage.Key >= StartIndex)
                    {
                        // Once the page is full, later entries are still visited but no longer
                        // added.
                        if (PageSize == 0 || OutputLines.Count < PageSize)
                        {
                            // The direct cast needs every stored value to be a general-event
                            // message; AddMessagesToMessageQueue stores only that type, converting
                            // execution events first.
                            NotifyOfGeneralEventLoggedRequestMessage TheLogMessage = (NotifyOfGeneralEventLoggedRequestMessage) TheMessage.Value;
                            OutputLineItem Line = new OutputLineItem();
                            // Timestamps are normalized to UTC by InfoManager before they reach
                            // the client.
                            Line.TimeStamp = BelveNex.Utilities.v11.InfoManager.NormalizeDateTimeToUTC(TheLogMessage.Timestamp);
                            Line.Text = TheLogMessage.GeneralEvent.EventText;
                            // Type 0 marks an ordinary line and 1 an error line.
                            Line.Type = 0;
                            if (TheLogMessage.GeneralEvent.StatusType == EventStatusType.Error) Line.Type = 1;
                            if (!ErrorsOnly || TheLogMessage.GeneralEvent.StatusType == EventStatusType.Error)
                            {
                                OutputLines.Add(Line);
                                LastIndexReturned = TheMessage.Key;
                            }
                        }
                    }
                }
            }

            return OutputLines;
        }

        /// <summary>
        /// Public entry point: with no agent table passed, the private overload loads all agents
        /// itself.
        /// </summary>
        public List<Dictionary<string, AutomationConstruct>> GetWhereConstructIsUsed(string ConstructID)
        {
            return GetWhereConstructIsUsed(ConstructID, null);
        }

        /// <summary>
        /// Finds every workflow with an item whose ConstructID equals the given ID, ignoring case,
        /// plus the agents or agent groups that run those items and the scheduled triggers of those
        /// workflows. The result always holds four dictionaries keyed by construct ID, in this
        /// order: workflows, agents, agent groups, scheduled triggers, so callers read them by
        /// position. Any of them may be empty. Matching workflows also get their Path set from the
        /// folder tree.
        /// </summary>
        private List<Dictionary<string, AutomationConstruct>> GetWhereConstructIsUsed(string ConstructID, Dictionary<string, AgentConstruct> theListOfAgents)
        {
            List<Dictionary<string, AutomationConstruct>> ListOfLists = new List<Dictionary<string, AutomationConstruct>>();
            // We create a list of Tasks so we can do concurrent querying of the server
            var Tasks = new List<System.Threading.Tasks.Task>();
            // setup and populate the list of agents
            Dictionary<string, AgentConstruct> ListOfAgents = theListOfAgents;
            // if someone has chosen to pass in a list of agents and groups, for the sake of efficiency, we want to do that as we're iterating through the list of workflows
            // However, if the caller did no pass in a list we need to get them
            if (ListOfAgents == null)
            {
                ListOfAgents = new Dictionary<string, AgentConstruct>();
                // The agent, agent-group, workflow and scheduled-trigger loads run on separate
                // tasks; each task writes only its own collection, so the tasks share no state
                // that would need locking.
                var getAgentsTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    ConstructCollection ListOfAgentObjectConstructs = m_DataManager.GetAllConstructs(ConstructType.AgentConstruct);
                    if (ListOfAgentObjectConstructs != null)
                    {
                        for (int i = 0; i < ListOfAgentObjectConstructs.Count; i++)
                        {
                            AgentConstruct TheAgent = (AgentConstruct)ListOfAgentObjectConstructs[i];
                            // Add throws on a repeated ID; an exception inside any task comes out
                            // of WaitAll below as an AggregateException.
                            ListOfAgents.Add(TheAgent.ID, TheAgent);
                        }
                    }
                });
                Tasks.Add(getAgentsTask);
            }
            Dictionary<string, AgentGroupConstruct> ListOfAgentGroups = new Dictionary<string, AgentGroupConstruct>();
            var getAgentGroupTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ConstructCollection ListOfAgentGroupObjectConstructs = m_DataManager.GetAllConstructs(ConstructType.AgentGroupConstruct);
                if (ListOfAgentGroupObjectConstructs != null)
                {
                    for (int i = 0; i < ListOfAgentGroupObjectConstructs.Count; i++)
                    {
                        AgentGroupConstruct TheAgentGroup = (AgentGroupConstruct)ListOfAgentGroupObjectConstructs[i];
                        ListOfAgentGroups.Add(TheAgentGroup.ID, TheAgentGroup);
                    }
                }
            });
            Tasks.Add(getAgentGroupTask);

            // setup and populate the list of workflows
            ConstructCollection ListOfWorkflows = null;
            var getWorkflowsTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ListOfWorkflows = m_DataManager.GetAllWorkflows(false);
            });
            Tasks.Add(getWorkflowsTask);

            Dictionary<string, ScheduleTriggerConstruct> ListOfScheduleTriggers = new Dictionary<string, ScheduleTriggerConstruct>();
            var getScheduleTriggersTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ConstructCollection ListOfTriggers = m_DataManager.GetAllTriggersByType(TriggerType.ScheduledTrigger);
                if (ListOfTriggers != null)
                {
                    for (int i = 0; i < ListOfTriggers.Count; i++)
                    {
                        ScheduleTriggerConstruct TheTrigger = (ScheduleTriggerConstruct)ListOfTriggers[i];
                        ListOfScheduleTriggers.Add(TheTrigger.ID, TheTrigger);
                    }
                }
            });
            Tasks.Add(getScheduleTriggersTask);

            // Every table must be complete before the scan, since the tasks fill them and
            // ListOfWorkflows is assigned inside its task; reading earlier could see a partly
            // filled dictionary or a still-null workflow list.
            System.Threading.Tasks.Task.WaitAll(Tasks.ToArray());

            // define the constructs we're going to be returning - needs to be a keyed list so we don't get dupes since we have to iterate over the workflows before we know what we're going to return
            Dictionary<string, AutomationConstruct> ListOfWorkflowsThatReferenceGivenObjectID = new Dictionary<string, AutomationConstruct>();
            Dictionary<string, AutomationConstruct> ListOfAgentsThatReferenceGivenObjectID = new Dictionary<string, AutomationConstruct>();
            Dictionary<string, AutomationConstruct> ListOfAgentGroupsThatReferenceGivenObjectID = new Dictionary<string, AutomationConstruct>();
            Dictionary<string, AutomationConstruct> ListOfSchedTriggersThatReferenceGivenObjectID = new Dictionary<string, AutomationConstruct>();

            // iterate through the list of workflows to find references to this construct
            if (ListOfWorkflows != null)
            {
                for (int i = 0; i < ListOfWorkflows.Count; i++)
                {
                    WorkFlowConstruct TheWorkflow = (WorkFlowConstruct)ListOfWorkflows[i];
                    // workflows under this hardcoded parent are skipped
                    if (TheWorkflow.ParentID == "{7A6D4D66-90FF-404D-807B-97C403F6198A}")
                    {
                    }
                    else
                    {

                        foreach (WorkFlowItemConstruct WorkItem in TheWorkflow.Items)
                        {
                            // Only the searched ID is compared ignoring case; the agent, group and
                            // trigger lookups below use the dictionaries' default case-sensitive
                            // keys.
                            if (WorkItem.ConstructID.ToLower() == ConstructID.ToLower())
                            {
                                // TheWorkflow constructs a match for the given construct id
                                if (!ListOfWorkflowsThatReferenceGivenObjectID.ContainsKey(TheWorkflow.ID))
                                    ListOfWorkflowsThatReferenceGivenObjectID.Add(TheWorkflow.ID, TheWorkflow);

                                // Now we need to know if the agent executing this step is an Agent or an AgentGroup
                                bool FoundMatch = false;
                                // The flag makes an item's AgentID count as an agent group only
                                // when it is not a known agent, so each item adds to at most one
                                // of those two results.
                                if (!FoundMatch)
                                {
                                    // first see if it's an agent and get the name
                                    if (ListOfAgents.ContainsKey(WorkItem.AgentID))
                                    {
                                        AgentConstruct Agent = ListOfAgents[WorkItem.AgentID];
                                        if (!ListOfAgentsThatReferenceGivenObjectID.ContainsKey(Agent.ID))
                                            ListOfAgentsThatReferenceGivenObjectID.Add(Agent.ID, Agent);
                                        FoundMatch = true;
                                    }
                                }
                                // Reached only when the ID is not in the agent table; an ID in
                                // neither table adds nothing to the agent or group results.
                                if (!FoundMatch)
                                {
                                    // it's not an agent, let's see if it's an agent group and get the name
                                    if (ListOfAgentGroups.ContainsKey(WorkItem.AgentID))
                                    {
                                        AgentGroupConstruct AgentGroup = ListOfAgentGroups[WorkItem.AgentID];
                                        if (!ListOfAgentGroupsThatReferenceGivenObjectID.ContainsKey(AgentGroup.ID))
                                            ListOfAgentGroupsThatReferenceGivenObjectID.Add(AgentGroup.ID, AgentGroup);
                                        FoundMatch = true;
                                    }
                                }
                                // also add the scheduled triggers of this workflow to the list
                                foreach (WorkFlowTriggerConstruct WorkTrigger in TheWorkflow.Triggers)
                                {
                                    // Every scheduled trigger on a matching workflow is collected,
                                    // whether or not it relates to the matching item; the keyed
                                    // dictionaries stop repeats when several items in one workflow
                                    // match.
                                    if (WorkTrigger.TriggerType == TriggerType.ScheduledTrigger)
                                    {
                                        if (ListOfScheduleTriggers.ContainsKey(WorkTrigger.ConstructID))
                                        {
                                            ScheduleTriggerConstruct Trigger = ListOfScheduleTriggers[WorkTrigger.ConstructID];
                                            if (!ListOfSchedTriggersThatReferenceGivenObjectID.ContainsKey(Trigger.ID))
                                                ListOfSchedTriggersThatReferenceGivenObjectID.Add(Trigger.ID, Trigger);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // The order of these four adds is the result's layout that callers index into.
            ListOfLists.Add(ListOfWorkflowsThatReferenceGivenObjectID);
            ListOfLists.Add(ListOfAgentsThatReferenceGivenObjectID);
            ListOfLists.Add(ListOfAgentGroupsThatReferenceGivenObjectID);
            ListOfLists.Add(ListOfSchedTriggersThatReferenceGivenObjectID);

            // Path is set on the workflow objects themselves, so the constructs returned by
            // GetAllWorkflows are changed in place.
            FolderDictionaryConstruct FolderDict = m_DataManager.BuildFolderDictionary();
            foreach (WorkFlowConstruct TheWorkFlow in ListOfWorkflowsThatReferenceGivenObjectID.Values)
                TheWorkFlow.Path = m_DataManager.BuildFolderPathV2(TheWorkFlow, FolderDict);

            return ListOfLists;
        }

        /// <summary>
        /// Public entry point for the trigger search; the agent table is loaded inside the private
        /// overload.
        /// </summary>
        public List<Dictionary<string, AutomationConstruct>> GetWhereTriggerIsUsed(string ConditionID)
        {
            return GetWhereTriggerIsUsed(ConditionID, null);
        }

        /// <summary>
        /// Finds the workflows whose trigger entries point at the given trigger or condition ID,
        /// ignoring case, with the agents or agent groups named on those entries and the trigger
        /// constructs themselves. The result has the same four-dictionary layout as the construct
        /// search, except that the fourth holds trigger constructs of any type. Unlike that search,
        /// no workflow parent is excluded.
        /// </summary>
        private List<Dictionary<string, AutomationConstruct>> GetWhereTriggerIsUsed(string ConditionID, Dictionary<string, AgentConstruct> theListOfAgents)
        {
            List<Dictionary<string, AutomationConstruct>> ListOfLists = new List<Dictionary<string, AutomationConstruct>>();
            // We create a list of Tasks so we can do concurrent querying of the server
            var Tasks = new List<System.Threading.Tasks.Task>();
            // setup and populate the list of agents
            Dictionary<string, AgentConstruct> ListOfAgents = theListOfAgents;
            // if someone has chosen to pass in a list of agents and groups, for the sake of efficiency, we want to do that as we're iterating through the list of workflows
            // However, if the caller did no pass in a list we need to get them
            if (ListOfAgents == null)
            {
                ListOfAgents = new Dictionary<string, AgentConstruct>();
                var getAgentsTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    ConstructCollection ListOfAgentObjectConstructs = m_DataManager.GetAllConstructs(ConstructType.AgentConstruct);
                    if (ListOfAgentObjectConstructs != null)
                    {
                        for (int i = 0; i < ListOfAgentObjectConstructs.Count; i++)
                        {
                            AgentConstruct TheAgent = (AgentConstruct)ListOfAgentObjectConstructs[i];
                            ListOfAgents.Add(TheAgent.ID, TheAgent);
                        }
                    }
                });
                Tasks.Add(getAgentsTask);
            }
            Dictionary<string, AgentGroupConstruct> ListOfAgentGroups = new Dictionary<string, AgentGroupConstruct>();
            var getAgentGroupTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ConstructCollection ListOfAgentGroupObjectConstructs = m_DataManager.GetAllConstructs(ConstructType.AgentGroupConstruct);
                if (ListOfAgentGroupObjectConstructs != null)
                {
                    for (int i = 0; i < ListOfAgentGroupObjectConstructs.Count; i++)
                    {
                        AgentGroupConstruct TheAgentGroup = (AgentGroupConstruct)ListOfAgentGroupObjectConstructs[i];
                        ListOfAgentGroups.Add(TheAgentGroup.ID, TheAgentGroup);
                    }
                }
            });
            Tasks.Add(getAgentGroupTask);

            // setup and populate the list of workflows
            ConstructCollection ListOfWorkflows = null;
            var getWorkflowsTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ListOfWorkflows = m_DataManager.GetAllWorkflows(false);
            });
            Tasks.Add(getWorkflowsTask);

            // This table ignores case, so the lookup below finds a trigger whose stored ID differs
            // in case from the workflow entry. An entry whose ID is not stored as a
            // TriggerConstruct adds nothing to the fourth dictionary.
            Dictionary<string, TriggerConstruct> ListOfTriggers = new Dictionary<string, TriggerConstruct>(StringComparer.OrdinalIgnoreCase);
            var getTriggersTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ConstructCollection ListOfTriggerObjectConstructs = m_DataManager.GetAllConstructs(ConstructType.TriggerConstruct);
                if (ListOfTriggerObjectConstructs != null)
                {
                    for (int i = 0; i < ListOfTriggerObjectConstructs.Count; i++)
                    {
                        TriggerConstruct TheTrigger = (TriggerConstruct)ListOfTriggerObjectConstructs[i];
                        ListOfTriggers.Add(TheTrigger.ID, TheTrigger);
                    }
                }
            });
            Tasks.Add(getTriggersTask);

            // All the loads must finish before any table is read.
            System.Threading.Tasks.Task.WaitAll(Tasks.ToArray());

            // define the constructs we're going to be returning - needs to be a keyed list so we don't get dupes since we have to iterate over the workflows before we know what we're going to return
            Dictionary<string, AutomationConstruct> ListOfWorkflowsThatReferenceGivenObjectID = new Dictionary<string, AutomationConstruct>();
            Dictionary<string, AutomationConstruct> ListOfAgentsThatReferenceGivenObjectID = new Dictionary<string, AutomationConstruct>();
            Dictionary<string, AutomationConstruct> ListOfAgentGroupsThatReferenceGivenObjectID = new Dictionary<string, AutomationConstruct>();
            Dictionary<string, AutomationConstruct> ListOfTriggersThatReferenceGivenObjectID = new Dictionary<string, AutomationConstruct>();

            // iterate through the list of workflows to find references to this construct
            if (ListOfWorkflows != null)
            {
                for (int i = 0; i < ListOfWorkflows.Count; i++)
                {
                    WorkFlowConstruct TheWorkflow = (WorkFlowConstruct)ListOfWorkflows[i];

                    // Each trigger entry is read through WorkFlowItemConstruct members so its
                    // ConstructType, ConstructID and AgentID can be checked.
                    foreach (WorkFlowItemConstruct WorkItem in TheWorkflow.Triggers)
                    {
                        // Both trigger and condition entries count, and the ID test ignores case,
                        // so "ABC" matches "abc".
                        if ((WorkItem.ConstructType == ConstructType.TriggerConstruct || WorkItem.ConstructType == ConstructType.ConditionConstruct) && WorkItem.ConstructID.ToLower() == ConditionID.ToLower())
                        {
                            // TheWorkflow constructs a match for the given construct id
                            if (!ListOfWorkflowsThatReferenceGivenObjectID.ContainsKey(TheWorkflow.ID))
                                ListOfWorkflowsThatReferenceGivenObjectID.Add(TheWorkflow.ID, TheWorkflow);

                            // Now we need to know if the agent executing this step is an Agent or an AgentGroup
                            bool FoundMatch = false;
                            if (!FoundMatch)
                            {
                                // first see if it's an agent and get the name
                                if (ListOfAgents.ContainsKey(WorkItem.AgentID))
                                {
                                    AgentConstruct Agent = ListOfAgents[WorkItem.AgentID];
                                    if (!ListOfAgentsThatReferenceGivenObjectID.ContainsKey(Agent.ID))
                                        ListOfAgentsThatReferenceGivenObjectID.Add(Agent.ID, Agent);
                                    FoundMatch = true;
                                }
                            }
                            if (!FoundMatch)
                            {
                                // it's not an agent, let's see if it's an agent group and get the name
                                if (ListOfAgentGroups.ContainsKey(WorkItem.AgentID))
                                {
                                    AgentGroupConstruct AgentGroup = ListOfAgentGroups[WorkItem.AgentID];
                                    if (!ListOfAgentGroupsThatReferenceGivenObjectID.ContainsKey(AgentGroup.ID))
                                        ListOfAgentGroupsThatReferenceGivenObjectID.Add(AgentGroup.ID, AgentGroup);
                                    FoundMatch = true;
                                }
                            }

                            // Finally, look up the trigger itself
                            if (ListOfTriggers.ContainsKey(WorkItem.ConstructID))
                            {
                                TriggerConstruct Trigger = ListOfTriggers[WorkItem.ConstructID];
                                if (!ListOfTriggersThatReferenceGivenObjectID.ContainsKey(Trigger.ID))
                                    ListOfTriggersThatReferenceGivenObjectID.Add(Trigger.ID, Trigger);
                            }
                        }
                    }
                }
            }

            ListOfLists.Add(ListOfWorkflowsThatReferenceGivenObjectID);
            ListOfLists.Add(ListOfAgentsThatReferenceGivenObjectID);
            ListOfLists.Add(ListOfAgentGroupsThatReferenceGivenObjectID);
            ListOfLists.Add(ListOfTriggersThatReferenceGivenObjectID);

            // As in the construct search, the matched workflows get their folder path set in
            // place.
            FolderDictionaryConstruct FolderDict = m_DataManager.BuildFolderDictionary();
            foreach (WorkFlowConstruct TheWorkFlow in ListOfWorkflowsThatReferenceGivenObjectID.Values)
                TheWorkFlow.Path = m_DataManager.BuildFolderPathV2(TheWorkFlow, FolderDict);

            return ListOfLists;
        }

        /// <summary>
        /// Lists the triggers the bridge reports as assigned to an agent, each given its folder
        /// path and a readable description. Bridge failures are rethrown to the caller. For each
        /// trigger the UI singleton builds a binder from it, then finds the trigger type that
        /// matches the binder's runtime type, and that type writes the description from the binder.
        /// </summary>
        public List<TriggerConstruct> GetWhereTriggerIsUsedByAgent(string AgentID)
        {
            List<TriggerConstruct> ListOfTriggers = new List<TriggerConstruct>();
            try
            {
                ListOfTriggers = m_CommBridge.GetTriggersAssignedToAgentRequested(AgentID);
            }
            catch (Exception ex)
            {
                throw;
            }
            
            Dictionary<string, AutomationConstruct> FolderDict = null;
            FolderDict = m_DataManager.BuildFolderDictionary();
            foreach (TriggerConstruct Trigger in ListOfTriggers)
            {
                // The folder dictionary is built once before the loop and reused for every
                // trigger's path.
                Trigger.Path = m_DataManager.BuildFolderPathV2(Trigger, FolderDict);

                BelveNex.Triggers.IBinder TheBinder = TriggerUISingleton.Instance.CreateAndInitializeBinder(Trigger);
                BelveNex.Triggers.Trigger TheTrigger = TriggerUISingleton.Instance.GetTriggerFromBinderType(TheBinder.GetType());

                Trigger.Description = TheTrigger.GetDetails(TheBinder);
            }

            return ListOfTriggers;
        }

        /// <summary>
        /// Looks up a user by username; any exception is passed to ExceptionManager with this
        /// server's event-log source and the method returns null, so callers get null on failure.
        /// </summary>
        public UserConstruct GetUserRequest(string Username)
        {
            UserConstruct TheUser = null;
            try
            {
                TheUser = m_DataManager.GetUserByUsername(Username);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }

            return TheUser;
        }

        public void SendGeneralEventLoggedMessageRequested(GeneralEventConstruct GeneralEvent, EventTypes theEventType, string ConnectionID)
        {
            // Hands the event to the logging manager; nothing is queued here directly.
            m_LoggingManager.SendGeneralEventLoggedMessage(GeneralEvent, theEventType, ConnectionID);
        }

        public void SendExecutionEventLoggedMessageRequested(RunningWorkflowItemInstanceInfo ItemInstanceInfo, string ConnectionID)
        {
            m_LoggingManager.SendExecutionEventLoggedMessage(ItemInstanceInfo, ConnectionID);
        }

        /// <summary>
        /// Queues a message for each given session and mirrors event messages into the
        /// output-window log. A QueryMessageQueueResponseMessage is unpacked into its six
        /// notification lists, metrics, execution events, general events, variable changes, agent
        /// events and license changes, in that order; any other message is queued as is. Every
        /// session gets the same message objects in the same order.
        /// </summary>
        private void AddMessagesToMessageQueue(MessageBase Message, List<BPAManagementServerSession> ListOfSessions)
        {
            ArrayList ListOfMessages = new ArrayList();

            // The exact-type test means a subclass of the response message is queued whole rather
            // than unpacked.
            if (Message.GetType() == typeof(QueryMessageQueueResponseMessage))
            {
                QueryMessageQueueResponseMessage TheQueryResponseMessage = (QueryMessageQueueResponseMessage)Message;

                foreach (MessageBase TheMessage in TheQueryResponseMessage.NotifyOfMetricsReportedMessages)
                    ListOfMessages.Add(TheMessage);
                foreach (MessageBase TheMessage in TheQueryResponseMessage.NotifyOfExecutionEventLoggedMessages)
                    ListOfMessages.Add(TheMessage);
                foreach (MessageBase TheMessage in TheQueryResponseMessage.NotifyOfGeneralEventLoggedMessages)
                    ListOfMessages.Add(TheMessage);
                foreach (MessageBase TheMessage in TheQueryResponseMessage.NotifyOfVariablesChangedMessages)
                    ListOfMessages.Add(TheMessage);
                foreach (MessageBase TheMessage in TheQueryResponseMessage.NotifyOfAgentEventMessages)
                    ListOfMessages.Add(TheMessage);
                foreach (MessageBase TheMessage in TheQueryResponseMessage.NotifyOfLicenseChangedMessages)
                    ListOfMessages.Add(TheMessage);
            }
            else
            {
                // It's just one single message
                ListOfMessages.Add(Message);
            }
            

            foreach (BPAManagementServerSession Session in ListOfSessions)
            {
                // Each session's queue is locked separately, so one session's lock is never held
                // while another session is filled.
                lock (Session.MessagesToClient)
                {
                    foreach (MessageBase TheMessage in ListOfMessages)
                        Session.MessagesToClient.Add(TheMessage);
                }
            }

            // AFTER we've stuck all of the messages in the queue, we'll check this list for service notifications
            // and stick those in the output window queue (we can't put the output window messages in the queue above becasue they'll get transmitted
            // to all of the clients, not just the output window like we want)
            foreach (MessageBase TheMessage in ListOfMessages)
            {
                // Execution events become general events so the output window holds one message
                // type; a Failed status maps to Error and any other status to Information, with
                // the notes as the text.
                NotifyOfGeneralEventLoggedRequestMessage ServiceOutput = null;
                if (TheMessage.GetType() == typeof(NotifyOfExecutionEventLoggedRequestMessage))
                {
                    var msg = (NotifyOfExecutionEventLoggedRequestMessage)TheMessage;
                    ServiceOutput = new NotifyOfGeneralEventLoggedRequestMessage()
                    {
                        ConnectionID = TheMessage.ConnectionID,
                        MessageID = TheMessage.MessageID,
                        Timestamp = TheMessage.Timestamp,
                        GeneralEvent = new GeneralEventConstruct()
                        {
                            EventText = msg.Info.Notes,
                            StatusType = (msg.Info.Status == WorkFlowItemExecutionStatus.Failed) 
                                ? EventStatusType.Error : EventStatusType.Information
                        }
                    };
                }
                else if (TheMessage.GetType() == typeof(NotifyOfGeneralEventLoggedRequestMessage))
                {
                    ServiceOutput = (NotifyOfGeneralEventLoggedRequestMessage)TheMessage;
                }

                if (ServiceOutput != null)
                {
                    lock (m_OutputWindowMessages)
                    {
                        // The entry takes the current counter value and then the counter rises, so
                        // indexes grow by one in insertion order from the counter's starting
                        // value; GetOutputMessages pages on that order. Both steps sit under the
                        // lock so two callers cannot share an index.
                        KeyValuePair<uint, MessageBase> ServiceOutputKeyValuePair = new KeyValuePair<uint, MessageBase>(m_OutputWindowMessagesMaxIndex, ServiceOutput);
                        m_OutputWindowMessages.Add(ServiceOutputKeyValuePair);
                        m_OutputWindowMessagesMaxIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Delivers the message to every session of the given client type through the shared
        /// queueing path; even with no sessions, event messages still reach the output-window log.
        /// </summary>
        public void SendMessageToAllClientsOfTypeRequested(MessageBase Message, ClientType AgentType)
        {
            List<BPAManagementServerSession> ListOfSessions = m_WCFServer.GetSessionsFromClientType(AgentType);
            AddMessagesToMessageQueue(Message, ListOfSessions);
        }

        /// <summary>
        /// An unknown session ID drops the message silently, and then nothing reaches the
        /// output-window log either.
        /// </summary>
        public void SendMessageToSpecificClientRequested(MessageBase Message, string SessionID)
        {
            BPAManagementServerSession TheSession = m_WCFServer.GetSessionFromSessionID(SessionID);
            if (TheSession == null) return;
            List<BPAManagementServerSession> ListOfSessions = new List<BPAManagementServerSession>();
            ListOfSessions.Add(TheSession);
            AddMessagesToMessageQueue(Message, ListOfSessions);
        }
    }
}
