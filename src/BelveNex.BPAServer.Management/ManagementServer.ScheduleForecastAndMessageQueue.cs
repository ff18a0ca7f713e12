using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Constructs.v11;
using BelveNex.Communications.CredentialBroker.Client;
using BelveNex.Communications.Server;
using BelveNex.Messages.WCF;
using BelveNex.Triggers;
using BelveNex.Triggers.Stock.Runtime;
using BelveNex.Triggers.Stock.UI;
using BelveNex.Utilities.v11;
using System.Globalization;
using System.Threading.Tasks;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        #region Calendar
        /// <summary>
        /// Builds a forecast of scheduled launches for a period. A background task does the work;
        /// the calling thread waits up to RECEIVE_TIMEOUT for it. The task turns each enabled
        /// schedule trigger of each enabled, non-empty workflow into launch dates and adds one
        /// execution event per launch date per workflow. The execution events are capped at 1000 in
        /// total.
        /// </summary>
        public QueryScheduleForecastResponseMessage QueryScheduleForecastRequest(QueryScheduleForecastRequestMessage Request, BPAManagementServerSession theSession)
        {

            WCFDebuggingFunnel(theSession);
            //Reset session timeout
            ResetSessionTimeout(theSession);

            // Set by the waiting thread only after the wait expires. The task reads it at its end
            // to decide whether to push its finished response to the session separately.
            bool Timeout = false;

            // The value this method returns. The task replaces it with its own response when it
            // reaches its end, so a task that finishes within the wait returns the real forecast.
            QueryScheduleForecastResponseMessage ReturnResponse = new QueryScheduleForecastResponseMessage();
            SetDefaultResponseMessage(Request, ReturnResponse);

            //to allow an asynchronous response
            Task<QueryScheduleForecastResponseMessage> task = Task.Factory.StartNew<QueryScheduleForecastResponseMessage>
                (delegate ()
                {
                    // The task fills its own response object. The outer thread can then mark
                    // ReturnResponse as timed out without touching the task's work in progress.
                    QueryScheduleForecastResponseMessage TaskResponse = new QueryScheduleForecastResponseMessage();
                    SetDefaultResponseMessage(Request, TaskResponse);

                    // m_CalendarUpdating is a member flag, so only one forecast runs at a time for
                    // this server instance. A second request that arrives while one runs gets
                    // GeneralFailure at once instead of waiting.
                    lock (m_CalendarUpdatingLock)
                    {
                        if (m_CalendarUpdating)
                        {
                            TaskResponse.ResponseErrorText = "There is already a calendar refresh in progress.";
                            TaskResponse.ResponseResult = false;
                            TaskResponse.ResponseResultType = ResponseResultTypes.GeneralFailure;

                            return TaskResponse;
                        }

                        // Setting the flag inside the same lock as the check makes test-and-set
                        // atomic, so two requests cannot both pass the check.
                        m_CalendarUpdating = true;
                    }
                    StockRuntimeLibrary stockRuntimeLibrary = null;
                    ScheduleInstanceChain scheduleInstanceChain = null;
                    try
                    {
                        // The flag is cleared only after the finally block, and a return from
                        // inside the try skips that line. So each early return here clears the
                        // flag itself, or every later forecast would be refused.
                        if (!IsValidLicense())
                        {
                            m_CalendarUpdating = false;
                            TaskResponse.ResponseResultType = ResponseResultTypes.EnterpriseFeatureRequested;
                            return TaskResponse;
                        }

                        // If schedule triggers are not licensed, the task returns its default
                        // response with no execution events rather than an error.
                        if (!IsTriggerTypeLicensed(TriggerType.Schedule))
                        {
                            m_CalendarUpdating = false;
                            return TaskResponse;
                        }

                        // One deadline, 50 seconds from now, is computed once and passed to every
                        // GetFutureLaunchDates call. Time spent on earlier triggers therefore
                        // shortens what later triggers get.
                        DateTime TimeOut = DateTime.UtcNow.AddSeconds(50);

                        DateTime StartDateTime = Request.BeginPeriod;
                        DateTime EndDateTime = Request.EndPeriod;
                        // An empty ConstructIDs list means all workflows; a non-empty one limits
                        // the forecast to those IDs.
                        List<String> WorkflowIDs = Request.ConstructIDs;

                        // ScheduleTriggers holds each schedule trigger once, in first-seen order.
                        // The map from schedule ID to workflow infos records which workflows a
                        // trigger launches. The map from schedule ID to trigger caches lookups.
                        List<ScheduleTriggerConstruct> ScheduleTriggers = new List<ScheduleTriggerConstruct>();
                        Dictionary<String, List<AutomationObjectInfoConstruct>> ScheduleIDToListOfAutomationObjectInfos = new Dictionary<string, List<AutomationObjectInfoConstruct>>();
                        Dictionary<String, ScheduleTriggerConstruct> ScheduleIDToScheduleTrigger = new Dictionary<string, ScheduleTriggerConstruct>();

                        Stopwatch stopwatch = new Stopwatch();

                        String SnapShotID = String.Empty;

                        String CorrelationID = Guid.NewGuid().ToString();
                        Dictionary<String, WorkFlowConstruct> ParentIDtoWorkflow = new Dictionary<string, WorkFlowConstruct>();
                        // Each requested ID is looked up, and IDs with no record are skipped. A
                        // repeated ID makes Dictionary.Add throw, and the catch below reports that
                        // as an UnhandledException response.
                        if (WorkflowIDs.Count > 0)
                        {
                            foreach (String ID in WorkflowIDs)
                            {
                                WorkFlowConstruct Workflow = (WorkFlowConstruct)m_DataManager.GetRecord(ID, ConstructType.Workflow);
                                if (Workflow != null)
                                    ParentIDtoWorkflow.Add(Workflow.ID, Workflow);
                            }
                        }
                        else
                        {
                            // With no IDs given, every workflow the data manager returns is keyed
                            // by its ID.
                            ConstructCollection Workflows = m_DataManager.GetAllWorkflows(false);

                            for (int ii = 0; ii < Workflows.Count; ii++)
                            {
                                WorkFlowConstruct Workflow = (WorkFlowConstruct)Workflows[ii];
                                ParentIDtoWorkflow.Add(Workflow.ID, Workflow);
                            }
                        }
                        foreach (WorkFlowConstruct Workflow in ParentIDtoWorkflow.Values)
                        {
                            // Disabled or empty workflows contribute nothing, and within a
                            // workflow only enabled schedule-type triggers are considered.
                            if (Workflow.Enabled && !Workflow.Empty)
                            {
                                foreach (WorkFlowTriggerConstruct WorkFlowTrigger in Workflow.Triggers)
                                {
                                    if (WorkFlowTrigger.TriggerType == TriggerType.Schedule && WorkFlowTrigger.Enabled)
                                    {
                                        ScheduleTriggerConstruct ScheduleTrigger = null;
                                        // The cache stores whatever GetRecord returns, null
                                        // included. A trigger shared by several workflows, or one
                                        // with no record, is therefore fetched only once.
                                        if (!ScheduleIDToScheduleTrigger.ContainsKey(WorkFlowTrigger.ConstructID))
                                        {
                                            ScheduleTrigger = (ScheduleTriggerConstruct)m_DataManager.GetRecord(WorkFlowTrigger.ConstructID, ConstructType.ScheduleTrigger);
                                            ScheduleIDToScheduleTrigger.Add(WorkFlowTrigger.ConstructID, ScheduleTrigger);
                                        }
                                        ScheduleTrigger = ScheduleIDToScheduleTrigger[WorkFlowTrigger.ConstructID];
                                        // A missing, disabled or empty schedule trigger is skipped
                                        // for this workflow.
                                        if (ScheduleTrigger != null && ScheduleTrigger.Enabled && !ScheduleTrigger.Empty)
                                        {
                                            // End is parsed with the invariant culture and
                                            // compared with local time. A trigger whose end has
                                            // passed is skipped, and continue moves to the
                                            // workflow's next trigger. An End string that cannot
                                            // be parsed throws and fails the whole forecast
                                            // through the catch below.
                                            if (!String.IsNullOrWhiteSpace(ScheduleTrigger.End))
                                            {
                                                DateTime Value = DateTime.Parse(ScheduleTrigger.End, CultureInfo.InvariantCulture);
                                                if (Value < DateTime.Now)
                                                    continue;
                                            }


                                            // One info entry is added per workflow per trigger
                                            // reference. If a workflow lists the same schedule
                                            // trigger twice, it gets two entries and so two events
                                            // per launch date.
                                            AutomationObjectInfoConstruct automationObjectInfo = new AutomationObjectInfoConstruct(Workflow);
                                            if (ScheduleIDToListOfAutomationObjectInfos.ContainsKey(ScheduleTrigger.ID))
                                            {
                                                List<AutomationObjectInfoConstruct> workflowInfos = ScheduleIDToListOfAutomationObjectInfos[ScheduleTrigger.ID];

                                                workflowInfos.Add(automationObjectInfo);
                                            }
                                            else
                                            {
                                                List<AutomationObjectInfoConstruct> workflowInfos = new List<AutomationObjectInfoConstruct>();
                                                workflowInfos.Add(automationObjectInfo);

                                                ScheduleIDToListOfAutomationObjectInfos.Add(ScheduleTrigger.ID, workflowInfos);
                                            }

                                            // This linear search keeps ScheduleTriggers free of
                                            // duplicates when several workflows share a trigger.
                                            // Each check costs time proportional to the number of
                                            // triggers collected so far.
                                            if (ScheduleTriggers.FirstOrDefault(c => c.ID.Equals(ScheduleTrigger.ID)) == null)
                                            {
                                                ScheduleTriggers.Add(ScheduleTrigger);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The runtime library and chain are created only after collection
                        // succeeds. The finally block disposes whichever of the two was created,
                        // on success or failure.
                        stockRuntimeLibrary = new StockRuntimeLibrary();
                        stockRuntimeLibrary.Initialize();

                        stockRuntimeLibrary.SetActiveTriggerLicenseIds("0B1406BC-1418-4BC6-B14F-A47972D0EB5F");
                        // The chain returned for "AMSCHEDULETRIGGER" is cast to
                        // ScheduleInstanceChain. A different type would throw and be reported by
                        // the catch.
                        scheduleInstanceChain = (ScheduleInstanceChain)stockRuntimeLibrary.InstantiateChain("AMSCHEDULETRIGGER");
                        scheduleInstanceChain.Initialize();

                        foreach (ScheduleTriggerConstruct ScheduleTrigger in ScheduleTriggers)
                        {
                            //get all of the effective exclusion schedules
                            List<ExclusionPeriod> CompositeExclusionSchedules = GetCompositeExclusions(ScheduleTrigger.ID, null,
                                BPAServerDataManager.BPASERVERPROPERTIESGUID, true, ConstructType.ScheduleTrigger);

                            foreach (ExclusionPeriod exclusionPeriod in CompositeExclusionSchedules)
                            {
                                ScheduleTrigger.ExclusionSchedules.Add(exclusionPeriod);
                            }

                            // InstanceID is set to the trigger ID, and the same ID is then used to
                            // ask the chain for this trigger's launch dates.
                            ScheduleTrigger.InstanceID = ScheduleTrigger.ID;
                            scheduleInstanceChain.AddConstruct(ScheduleTrigger);

                            // The chain returns launch dates between the requested begin and end,
                            // bounded by the shared deadline. A null result means the trigger adds
                            // no events and the loop moves on.
                            ArrayList FutureLaunchDates = scheduleInstanceChain.GetFutureLaunchDates(ScheduleTrigger.ID, StartDateTime, EndDateTime, TimeOut);

                            if (FutureLaunchDates == null)
                            {
                                continue;
                            }

                            foreach (DateTime LaunchDate in FutureLaunchDates)
                            {
                                // ToUniversalTime leaves a Utc-kind value unchanged and treats
                                // Local or Unspecified values as local time. Every event is
                                // therefore reported in UTC.
                                DateTime UTCLaunchDate = LaunchDate.ToUniversalTime();
                                // Every trigger in ScheduleTriggers was added together with a map
                                // entry, so this lookup succeeds for each one.
                                if (ScheduleIDToListOfAutomationObjectInfos.ContainsKey(ScheduleTrigger.ID))
                                {
                                    List<AutomationObjectInfoConstruct> automationObjectInfos = ScheduleIDToListOfAutomationObjectInfos[ScheduleTrigger.ID];

                                    foreach (AutomationObjectInfoConstruct automationObjectInfo in automationObjectInfos)
                                    {
                                        // Each event marks a single instant: start and end are
                                        // both the launch time, and the event points at the
                                        // workflow the trigger launches.
                                        ExecutionEventConstruct NewExecutionEvent = new ExecutionEventConstruct();

                                        NewExecutionEvent.ConstructID = automationObjectInfo.ID;
                                        NewExecutionEvent.Type = automationObjectInfo.Type;
                                        NewExecutionEvent.StartDateTime = UTCLaunchDate;
                                        NewExecutionEvent.EndDateTime = UTCLaunchDate;
                                        // The cap counts events across all triggers. break leaves
                                        // only the loop over workflows for this date. Later dates
                                        // and triggers still run through this check but add
                                        // nothing once 1000 is reached. For example, 3 workflows
                                        // on one trigger with 400 dates stop adding at the 334th
                                        // date.
                                        if (TaskResponse.ExecutionEvents.Count < 1000)
                                            TaskResponse.ExecutionEvents.Add(NewExecutionEvent);
                                        else
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged and returned as UnhandledException with the
                        // exception message. Events added before the failure stay in the response.
                        ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                        TaskResponse.ResponseResult = false;
                        TaskResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
                        TaskResponse.ResponseErrorText = ex.Message;
                    }
                    finally
                    {
                        // Both objects are disposed whether the forecast succeeded or threw. The
                        // null checks cover a failure before either was created.
                        if (stockRuntimeLibrary != null)
                            stockRuntimeLibrary.Dispose();
                        if (scheduleInstanceChain != null)
                            scheduleInstanceChain.Dispose();
                    }

                    // Every path that leaves the try without an early return, including the catch
                    // path, clears the flag here.
                    m_CalendarUpdating = false;

                    // When the caller has already stopped waiting, the finished response is handed
                    // to SendMessageToSpecificClientRequested with this session's ID instead of
                    // being returned.
                    if (Timeout)
                        SendMessageToSpecificClientRequested(TaskResponse, theSession.SessionID);
                    ReturnResponse = TaskResponse;

                    return TaskResponse;

                });

            // The wait bounds only how long the caller blocks. The task keeps running after a
            // timeout and holds the calendar flag until it finishes, so other forecast requests
            // are refused meanwhile.
            task.Wait(RECEIVE_TIMEOUT);
            if (!task.IsCompleted)
            {
                // On timeout the caller gets the default response marked RequestTimedOut. Any
                // events arrive later through the session message path above.
                ReturnResponse.ResponseResultType = ResponseResultTypes.RequestTimedOut;
                Timeout = true;
            }

            return ReturnResponse;

        }
        #endregion

        #region Message Queue
        /// <summary>
        /// Drains the session's outgoing message list in one call. Each message is sorted by its
        /// exact runtime type into a dedicated response list, or into the general Messages list.
        /// LastMessageID reports where the drain ended.
        /// </summary>
        public QueryMessageQueueResponseMessage QueryMessageQueueRequest(QueryMessageQueueRequestMessage Request, BPAManagementServerSession theSession)
        {
            //WCF debug messages
            WCFDebuggingFunnel(theSession);

            QueryMessageQueueResponseMessage ReturnResponse = new QueryMessageQueueResponseMessage();
            SetDefaultResponseMessage(Request, ReturnResponse);

            try
            {
                // The list's lock is held from the first read to the Clear. Any code that locks
                // the same list cannot add a message that would be cleared without being returned.
                lock (theSession.MessagesToClient)
                {
                    foreach (MessageBase CurrentMessage in theSession.MessagesToClient)
                    {
                        try
                        {
                            // Set before the message is routed and overwritten for each message,
                            // so it ends as the ID of the last message in the list. This holds
                            // even if routing that message threw.
                            ReturnResponse.LastMessageID = CurrentMessage.MessageID;

                            // The type checks compare exact runtime types, so a subclass of one of
                            // these message types falls through to the general Messages list.
                            Type type = CurrentMessage.GetType();

                            //this is a special message
                            if (type == typeof(NotifyOfMetricsReportedRequestMessage))
                            {
                                NotifyOfMetricsReportedRequestMessage NotifyOfMetricsReportedRequestMessage = (NotifyOfMetricsReportedRequestMessage)CurrentMessage;
                                ReturnResponse.NotifyOfMetricsReportedMessages.Add(NotifyOfMetricsReportedRequestMessage);
                            }
                            //this is a special message
                            else if (type == typeof(NotifyOfExecutionEventLoggedRequestMessage))
                            {
                                NotifyOfExecutionEventLoggedRequestMessage NotifyOfExecutionEventLoggedRequestMessage = (NotifyOfExecutionEventLoggedRequestMessage)CurrentMessage;
                                ReturnResponse.NotifyOfExecutionEventLoggedMessages.Add(NotifyOfExecutionEventLoggedRequestMessage);
                            }
                            //this is a special message
                            else if (type == typeof(NotifyOfGeneralEventLoggedRequestMessage))
                            {
                                NotifyOfGeneralEventLoggedRequestMessage NotifyOfGeneralEventLoggedRequestMessage = (NotifyOfGeneralEventLoggedRequestMessage)CurrentMessage;
                                ReturnResponse.NotifyOfGeneralEventLoggedMessages.Add(NotifyOfGeneralEventLoggedRequestMessage);
                            }
                            //this is a special message
                            else if (type == typeof(NotifyOfVariablesChangedRequestMessage))
                            {
                                NotifyOfVariablesChangedRequestMessage NotifyOfVariablesChangedRequestMessage = (NotifyOfVariablesChangedRequestMessage)CurrentMessage;
                                ReturnResponse.NotifyOfVariablesChangedMessages.Add(NotifyOfVariablesChangedRequestMessage);
                            }
                            //this is a special message
                            else if (type == typeof(NotifyOfAgentEventRequestMessage))
                            {
                                NotifyOfAgentEventRequestMessage NotifyOfAgentEventRequestMessage = (NotifyOfAgentEventRequestMessage)CurrentMessage;
                                ReturnResponse.NotifyOfAgentEventMessages.Add(NotifyOfAgentEventRequestMessage);
                            }
                            //this is a special message
                            else if (type == typeof(NotifyOfLicenseChangedRequestMessage))
                            {
                                NotifyOfLicenseChangedRequestMessage NotifyOfLicenseChangedRequestMessage = (NotifyOfLicenseChangedRequestMessage)CurrentMessage;
                                ReturnResponse.NotifyOfLicenseChangedMessages.Add(NotifyOfLicenseChangedRequestMessage);
                            }
                            //this is a special message
                            else if (type == typeof(NotifyOfTriggeringToggleRequestMessage))
                            {
                                NotifyOfTriggeringToggleRequestMessage NotifyOfTriggeringToggleRequestMessage = (NotifyOfTriggeringToggleRequestMessage)CurrentMessage;
                                ReturnResponse.NotifyOfTriggeringToggleMessages.Add(NotifyOfTriggeringToggleRequestMessage);
                            }
                            //this is a special message
                            else if (type == typeof(CloseSessionRequestMessage))
                            {
                                CloseSessionRequestMessage CloseSessionRequestMessage = (CloseSessionRequestMessage)CurrentMessage;
                                ReturnResponse.CloseSessionMessages.Add(CloseSessionRequestMessage);
                            }
                            //default message
                            else
                            {
                                // Any message type not matched above goes to the general list
                                // unchanged.
                                ReturnResponse.Messages.Add(CurrentMessage);
                            }

                        }
                        catch (Exception InnerException)
                        {
                            // A failure on one message is wrapped, logged, and the loop continues.
                            // The Clear below still removes that message, so it is not delivered
                            // again.
                            Exception ex = new Exception("Error with message in the message queue:\r\n", InnerException);
                            ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                        }
                    }

                    // Clearing after the loop means every message read in this call is removed,
                    // whether it was routed or failed.
                    theSession.MessagesToClient.Clear();
                }

                //return the request's message ID if no more messages
                if (ReturnResponse.LastMessageID == String.Empty)
                    ReturnResponse.LastMessageID = Request.LastMessageID;
            }
            catch (Exception outerException)
            {
                // An outer failure is logged only. The response goes back with whatever messages
                // were already routed and no error result set.
                ExceptionManager.HandleServerException(m_EventLogSourceName, outerException);
            }
            return ReturnResponse;
        }
        #endregion

        #region Searching
        /// <summary>
        /// The list of properties to excuse from the Search/Replace functions
        /// </summary>
        /// <param name="theType"></param>
        /// <returns></returns>
        private List<string> ExcludedPropertiesForSearch(Type theType)
        {
            // Returns the property names that search must skip for one construct type. Each branch
            // compares the exact type, so at most one branch matches. A subclass or any unlisted
            // type gets an empty list, which means every readable property is searched.
            List<string> ListOfProperties = new List<string>();

            //Workflow or WorkflowProperties
            //Workflow Item or WorkflowTrigger Item
            //Variable or Constant
            if (theType == typeof(WorkFlowConstruct))
            {
                // Workflow structure such as items, links, triggers and variables is excluded
                // here. Only the workflow's own scalar properties are matched.
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("ItemIDToInboundLinks");
                ListOfProperties.Add("ItemIDToItem");
                ListOfProperties.Add("ItemIDToOutboundLinks");
                ListOfProperties.Add("Items");
                ListOfProperties.Add("LinkIDToLink");
                ListOfProperties.Add("Links");
                ListOfProperties.Add("LinkType");
                ListOfProperties.Add("TriggerItemIDToInboundLinks");
                ListOfProperties.Add("TriggerItemIDToOutboundLinks");
                ListOfProperties.Add("TriggerItemIDToTriggerItem");
                ListOfProperties.Add("Triggers");
                ListOfProperties.Add("Variables");
            }

            // Workflow items and workflow trigger items share the same three exclusions.
            if (theType == typeof(WorkFlowItemConstruct))
            {
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("InstanceIDs");
                ListOfProperties.Add("Properties");
            }

            if (theType == typeof(WorkFlowTriggerConstruct))
            {
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("InstanceIDs");
                ListOfProperties.Add("Properties");
            }

            if (theType == typeof(VariableConstruct))
            {
                ListOfProperties.Add("ConstructAction");
            }

            // For property constructs, the inheritance-path and specified flags are excluded
            // together with constants and exclusion schedules.
            if (theType == typeof(WorkflowPropertiesConstruct))
            {
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("Constants");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("DefaultAgentPropertiesInheritancePath");
                ListOfProperties.Add("DefaultAgentPropertiesSpecified");
                ListOfProperties.Add("ErrorNotificationPropertiesInheritancePath");
                ListOfProperties.Add("ErrorNotificationPropertiesSpecified");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("TimeoutPropertiesInheritancePath");
                ListOfProperties.Add("TimeoutPropertiesSpecified");
            }

            if (theType == typeof(ConstantConstruct))
            {
                ListOfProperties.Add("ConstructAction");
            }

            //tasks
            if (theType == typeof(TaskConstruct))
            {
                // AML and TaskProperties are excluded for tasks, so a task's own property list is
                // what gets matched.
                ListOfProperties.Add("AML");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("TaskProperties");
            }

            if (theType == typeof(TaskPropertiesConstruct))
            {
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("Constants");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ErrorNotificationPropertiesInheritancePath");
                ListOfProperties.Add("ErrorNotificationPropertiesSpecified");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("ExecutionPropertiesInheritancePath");
                ListOfProperties.Add("ExecutionPropertiesSpecified");
                ListOfProperties.Add("IsolationPropertiesInheritancePath");
                ListOfProperties.Add("IsolationPropertiesSpecified");
                ListOfProperties.Add("LogonPropertiesInheritancePath");
                ListOfProperties.Add("LogonPropertiesSpecified");
                ListOfProperties.Add("PriorityPropertiesInheritancePath");
                ListOfProperties.Add("PriorityPropertiesSpecified");
            }

            if (theType == typeof(ProcessConstruct))
            {
                // CommandLine is excluded for processes along with the common state properties.
                ListOfProperties.Add("CommandLine");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
            }


            //triggers
            if (theType == typeof(DatabaseTriggerConstruct))
            {
                // Reassigning the list does not discard earlier entries. Because type checks are
                // exact, no earlier branch can have matched a trigger type.
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(EventLogTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(FileTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(IdleTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(KeyTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(PerformanceTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(ProcessTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(ScheduleTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                // Schedule triggers also exclude their Day, Month, Exclude and HolidayList
                // properties beyond the fields common to all triggers.
                ListOfProperties.Add("Day");
                ListOfProperties.Add("Exclude");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
                ListOfProperties.Add("HolidayList");
                ListOfProperties.Add("Month");
            }

            if (theType == typeof(ServiceTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(SNMPTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                // SNMP triggers additionally exclude Credentials.
                ListOfProperties.Add("Credentials");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(StartupTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(WindowTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
                // Window triggers additionally exclude WindowControl and WindowParams.
                ListOfProperties.Add("WindowControl");
                ListOfProperties.Add("WindowParams");
            }

            if (theType == typeof(WMITriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(SharePointTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
            }

            if (theType == typeof(EmailTriggerConstruct))
            {
                ListOfProperties = new List<string>();
                ListOfProperties.Add("AssociatedTaskID");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("InstanceID");
                // Email triggers additionally exclude EmailFilters.
                ListOfProperties.Add("EmailFilters");
            }

            if (theType == typeof(FolderConstruct))
            {
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
            }

            if (theType == typeof(UserConstruct))
            {
                // For users, Password, CipherPassword and Role are kept out of matching along with
                // the common state properties.
                ListOfProperties.Add("CipherPassword");
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("Password");
                ListOfProperties.Add("Role");
            }

            if (theType == typeof(UserGroupConstruct))
            {
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
            }

            if (theType == typeof(AgentConstruct))
            {
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
            }

            if (theType == typeof(AgentPropertiesConstruct))
            {
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("Constants");
                ListOfProperties.Add("ConstructAction");
                // Agent properties exclude every inheritance-path and specified pair, plus
                // constants and SQL connection constants.
                ListOfProperties.Add("DefaultUserPropertiesInheritancePath");
                ListOfProperties.Add("DefaultUserPropertiesSpecified");
                ListOfProperties.Add("ExclusionSchedules");
                ListOfProperties.Add("IndicatorsPropertiesInheritancePath");
                ListOfProperties.Add("IndicatorsPropertiesSpecified");
                ListOfProperties.Add("LoadManagementPropertiesInheritancePath");
                ListOfProperties.Add("LoadManagementPropertiesSpecified");
                ListOfProperties.Add("ProxyPropertiesInheritancePath");
                ListOfProperties.Add("ProxyPropertiesSpecified");
                ListOfProperties.Add("SMTPPropertiesInheritancePath");
                ListOfProperties.Add("SMTPPropertiesSpecified");
                ListOfProperties.Add("SNMPPropertiesInheritancePath");
                ListOfProperties.Add("SNMPPropertiesSpecified");
                ListOfProperties.Add("SqlConnectionConstants");
                ListOfProperties.Add("StagingPropertiesInheritancePath");
                ListOfProperties.Add("StagingPropertiesSpecified");
                ListOfProperties.Add("SystemPropertiesInheritancePath");
                ListOfProperties.Add("SystemPropertiesSpecified");
                ListOfProperties.Add("TaskIsolationPropertiesInheritancePath");
                ListOfProperties.Add("TaskIsolationPropertiesSpecified");
            }

            if (theType == typeof(AgentGroupConstruct))
            {
                ListOfProperties.Add("CompletionState");
                ListOfProperties.Add("ConstructAction");
                ListOfProperties.Add("ExclusionSchedules");
            }

            // An unmatched type returns an empty list, not null, so callers can always call
            // Contains on it.
            return ListOfProperties;
        }

        /// <summary>
        /// Find all of the properties to search
        /// </summary>
        /// <param name="theType"></param>
        /// <returns></returns>
        private List<PropertyInfo> PropertiesToSearch(Type theType)
        {
            // GetProperties with no flags returns the type's public properties, both instance and
            // static.
            PropertyInfo[] properties = theType.GetProperties();
            // The names are matched with List.Contains, so the comparison is exact and
            // case-sensitive against each property's declared name.
            List<String> ExcludedProperties = ExcludedPropertiesForSearch(theType);

            List<PropertyInfo> SearchableProperties = new List<PropertyInfo>();
            foreach (PropertyInfo property in properties)
            {
                //property must be Readable
                //property must not be in the ExcludedProperties
                if (property.CanRead
                        && !ExcludedProperties.Contains(property.Name))
                {
                    // A property is searchable only if it has a getter and is not on the exclusion
                    // list.
                    SearchableProperties.Add(property);
                }
            }

            return SearchableProperties;
        }

        /// <summary>
        /// For each property, searches the object's value as text for every query term and records
        /// each occurrence. Matches are filed under ParentObject's ID in IDtoSearchResult, and a
        /// new entry is also appended to Results. Prefix is prepended to each property name in the
        /// recorded match.
        /// </summary>
        private void SearchProperties(List<PropertyInfo> ListOfPropertyInfos, object theObject, List<String> ParsedQueries,
            Dictionary<String, ObjectSearchResult> IDtoSearchResult, AutomationConstruct ParentObject, List<ObjectSearchResult> Results, String Prefix)
        {
            foreach (PropertyInfo propertyInfo in ListOfPropertyInfos)
            {
                //get the value of the property
                object DataValue = propertyInfo.GetValue(theObject, null);
                // Null-valued properties are skipped, so unset properties never match.
                if (DataValue == null)
                {
                    continue;
                }

                // The value's ToString is lowercased with the current culture. For a
                // collection-typed property that does not override ToString, this is the type
                // name.
                String ObjectData = DataValue.ToString().ToLower();

                //perform search
                foreach (String Search in ParsedQueries)
                {
                    // The scan restarts from position 0 for each term, so one property can record
                    // matches for several terms.
                    Int32 Offset = 0;
                    // IndexOf finds each occurrence from Offset onward. For example, with "abcabc"
                    // and the term "bc", matches are found at 1 and then at 4, and a search from 5
                    // returns -1, giving two matches. If a term were empty, it would match at
                    // every position up to the text length, and the next call would get a start
                    // beyond the end and throw ArgumentOutOfRangeException.
                    while ((Offset = ObjectData.IndexOf(Search.ToLower(), Offset)) != -1)
                    {
                        //search for existing result for the Workflow
                        ObjectSearchResult ExistingSearchResult = null;
                        // The ID map lock is taken before the Results lock. The first match for a
                        // parent then creates exactly one result entry, which is added to both
                        // collections together.
                        lock (IDtoSearchResult)
                        {
                            if (!IDtoSearchResult.ContainsKey(ParentObject.ID))
                            {
                                ExistingSearchResult = new ObjectSearchResult();
                                ExistingSearchResult.ObjectInfo = new AutomationObjectInfoConstruct(ParentObject);

                                IDtoSearchResult.Add(ParentObject.ID, ExistingSearchResult);

                                lock (Results)
                                {
                                    Results.Add(ExistingSearchResult);
                                }
                            }
                        }
                        // This fetches the entry for the parent, whether it was just created or
                        // already existed from an earlier property or term.
                        ExistingSearchResult = IDtoSearchResult[ParentObject.ID];

                        //get matching value
                        String ReplacementValue = StringManager.FocusString(DataValue.ToString(), Offset, Search);

                        SearchResult NewSearchResult = new SearchResult();
                        NewSearchResult.MatchingCriteria = SearchTypes.Property;
                        // Prefix lets the caller record where a nested property came from, in
                        // front of the property's own name.
                        NewSearchResult.MatchingPropertyName = Prefix + propertyInfo.Name;
                        NewSearchResult.MatchingPropertyValue = ReplacementValue;
                        NewSearchResult.MatchingSearchTerm = Search;

                        // Matches is locked separately because several searches can file matches
                        // under the same parent entry.
                        lock (ExistingSearchResult.Matches)
                        {
                            ExistingSearchResult.Matches.Add(NewSearchResult);
                        }

                        // Advancing by one rather than by the term length counts overlapping
                        // occurrences. For example, "aa" in "aaa" matches at 0 and at 1.
                        Offset = Offset + 1;
                    }
                }
            }

        }
        #endregion
    }
}
