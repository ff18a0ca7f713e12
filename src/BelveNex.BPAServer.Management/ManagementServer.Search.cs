/*
 * Runs a global text search over stored automation objects and returns every match in one
 * SearchResponseMessage. The query is lowercased and split into terms, with double-quoted phrases
 * kept whole. One background task per requested object kind loads its constructs from
 * m_DataManager and hands each construct to SearchProperties with the reflected property list for
 * its class. The kinds are workflows, tasks, processes, conditions, users, user groups, agents and
 * agent groups, plus folders on every request. All tasks append to the shared Response.Results,
 * each keeps its own per-object result map, and the request thread waits for every task before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Xsl;
using System.Diagnostics;
using System.Reflection;
using BelveNex.BPAServer;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using BelveNex.Licensing;
using System.Threading.Tasks;
using BelveNex.BPAServer.Migration.v11;
namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        #region Global Search


        /// <summary>
        /// Handles one search request for the given session. A request failing the license check
        /// returns at once with ResponseResultType set to InvalidLicense and no search run. Any
        /// exception thrown on this thread, or inside a search task and rethrown by Task.WaitAll,
        /// goes to ExceptionManager.HandleServerException. The same Response object is still
        /// returned, holding whatever results the tasks had already added before the failure.
        /// </summary>
        public SearchResponseMessage SearchRequest(SearchRequestMessage Request, BPAManagementServerSession theSession)
		{
			WCFDebuggingFunnel(theSession);
            // Both session calls run before the license check, so they happen even for requests
            // that are then rejected.
            ResetSessionTimeout(theSession);
            SearchResponseMessage Response = new SearchResponseMessage();
            // Response is created and seeded from the request before the try block, so every
            // return path, including the one after the catch, hands back this same object.
            SetDefaultResponseMessage(Request, Response);

            Stopwatch s = null;
            string message = null;
			try
			{
                // The license is checked before any query parsing or data loading, so a rejected
                // request costs no database work.
                if (!IsValidLicense())
                {
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                    return Response;
                }

                s = new Stopwatch();
                s.Start();

                #region Parse Search Query

                // ParsedQueries holds the final search terms, all lowercase and none empty: quoted
                // phrases first, in the order they appear, then the remaining space-separated
                // words. Example: the query Foo "bar baz" qux gives the three terms bar baz, foo
                // and qux.
                List<string> ParsedQueries = new List<string>();
                #region Find quoted substring
                // Lowercasing once here is what lets the AML and command-line scans below match
                // without regard to case, since they compare these terms against lowercased text.
                // A null Query throws here and ends in the catch block with no results added.
                string SearchQuery = Request.Query.ToLower();
                // Each pass removes at least one quote character, so the loop ends. Trace for foo
                // "bar baz" qux: start is 4, end is 12, the phrase is the 7 characters bar baz,
                // and Remove(4, 9) deletes it together with both quotes, leaving foo and qux
                // separated by two spaces.
                while (SearchQuery.Contains("\""))
                {
                    int start = SearchQuery.IndexOf("\"");
                    int end = SearchQuery.IndexOf("\"", start + 1);

                    // end is -1 only when this is the last quote left in the string, so after it
                    // is removed the loop condition fails and parsing moves on to the word split.
                    if (end == -1)
                    {
                        // No enclosing quotes, just cut out this quote
                        SearchQuery = SearchQuery.Remove(start, 1);
                        continue;
                    }

                    // The length end - start - 1 excludes both quote characters; two adjacent
                    // quotes give an empty phrase.
                    string quotedString = SearchQuery.Substring(start + 1, end - start - 1);

                    // Empty phrases are not kept, because an empty term would match every string.
                    // The Remove below still runs with length 2, so an empty pair of quotes is
                    // deleted from the query.
                    if (quotedString != string.Empty)
                        ParsedQueries.Add(quotedString);
                    // cut out entire quoted search
                    SearchQuery = SearchQuery.Remove(start, quotedString.Length + 2);
                }
                #endregion

                // Only the space character separates words, so tabs or other whitespace stay
                // inside a term. RemoveEmptyEntries drops the empty pieces left by repeated spaces
                // and by removed phrases.
                string[] seperator = { " " };
                string[] results = SearchQuery.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < results.Length; i++)
                {
                    string parsedString = results[i];
                    // The AML scan relies on no term being empty, since IndexOf with an empty
                    // string matches at every position.
                    if (parsedString != string.Empty)
                        ParsedQueries.Add(parsedString);
                }

                #endregion

                // FolderIDtoFolder is filled on the request thread before any task starts and is
                // only read afterward, by BuildFolderPath inside the tasks. Dictionary.Add throws
                // on a duplicate folder ID, which aborts the whole search through the catch block
                // before any task runs.
                Dictionary<string, AutomationConstruct> FolderIDtoFolder = new Dictionary<string, AutomationConstruct>();
                // CollectionOfFolders is loaded once per request and scanned again by the folder
                // search task further down.
                ConstructCollection CollectionOfFolders = m_DataManager.GetAllConstructs(ConstructType.FolderConstruct);
                for (int i = 0; i < CollectionOfFolders.Count; i++)
                {
                    FolderConstruct folder = (FolderConstruct)CollectionOfFolders[i];
                    FolderIDtoFolder.Add(folder.ID, folder);
                }

                #region Search Logic

                // Each enabled object kind adds one Task to this list. They run concurrently and
                // are joined by Task.WaitAll at the end, so nothing after that point sees a
                // partial result list.
                List<Task> tasks = new List<Task>();

                #region Workflows
                if (Request.SearchWorkflows)
                {
                    // The workflow task searches each workflow together with its items, triggers
                    // and variables, then the workflow properties and their constants, passing the
                    // owning workflow with every searched object.
                    Task ts = Task.Factory.StartNew(() => {
                        Stopwatch s1 = new Stopwatch();
                        s1.Start();

                        // Workflow look-up dictionary for future linking during search
                        Dictionary<string, WorkFlowConstruct> WorkflowIDtoWorkflow = new Dictionary<string, WorkFlowConstruct>();
                        // moreResults maps an owning object's ID to its ObjectSearchResult. Each
                        // SearchProperties call below receives this map along with the owning
                        // workflow, and after the scan every ObjectSearchResult left in the map is
                        // given its folder path.
                        Dictionary<string, ObjectSearchResult> moreResults = new Dictionary<string, ObjectSearchResult>();

                        // Intialize property lists to search from
                        Type wt1 = (new WorkFlowConstruct()).GetType();
                        // PropertiesToSearch receives the runtime Type of a freshly built
                        // instance, which is exactly that class. Each list is computed once per
                        // task and reused for every object of that class.
                        List<PropertyInfo> wp1 = PropertiesToSearch(wt1);
                        Type wt2 = (new WorkFlowItemConstruct()).GetType();
                        List<PropertyInfo> wp2 = PropertiesToSearch(wt2);
                        Type wt3 = (new WorkFlowTriggerConstruct()).GetType();
                        List<PropertyInfo> wp3 = PropertiesToSearch(wt3);
                        Type wt4 = (new VariableConstruct()).GetType();
                        List<PropertyInfo> wp4 = PropertiesToSearch(wt4);

                        //Workflow Properties
                        Type wt5 = (new WorkflowPropertiesConstruct()).GetType();
                        List<PropertyInfo> wp5 = PropertiesToSearch(wt5);

                        // Constants
                        Type ct1 = (new ConstantConstruct()).GetType();
                        List<PropertyInfo> cp1 = PropertiesToSearch(ct1);

                        // Get workflows construct, using base for performance
                        Stopwatch s1Iteration1 = new Stopwatch();
                        s1Iteration1.Start();
                        ConstructCollection CollectionOfWorkflows = m_DataManager.GetAllWorkflows(true);
                        ConstructCollection CollectionOfWorkflowProperties = null;
                        // Workflow properties are fetched on a nested task while the workflows are
                        // scanned. CollectionOfWorkflowProperties is read only after t.Wait()
                        // below, which guarantees this assignment has finished.
                        Task t = Task.Factory.StartNew(() => CollectionOfWorkflowProperties = m_DataManager.GetAllConstructs(ConstructType.WorkflowPropertiesConstruct));
                        // s1Iteration1 therefore covers the workflow fetch plus starting the
                        // properties fetch; any time spent still waiting for the properties shows
                        // up in s1Iteration3 instead.
                        s1Iteration1.Stop();

                        Stopwatch s1Iteration2 = new Stopwatch();
                        s1Iteration2.Start();
                        // Iterate through each workflow and all neccessary properties
                        for (int i = 0; i < CollectionOfWorkflows.Count; i++)
                        {
                            WorkFlowConstruct workflow = (WorkFlowConstruct)CollectionOfWorkflows[i];
                            // Add throws on a duplicate workflow ID, faulting this task;
                            // Task.WaitAll later rethrows that as an AggregateException into the
                            // catch block. The map must be complete before the properties loop,
                            // which looks parents up in it.
                            WorkflowIDtoWorkflow.Add(workflow.ID, workflow);

                            // The workflow is passed both as the searched object and as its own
                            // owner; the empty prefix marks matches on the workflow itself.
                            SearchProperties(wp1, workflow, ParsedQueries, moreResults, workflow, Response.Results, "");

                            foreach (WorkFlowItemConstruct item in workflow.Items)
                            {
                                // Items, triggers and variables are searched with their own
                                // property lists but with the workflow as owner; the prefix labels
                                // which kind of child held the match.
                                SearchProperties(wp2, item, ParsedQueries, moreResults, workflow, Response.Results, "WorkflowItem:");
                            }

                            foreach (WorkFlowTriggerConstruct trigger in workflow.Triggers)
                            {
                                SearchProperties(wp3, trigger, ParsedQueries, moreResults, workflow, Response.Results, "WorkflowTrigger:");
                            }

                            foreach (VariableConstruct variable in workflow.Variables)
                            {
                                SearchProperties(wp4, variable, ParsedQueries, moreResults, workflow, Response.Results, "WorkflowVariable:");
                            }
                        }
                        s1Iteration2.Stop();

                        Stopwatch s1Iteration3 = new Stopwatch();
                        s1Iteration3.Start();
                        // Waiting here, after the workflow loop, means both the properties
                        // collection and WorkflowIDtoWorkflow are complete before properties are
                        // matched to their parents.
                        t.Wait();
                        // Iterate through each Workflow Property and search if there is a query match
                        for (int i = 0; i < CollectionOfWorkflowProperties.Count; i++)
                        {
                            WorkflowPropertiesConstruct workflowProperty = (WorkflowPropertiesConstruct)CollectionOfWorkflowProperties[i];
                            // Properties whose ParentID is the server-wide properties GUID belong
                            // to no workflow and are skipped.
                            if(workflowProperty.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                            {
                                continue;
                            }
                            if (!WorkflowIDtoWorkflow.ContainsKey(workflowProperty.ParentID))
                            {
                                // Not desired, or a transient workflow wihtout a parent
                                continue;
                            }
                            var wid = workflowProperty.ParentID;
                            var workflowOfThisProperty = WorkflowIDtoWorkflow[wid];
                            // The property's ParentID selects its workflow, so matches on the
                            // property and on each of its constants are passed with that workflow
                            // as owner rather than the property construct.
                            SearchProperties(wp5, workflowProperty, ParsedQueries, moreResults, workflowOfThisProperty, Response.Results, "WorkflowProperty:");

                            foreach (ConstantConstruct constant in workflowProperty.Constants)
                            {
                                SearchProperties(cp1, constant, ParsedQueries, moreResults, workflowOfThisProperty, Response.Results, "WorkflowProperty.Constant:");
                            }
                        }
                        s1Iteration3.Stop();

                        // Folder paths are filled only after all matching for this kind is done,
                        // so results created late in the scan still get a path. BuildFolderPath
                        // reads the shared FolderIDtoFolder map, which no task writes to.
                        foreach (ObjectSearchResult result in moreResults.Values)
                        {
                            string FolderPath = m_DataManager.BuildFolderPath(result.ObjectInfo, FolderIDtoFolder);
                            result.FolderPath = FolderPath;
                        }

                        s1.Stop();
                        // message is appended to by every timed task, each adding one block of
                        // lines. {0:D3} pads to at least three digits, so 42 ms prints as 042 and
                        // 1234 ms as 1234.
                        message += string.Format("Workflows\n");
                        message += string.Format("\tDatabase query: {0:D3} ms\n", s1Iteration1.ElapsedMilliseconds);
                        message += string.Format("\tWorkflows search: {0:D3} ms\n", s1Iteration2.ElapsedMilliseconds);
                        message += string.Format("\tWorkflow properties search: {0:D3} ms\n", s1Iteration3.ElapsedMilliseconds);
                        message += string.Format("\tOverall: {0:D3} ms\n", s1.ElapsedMilliseconds);
                        message += "\n";
                    });
                    tasks.Add(ts);
                }
                #endregion

                #region Tasks
                if (Request.SearchTasks)
                {
                    // The task search scans each TaskConstruct's properties and its AML text, then
                    // task properties and their constants, with the owning task passed for every
                    // match.
                    Task t = Task.Factory.StartNew(() =>
                    {
                        Stopwatch s2 = new Stopwatch();
                        s2.Start();

                        // Task look-up dictionary for future linking during search
                        Dictionary<string, TaskConstruct> TaskIDtoTask = new Dictionary<string, TaskConstruct>();
                        // Per-object result map for this task only; the AML scan below also writes
                        // to it directly, under a lock.
                        Dictionary<string, ObjectSearchResult> moreResults = new Dictionary<string, ObjectSearchResult>();

                        // Intialize property lists to search from
                        Type tt1 = (new TaskConstruct()).GetType();
                        List<PropertyInfo> tp1 = PropertiesToSearch(tt1);
                        Type tt2 = (new TaskPropertiesConstruct()).GetType();
                        List<PropertyInfo> tp2 = PropertiesToSearch(tt2);

                        Type ct1 = (new ConstantConstruct()).GetType();
                        List<PropertyInfo> cp1 = PropertiesToSearch(ct1);

                        // Get task construct, using base for performance
                        Stopwatch s2Iteration1 = new Stopwatch();
                        s2Iteration1.Start();
                        ConstructCollection CollectionOfTasks = m_DataManager.GetAllConstructs(ConstructType.TaskConstruct);
                        ConstructCollection CollectionOfTaskProperties = null;
                        // Task properties load on a nested task while tasks are scanned, and are
                        // read only after tt.Wait() below.
                        Task tt = Task.Factory.StartNew(() => CollectionOfTaskProperties = m_DataManager.GetAllConstructs(ConstructType.TaskPropertiesConstruct));
                        s2Iteration1.Stop();

                        Stopwatch s2Iteration2 = new Stopwatch();
                        s2Iteration2.Start();
                        // Iterate through each task and all neccessary properties
                        for (int i = 0; i < CollectionOfTasks.Count; i++)
                        {
                            TaskConstruct task = (TaskConstruct)CollectionOfTasks[i];
                            // A duplicate task ID makes Add throw and faults this task.
                            // TaskIDtoTask must be complete before the properties loop looks up
                            // parents in it.
                            TaskIDtoTask.Add(task.ID, task);

                            SearchProperties(tp1, task, ParsedQueries, moreResults, task, Response.Results, "");

                            // AML is scanned separately from SearchProperties so that every
                            // occurrence of each term yields its own match, with a snippet around
                            // it.
                            foreach (string query in ParsedQueries)
                            {
                                int place = 0;

                                string aml = task.AML;

                                // A null AML cannot match any term, so break leaves the term loop
                                // for this task and moves on to the next task.
                                if (aml == default)
                                {
                                    break;
                                }

                                // Both sides are lowercased, so the match ignores case. place++
                                // after each hit resumes the search one character later, so
                                // overlapping hits count separately: the term aa in aaa matches at
                                // 0 and again at 1. aml.ToLower() is recomputed on every pass.
                                while ((place = aml.ToLower().IndexOf(query.ToLower(), place)) != -1)														// Match (place) to a query occurance (index)
                                {
                                    ObjectSearchResult moreResult = null;
                                    // The lock makes the check and the insert one step, so each
                                    // task ID gets only one ObjectSearchResult, and that result is
                                    // appended to Response.Results only once.
                                    lock (moreResults)
                                    {
                                        if (!moreResults.ContainsKey(task.ID))
                                        {
                                            moreResult = new ObjectSearchResult();
                                            moreResult.ObjectInfo = new AutomationObjectInfoConstruct(task);
                                            moreResults.Add(task.ID, moreResult);
                                            // Response.Results is locked here because several
                                            // search tasks append to the same list at the same
                                            // time.
                                            lock (Response.Results)
                                            {
                                                Response.Results.Add(moreResult);
                                            }
                                        }
                                    }
                                    // Reading through the indexer covers both cases: the entry
                                    // just created above, or one made earlier for the same task.
                                    moreResult = moreResults[task.ID];
                                    // FocusString receives the original AML, the hit position and
                                    // the term, and its result is stored as MatchingPropertyValue
                                    // instead of the full AML text.
                                    string focusedString = StringManager.FocusString(aml, place, query);
                                    SearchResult Result = new SearchResult();
                                    // AML hits are tagged ArgumentSearch under the property name
                                    // AML, so they can be told apart from property matches on the
                                    // same task.
                                    Result.MatchingCriteria = SearchTypes.ArgumentSearch;
                                    Result.MatchingPropertyName = "AML";
                                    Result.MatchingPropertyValue = focusedString;
                                    Result.MatchingSearchTerm = query;
                                    // The Matches list is locked while the new hit is appended.
                                    lock (moreResult.Matches)
                                    {
                                        moreResult.Matches.Add(Result);
                                    }
                                    place++;
                                }
                            }
                        }
                        s2Iteration2.Stop();

                        Stopwatch s2Iteration3 = new Stopwatch();
                        s2Iteration3.Start();
                        // Waiting here ensures both CollectionOfTaskProperties and TaskIDtoTask
                        // are complete before properties are matched to tasks.
                        tt.Wait();
                        // Iterate through each Task Property and search if there is a query match
                        for (int i = 0; i < CollectionOfTaskProperties.Count; i++)
                        {
                            TaskPropertiesConstruct taskProperty = (TaskPropertiesConstruct)CollectionOfTaskProperties[i];
                            // Properties owned by the server-wide properties GUID are not attached
                            // to any task and are skipped.
                            if (taskProperty.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                            {
                                continue;
                            }
                            if (!TaskIDtoTask.ContainsKey(taskProperty.ParentID))
                            {
                                // Not desired, or a transient task wihtout a parent
                                continue;
                            }
                            string parentId = taskProperty.ParentID;
                            var taskForProperties = TaskIDtoTask[parentId];
                            // The task found through ParentID is passed as owner, so property and
                            // constant matches go with that task's result entry.
                            SearchProperties(tp2, taskProperty, ParsedQueries, moreResults, taskForProperties, Response.Results, "TaskProperty:");

                            foreach (ConstantConstruct constant in taskProperty.Constants)
                            {
                                SearchProperties(cp1, constant, ParsedQueries, moreResults, taskForProperties, Response.Results, "TaskProperty.Constant:");
                            }
                        }
                        s2Iteration3.Stop();

                        // Folder paths are filled in after both search loops, so results added by
                        // the AML scan and by SearchProperties alike receive a path.
                        foreach (ObjectSearchResult result in moreResults.Values)
                        {
                            string FolderPath = m_DataManager.BuildFolderPath(result.ObjectInfo, FolderIDtoFolder);
                            result.FolderPath = FolderPath;
                        }

                        s2.Stop();
                        message += string.Format("Tasks\n");
                        message += string.Format("\tDatabase query: {0:D3} ms\n", s2Iteration1.ElapsedMilliseconds);
                        message += string.Format("\tTask search: {0:D3} ms\n", s2Iteration2.ElapsedMilliseconds);
                        message += string.Format("\tTask properties search: {0:D3} ms\n", s2Iteration3.ElapsedMilliseconds);
                        message += string.Format("\tOverall: {0:D3} ms\n", s2.ElapsedMilliseconds);
                        message += "\n";
                    });
                    tasks.Add(t);
                }
                #endregion

                #region Processes
                if (Request.SearchProcesses)
                {
                    // The process search matches each process's properties, then checks its
                    // command line against each term, with the process as owner of every match.
                    Task t = Task.Factory.StartNew(() =>
                    {
                        Stopwatch s5 = new Stopwatch();
                        s5.Start();

                        // Process look-up dictionary for future linking during search
                        Dictionary<string, ProcessConstruct> ProcessIDtoProcess = new Dictionary<string, ProcessConstruct>();
                        // Per-object result map for processes only; the command-line check below
                        // adds to it directly.
                        Dictionary<string, ObjectSearchResult> moreResults = new Dictionary<string, ObjectSearchResult>();

                        // Intialize property lists to search from
                        Type pt1 = (new ProcessConstruct()).GetType();
                        List<PropertyInfo> pp1 = PropertiesToSearch(pt1);

                        // Get process constructs
                        Stopwatch s5Iteration1 = new Stopwatch();
                        s5Iteration1.Start();
                        ConstructCollection CollectionOfProcesses = m_DataManager.GetAllConstructs(ConstructType.ProcessConstruct);
                        s5Iteration1.Stop();

                        Stopwatch s5Iteration2 = new Stopwatch();
                        s5Iteration2.Start();
                        // Iterate through each process and all neccessary properties
                        for (int i = 0; i < CollectionOfProcesses.Count; i++)
                        {
                            ProcessConstruct process = (ProcessConstruct)CollectionOfProcesses[i];
                            // A duplicate process ID makes Add throw and faults this task.
                            ProcessIDtoProcess.Add(process.ID, process);

                            SearchProperties(pp1, process, ParsedQueries, moreResults, process, Response.Results, "");
                            
                            #region Commandline Searching
                            // Unlike the AML scan, the command line yields at most one match per
                            // term, and MatchingPropertyValue holds the whole command line rather
                            // than a snippet.
                            foreach (string query in ParsedQueries)
                            {
                                string commandLine = process.CommandLine;
                                // A null command line cannot match, so break skips the remaining
                                // terms for this process.
                                if (commandLine == default)
                                {
                                    break;
                                }
                                // query is already lowercase from parsing, so only the command
                                // line needs lowering for a match that ignores case.
                                if (commandLine.ToLower().Contains(query))
                                {
                                    ObjectSearchResult moreResult = null;
                                    // The entry for this process is created the first time any
                                    // term matches and appended once to the shared
                                    // Response.Results; later terms reuse it through the indexer
                                    // below.
                                    if (!moreResults.ContainsKey(process.ID))
                                    {
                                        moreResult = new ObjectSearchResult();
                                        moreResult.ObjectInfo = new AutomationObjectInfoConstruct(process);
                                        moreResults.Add(process.ID, moreResult);
                                        lock (Response.Results)
                                        {
                                            Response.Results.Add(moreResult);
                                        }
                                    } 
                                    // Reading through the indexer returns either the entry just
                                    // created or the one made for an earlier term.
                                    moreResult = moreResults[process.ID];
                                    SearchResult Result = new SearchResult();
                                    Result.MatchingCriteria = SearchTypes.ArgumentSearch;
                                    Result.MatchingPropertyName = "CommandLine";
                                    Result.MatchingPropertyValue = commandLine;
                                    Result.MatchingSearchTerm = query;
                                    moreResult.Matches.Add(Result);
                                }
                            }
                            #endregion
                        }
                        s5Iteration2.Stop();

                        // Folder paths are filled in only after all processes have been checked,
                        // for every entry in the map.
                        foreach (ObjectSearchResult result in moreResults.Values)
                        {
                            string FolderPath = m_DataManager.BuildFolderPath(result.ObjectInfo, FolderIDtoFolder);
                            result.FolderPath = FolderPath;
                        }

                        s5.Stop();
                        message += string.Format("Processes\n");
                        message += string.Format("\tDatabase query: {0:D3} ms\n", s5Iteration1.ElapsedMilliseconds);
                        message += string.Format("\tProcess search: {0:D3} ms\n", s5Iteration2.ElapsedMilliseconds);
                        message += string.Format("\tOverall: {0:D3} ms\n", s5.ElapsedMilliseconds);
                        message += "\n";
                    });
                    tasks.Add(t);
                }
                #endregion

                #region Conditions
                if (Request.SearchConditions)
                {
                    // The condition search loads all triggers as one collection and searches each
                    // with the property list of its concrete trigger class, with the trigger as
                    // its own owner.
                    Task t = Task.Factory.StartNew(() =>
                    {
                        Stopwatch s3 = new Stopwatch();
                        s3.Start();

                        // Condition look-up dictionary for future linking during search
                        Dictionary<string, TriggerConstruct> TriggerIDtoTrigger = new Dictionary<string, TriggerConstruct>();
                        Dictionary<string, ObjectSearchResult> moreResults = new Dictionary<string, ObjectSearchResult>();

                        // Intialize property lists to search from
                        Type dbt1 = (new DatabaseTriggerConstruct()).GetType();
                        List<PropertyInfo> dtp1 = PropertiesToSearch(dbt1);
                        Type elt1 = (new EventLogTriggerConstruct()).GetType();
                        List<PropertyInfo> elp1 = PropertiesToSearch(elt1);
                        Type ft1 = (new FileTriggerConstruct()).GetType();
                        List<PropertyInfo> ftp1 = PropertiesToSearch(ft1);
                        Type it1 = (new IdleTriggerConstruct()).GetType();
                        List<PropertyInfo> itp1 = PropertiesToSearch(it1);
                        Type kt1 = (new KeyTriggerConstruct()).GetType();
                        List<PropertyInfo> ktp1 = PropertiesToSearch(kt1);
                        Type pet1 = (new PerformanceTriggerConstruct()).GetType();
                        List<PropertyInfo> pep1 = PropertiesToSearch(pet1);
                        Type pt1 = (new ProcessTriggerConstruct()).GetType();
                        List<PropertyInfo> ppt1 = PropertiesToSearch(pt1);
                        Type ist1 = (new ScheduleTriggerConstruct()).GetType();
                        List<PropertyInfo> istp1 = PropertiesToSearch(ist1);
                        Type sv1 = (new ServiceTriggerConstruct()).GetType();
                        List<PropertyInfo> svp1 = PropertiesToSearch(sv1);
                        Type sn1 = (new SNMPTriggerConstruct()).GetType();
                        List<PropertyInfo> snp1 = PropertiesToSearch(sn1);
                        Type st1 = (new StartupTriggerConstruct()).GetType();
                        List<PropertyInfo> stp1 = PropertiesToSearch(st1);
                        Type wt1 = (new WindowTriggerConstruct()).GetType();
                        List<PropertyInfo> wtp1 = PropertiesToSearch(wt1);
                        Type wmt1 = (new WMITriggerConstruct()).GetType();
                        List<PropertyInfo> wmip1 = PropertiesToSearch(wmt1);
                        Type spt1 = (new SharePointTriggerConstruct()).GetType();
                        List<PropertyInfo> sptp1 = PropertiesToSearch(spt1);
                        Type emt1 = (new EmailTriggerConstruct()).GetType();
                        // One property list is built for each of the fifteen trigger classes, once
                        // per request, before any trigger is examined.
                        List<PropertyInfo> emtp1 = PropertiesToSearch(emt1);

                        // Get condition constructs
                        Stopwatch s3Iteration1 = new Stopwatch();
                        s3Iteration1.Start();
                        ConstructCollection CollectionOfTriggers = m_DataManager.GetAllConstructs(ConstructType.TriggerConstruct);
                        s3Iteration1.Stop();

                        Stopwatch s3Iteration2 = new Stopwatch();
                        s3Iteration2.Start();
                        // Iterate through each condition and all neccessary properties
                        for (int i = 0; i < CollectionOfTriggers.Count; i++)
                        {
                            TriggerConstruct trigger = (TriggerConstruct)CollectionOfTriggers[i];
                            TriggerIDtoTrigger.Add(trigger.ID, trigger);
                            List<PropertyInfo> pList = null;
                            // The list is chosen by TriggerType rather than by the collection's
                            // element type, so the reflected properties are those of the trigger's
                            // concrete class. A TriggerType not listed here leaves pList null when
                            // SearchProperties is called.
                            switch (trigger.TriggerType)
                            {
                                case TriggerType.DatabaseTrigger:
                                    pList = dtp1;
                                    break;
                                case TriggerType.EventLogTrigger:
                                    pList = elp1;
                                    break;
                                case TriggerType.FileTrigger:
                                    pList = ftp1;
                                    break;
                                case TriggerType.IdleTrigger:
                                    pList = itp1;
                                    break;
                                case TriggerType.KeyTrigger:
                                    pList = ktp1;
                                    break;
                                case TriggerType.PerformanceTrigger:
                                    pList = pep1;
                                    break;
                                case TriggerType.ProcessTrigger:
                                    pList = ppt1;
                                    break;
                                case TriggerType.ScheduleTrigger:
                                    pList = istp1;
                                    break;
                                case TriggerType.ServiceTrigger:
                                    pList = svp1;
                                    break;
                                case TriggerType.SNMPTrigger:
                                    pList = snp1;
                                    break;
                                case TriggerType.StartupTrigger:
                                    pList = stp1;
                                    break;
                                case TriggerType.WindowTrigger:
                                    pList = wtp1;
                                    break;
                                case TriggerType.WMITrigger:
                                    pList = wmip1;
                                    break;
                                case TriggerType.SharePointTrigger:
                                    pList = sptp1;
                                    break;
                                case TriggerType.EmailTrigger:
                                    pList = emtp1;
                                    break;
                            }
                            // The trigger is passed both as searched object and as owner, with the
                            // empty prefix used for top-level objects.
                            SearchProperties(pList, trigger, ParsedQueries, moreResults, trigger, Response.Results, "");
                        }
                        s3Iteration2.Stop();

                        // Folder paths are filled in after the whole trigger loop, for every entry
                        // left in this task's map.
                        foreach (ObjectSearchResult result in moreResults.Values)
                        {
                            string FolderPath = m_DataManager.BuildFolderPath(result.ObjectInfo, FolderIDtoFolder);
                            result.FolderPath = FolderPath;
                        }

                        s3.Stop();
                        message += string.Format("Triggers\n");
                        message += string.Format("\tDatabase query: {0:D3} ms\n", s3Iteration1.ElapsedMilliseconds);
                        message += string.Format("\tTriggers search: {0:D3} ms\n", s3Iteration2.ElapsedMilliseconds);
                        message += string.Format("\tOverall: {0:D3} ms\n", s3.ElapsedMilliseconds);
                        message += "\n";
                    });
                    tasks.Add(t);
                }
                #endregion

                // The folder search starts on every request, whatever flags are set, and reuses
                // the folder collection loaded before the tasks. Unlike the other kinds, it fills
                // in no folder paths for its results.
                Task ts1 = Task.Factory.StartNew(() =>
                {
                    // Folder look-up dictionary for future search linking or internal search
                    Dictionary<string, ObjectSearchResult> moreResults = new Dictionary<string, ObjectSearchResult>();

                    // Initialize property lists to search from
                    Type ft1 = (new FolderConstruct()).GetType();
                    List<PropertyInfo> fp1 = PropertiesToSearch(ft1);

                    #region Folders

                    // Iterate through each folder and all neccessary properties
                    for (int i = 0; i < CollectionOfFolders.Count; i++)
                    {
                        FolderConstruct folder = (FolderConstruct)CollectionOfFolders[i];
                        // Each folder is its own owner; matches are added to the shared
                        // Response.Results passed in.
                        SearchProperties(fp1, folder, ParsedQueries, moreResults, folder, Response.Results, "");
                    }

                    #endregion
                });
                tasks.Add(ts1);

                #region Users
                if (Request.SearchUsers)
                {
                    // The user search loads all users and matches each one's properties with the
                    // user as owner; it records no timing into message.
                    Task ts3 = Task.Factory.StartNew(() =>
                    {
                        // User look-up dictionary for future linking during search
                        Dictionary<string, UserConstruct> UserIDtoUser = new Dictionary<string, UserConstruct>();
                        Dictionary<string, ObjectSearchResult> moreResults = new Dictionary<string, ObjectSearchResult>();

                        // Intialize property lists to search from
                        Type ut1 = (new UserConstruct()).GetType();
                        List<PropertyInfo> up1 = PropertiesToSearch(ut1);

                        // Get user constructs
                        ConstructCollection CollectionOfUsers = m_DataManager.GetAllConstructs(ConstructType.UserConstruct);

                        // Iterate through each user and all neccessary properties
                        for (int i = 0; i < CollectionOfUsers.Count; i++)
                        {
                            UserConstruct user = (UserConstruct)CollectionOfUsers[i];
                            // A duplicate user ID makes Add throw and faults this task.
                            UserIDtoUser.Add(user.ID, user);
                            SearchProperties(up1, user, ParsedQueries, moreResults, user, Response.Results, "");
                        }

                        // Folder paths are filled in once all users have been searched.
                        foreach (ObjectSearchResult result in moreResults.Values)
                        {
                            string FolderPath = m_DataManager.BuildFolderPath(result.ObjectInfo, FolderIDtoFolder);
                            result.FolderPath = FolderPath;
                        }
                    });
                    tasks.Add(ts3);
                }
                #endregion

                #region User Groups
                if (Request.SearchUserGroups)
                {
                    // The user group search works the same way as the user search, over
                    // UserGroupConstruct objects, and records no timing.
                    Task ts4 = Task.Factory.StartNew(() =>
                    {
                        // User group look-up dictionary for future linking during search
                        Dictionary<string, UserGroupConstruct> UserGroupIDtoUserGroup = new Dictionary<string, UserGroupConstruct>();
                        Dictionary<string, ObjectSearchResult> moreResults = new Dictionary<string, ObjectSearchResult>();

                        // Intialize property lists to search from
                        Type ut1 = (new UserGroupConstruct()).GetType();
                        List<PropertyInfo> up1 = PropertiesToSearch(ut1);

                        // Get user group constructs
                        ConstructCollection CollectionOfUserGroups = m_DataManager.GetAllConstructs(ConstructType.UserGroupConstruct);

                        // Iterate through each user group and all neccessary properties
                        for (int i = 0; i < CollectionOfUserGroups.Count; i++)
                        {
                            UserGroupConstruct usergroup = (UserGroupConstruct)CollectionOfUserGroups[i];
                            // A duplicate group ID makes Add throw and faults this task.
                            UserGroupIDtoUserGroup.Add(usergroup.ID, usergroup);
                            SearchProperties(up1, usergroup, ParsedQueries, moreResults, usergroup, Response.Results, "");
                        }

                        // Folder paths are filled in once all user groups have been searched.
                        foreach (ObjectSearchResult result in moreResults.Values)
                        {
                            string FolderPath = m_DataManager.BuildFolderPath(result.ObjectInfo, FolderIDtoFolder);
                            result.FolderPath = FolderPath;
                        }
                    });
                    tasks.Add(ts4);
                }
                #endregion

                #region Agents
                if (Request.SearchTaskAgents)
                {
                    // The agent search matches each agent's properties, then agent properties with
                    // their constants and SQL connection constants, keeping work agents and other
                    // agents in separate result maps.
                    Task t = Task.Factory.StartNew(() => {
                        Stopwatch s4 = new Stopwatch();
                        s4.Start();

                        // Agent look-up dictionary for future linking during search
                        Dictionary<string, AgentConstruct> AgentIDtoAgent = new Dictionary<string, AgentConstruct>();
                        // moreTaskResults receives agents whose AgentType is WorkAgent and
                        // moreAgentResults all others. Both loops choose the map by the same rule,
                        // so an agent's own matches and its property matches land in the same map.
                        Dictionary<string, ObjectSearchResult> moreTaskResults = new Dictionary<string, ObjectSearchResult>();
                        Dictionary<string, ObjectSearchResult> moreAgentResults = new Dictionary<string, ObjectSearchResult>();

                        // Intialize property lists to search from
                        Type at1 = (new AgentConstruct()).GetType();
                        List<PropertyInfo> ap1 = PropertiesToSearch(at1);
                        Type apt1 = (new AgentPropertiesConstruct()).GetType();
                        List<PropertyInfo> app1 = PropertiesToSearch(apt1);

                        Type ct1 = (new ConstantConstruct()).GetType();
                        List<PropertyInfo> cp1 = PropertiesToSearch(ct1);

                        // Get agent constructs
                        Stopwatch s4Iteration1 = new Stopwatch();
                        s4Iteration1.Start();
                        ConstructCollection CollectionOfAgents = m_DataManager.GetAllConstructs(ConstructType.AgentConstruct);
                        ConstructCollection CollectionOfAgentProperties = null;
                        // Agent properties load on a nested task while agents are scanned, and are
                        // read only after tt.Wait() below.
                        Task tt = Task.Factory.StartNew(() => CollectionOfAgentProperties = m_DataManager.GetAllConstructs(ConstructType.AgentPropertiesConstruct));
                        
                        s4Iteration1.Stop();
                        Stopwatch s4Iteration2 = new Stopwatch();
                        s4Iteration2.Start();
                        // Iterate through each agent and all neccessary properties
                        for (int i = 0; i < CollectionOfAgents.Count; i++)
                        {
                            AgentConstruct agent = (AgentConstruct)CollectionOfAgents[i];
                            // AgentIDtoAgent must hold every agent before the properties loop,
                            // which uses it to find each property's parent and that parent's type.
                            AgentIDtoAgent.Add(agent.ID, agent);
                            if (agent.AgentType == AgentType.WorkAgent)
                                SearchProperties(ap1, agent, ParsedQueries, moreTaskResults, agent, Response.Results, "");
                            else
                                SearchProperties(ap1, agent, ParsedQueries, moreAgentResults, agent, Response.Results, "");
                        }
                        s4Iteration2.Stop();

                        Stopwatch s4Iteration3 = new Stopwatch();
                        s4Iteration3.Start();
                        // Waiting here ensures both CollectionOfAgentProperties and AgentIDtoAgent
                        // are complete before properties are matched to agents.
                        tt.Wait();
                        // Iterate through each Agent Property and search if there is a query match
                        for (int i = 0; i < CollectionOfAgentProperties.Count; i++)
                        {
                            AgentPropertiesConstruct agentProperty = (AgentPropertiesConstruct)CollectionOfAgentProperties[i];
                            // Properties owned by the server-wide properties GUID belong to no
                            // agent and are skipped.
                            if (agentProperty.ParentID == BPAServerDataManager.BPASERVERPROPERTIESGUID)
                            {
                                continue;
                            }
                            if (!AgentIDtoAgent.ContainsKey(agentProperty.ParentID))
                            {
                                // Not desired, or a transient agent wihtout a parent
                                continue;
                            }
                            string parentId = agentProperty.ParentID;

                            var agentOfThisProperty = AgentIDtoAgent[parentId];
                            // The map is chosen by the parent agent's type, the same rule used for
                            // the agent's own matches above.
                            var moreResults = agentOfThisProperty.AgentType == AgentType.WorkAgent ? moreTaskResults : moreAgentResults;
                            SearchProperties(app1, agentProperty, ParsedQueries, moreResults, agentOfThisProperty, Response.Results, "AgentProperty:");

                            foreach (ConstantConstruct constant in agentProperty.Constants)
                            {
                                SearchProperties(cp1, constant, ParsedQueries, moreResults, agentOfThisProperty, Response.Results, "AgentProperty.Constant:");
                            }

                            // SQL connection constants are searched with the same constant
                            // property list as ordinary constants but under their own prefix.
                            foreach (ConstantConstruct constant in agentProperty.SqlConnectionConstants)
                            {
                                SearchProperties(cp1, constant, ParsedQueries, moreResults, agentOfThisProperty, Response.Results, "AgentProperty.SqlConnection:");
                            }
                        }
                        s4Iteration3.Stop();

                        // Both result maps get folder paths, one loop each, after all agent and
                        // property matching is done.
                        foreach (ObjectSearchResult result in moreTaskResults.Values)
                        {
                            string FolderPath = m_DataManager.BuildFolderPath(result.ObjectInfo, FolderIDtoFolder);
                            result.FolderPath = FolderPath;
                        }

                        foreach (ObjectSearchResult result in moreAgentResults.Values)
                        {
                            string FolderPath = m_DataManager.BuildFolderPath(result.ObjectInfo, FolderIDtoFolder);
                            result.FolderPath = FolderPath;
                        }

                        s4.Stop();
                        message += string.Format("Agents\n");
                        message += string.Format("\tDatabase query: {0:D3} ms\n", s4Iteration1.ElapsedMilliseconds);
                        message += string.Format("\tAgents search: {0:D3} ms\n", s4Iteration2.ElapsedMilliseconds);
                        message += string.Format("\tAgent properties search: {0:D3} ms\n", s4Iteration3.ElapsedMilliseconds);
                        message += string.Format("\tOverall: {0:D3} ms\n", s4.ElapsedMilliseconds);
                        message += "\n";
                    });
                    tasks.Add(t);
                }
                #endregion

                #region Agent Groups
                if (Request.SearchAgentGroups)
                {
                    // The agent group search works the same way as the user search, over
                    // AgentGroupConstruct objects, and records no timing.
                    Task ts5 = Task.Factory.StartNew(() =>
                    {
                        // Agent group look-up dictionary for future linking during search
                        Dictionary<string, AgentGroupConstruct> AgentGroupIDtoAgentGroup = new Dictionary<string, AgentGroupConstruct>();
                        Dictionary<string, ObjectSearchResult> moreResults = new Dictionary<string, ObjectSearchResult>();

                        // Intialize property lists to search from
                        Type agt1 = (new AgentGroupConstruct()).GetType();
                        List<PropertyInfo> agp1 = PropertiesToSearch(agt1);

                        // Get agent group constructs
                        ConstructCollection CollectionOfAgentGroups = m_DataManager.GetAllConstructs(ConstructType.AgentGroupConstruct);

                        // Iterate through each agent group and all neccessary properties
                        for (int i = 0; i < CollectionOfAgentGroups.Count; i++)
                        {
                            AgentGroupConstruct agentGroup = (AgentGroupConstruct)CollectionOfAgentGroups[i];
                            // A duplicate agent group ID makes Add throw and faults this task.
                            AgentGroupIDtoAgentGroup.Add(agentGroup.ID, agentGroup);
                            SearchProperties(agp1, agentGroup, ParsedQueries, moreResults, agentGroup, Response.Results, "");
                        }

                        // Folder paths are filled in once all agent groups have been searched.
                        foreach (ObjectSearchResult result in moreResults.Values)
                        {
                            string FolderPath = m_DataManager.BuildFolderPath(result.ObjectInfo, FolderIDtoFolder);
                            result.FolderPath = FolderPath;
                        }
                    });
                    tasks.Add(ts5);
                }
                #endregion

                Task[] AllTasks = tasks.ToArray();
                // WaitAll blocks the request thread until every search task has ended. If any task
                // faulted, it throws an AggregateException only after all have finished, and the
                // catch block handles it.
                Task.WaitAll(AllTasks);
                #endregion

                s.Stop();
			}
			catch (Exception ex)
			{
				// The exception is reported and not rethrown, so the caller still receives the
				// response with whatever results were added before the failure.
				ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
			}
			// The same Response object is returned on success, after an exception, and whatever
			// the per-kind flags selected.
			return Response;
		}
		#endregion
	}
}
