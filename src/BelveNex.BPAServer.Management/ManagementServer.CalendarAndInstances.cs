/*
 * Lists constructs and folder subtrees, builds calendar events for upcoming schedule launches, and
 * queries run instances by time range or transaction IDs. Where folder paths are needed, a folder
 * dictionary is loaded on a background task while the main work proceeds, and that task is joined
 * before BuildFolderPathV2 reads the dictionary. QueryCalendar walks the workflows below a folder,
 * maps each enabled, unexpired schedule trigger to the workflows using it, asks a schedule chain
 * for launch dates in the period, and emits one event per date per workflow before filling in
 * folder paths. The GetInstances overloads differ only in the SQL WHERE clause text they build and
 * hand to GetInstances_Old.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Licensing;
using BelveNex.Messages;
using BelveNex.Revisions;
using BelveNex.Triggers;
using BelveNex.Triggers.Stock.Runtime;
using BelveNex.Utilities.v11;
using System.Text;
using BelveNex.Triggers.Stock.UI;
using System.ServiceModel;
namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        /// <summary>
        /// Returns every construct of the requested type with Path filled in, or null when the
        /// license check fails. The folder dictionary and the construct list load on two parallel
        /// tasks. Both are joined before any path is computed. Types with empty cases (DataType,
        /// Trigger, Exclusion, User) and any type not listed in the switch produce an empty list
        /// rather than an error. Exceptions are logged through ExceptionManager and then rethrown.
        /// </summary>
        public List<AutomationConstruct> GetAllConstructsOfAType(ConstructType theType)
        {
            List<AutomationConstruct> ListOfConstructs = new List<AutomationConstruct>();
            try
            {
                if (!IsValidLicense()) { return null; }
                // Assigned only inside FolderTask, so reading it is valid only after
                // FolderTask.Wait() has returned.
                Dictionary<string, AutomationConstruct> FolderIDToFolder = null;
                var FolderTask = Task.Factory.StartNew(() =>
                {
                    FolderIDToFolder = m_DataManager.BuildFolderDictionary();
                });
                // ListOfConstructs is written only by this task, and the calling thread reads it
                // only after taskA.Wait().
                var taskA = Task.Factory.StartNew(() =>
                 {
                     switch (theType)
                     {
                         case ConstructType.Folder:
                             ConstructCollection FO = m_DataManager.GetAllConstructs(ConstructType.Folder);
                             for (int x = 0; x < FO.Count; x++)
                                 ListOfConstructs.Add((AutomationConstruct)FO[x]);
                             break;
                         case ConstructType.Workflow:
                             // Workflows are loaded with GetAllWorkflows(true) rather than the
                             // generic GetAllConstructs. GetAllConstructsBelowGivenFolder2 passes
                             // false in its root-folder shortcut.
                             ConstructCollection WV = m_DataManager.GetAllWorkflows(true);
                             for (int x = 0; x < WV.Count; x++)
                                 ListOfConstructs.Add((AutomationConstruct)WV[x]);
                             break;
                         case ConstructType.Function:
                             ConstructCollection F = m_DataManager.GetAllConstructs(ConstructType.Function);
                             for (int x = 0; x < F.Count; x++)
                                 ListOfConstructs.Add((AutomationConstruct)F[x]);
                             break;
                         case ConstructType.Schedule:
                             ConstructCollection S = m_DataManager.GetAllConstructs(ConstructType.Schedule);
                             for (int x = 0; x < S.Count; x++)
                                 ListOfConstructs.Add((AutomationConstruct)S[x]);
                             break;
                         case ConstructType.Agent:
                             ConstructCollection A = m_DataManager.GetAllConstructs(ConstructType.Agent);
                             for (int x = 0; x < A.Count; x++)
                                 ListOfConstructs.Add((AutomationConstruct)A[x]);
                             break;
                         case ConstructType.Credential:
                             ConstructCollection CR = m_DataManager.GetAllConstructs(ConstructType.Credential);
                             for (int x = 0; x < CR.Count; x++)
                                 ListOfConstructs.Add((AutomationConstruct)CR[x]);
                             break;
                         case ConstructType.Email:
                             ConstructCollection E = m_DataManager.GetAllConstructs(ConstructType.Email);
                             for (int x = 0; x < E.Count; x++)
                                 ListOfConstructs.Add((AutomationConstruct)E[x]);
                             break;
                         case ConstructType.Dashboard:
                             ConstructCollection D = m_DataManager.GetAllConstructs(ConstructType.Dashboard);
                             for (int x = 0; x < D.Count; x++)
                                 ListOfConstructs.Add((AutomationConstruct)D[x]);
                             break;
                         case ConstructType.Process:
                             ConstructCollection P = m_DataManager.GetAllConstructs(ConstructType.Process);
                             for (int x = 0; x < P.Count; x++)
                                 ListOfConstructs.Add((AutomationConstruct)P[x]);
                             break;
                         // These four types have empty cases, so asking for them returns an empty
                         // list with paths applied to nothing.
                         case ConstructType.DataType:
                             break;
                         case ConstructType.Trigger:
                             break;
                         case ConstructType.Exclusion:
                             break;
                         case ConstructType.User:
                             break;
                     }
                 });
                //use foldertask.Wait() so that we always have good data
                FolderTask.Wait();
                // Both waits must finish before the loop, which reads FolderIDToFolder and
                // iterates ListOfConstructs. If either task threw, Wait raises an
                // AggregateException, which the catch below logs and rethrows.
                taskA.Wait();
                foreach (var item in ListOfConstructs)
                {
                    // Path is overwritten on each returned construct and resolved against the
                    // folder dictionary loaded in parallel above.
                    var path = m_DataManager.BuildFolderPathV2(item,FolderIDToFolder);
                    item.Path = path;
                }
            }
            catch (Exception theException)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, theException);
                throw theException;
            }
            return ListOfConstructs;
        }

        /// <summary>
        /// Loads a fresh folder dictionary and delegates to the private overload. The result always
        /// starts with FolderID itself, even when no folder has that ID.
        /// </summary>
        public List<string> GetListOfSubfolderIDs(string FolderID)
        {
            List<string> SubfolderIDs = new List<string>();
            var AllFolders = m_DataManager.BuildFolderDictionary();
            return GetListOfSubfolderIDs(FolderID, AllFolders);
        }
        /// <summary>
        /// Breadth-first walk over a copy of the folder dictionary. ActiveSubFolders acts as a FIFO
        /// queue seeded with FolderID. Each dequeued ID is emitted; then every remaining folder
        /// whose ParentID matches it case-insensitively is enqueued and dropped from the copy, so
        /// no folder is visited twice. Example: root R with children A and B, where A has child C,
        /// yields R, A, B, C; the order of A and B follows dictionary enumeration. Each visit scans
        /// all remaining folders.
        /// </summary>
        private List<string> GetListOfSubfolderIDs(string FolderID,Dictionary<string,AutomationConstruct> FolderIDToFolder)
        {
            List<string> SubfolderIDs = new List<string>();
            // The copy keeps removals from touching the caller's dictionary. Removing the start
            // folder up front stops it from being enqueued again if a chain of ParentIDs leads
            // back to it.
            var RemainingIDs = new Dictionary<string, AutomationConstruct>(FolderIDToFolder);
            if (RemainingIDs.ContainsKey(FolderID))
                RemainingIDs.Remove(FolderID);

            List<string> ActiveSubFolders = new List<string>();
            ActiveSubFolders.Add(FolderID);
            List<string> WillRemove = new List<string>();
            while(ActiveSubFolders.Count >0)
            {
                var currFolder = ActiveSubFolders[0];
                SubfolderIDs.Add(currFolder);
                foreach (var item in RemainingIDs.Values)
                {
                    // ToLower on both sides makes the parent match case-insensitive.
                    if (item.ParentID.ToLower() == currFolder.ToLower())
                    {
                        ActiveSubFolders.Add(item.ID);
                        WillRemove.Add(item.ID);
                    }
                }
                // Removal is deferred until after the scan, because changing RemainingIDs while
                // enumerating its Values would throw InvalidOperationException.
                foreach (var item in WillRemove)
                {
                    if (RemainingIDs.ContainsKey(item))
                        RemainingIDs.Remove(item);
                }
                WillRemove.Clear();
                // The current folder is dequeued from the front only after its children have been
                // appended, which keeps the order breadth-first.
                ActiveSubFolders.RemoveAt(0);
            }
            return SubfolderIDs;
        }
        /// <summary>
        /// Recursively collects constructs of theType under FolderID. It lists each folder through
        /// GetFolderContents, recurses into every subfolder, and keeps items whose type matches.
        /// FoundIds removes duplicate IDs within one call, so a construct reached twice is returned
        /// once. For Workflow at the workflows root it skips the walk entirely.
        /// </summary>
        private List<AutomationConstruct> GetAllConstructsBelowGivenFolder2(string FolderID, ConstructType theType)
        {
            List<AutomationConstruct> FoundInstances = new List<AutomationConstruct>();
            // When the start is the workflow root, every workflow qualifies, so one bulk load
            // replaces the recursive walk.
            if (theType == ConstructType.Workflow && FolderID == ItemFactory.WorkflowsRootFolderID)
            {
                //get all workflows
                ConstructCollection Workflows = m_DataManager.GetAllWorkflows(false);
                for (int x = 0; x < Workflows.Count; x++)
                    FoundInstances.Add((AutomationConstruct)Workflows[x]);
                return FoundInstances;
            }

            var FolderContents = GetFolderContents(FolderID, theType);
            Dictionary<string, AutomationConstruct> FoundIds = new Dictionary<string, AutomationConstruct>();
            foreach (AutomationConstruct autoCon in FolderContents)
            {
                // A folder item is both recursed into and, when theType is Folder, also kept by
                // the check below. Folder queries therefore return nested folders at every depth.
                if (autoCon.Type == ConstructType.Folder)
                {
                    List<AutomationConstruct> SubFolderInstances = GetAllConstructsBelowGivenFolder2(autoCon.ID, theType);

                    foreach (var item in SubFolderInstances)
                    {
                        if (!FoundIds.ContainsKey(item.ID))
                        {
                            FoundIds.Add(item.ID, item);
                            FoundInstances.Add(item);
                        }
                    }
                }
                if (autoCon.Type == theType)
                {
                    if (!FoundIds.ContainsKey(autoCon.ID))
                    {
                        FoundIds.Add(autoCon.ID, autoCon);
                        FoundInstances.Add(autoCon);
                    }
                }
            }
            FoundIds.Clear();
            return FoundInstances;
        }

        /// <summary>
        /// Builds calendar events for launches between BeginPeriod and EndPeriod. It covers enabled
        /// schedule triggers on enabled workflows under FolderID, optionally filtered by
        /// theScheduleType. Steps: license checks; folder dictionary loaded in the background;
        /// workflows gathered; qualifying schedules mapped to their workflows; launch dates
        /// computed per schedule on a chain; one event per date per workflow; then workflow and
        /// schedule paths filled in. The factory and chain are disposed in finally on every exit.
        /// </summary>
        public List<CalendarEventConstruct> QueryCalendar(DateTime BeginPeriod, DateTime EndPeriod, string FolderID, string theScheduleType)
        {
            List<CalendarEventConstruct> retVal = new List<CalendarEventConstruct>();
            StringBuilder DescriptionStringBuilder = new StringBuilder();
            StockRuntimeLibrary theFactory = null;
            ScheduleInstanceChain currchain = null;
            try
            {
                //get managementserver license
                if (!IsValidLicense()) { m_CalendarUpdating = false; throw new Exception("License not valid"); }

                //check license - if they dont have, alert them
                if (!IsTriggerTypeLicensed(TriggerType.Schedule)) { m_CalendarUpdating = false; throw new Exception("License not valid"); }
                Dictionary<string, AutomationConstruct> FolderIDToFolder = null;
                var FolderTask = Task.Factory.StartNew(() =>
                {
                    FolderIDToFolder = m_DataManager.BuildFolderDictionary();
                });

                //create dictionary of workflow constructs
                Dictionary<string, WorkFlowConstruct> WorkflowIDToWorkflow = new Dictionary<string, WorkFlowConstruct>();

                //get all workflows under folderid
                var Workflows = GetAllConstructsBelowGivenFolder2(FolderID, ConstructType.Workflow);

                //only get what user wants - Workflows in all folders or below a given folder within MA
                for (int x = 0; x < Workflows.Count; x++)
                {
                    WorkFlowConstruct currWorkFlow = (WorkFlowConstruct)Workflows[x];
                    WorkflowIDToWorkflow.Add(currWorkFlow.ID, currWorkFlow);
                }

                //use ScheduleIDToListOfWorkflows to find all unique active/non-expired schedule triggers
                //once unique schedule triggers are found, figure out all active/non-expired workflows associated with the trigger using ScheduleIDToListOfWorkflows
                Dictionary<string, ScheduleTriggerConstruct> ScheduleIDToScheduleTriggerConstruct = new Dictionary<string, ScheduleTriggerConstruct>();
                Dictionary<string, List<WorkFlowConstruct>> ScheduleIDToListOfWorkflows = new Dictionary<string, List<WorkFlowConstruct>>();
                // ScheduleIdToTrigger caches every fetched schedule, including ones later filtered
                // out and a null result. Each schedule record is therefore read at most once, even
                // when many workflows share it. ScheduleIDToScheduleTriggerConstruct, in contrast,
                // holds only schedules that pass every filter.
                Dictionary<string, ScheduleTriggerConstruct> ScheduleIdToTrigger = new Dictionary<string, ScheduleTriggerConstruct>();
                foreach (WorkFlowConstruct currWorkFlow in WorkflowIDToWorkflow.Values)
                {
                    // Disabled or empty workflows add no events, even when their triggers are
                    // enabled.
                    if (currWorkFlow.Enabled && !currWorkFlow.Empty)
                    {
                        //loop all schedule triggers for given activeworkflow and place schedule id/worfklow into dictionary
                        foreach (WorkFlowTriggerConstruct currTrigger in currWorkFlow.Triggers)
                        {
                            if (currTrigger.TriggerType == TriggerType.Schedule && currTrigger.Enabled)
                            {
                                //get details for schedule
                                ScheduleTriggerConstruct aSchedule = null;
                                if (!ScheduleIdToTrigger.ContainsKey(currTrigger.ConstructID))
                                {
                                    aSchedule = (ScheduleTriggerConstruct)m_DataManager.GetRecord(currTrigger.ConstructID, ConstructType.Schedule);
                                    ScheduleIdToTrigger.Add(currTrigger.ConstructID, aSchedule);
                                }
                                aSchedule = ScheduleIdToTrigger[currTrigger.ConstructID];
                                //if they desire to narrow by sched type
                                //filter out schedule types by whats requested
                                if (aSchedule != null)
                                {
                                    if (aSchedule.Enabled && !aSchedule.Empty)
                                    {

                                        // A null theScheduleType keeps every type, and an
                                        // unrecognised value matches no case, so it also keeps
                                        // everything. Each continue skips to the workflow's next
                                        // trigger rather than leaving only the switch. "Interval"
                                        // keeps any type other than Holidays, Once,
                                        // MonthlyStaticDate and Weekly. "Non-interval" keeps
                                        // exactly those four. "Specific" maps to Once.
                                        if (theScheduleType != null)
                                        {
                                            switch (theScheduleType)
                                            {
                                                case "Specific":
                                                    if (aSchedule.ScheduleType != ScheduleType.Once)
                                                        continue;
                                                    break;
                                                case "Weekly":
                                                    if (aSchedule.ScheduleType != ScheduleType.Weekly)
                                                        continue;
                                                    break;
                                                case "Monthly":
                                                    if (aSchedule.ScheduleType !=
                                                        ScheduleType.MonthlyStaticDate)
                                                        continue;
                                                    break;
                                                case "Holidays":
                                                    if (aSchedule.ScheduleType != ScheduleType.Holidays)
                                                        continue;
                                                    break;
                                                case "Non-interval":
                                                    if (aSchedule.ScheduleType != ScheduleType.Holidays &&
                                                        aSchedule.ScheduleType != ScheduleType.Once &&
                                                        aSchedule.ScheduleType != ScheduleType.MonthlyStaticDate &&
                                                        aSchedule.ScheduleType != ScheduleType.Weekly)
                                                        continue;
                                                    break;
                                                case "Interval":
                                                    //us continue backwards because we only want interval if its not interval we continue
                                                    if (aSchedule.ScheduleType == ScheduleType.Holidays ||
                                                        aSchedule.ScheduleType == ScheduleType.Once ||
                                                        aSchedule.ScheduleType == ScheduleType.MonthlyStaticDate ||
                                                        aSchedule.ScheduleType == ScheduleType.Weekly)
                                                        continue;
                                                    break;
                                            }
                                        }

                                        // A non-blank End is parsed with the invariant culture and
                                        // compared with local DateTime.Now, and schedules that
                                        // have already ended are skipped. A blank End means no
                                        // expiry. An End that cannot be parsed throws
                                        // FormatException, which ends the whole query through the
                                        // catch.
                                        if (!string.IsNullOrWhiteSpace(aSchedule.End))
                                        {
                                            var EndTime = DateTime.Parse(aSchedule.End, CultureInfo.InvariantCulture);
                                            if (EndTime < DateTime.Now)
                                                continue;
                                        }

                                        List<WorkFlowConstruct> theWorkFlowList = null;
                                        // The first qualifying sighting of a schedule registers it
                                        // in both maps; later workflows sharing it only append to
                                        // its list. A workflow with two enabled triggers on the
                                        // same schedule is appended twice, so its events appear
                                        // twice.
                                        if (!ScheduleIDToListOfWorkflows.ContainsKey(aSchedule.ID))
                                        {
                                            theWorkFlowList = new List<WorkFlowConstruct>();
                                            ScheduleIDToListOfWorkflows.Add(aSchedule.ID, theWorkFlowList);
                                            ScheduleIDToScheduleTriggerConstruct.Add(aSchedule.ID, aSchedule);
                                        }

                                        theWorkFlowList = ScheduleIDToListOfWorkflows[aSchedule.ID];
                                        theWorkFlowList.Add(currWorkFlow);
                                    }

                                }

                            }
                        }
                    }
                }

                //use stockruntimelibrary to calculate dates
                theFactory = new StockRuntimeLibrary();
                // The library is initialized and given its active trigger license IDs before the
                // chain is instantiated. The chain itself is initialized before any construct is
                // added to it.
                theFactory.Initialize();
                theFactory.SetActiveTriggerLicenseIds("0B1406BC-1418-4BC6-B14F-A47972D0EB5F");
                // InstantiateChain is called by chain name, and the result is cast to
                // ScheduleInstanceChain. An incompatible result would throw InvalidCastException
                // here.
                currchain = (ScheduleInstanceChain)theFactory.InstantiateChain("AMSCHEDULETRIGGER");
                currchain.Initialize();
                // One deadline, 50 seconds from now in UTC, is passed to every
                // GetFutureLaunchDates call. All schedules share this single deadline; each does
                // not get its own 50 seconds.
                DateTime CalendarGenTimeout = DateTime.UtcNow.AddSeconds(50);
                foreach (ScheduleTriggerConstruct currItem in ScheduleIDToScheduleTriggerConstruct.Values)
                {
                    //get exclusions for the schedule
                    var Exclusions = GetCompositeExclusions(currItem.ID, null, BPAServerDataManager.BPASERVERPROPERTIESGUID, true, ConstructType.Schedule);
                    //apply exclusions to the construct
                    foreach (var excl in Exclusions)
                        currItem.ExclusionSchedules.Add(excl);

                    //add instance id as same as construct id since its a structure
                    currItem.InstanceID = currItem.ID;
                    //add construct to chain
                    currchain.AddConstruct(currItem);
                    //for this particular schedule get a list of DateTimes - we dont care which workflow they correspond to because they are all schedule specific
                    //Converting Local time to UTC time to match the calendar to the instance table in the database which stores all time as UTC
                    ArrayList scheduleDates = currchain.GetFutureLaunchDates(currItem.ID, BeginPeriod, EndPeriod, CalendarGenTimeout);
                    // Each schedule is added, queried and removed in turn, so the chain holds one
                    // construct at a time. A null date list skips the schedule and produces no
                    // events.
                    currchain.Remove(currItem.ID);
                    if (scheduleDates == null)
                        continue;

                    // The details text is cut before its last "Next launch date" occurrence. The
                    // one character just before the phrase is dropped as well. If the phrase is
                    // absent, the text is kept whole.
                    var details = currchain.GetDetailsConstruct(currItem);
                    var lastindex = details.LastIndexOf("Next launch date");

                    if (lastindex > -1)
                        details = details.Substring(0, lastindex - 1);

                    var sTypeString = currItem.ScheduleType.ToString();

                    foreach (DateTime utDT in scheduleDates)
                    {
                        // ToUniversalTime returns a Utc-kind value unchanged and treats Local or
                        // Unspecified values as local time. Either way, NextRunTime ends up in
                        // UTC.
                        var utcEntireDate = utDT.ToUniversalTime();
                        //inverse relationship is schedule to many workflows
                        //for a given valid schedule get all workflows connected to it and add new calendarevent to the list
                        //we can create a calendar event by combining schedule construct with workflow construct
                        //however construct will be returned with more than need be...
                        //im going to make a calendarevent construct which has everything i need
                        var listOfWorkflows = ScheduleIDToListOfWorkflows[currItem.ID];
                        // Events fan out: a schedule with 3 dates shared by 2 workflows yields 6
                        // events. All of them carry the same schedule description and type string.
                        foreach (var currWorkflow in listOfWorkflows)
                        {
                            //create calendar object
                            CalendarEventConstruct currCalendarEvent = new CalendarEventConstruct();
                            currCalendarEvent.WorkflowID = currWorkflow.ID;
                            currCalendarEvent.WorkflowName = currWorkflow.Name;
                            currCalendarEvent.NextRunTime = utcEntireDate;
                            currCalendarEvent.ScheduleID = currItem.ID;
                            currCalendarEvent.ScheduleName = currItem.Name;
                            currCalendarEvent.ScheduleType = sTypeString;
                            currCalendarEvent.ScheduleDescription = details;
                            retVal.Add(currCalendarEvent);
                        }
                    }


                }

                // The folder task is joined only here, after all chain work, so folder loading
                // overlaps the date computation. No path may be built before this wait.
                FolderTask.Wait();
                //now take the retVal and update the paths!  woo hoo!

                Dictionary<string, string> FolderPathByWorkflowID = new Dictionary<string, string>();
                // Per-ID path caches build each workflow path and each schedule path only once,
                // however many events reference it. The lookups into WorkflowIDToWorkflow and
                // ScheduleIDToScheduleTriggerConstruct always find their keys, because every event
                // was created from entries of those maps.
                Dictionary<string, string> FolderPathByScheduleID = new Dictionary<string, string>();
                foreach (var CalEvent in retVal)
                {
                    if(!FolderPathByWorkflowID.ContainsKey(CalEvent.WorkflowID))
                    {
                        var wf = WorkflowIDToWorkflow[CalEvent.WorkflowID];
                        var thepath = m_DataManager.BuildFolderPathV2(wf,FolderIDToFolder);
                        FolderPathByWorkflowID.Add(CalEvent.WorkflowID, thepath);
                    }
                    CalEvent.WorkflowPath = FolderPathByWorkflowID[CalEvent.WorkflowID];

                    if (!FolderPathByScheduleID.ContainsKey(CalEvent.ScheduleID))
                    {
                        var sch = ScheduleIDToScheduleTriggerConstruct[CalEvent.ScheduleID];
                        var thepath = m_DataManager.BuildFolderPathV2(sch, FolderIDToFolder);
                        FolderPathByScheduleID.Add(CalEvent.ScheduleID, thepath);
                    }
                    CalEvent.SchedulePath = FolderPathByScheduleID[CalEvent.ScheduleID];
                }
                
               
            }
            catch (Exception theException)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, theException);
                throw theException;
            }
            finally
            {
                // Both objects are released in finally on success, on license failure or on any
                // exception. Each is null-checked because a failure can happen before it is
                // created.
                if (theFactory != null)
                    theFactory.Dispose();
                if (currchain != null)
                    currchain.Dispose();
            }
            return retVal;
        }

        /// <summary>
        /// Uses invariant, 24-hour text with no zero padding on the hour. So 9:07:03 in the morning
        /// prints as "9:07:03", while 21:07:03 keeps two digits. The DateTime kind is ignored, and
        /// the value is written as given.
        /// </summary>
        private string FormatDateTimeString(DateTime theDateTime)
        {
            return theDateTime.ToString("yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal;
        /// "it's" becomes "it''s". Null is returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Selects instances that have at least one execution event with StartDateTime inside the
        /// inclusive range. Grouping the subquery by InstanceID lists each instance once. The
        /// clause text, which starts with WHERE, goes to GetInstances_Old along with FolderID. The
        /// range bounds get no time-zone conversion.
        /// </summary>
        public List<InstanceConstruct> GetInstances(string FolderID, DateTime RangeStart, DateTime RangeEnd)
        {
            StringBuilder WhereClause = new StringBuilder();
            WhereClause.AppendLine("WHERE \"InstanceID\" in ");
            WhereClause.AppendLine("( ");
            WhereClause.AppendLine("	SELECT \"InstanceID\" ");
            WhereClause.AppendLine("	FROM \"executionevents\" ");
            // AppendFormat adds no line break, so the trailing space in each fragment keeps the
            // SQL tokens apart.
            WhereClause.AppendFormat("	WHERE \"StartDateTime\" >= '{0}' ", FormatDateTimeString(RangeStart));
            WhereClause.AppendFormat("	AND \"StartDateTime\" <= '{0}' ", FormatDateTimeString(RangeEnd));
            WhereClause.AppendLine("	GROUP BY \"InstanceID\" ");
            WhereClause.AppendLine(") ");

            return GetInstances_Old(FolderID, WhereClause.ToString());

        }

        /// <summary>
        /// Same clause as the overload above, narrowed to events whose ConstructID equals the given
        /// ID, with any single quotes in the ID doubled.
        /// </summary>
        public List<InstanceConstruct> GetInstances(string ConstructID, string FolderID, DateTime RangeStart, DateTime RangeEnd)
        {
            StringBuilder WhereClause = new StringBuilder();
            WhereClause.AppendLine("WHERE \"InstanceID\" in ");
            WhereClause.AppendLine("( ");
            WhereClause.AppendLine("	SELECT \"InstanceID\" ");
            WhereClause.AppendLine("	FROM \"executionevents\" ");
            WhereClause.AppendFormat("	WHERE \"StartDateTime\" >= '{0}' ", FormatDateTimeString(RangeStart));
            WhereClause.AppendFormat("	AND \"StartDateTime\" <= '{0}' ", FormatDateTimeString(RangeEnd));
            WhereClause.AppendFormat("	AND \"ConstructID\"= '{0}' ", EscapeSqlLiteral(ConstructID));
            WhereClause.AppendLine("	GROUP BY \"InstanceID\" ");
            WhereClause.AppendLine(") ");

            return GetInstances_Old(FolderID, WhereClause.ToString());

        }

        /// <summary>
        /// An empty list returns an empty result without querying. Otherwise it builds an IN list
        /// of quoted, escaped IDs; for example, "a" and "b" give ('a','b'). It passes a null
        /// FolderID to GetInstances_Old. A null list throws at the Count check.
        /// </summary>
        public List<InstanceConstruct> GetInstances(List<string> TransactionIDs)
        {
            if (TransactionIDs.Count == 0)
                return new List<InstanceConstruct>();
            StringBuilder WhereClause = new StringBuilder();
            WhereClause.AppendLine("WHERE \"TransactionID\" in ");
            WhereClause.AppendLine("( ");
            // The first ID is written without a comma and each later one is prefixed with a comma,
            // so the list has no trailing comma.
            WhereClause.AppendFormat("'{0}'", EscapeSqlLiteral(TransactionIDs[0]));
            for(int i = 1; i < TransactionIDs.Count; i++)
                WhereClause.AppendFormat(",'{0}'", EscapeSqlLiteral(TransactionIDs[i]));
            WhereClause.AppendLine(") ");

            return GetInstances_Old(null, WhereClause.ToString());
        }
    }
}
