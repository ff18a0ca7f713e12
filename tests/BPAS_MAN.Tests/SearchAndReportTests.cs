/*
 * Checks how the search, report and where-used calls of a running server answer. Each test class
 * gets one SessionServer fixture whose database is laid anew once, so records added by one test
 * stay for the next, and every record here gets a fresh ID. Service calls go over net.tcp on a
 * session opened without a licence. The where-used and property-search checks call the server
 * object directly, the private search methods through TestDatabase.Invoke. The where-clause test
 * loads its own data manager for each store instead of using the fixture's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Xunit;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    /// <summary>
    /// Tests in the "Database" collection run one at a time, because they share one test database
    /// and the process-wide data-folder setting.
    /// </summary>
    [Collection("Database")]
    public class SearchAndReportTests : IClassFixture<SessionServer>
    {
        /// <summary>
        /// One fixture instance serves every test of this class, so its server and data manager
        /// keep the records earlier tests created.
        /// </summary>
        private readonly SessionServer m_Server;

        public SearchAndReportTests(SessionServer Server)
        {
            m_Server = Server;
        }

        /// <summary>
        /// Gives the construct a new braced GUID and the name, files it under the workflows root
        /// folder whatever its type, stores it through the fixture's data manager and returns the
        /// same object, so callers can read its ID afterwards.
        /// </summary>
        private T Add<T>(T Construct, String Name) where T : AutomationConstruct
        {
            Construct.ID = Guid.NewGuid().ToString("B");
            Construct.Name = Name;
            Construct.ParentID = ItemFactory.WorkflowsRootFolderID;
            m_Server.Data.CreateRecord(Construct);
            return Construct;
        }

        [Fact]
        public void TheSearchAndTheReportsAnswerWithTheLicenceRefusal()
        {
            // The opened session has no licence, but it still gets an ID that the report and
            // search calls can carry.
            String aSessionID = m_Server.Open("Administrator", "admin").SessionID;
            IBPAManagementService aClient = m_Server.Client();

            // The "{X}" IDs name no record; the first four calls are expected to answer
            // InvalidLicense even so.
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.Search(new SearchRequestMessage { SessionID = aSessionID, Query = "backup", SearchTasks = true }).ResponseResultType);
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.GetReportForProcess(new GetReportForProcessRequestMessage { SessionID = aSessionID, ProcessID = "{X}" }).ResponseResultType);
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.GetReportForWorkflow(new GetReportForWorkflowRequestMessage { SessionID = aSessionID, WorkflowID = "{X}" }).ResponseResultType);
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.GetReportForTrigger(new GetReportForTriggerRequestMessage { SessionID = aSessionID, TriggerID = "{X}" }).ResponseResultType);
            // With the same session and unknown IDs, the agent and agent group reports are
            // expected to answer UnhandledException rather than the licence result.
            Assert.Equal(ResponseResultTypes.UnhandledException, aClient.GetReportForAgent(new GetReportForAgentRequestMessage { SessionID = aSessionID, AgentID = "{X}" }).ResponseResultType);
            Assert.Equal(ResponseResultTypes.UnhandledException, aClient.GetReportForAgentGroup(new GetReportForAgentGroupRequestMessage { SessionID = aSessionID, AgentGroupID = "{X}" }).ResponseResultType);
        }

        [Fact]
        public void WhereUsedFindsTheWorkflowsAgentsAndAgentGroupsThatRunATaskOrATrigger()
        {
            AgentConstruct anAgent = Add(new AgentConstruct(), "Server 1");
            AgentGroupConstruct aGroup = Add(new AgentGroupConstruct(), "Servers");
            TaskConstruct aTask = Add(new TaskConstruct(), "Backup");
            FileTriggerConstruct aTrigger = Add(new FileTriggerConstruct { TriggerType = TriggerType.FileTrigger }, "Drop folder");
            ScheduleTriggerConstruct aSchedule = Add(new ScheduleTriggerConstruct(), "Nightly");
            WorkFlowConstruct aFirst = new WorkFlowConstruct();
            // The first workflow runs the task on the single agent and is started by the schedule
            // on that agent.
            aFirst.Items.Add(new WorkFlowItemConstruct { ConstructID = aTask.ID, ConstructType = ConstructType.Task, AgentID = anAgent.ID });
            aFirst.Triggers.Add(new WorkFlowTriggerConstruct { ConstructID = aSchedule.ID, ConstructType = ConstructType.Trigger, TriggerType = TriggerType.Schedule, AgentID = anAgent.ID });
            Add(aFirst, "Nightly backup");
            WorkFlowConstruct aSecond = new WorkFlowConstruct();
            // Guid.ToString("B") already gives lowercase hex, so ToLower leaves the task reference
            // unchanged. ToUpper makes the trigger reference differ in case from the stored ID,
            // and the trigger lookup below still expects this workflow, so that match ignores
            // case.
            aSecond.Items.Add(new WorkFlowItemConstruct { ConstructID = aTask.ID.ToLower(), ConstructType = ConstructType.Task, AgentID = aGroup.ID });
            aSecond.Triggers.Add(new WorkFlowTriggerConstruct { ConstructID = aTrigger.ID.ToUpper(), ConstructType = ConstructType.Trigger, TriggerType = TriggerType.FileTrigger, AgentID = aGroup.ID });
            Add(aSecond, "Backup on drop");
            // A workflow with no items or triggers, which must turn up in neither lookup.
            Add(new WorkFlowConstruct(), "Unrelated");

            // The result holds four dictionaries keyed by ID: workflows at index 0, agents at 1,
            // agent groups at 2 and triggers at 3.
            List<Dictionary<String, AutomationConstruct>> aTaskUse = m_Server.Server.GetWhereConstructIsUsed(aTask.ID);
            // Sorted by name because the dictionary's order is not something to rely on.
            Assert.Equal(new[] { "Backup on drop", "Nightly backup" }, aTaskUse[0].Values.Select(w => w.Name).OrderBy(n => n));
            // The path comes from the workflow's parent folder, the workflows root, shown as
            // "\Workflows".
            Assert.Equal("\\Workflows", aTaskUse[0][aFirst.ID].Path);
            Assert.Equal(anAgent.ID, Assert.Single(aTaskUse[1].Keys));
            Assert.Equal(aGroup.ID, Assert.Single(aTaskUse[2].Keys));
            // Only the schedule is expected here, not the file trigger of the second workflow,
            // even though that workflow also runs the task.
            Assert.Equal(aSchedule.ID, Assert.Single(aTaskUse[3].Keys));

            // Same four-part layout as the construct lookup, built from the workflows that
            // reference the file trigger.
            List<Dictionary<String, AutomationConstruct>> aTriggerUse = m_Server.Server.GetWhereTriggerIsUsed(aTrigger.ID);
            Assert.Equal(aSecond.ID, Assert.Single(aTriggerUse[0].Keys));
            // The trigger runs only on the agent group in the second workflow, so no single agent
            // is listed.
            Assert.Empty(aTriggerUse[1]);
            Assert.Equal(aGroup.ID, Assert.Single(aTriggerUse[2].Keys));
            // The trigger itself is the only entry in the trigger slot.
            Assert.Equal(aTrigger.ID, Assert.Single(aTriggerUse[3].Keys));
        }

        [Theory]
        [InlineData(DataStoreType.MySQL)]
        [InlineData(DataStoreType.PostgreSQLORM)]
        public void TheReportsWhereTextSelectsTheExecutionEventsOfAConstructOrOfAnAgent(DataStoreType DataStore)
        {
            // A separate data manager bound to the store under test, not the fixture's, which is
            // tied to MySQL.
            BPAServerDataManager aData = new BPAServerDataManager();
            // Only the PostgreSQL store is laid anew here. The MySQL store keeps rows from other
            // tests, and the random IDs keep the where clauses on this test's rows.
            if (DataStore == DataStoreType.PostgreSQLORM) { TestDatabase.ResetPostgreSQL(); }
            aData.LoadDataAdapter(DataStore, DataStore == DataStoreType.PostgreSQLORM ? TestDatabase.PostgreSQLConnectionString : TestDatabase.ConnectionString);
            // The apostrophe in the ID checks the quote doubling in the where clauses below.
            String aConstructID = "{O'Brien " + Guid.NewGuid().ToString("N") + "}";
            String anAgentID = Guid.NewGuid().ToString("B");
            DateTime aStart = new DateTime(2024, 5, 1, 8, 0, 0);
            // Three events: this construct on this agent ending at start+30 min, this construct on
            // "{other}" ending at start+1 h 05 min, and another construct on this agent ending at
            // start+3 h.
            aData.CreateRecord(new ExecutionEventConstruct { ConstructID = aConstructID, Type = ConstructType.Task, StartDateTime = aStart, EndDateTime = aStart.AddMinutes(30), AgentID = anAgentID });
            aData.CreateRecord(new ExecutionEventConstruct { ConstructID = aConstructID, Type = ConstructType.Task, StartDateTime = aStart.AddHours(1), EndDateTime = aStart.AddHours(1).AddMinutes(5), AgentID = "{other}" });
            aData.CreateRecord(new ExecutionEventConstruct { ConstructID = Guid.NewGuid().ToString("B"), Type = ConstructType.Task, StartDateTime = aStart.AddHours(2), EndDateTime = aStart.AddHours(3), AgentID = anAgentID });

            // The column name is double-quoted, and each single quote in the ID is doubled so it
            // stays inside the literal: "{O'Brien x}" becomes '{O''Brien x}'.
            ConstructCollection anEvents = aData.GetConstructsWithWhereClause(ConstructType.ExecutionEvent, String.Format("\"ConstructID\" = '{0}'", aConstructID.Replace("'", "''")));
            // Of the two events of this construct, the one ending at start+1 h 05 min is the
            // latest.
            ExecutionEventConstruct aLatest = anEvents.Cast<ExecutionEventConstruct>().OrderByDescending(e => e.EndDateTime).First();
            Assert.Equal(2, anEvents.Count);
            Assert.Equal("{other}", aLatest.AgentID);
            Assert.Equal(aStart.AddHours(1).AddMinutes(5), aLatest.EndDateTime);

            ConstructCollection anAgentEvents = aData.GetConstructsWithWhereClause(ConstructType.ExecutionEvent, String.Format(@"""AgentID"" = '{0}'", anAgentID.Replace("'", "''")));
            // The agent filter picks the first and third events. The expected order is start+3 h
            // before start+30 min with no sorting in the test, so it relies on the order the query
            // returns.
            Assert.Equal(new[] { aStart.AddHours(3), aStart.AddMinutes(30) }, anAgentEvents.Cast<ExecutionEventConstruct>().Select(e => e.EndDateTime));
        }

        [Fact]
        public void TheSearchFindsEveryOccurrenceOfATermInTheSearchedPropertiesOnly()
        {
            // "backup" appears twice in the name in different case, and once in the password.
            UserConstruct aUser = new UserConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Backup Operator of the BACKUP site", Password = "backup" };
            // PropertiesToSearch is private to the server, so it is reached through reflection;
            // Password must not be among the searched properties.
            List<PropertyInfo> aProperties = TestDatabase.Invoke<List<PropertyInfo>>(m_Server.Server, "PropertiesToSearch", typeof(UserConstruct));
            Assert.DoesNotContain(aProperties, p => p.Name == "Password");

            List<ObjectSearchResult> aResults = new List<ObjectSearchResult>();
            Dictionary<String, ObjectSearchResult> aResultsByID = new Dictionary<String, ObjectSearchResult>();
            // Searches the user for "backup" and "absent", collecting results into both the list
            // and the by-ID dictionary, with "User:" put before each property name.
            TestDatabase.Invoke<Object>(m_Server.Server, "SearchProperties", aProperties, aUser, new List<String> { "backup", "absent" }, aResultsByID, aUser, aResults, "User:");

            // One result per object, with all its matches gathered on it; "absent" adds none.
            ObjectSearchResult aResult = Assert.Single(aResults);
            Assert.Equal(aUser.ID, aResult.ObjectInfo.ID);
            // One match per occurrence, so two for "Backup" and "BACKUP", each carrying the whole
            // Name value; the password adds none because it is not searched.
            Assert.Equal(new[] { "Backup Operator of the BACKUP site", "Backup Operator of the BACKUP site" }, aResult.Matches.Select(m => m.MatchingPropertyValue));
            Assert.All(aResult.Matches, m => Assert.Equal("User:Name", m.MatchingPropertyName));
            Assert.All(aResult.Matches, m => Assert.Equal(SearchTypes.Property, m.MatchingCriteria));
        }
    }
}
