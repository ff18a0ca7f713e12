/*
 * Builds per-instance execution summaries and queue-wait records from the executionevents table,
 * and exposes metrics from the execution and management servers. GetExecutionEventsFromDatabase
 * runs a caller-supplied WHERE clause with positional parameters and turns each row into an
 * ExecutionEventConstruct. Both instance methods call it, group the events by InstanceID and fold
 * each group into one InstanceConstruct. Construct and folder lookups load on background tasks
 * while the query runs, and are awaited before names, paths and trigger kinds are attached. Both
 * methods then push LastChanged up the workflow instance chain, normalize times to UTC and can
 * keep only instances whose construct sits in folders returned by GetListOfSubfolderIDs.
 */
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Licensing;
using BelveNex.Utilities.v11;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, BelveNex.Communications.Server.IBPAManagementServer, BelveNex.Communications.Server.IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        /// <summary>
        /// Runs a SELECT of the eight execution event columns with WHEREclause appended verbatim,
        /// binding Values as parameters p0, p1 and so on in array order, so the clause must name
        /// them with the marker its provider expects. Rows are buffered as raw object arrays while
        /// the connection is open and are turned into ExecutionEventConstruct objects only after it
        /// is closed. Each value is cast directly to string, DateTime or int, so the columns must
        /// come back in those types.
        /// </summary>
        private ConstructCollection GetExecutionEventsFromDatabase(string WHEREclause, params object[] Values)
        {
            ConstructCollection anInfoCollection = new ConstructCollection();

            string ConnectionString = m_ManagementServerProperties.ConnectionString;
            DataStoreType DataStore = m_ManagementServerProperties.DataStore;

            DbConnection aConnection = null;
            DbCommand aCommand = null;
            StringBuilder aQueryBuilder = new StringBuilder();

            aConnection = BPAServerDataManager.GetConnectionByType(DataStore, ConnectionString);
            aCommand = aConnection.CreateCommand();

            // The branches select the same columns; PostgreSQLORM quotes every identifier, and the
            // Oracle branches remove double quotes from the caller's clause, so quoted names such
            // as "InstanceID" from GetQueuedInstances reach Oracle unquoted.
            switch (DataStore)
            {
                case DataStoreType.MySQL:
                case DataStoreType.MySQLORM:
                    aQueryBuilder.AppendLine("SELECT ConstructID, StartDateTime, ResultCode, ResultText, InstanceID, AgentID, TransactionID, WorkflowInstanceID ");
                    aQueryBuilder.AppendLine("FROM executionevents ");
                    aQueryBuilder.AppendLine(WHEREclause);
                    break;
                case DataStoreType.SQLServer:
                case DataStoreType.SQLServerORM:
                    aQueryBuilder.AppendLine("SELECT ConstructID, StartDateTime, ResultCode, ResultText, InstanceID, AgentID, TransactionID, WorkflowInstanceID ");
                    aQueryBuilder.AppendLine("FROM executionevents ");
                    aQueryBuilder.AppendLine(WHEREclause);
                    break;
                case DataStoreType.Oracle:
                case DataStoreType.OracleORM:
                    //doubles cause issues in oracle dll
                    WHEREclause = WHEREclause.Replace("\"", "");
                    aQueryBuilder.AppendLine("SELECT ConstructID, StartDateTime, ResultCode, ResultText, InstanceID, AgentID, TransactionID, WorkflowInstanceID ");
                    aQueryBuilder.AppendLine("FROM executionevents ");
                    aQueryBuilder.AppendLine(WHEREclause);
                    break;
                case DataStoreType.PostgreSQLORM:
                    aQueryBuilder.AppendLine("SELECT \"ConstructID\", \"StartDateTime\", \"ResultCode\", \"ResultText\", \"InstanceID\", \"AgentID\", \"TransactionID\", \"WorkflowInstanceID\" ");
                    aQueryBuilder.AppendLine("FROM \"executionevents\" ");
                    aQueryBuilder.AppendLine(WHEREclause);
                    break;
                default:
                    break;
            }


            DbDataReader reader = null;
            Dictionary<string, int> dictionaryColumnNameToOrdinal = null;
            var executionEventRows = new List<object[]>();
            try
            {
                aConnection.Open();

                aCommand.Connection = aConnection;

                /////////////////////////////////////////////////////
                //Get Executions
               
                try
                {
                    aCommand.CommandText = aQueryBuilder.ToString();
                    // Parameter names are "p" plus the index, so Values[0] becomes p0 and
                    // Values[1] becomes p1; GetInstances_Old passes none, and GetQueuedInstances
                    // passes the two range dates.
                    for (int index = 0; index < Values.Length; index++)
                    {
                        DbParameter aParameter = aCommand.CreateParameter();
                        aParameter.ParameterName = "p" + index;
                        aParameter.Value = Values[index];
                        aCommand.Parameters.Add(aParameter);
                    }
                    reader = aCommand.ExecuteReader();
                }
                catch (Exception ex) { throw ex; }
                try
                {
                    #region ConstructFields
                    List<string> ConstructFields = new List<string>();
                    ConstructFields.Add("ConstructID");
                    ConstructFields.Add("StartDateTime");
                    ConstructFields.Add("ResultCode");
                    ConstructFields.Add("ResultText");
                    ConstructFields.Add("InstanceID");
                    ConstructFields.Add("AgentID");
                    ConstructFields.Add("TransactionID");
                    ConstructFields.Add("WorkflowInstanceID");
                    #endregion

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // The ordinal map is built once, on the first row, because column
                            // positions are the same for every row; on an empty result it stays
                            // null, and the mapping loop below never reads it because there are no
                            // rows.
                            if (dictionaryColumnNameToOrdinal == null)
                            {
                                dictionaryColumnNameToOrdinal = new Dictionary<string, int>();
                                foreach (var columnName in ConstructFields)
                                    dictionaryColumnNameToOrdinal.Add(columnName, reader.GetOrdinal(columnName));
                            }

                            // GetValues copies the whole row into a fresh array, so the values
                            // outlive the reader and connection that the finally block closes.
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            executionEventRows.Add(row);
                        }
                    }

                    ConstructFields.Clear();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                // Cleanup runs on success and on failure: the reader first, then the command, and
                // the connection is closed only if Open got it to the Open state.
                if (reader != null) { reader.Dispose(); }
                aCommand.Dispose();
                if (aConnection != null) { if (aConnection.State == ConnectionState.Open) { aConnection.Close(); } }
            }


            // Mapping runs here, outside the try, so no connection is held while the construct
            // objects are built; columns are found by name through the map, not by SELECT
            // position.
            foreach (var aRow in executionEventRows)
            {
                ExecutionEventConstruct aExecutionEvent = new ExecutionEventConstruct();

                aExecutionEvent.ConstructID = (string)aRow[dictionaryColumnNameToOrdinal["ConstructID"]];
                aExecutionEvent.StartDateTime = (DateTime)aRow[dictionaryColumnNameToOrdinal["StartDateTime"]];
                aExecutionEvent.ResultCode = (int)aRow[dictionaryColumnNameToOrdinal["ResultCode"]];
                aExecutionEvent.ResultText = (string)aRow[dictionaryColumnNameToOrdinal["ResultText"]];
                aExecutionEvent.InstanceID = (string)aRow[dictionaryColumnNameToOrdinal["InstanceID"]];
                aExecutionEvent.AgentID = (string)aRow[dictionaryColumnNameToOrdinal["AgentID"]];
                aExecutionEvent.TransactionID = (string)aRow[dictionaryColumnNameToOrdinal["TransactionID"]];
                aExecutionEvent.WorkflowInstanceID = (string)aRow[dictionaryColumnNameToOrdinal["WorkflowInstanceID"]];

                anInfoCollection.Add(aExecutionEvent);
            }
            executionEventRows.Clear();

            return anInfoCollection;
        }


        /// <summary>
        /// Builds one InstanceConstruct per InstanceID from every execution event matched by
        /// WHEREclause. Start and end come from the earliest and latest events, status from the
        /// latest, and names, paths and trigger kinds from the construct catalog. With a FolderID
        /// only instances whose construct's ParentID is in the folder list are returned; without
        /// one every instance with a known construct is returned. Any failure is logged through
        /// ExceptionManager and rethrown.
        /// </summary>
        private List<InstanceConstruct> GetInstances_Old(string FolderID, string WHEREclause)
        {
            List<InstanceConstruct> anInfoCollection = new List<InstanceConstruct>();
            string aTraceMessage = string.Empty;

            // Each numbered phase is timed, and its elapsed milliseconds are appended to
            // aStopwatchResults.
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            System.Text.StringBuilder aStopwatchResults = new System.Text.StringBuilder();

            try
            {
                // The license is checked before any background load or query starts, so an invalid
                // license does no database work.
                if (!IsValidLicense())
                {
                    throw new Exception("License not valid");
                }

                //do the things we can before we query from the database
                Task task1;
                Dictionary<string, AutomationConstruct> FolderIDToFolder = null;
                // These five loads do not depend on the execution events, so they run on thread
                // pool tasks while the query below runs; their results are read only after the
                // Wait calls further down.
                task1 = Task.Factory.StartNew(() =>
                {
                    FolderIDToFolder = m_DataManager.BuildFolderDictionary();
                });

                ConstructCollection WorkflowInfos = null;
                Task task2 = Task.Factory.StartNew(() =>
                {
                    WorkflowInfos = m_DataManager.GetAllWorkflows(false);
                });
                ConstructCollection TaskInfos = null;
                Task task3 = Task.Factory.StartNew(() =>
                {
                    TaskInfos = m_DataManager.GetAllConstructInfos(ConstructType.Task);
                });

                ConstructCollection ProcessInfos = null;
                Task task4 = Task.Factory.StartNew(() =>
                {
                    ProcessInfos = m_DataManager.GetAllConstructInfos(ConstructType.Process);
                });

                ConstructCollection AgentInfos = null;
                Task task5 = Task.Factory.StartNew(() =>
                {
                    AgentInfos = m_DataManager.GetAllConstructInfos(ConstructType.Agent);
                });


                //get information from the Database

                var InstanceIDToExecutionEventCollection = new Dictionary<string, List<ExecutionEventConstruct>>();

                watch.Restart(); //////////////////////////


                // No parameters are passed, so WHEREclause must be complete SQL with its values
                // written inline.
                ConstructCollection ExecutionEvents = GetExecutionEventsFromDatabase(WHEREclause);

                watch.Stop(); ////////////////////////////

                aStopwatchResults.AppendFormat("Part 1: {0} ms\r\n", watch.ElapsedMilliseconds);
                watch.Restart(); ///////////////////////

                // Groups events by InstanceID: the first event for an ID creates its list and
                // later ones append, so each list keeps the query's row order.
                for (int index = 0; index < ExecutionEvents.Count; index++)
                {
                    ExecutionEventConstruct executionEvent = (ExecutionEventConstruct)ExecutionEvents[index];
                    string anInstanceID = executionEvent.InstanceID;

                    List<ExecutionEventConstruct> theExecutionEvents = null;
                    if (!InstanceIDToExecutionEventCollection.ContainsKey(anInstanceID))
                    {
                        theExecutionEvents = new List<ExecutionEventConstruct>();
                        InstanceIDToExecutionEventCollection.Add(anInstanceID, theExecutionEvents);
                    }
                    theExecutionEvents = InstanceIDToExecutionEventCollection[anInstanceID];
                    theExecutionEvents.Add(executionEvent);
                }
                ExecutionEvents.Clear();

                watch.Stop(); /////////////////////////

                aStopwatchResults.AppendFormat("Part 2: {0} ms\r\n", watch.ElapsedMilliseconds);
                watch.Restart(); //////////////////////////


                //build up the new list
                Dictionary<string, InstanceConstruct> instancesDictionary = new Dictionary<string, InstanceConstruct>();

                // Folds each group into one instance. Example: events at 10:00 with code 5 and at
                // 10:05 with code 3 give StartDateTime 10:00, EndDateTime 10:05, and Status and
                // ResultCode 3, because the later event replaces the result fields. An event whose
                // time equals the current end does not replace them, so on ties the earlier-seen
                // event's result stays.
                foreach (List<ExecutionEventConstruct> executionEvents in InstanceIDToExecutionEventCollection.Values)
                {
                    string embeddedWorkflowInstanceID = null;
                    InstanceConstruct aInstanceInfo = null;

                    foreach (var e in executionEvents)
                    {
                        // This test alone ignores case; the event is left out of the times and
                        // result, but its WorkflowInstanceID is remembered and applied after the
                        // loop.
                        if (e.ResultText.ToLower().StartsWith("embedded workflow"))
                        {
                            embeddedWorkflowInstanceID = e.WorkflowInstanceID;

                            continue; //don't use embedded task information.  wait until embedded workflow information is found
                        }

                        lock (instancesDictionary)
                        {
                            // A group holds a single InstanceID, so the entry is created by the
                            // group's first non-embedded event, and that object is reused for the
                            // rest of the group.
                            if (!instancesDictionary.ContainsKey(e.InstanceID))
                            {
                                aInstanceInfo = new InstanceConstruct();
                                aInstanceInfo.ID = e.InstanceID;
                                aInstanceInfo.InstanceID = e.InstanceID;
                                aInstanceInfo.TransactionID = e.TransactionID;
                                aInstanceInfo.WorkflowInstanceID = e.WorkflowInstanceID;
                                aInstanceInfo.ConstructID = e.ConstructID;
                                aInstanceInfo.AgentID = e.AgentID;
                                aInstanceInfo.Status = e.ResultCode;
                                aInstanceInfo.ResultCode = e.ResultCode;
                                aInstanceInfo.ResultText = e.ResultText;
                                aInstanceInfo.StartDateTime = e.StartDateTime;
                                aInstanceInfo.EndDateTime = e.StartDateTime;

                                instancesDictionary.Add(e.InstanceID, aInstanceInfo);
                                aInstanceInfo = instancesDictionary[e.InstanceID];
                            }
                        }


                        if (e.StartDateTime < aInstanceInfo.StartDateTime)
                        {
                            aInstanceInfo.StartDateTime = e.StartDateTime;
                        }


                        if (e.StartDateTime > aInstanceInfo.EndDateTime)
                        {
                            aInstanceInfo.EndDateTime = e.StartDateTime;
                            aInstanceInfo.Status = e.ResultCode;
                            aInstanceInfo.ResultCode = e.ResultCode;
                            aInstanceInfo.ResultText = e.ResultText;
                        }


                        // Triggered and ManuallyRun are set from fixed text patterns in ResultText
                        // and are only ever turned on, never off, by later events.
                        if (e.ResultText.Contains("fired, and started workflow")) aInstanceInfo.Triggered = true;
                        if (e.ResultText.StartsWith("User '") && e.ResultText.Contains("' manually started")) aInstanceInfo.ManuallyRun = true;
                    }

                    // When a group holds only embedded workflow events, no instance is built and
                    // the remembered ID is dropped.
                    if (embeddedWorkflowInstanceID!=null && aInstanceInfo!=null)
                    {
                        aInstanceInfo.WorkflowInstanceID = embeddedWorkflowInstanceID;
                    }

                    executionEvents.Clear();
                }
                InstanceIDToExecutionEventCollection.Clear();


                watch.Stop(); /////////////////////////

                aStopwatchResults.AppendFormat("Part 3: {0} ms\r\n", watch.ElapsedMilliseconds);
                watch.Restart(); //////////////////////////



                // All five background loads must finish before the catalog below is built; a
                // failed load surfaces from Wait as an exception, which the outer catch logs and
                // rethrows.
                task2.Wait();
                task3.Wait();
                task4.Wait();
                task5.Wait();
                task1.Wait();



                //Make a dictionary for all of the construct infos
                Dictionary<string, AutomationConstruct> constructsDictionary = new Dictionary<string, AutomationConstruct>();
                
                // Workflows, tasks, processes and agents share one dictionary keyed by ID, so an
                // instance can look up either its ConstructID or its AgentID there; Add throws if
                // the same ID appears twice across these collections.
                for (int index = 0; index < WorkflowInfos.Count; index++)
                {
                    AutomationConstruct construct = (AutomationConstruct)WorkflowInfos[index];
                    constructsDictionary.Add(construct.ID, construct);
                }
                for (int index = 0; index < TaskInfos.Count; index++)
                {
                    AutomationConstruct construct = (AutomationConstruct)TaskInfos[index];
                    constructsDictionary.Add(construct.ID, construct);
                }
                for (int index = 0; index < ProcessInfos.Count; index++)
                {
                    AutomationConstruct construct = (AutomationConstruct)ProcessInfos[index];
                    constructsDictionary.Add(construct.ID, construct);
                }
                for (int index = 0; index < AgentInfos.Count; index++)
                {
                    AutomationConstruct construct = (AutomationConstruct)AgentInfos[index];
                    constructsDictionary.Add(construct.ID, construct);
                }


                watch.Stop(); /////////////////////////

                aStopwatchResults.AppendFormat("Part 4: {0} ms\r\n", watch.ElapsedMilliseconds);
                watch.Restart(); //////////////////////////


                // Taken once, so every in-progress instance is measured against the same moment.
                DateTime now = DateTime.UtcNow; //get right time for filling in duration of
                //in progress constructs

                Dictionary<InstanceConstruct, DateTime> instanceToLastSet = new Dictionary<InstanceConstruct, DateTime>();

                foreach (InstanceConstruct instanceInfo in instancesDictionary.Values)
                {
                    // Codes 3, 2, 6, 4, 1 and 7 count as finished and are timed from first to last
                    // event; any other code is timed up to now. Math.Ceiling rounds partial
                    // seconds up, so an instance lasting 1.2 seconds reports 2.
                    if (instanceInfo.ResultCode == 3 || //completed
                        instanceInfo.ResultCode == 2 || //error
                        instanceInfo.ResultCode == 6 || //disabled
                        instanceInfo.ResultCode == 4 || //stopped
                        instanceInfo.ResultCode == 1 || //cancelled
                        instanceInfo.ResultCode == 7)
                    {
                        instanceInfo.DurationInSeconds = (long)Math.Ceiling((instanceInfo.EndDateTime - instanceInfo.StartDateTime).TotalSeconds);
                    }
                    else
                    {
                        instanceInfo.DurationInSeconds = (long)Math.Ceiling((now - instanceInfo.StartDateTime).TotalSeconds);
                    }

                    // Outside the finished set ResultCode becomes -1, while Status still holds the
                    // latest event's raw code, so ResultCode -1 marks every unfinished instance.
                    if (instanceInfo.ResultCode == 3 || //completed
                        instanceInfo.ResultCode == 2 || //error
                        instanceInfo.ResultCode == 6 || //disabled
                        instanceInfo.ResultCode == 4 || //stopped
                        instanceInfo.ResultCode == 1 || //cancelled
                        instanceInfo.ResultCode == 7)
                    {
                    }
                    else
                    {
                        instanceInfo.ResultCode = -1;
                    }

                    // Construct details are copied only when the ConstructID is in the catalog;
                    // otherwise the instance is dropped by the final filter.
                    if (constructsDictionary.ContainsKey(instanceInfo.ConstructID))
                    {
                        AutomationConstruct construct = constructsDictionary[instanceInfo.ConstructID];
                        instanceInfo.ConstructName = construct.Name;
                        instanceInfo.ConstructType = construct.Type;
                        instanceInfo.ConstructEnabled = construct.Enabled;
                        // A missing path is built from the folder dictionary and stored back on
                        // the shared construct object, so later instances of the same construct
                        // reuse it.
                        if (String.IsNullOrWhiteSpace(construct.Path)) construct.Path = m_DataManager.BuildFolderPathV2(construct, FolderIDToFolder);
                        instanceInfo.ConstructPath = construct.Path;

                        // Scheduled is set if any trigger is a schedule, and Reactive if any
                        // trigger is of another type; a workflow can be both, and one with no
                        // triggers is neither.
                        if (instanceInfo.ConstructType == ConstructType.Workflow)
                        {
                            var aWorkflowConstruct = (WorkFlowConstruct)construct;
                            instanceInfo.Scheduled = false;
                            instanceInfo.Reactive = false;
                            foreach (WorkFlowTriggerConstruct trigger in aWorkflowConstruct.Triggers)
                            {
                                if (trigger.TriggerType == TriggerType.Schedule) instanceInfo.Scheduled = true;
                                else instanceInfo.Reactive = true;
                            }
                        }
                    }
                    // AgentID is looked up in the same catalog, which holds the agents loaded by
                    // task5, to fill in the agent's name and path.
                    if (constructsDictionary.ContainsKey(instanceInfo.AgentID))
                    {
                        AutomationConstruct construct = constructsDictionary[instanceInfo.AgentID];
                        instanceInfo.AgentName = construct.Name;
                        if (String.IsNullOrWhiteSpace(construct.Path)) construct.Path = m_DataManager.BuildFolderPathV2(construct, FolderIDToFolder);
                        instanceInfo.AgentPath = construct.Path;
                    }


                    instanceInfo.LastChanged = instanceInfo.EndDateTime; //set to the same initially and then do the following
                    // Walks up the WorkflowInstanceID chain, copying this instance's LastChanged
                    // to each ancestor that is older. Example: a task ending at 10:10 under a
                    // workflow whose LastChanged is 10:05 raises the workflow to 10:10, then
                    // checks that workflow's parent. The walk stops at an ID not in the results,
                    // at an instance whose WorkflowInstanceID leads back to itself, or at the
                    // first ancestor that is already as new or newer.
                    string anInstanceID = instanceInfo.WorkflowInstanceID;
                    var currentParentInstanceInfo = instanceInfo;

                    while (true)
                    {
                        if (!instancesDictionary.ContainsKey(anInstanceID)) break; //can't find it, break
                        if (currentParentInstanceInfo == instancesDictionary[anInstanceID]) break; //same as ours, break
                        currentParentInstanceInfo = instancesDictionary[anInstanceID];

                        //only update if newer, this is for subworkflows that have been triggered
                        //after the latest step currently in progress
                        if (currentParentInstanceInfo.LastChanged < instanceInfo.LastChanged)
                        {
                            currentParentInstanceInfo.LastChanged = instanceInfo.LastChanged;
                            anInstanceID = currentParentInstanceInfo.WorkflowInstanceID;
                        }
                        else
                        {
                            break;
                        }

                    }


                    //set the parent instance of the trigger, and all its parents to triggered if true
                    if (instanceInfo.Triggered)
                    {
                        // Only the one instance named by WorkflowInstanceID is marked here; no
                        // higher ancestors are walked.
                        if (instancesDictionary.ContainsKey(instanceInfo.WorkflowInstanceID))
                        {
                            InstanceConstruct triggerWorkflowInstance = instancesDictionary[instanceInfo.WorkflowInstanceID];
                            triggerWorkflowInstance.Triggered = true;
                        }
                    }

                    //set the parent instance of the task/workflow to manually started if true, and all its parents to manually started if true
                    if (instanceInfo.ManuallyRun)
                    {
                        // For a manually started workflow, the flag is copied to the instance
                        // named by WorkflowInstanceID.
                        if (instanceInfo.ResultText.Contains("' manually started workflow '"))
                        {
                            if (instancesDictionary.ContainsKey(instanceInfo.WorkflowInstanceID))
                            {
                                InstanceConstruct manualWorkflowInstance = instancesDictionary[instanceInfo.WorkflowInstanceID];
                                manualWorkflowInstance.ManuallyRun = true;
                            }
                        }

                        // For a manually started task or process, the first other instance with
                        // the same TransactionID, in dictionary enumeration order, is marked, and
                        // the search stops there.
                        if (instanceInfo.ResultText.Contains("' manually started task '") || 
                            instanceInfo.ResultText.Contains("' manually started process '"))
                        {
                            foreach (var instance in instancesDictionary.Values)
                            {
                                if (instanceInfo.TransactionID == instance.TransactionID && instanceInfo.InstanceID != instance.InstanceID)
                                {
                                    instance.ManuallyRun = true;
                                    break;
                                }
                            }
                        }
                    }


                    // All three times are normalized only after the duration and parent updates
                    // above, which used the raw values.
                    instanceInfo.LastChanged = Utilities.v11.InfoManager.NormalizeDateTimeToUTC(instanceInfo.LastChanged);
                    instanceInfo.StartDateTime = Utilities.v11.InfoManager.NormalizeDateTimeToUTC(instanceInfo.StartDateTime);
                    instanceInfo.EndDateTime = Utilities.v11.InfoManager.NormalizeDateTimeToUTC(instanceInfo.EndDateTime);
                }


                watch.Stop(); /////////////////////////

                aStopwatchResults.AppendFormat("Part 5: {0} ms\r\n", watch.ElapsedMilliseconds);
                watch.Restart(); //////////////////////////

                //look for ones in the current root folder
                if (FolderID != null)
                {


                    // An instance is kept when its construct's ParentID matches any returned
                    // folder ID, compared after ToLower on both sides; the inner loop breaks on
                    // the first match, so an instance is added at most once.
                    List<string> folderIDs = GetListOfSubfolderIDs(FolderID, FolderIDToFolder);


                    foreach (var instanceInfo in instancesDictionary.Values)
                    {
                        if (constructsDictionary.ContainsKey(instanceInfo.ConstructID))
                        {
                            var construct = constructsDictionary[instanceInfo.ConstructID];

                            foreach (string folderID in folderIDs)
                            {
                                if (construct.ParentID.ToLower() == folderID.ToLower())
                                {
                                    anInfoCollection.Add(instanceInfo);
                                    break;
                                }
                            }
                        }
                    }
                }

                //don't look for ones in the current root folder
                else
                {
                    // Without a folder, every instance whose construct is in the catalog is
                    // returned, so instances of unknown constructs are dropped in both branches.
                    foreach(var instanceInfo in instancesDictionary.Values)
                        if (constructsDictionary.ContainsKey(instanceInfo.ConstructID)) anInfoCollection.Add(instanceInfo);
                }

                // Clearing the dictionary leaves the returned list intact, because the list holds
                // its own references to the same instance objects.
                instancesDictionary.Clear();

                watch.Stop(); /////////////////////////

                aStopwatchResults.AppendFormat("Part 6: {0} ms\r\n", watch.ElapsedMilliseconds);
            }
            catch (Exception anException) { ExceptionManager.HandleServerException(m_EventLogSourceName, anException); throw anException; }

            return anInfoCollection;
        }


        /// <summary>
        /// Reports how long workflow instances waited in a queue. It fetches every event of any
        /// instance that has at least one event between RangeStart and RangeEnd inclusive. It keeps
        /// only instances whose first returned event belongs to a known workflow and that have an
        /// event with ResultCode 11. StartDateTime becomes that event's time, and EndDateTime the
        /// next later event's time, or the current UTC time if none follows.
        /// </summary>
        public List<InstanceConstruct> GetQueuedInstances(string FolderID, DateTime RangeStart, DateTime RangeEnd)
        {
            List<InstanceConstruct> anInfoCollection = new List<InstanceConstruct>();
            string aTraceMessage = string.Empty;
            // Captured before the query, so an instance that is still queued gets its end time
            // from when the call began.
            DateTime now = DateTime.UtcNow;

            try
            {
                if (!IsValidLicense())
                {
                    throw new Exception("License not valid");
                }

                //do the things we can before we query from the database
                ConstructCollection WorkflowInfos = null;
                // Only workflows are loaded here, so the catalog below holds nothing else, and
                // instances of other construct types are skipped.
                var task1 = Task.Factory.StartNew(() =>
                {
                    WorkflowInfos = m_DataManager.GetAllWorkflows(false);
                });
                Dictionary<string, AutomationConstruct> FolderIDToFolder = null;
                Task task2 = Task.Factory.StartNew(() =>
                {
                    FolderIDToFolder = m_DataManager.BuildFolderDictionary();
                });


                //get information from the Database
                var InstanceIDToExecutionEventCollection = new Dictionary<string, List<ExecutionEventConstruct>>();

                //the range dates go as parameters p0 and p1 (marked with a colon for Oracle)
                string aMarker = m_ManagementServerProperties.DataStore == DataStoreType.OracleORM ? ":" : "@";
                StringBuilder aQueryBuilder = new StringBuilder();
                // The subquery picks the instance IDs with any event in range, and the outer
                // clause returns all events of those instances, including ones outside the range,
                // so a queue end can fall after RangeEnd. The two AppendFormat lines end in a
                // space instead of a line break, which still separates them from the next token.
                aQueryBuilder.AppendLine("WHERE \"InstanceID\" in ");
                aQueryBuilder.AppendLine("( ");
                aQueryBuilder.AppendLine("\tSELECT \"InstanceID\" ");
                aQueryBuilder.AppendLine("\tFROM \"executionevents\" ");
                aQueryBuilder.AppendFormat("\tWHERE \"StartDateTime\" >= {0}p0 ", aMarker);
                aQueryBuilder.AppendFormat("\tAND \"StartDateTime\" <= {0}p1 ", aMarker);
                aQueryBuilder.AppendLine("\tGROUP BY \"InstanceID\" ");
                aQueryBuilder.AppendLine(") ");

                // SpecifyKind only relabels the dates as Unspecified, without shifting their clock
                // values, before they are bound as p0 and p1.
                ConstructCollection ExecutionEvents = GetExecutionEventsFromDatabase(aQueryBuilder.ToString(),
                    DateTime.SpecifyKind(RangeStart, DateTimeKind.Unspecified), DateTime.SpecifyKind(RangeEnd, DateTimeKind.Unspecified));

                for (int index = 0; index < ExecutionEvents.Count; index++)
                {
                    ExecutionEventConstruct executionEvent = (ExecutionEventConstruct)ExecutionEvents[index];
                    string anInstanceID = executionEvent.InstanceID;

                    List<ExecutionEventConstruct> theExecutionEvents = null;
                    if (!InstanceIDToExecutionEventCollection.ContainsKey(anInstanceID))
                    {
                        theExecutionEvents = new List<ExecutionEventConstruct>();
                        InstanceIDToExecutionEventCollection.Add(anInstanceID, theExecutionEvents);
                    }
                    theExecutionEvents = InstanceIDToExecutionEventCollection[anInstanceID];
                    theExecutionEvents.Add(executionEvent);
                }
                ExecutionEvents.Clear();


                task1.Wait();
                task2.Wait();


                //Make a dictionary for all of the construct infos
                Dictionary<string, AutomationConstruct> constructsDictionary = new Dictionary<string, AutomationConstruct>();

                for (int index = 0; index < WorkflowInfos.Count; index++)
                {
                    AutomationConstruct construct = (AutomationConstruct)WorkflowInfos[index];
                    constructsDictionary.Add(construct.ID, construct);
                }


                //build up the new list
                Dictionary<string, InstanceConstruct> instancesDictionary = new Dictionary<string, InstanceConstruct>();

                foreach (List<ExecutionEventConstruct> executionEvents in InstanceIDToExecutionEventCollection.Values)
                {
                    InstanceConstruct aInstanceInfo = null;

                    DateTime queuedDateTime = Utilities.v11.InfoManager.GetMinDateTime();
                    DateTime queueEndDateTime = DateTime.MaxValue;
                    // The first event is the first row the query returned for this instance; the
                    // query has no ORDER BY, so it need not be the earliest.
                    ExecutionEventConstruct firstExecutionEvent = executionEvents[0];
                    AutomationConstruct construct = null;

                    //ignore the ones that we don't know what they are
                    lock (constructsDictionary)
                    {
                        // Instances whose first event's ConstructID is not a known workflow are
                        // skipped before any instance object is built.
                        if (!constructsDictionary.ContainsKey(firstExecutionEvent.ConstructID))
                            continue;
                        construct = constructsDictionary[firstExecutionEvent.ConstructID];
                        if (construct.Type != ConstructType.Workflow)
                            continue;
                    }
                    aInstanceInfo = new InstanceConstruct();
                    aInstanceInfo.InstanceID = firstExecutionEvent.InstanceID;
                    aInstanceInfo.TransactionID = firstExecutionEvent.TransactionID;
                    aInstanceInfo.WorkflowInstanceID = firstExecutionEvent.WorkflowInstanceID;
                    aInstanceInfo.ConstructID = firstExecutionEvent.ConstructID;
                    aInstanceInfo.AgentID = firstExecutionEvent.AgentID;
                    aInstanceInfo.ConstructName = construct.Name;
                    aInstanceInfo.ConstructType = construct.Type;

                    foreach (var execEvent in executionEvents)
                    {
                        // The first event with ResultCode 11, in list order, supplies the queued
                        // time; if there is none, the GetMinDateTime sentinel is left and the
                        // instance is skipped.
                        if (execEvent.ResultCode == 11)
                        {
                            queuedDateTime = execEvent.StartDateTime;
                            break;
                        }
                    }

                    if (queuedDateTime == Utilities.v11.InfoManager.GetMinDateTime()) continue;

                    // The queue ends at the earliest event strictly later than the queued time.
                    // Example: queued at 09:00:00 with later events at 09:00:30 and 09:02:00 gives
                    // an end of 09:00:30 and a DurationInSeconds of 30.
                    foreach (var execEvent in executionEvents)
                    {
                        if (execEvent.StartDateTime > queuedDateTime && execEvent.StartDateTime < queueEndDateTime)
                        {
                            queueEndDateTime = execEvent.StartDateTime;
                        }
                        if (execEvent.ResultText.Contains("fired, and started workflow")) aInstanceInfo.Triggered = true;
                    }
                    // With no later event the instance is still queued, so it is measured up to
                    // now.
                    if (queueEndDateTime == DateTime.MaxValue) queueEndDateTime = now;
                    aInstanceInfo.StartDateTime = queuedDateTime;
                    aInstanceInfo.EndDateTime = queueEndDateTime;
                    aInstanceInfo.DurationInSeconds = (long)Math.Ceiling((queueEndDateTime - queuedDateTime).TotalSeconds);


                    lock (instancesDictionary)
                    {
                        // Add throws on a duplicate key, but each group has a distinct InstanceID,
                        // so one instance per group is added.
                        instancesDictionary.Add(aInstanceInfo.InstanceID, aInstanceInfo);
                    }

                    executionEvents.Clear();
                }
                InstanceIDToExecutionEventCollection.Clear();



                // This pass adds only the folder path, the trigger kinds and LastChanged; name and
                // type were set when each instance was built, and no agent details, Enabled flag
                // or ResultCode are filled here.
                foreach (InstanceConstruct instanceInfo in instancesDictionary.Values)
                {
                    if (constructsDictionary.ContainsKey(instanceInfo.ConstructID))
                    {
                        AutomationConstruct construct = constructsDictionary[instanceInfo.ConstructID];
                        if (String.IsNullOrWhiteSpace(construct.Path)) construct.Path = m_DataManager.BuildFolderPathV2(construct, FolderIDToFolder);
                        instanceInfo.ConstructPath = construct.Path;

                        if (instanceInfo.ConstructType == ConstructType.Workflow)
                        {
                            var aWorkflowConstruct = (WorkFlowConstruct)construct;
                            instanceInfo.Scheduled = false;
                            instanceInfo.Reactive = false;
                            foreach (WorkFlowTriggerConstruct trigger in aWorkflowConstruct.Triggers)
                            {
                                if (trigger.TriggerType == TriggerType.Schedule) instanceInfo.Scheduled = true;
                                else instanceInfo.Reactive = true;
                            }
                        }
                    }


                    instanceInfo.LastChanged = instanceInfo.EndDateTime; //set to the same initially and then do the following
                    string anInstanceID = instanceInfo.WorkflowInstanceID;
                    var currentParentInstanceInfo = instanceInfo;

                    // The same upward walk as in GetInstances_Old, but the chain reaches only
                    // instances that also passed the queue filter, so a parent workflow without a
                    // ResultCode 11 event ends it.
                    while (true)
                    {
                        if (!instancesDictionary.ContainsKey(anInstanceID)) break; //can't find it, break
                        if (currentParentInstanceInfo == instancesDictionary[anInstanceID]) break; //same as ours, break
                        currentParentInstanceInfo = instancesDictionary[anInstanceID];

                        //only update if newer, this is for subworkflows that have been triggered
                        //after the latest step currently in progress
                        if (currentParentInstanceInfo.LastChanged < instanceInfo.LastChanged)
                        {
                            currentParentInstanceInfo.LastChanged = instanceInfo.LastChanged;
                            anInstanceID = currentParentInstanceInfo.WorkflowInstanceID;
                        }
                        else
                        {
                            break;
                        }

                    }


                    instanceInfo.LastChanged = Utilities.v11.InfoManager.NormalizeDateTimeToUTC(instanceInfo.LastChanged);
                    instanceInfo.StartDateTime = Utilities.v11.InfoManager.NormalizeDateTimeToUTC(instanceInfo.StartDateTime);
                    instanceInfo.EndDateTime = Utilities.v11.InfoManager.NormalizeDateTimeToUTC(instanceInfo.EndDateTime);
                }

                //look for ones in the current root folder
                if (FolderID != null)
                {
                    // The same folder filter as in GetInstances_Old, applied to the queued
                    // workflow instances only.
                    List<string> folderIDs = GetListOfSubfolderIDs(FolderID, FolderIDToFolder);

                    foreach (var instanceInfo in instancesDictionary.Values)
                    {
                        if (constructsDictionary.ContainsKey(instanceInfo.ConstructID))
                        {
                            var construct = constructsDictionary[instanceInfo.ConstructID];

                            foreach (string folderID in folderIDs)
                            {
                                if (construct.ParentID.ToLower() == folderID.ToLower())
                                {
                                    anInfoCollection.Add(instanceInfo);
                                    break;
                                }
                            }
                        }
                    }
                }

                //don't look for ones in the current root folder
                else
                {
                    foreach (var instanceInfo in instancesDictionary.Values)
                        if (constructsDictionary.ContainsKey(instanceInfo.ConstructID)) anInfoCollection.Add(instanceInfo);
                }

                instancesDictionary.Clear();
            }
            catch (Exception anException) { ExceptionManager.HandleServerException(m_EventLogSourceName, anException); throw anException; }

            return anInfoCollection;
        }



        /// <summary>
        /// Asks the execution server for its metrics through m_CommBridge; any exception from the
        /// request is swallowed, so callers get null when it throws and must handle that.
        /// </summary>
        public ExecutionServerMetrics GetMetricsFromExecutionServer()
        {
            ExecutionServerMetrics theMetrics = null;

            try
            {
                theMetrics = m_CommBridge.GetExecutionServerMetricsRequested();
            }
            catch (Exception)
            {
               // ignore get stats request
            }
            return theMetrics;
        }

        /// <summary>
        /// Returns the latest snapshot held by theMetricReportingThread without making any request,
        /// so it is only as current as that thread's last update.
        /// </summary>
        public ManagementServerMetrics GetMetricsFromManagementServer()
        {
            return theMetricReportingThread.LatestMetrics;
        }
    }
}
