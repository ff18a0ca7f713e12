/*
 * Covers workflows, processes, tasks and triggers on the shared SessionServer fixture. It first
 * calls the Add handlers through the service client, then calls the server's rules behind them by
 * name. The rules checked are the root folder a construct may sit under, name numbering within a
 * folder, the lock check, and deletion as seen by a freshly loaded data manager. The last test
 * round-trips an email trigger's credentials through TransportHelper.
 */
using System;

using Xunit;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    /// <summary>
    /// Workflows, processes, tasks and triggers: the handlers through the service, then the rules behind their licence check
    /// </summary>
    [Collection("Database")]
    public class RepositoryObjectTests : IClassFixture<SessionServer>
    {
        /// <summary>
        /// The ID the stored Administrator user carries, used as the user who is not the lock
        /// holder and loaded as the deleting user.
        /// </summary>
        private const String AdministratorID = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";
        private readonly SessionServer m_Server;

        public RepositoryObjectTests(SessionServer Server)
        {
            m_Server = Server;
        }

        [Fact]
        public void TheHandlersAnswerWithTheLicenceRefusalAndAddNothing()
        {
            String aSessionID = m_Server.Open("Administrator", "admin").SessionID;
            IBPAManagementService aClient = m_Server.Client();
            // One ID for all four constructs; with every add refused, no record under it should
            // exist.
            String anID = Guid.NewGuid().ToString("B");

            ModifyWorkflowResponseMessage aWorkflow = aClient.ModifyWorkflow(new ModifyWorkflowRequestMessage { SessionID = aSessionID, MessageID = "1", Action = ActionType.Add,
                Workflow = new WorkFlowConstruct { ID = anID, Name = "Nightly", ParentID = ItemFactory.WorkflowsRootFolderID } });
            ModifyProcessResponseMessage aProcess = aClient.ModifyProcess(new ModifyProcessRequestMessage { SessionID = aSessionID, MessageID = "2", Action = ActionType.Add,
                Process = new ProcessConstruct { ID = anID, Name = "Nightly", ParentID = ItemFactory.ProcessesRootFolderID } });
            ModifyTaskResponseMessage aTask = aClient.ModifyTask(new ModifyTaskRequestMessage { SessionID = aSessionID, MessageID = "3", Action = ActionType.Add,
                Task = new TaskConstruct { ID = anID, Name = "Nightly", ParentID = ItemFactory.TasksRootFolderID } });
            ModifyTriggerResponseMessage aTrigger = aClient.ModifyTrigger(new ModifyTriggerRequestMessage { SessionID = aSessionID, MessageID = "4", Action = ActionType.Add,
                Trigger = new EmailTriggerConstruct { ID = anID, Name = "Nightly", ParentID = ItemFactory.TriggersRootFolderID, Username = "mail" } });

            // Each reply echoes its request's MessageID, so answers can be paired with requests.
            Assert.Equal(new[] { "1", "2", "3", "4" }, new[] { aWorkflow.MessageID, aProcess.MessageID, aTask.MessageID, aTrigger.MessageID });
            // No construct comes back on any of the four replies.
            Assert.True(aWorkflow.Workflow == null && aProcess.Process == null && aTask.Task == null && aTrigger.Trigger == null);
            Assert.Null(m_Server.Data.GetRecord(anID));
        }

        [Fact]
        public void AConstructIsPlacedOnlyUnderTheRootFolderOfItsKind()
        {
            FolderConstruct aFolder = new FolderConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Backups", ParentID = ItemFactory.TasksRootFolderID };
            m_Server.Data.CreateRecord(aFolder);

            // A task may not sit under the workflows root, but a folder under the tasks root is
            // accepted, so the check looks past the immediate parent to its root.
            Assert.False(TestDatabase.Invoke<Boolean>(m_Server.Server, "ValidateRootFolder", ItemFactory.WorkflowsRootFolderID, ConstructType.Task));
            Assert.True(TestDatabase.Invoke<Boolean>(m_Server.Server, "ValidateRootFolder", aFolder.ID, ConstructType.Task));
        }

        [Fact]
        public void AWorkflowAddedOrRenamedToATakenNameInItsFolderIsNumbered()
        {
            m_Server.Data.CreateRecord(new WorkFlowConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Archive", ParentID = ItemFactory.WorkflowsRootFolderID });

            // Workflows are numbered like folders: one "Archive" taken gives "Archive (1)".
            Assert.Equal("Archive (1)", m_Server.Server.FindLocallyUniqueName(ItemFactory.WorkflowsRootFolderID, "Archive", ConstructType.Workflow));
        }

        [Fact]
        public void AConstructLockedByAnotherUserIsRefusedWithWhoHoldsTheLock()
        {
            UserConstruct aUser = TestDatabase.AddUser(m_Server.Data, "gina");
            WorkFlowConstruct aWorkflow = new WorkFlowConstruct { Name = "Payroll", LockedBy = aUser.ID };
            // The third element is the message slot; the test reads it back from the array after
            // the call, so the method's message is written there.
            Object[] anArguments = { aWorkflow, AdministratorID, String.Empty };

            Assert.False(TestDatabase.Invoke<Boolean>(m_Server.Server, "ValidateAutomationConstructForLockedBy", anArguments));
            // The refusal names the construct and the lock holder's Name, looked up from the
            // LockedBy ID.
            Assert.Equal("'Payroll' is locked by gina.", anArguments[2]);
            // The lock holder itself passes the check.
            Assert.True(TestDatabase.Invoke<Boolean>(m_Server.Server, "ValidateAutomationConstructForLockedBy", aWorkflow, aUser.ID, String.Empty));
        }

        [Fact]
        public void ADeletedWorkflowIsGoneAfterTheDataManagerReloads()
        {
            WorkFlowConstruct aWorkflow = new WorkFlowConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Cleanup", ParentID = ItemFactory.WorkflowsRootFolderID };
            aWorkflow.Items.Add(new WorkFlowItemConstruct { ConstructID = Guid.NewGuid().ToString("B"), ConstructType = ConstructType.Task });
            m_Server.Data.CreateRecord(aWorkflow);
            // The deleting user is passed as a stored UserConstruct, here the Administrator.
            UserConstruct anAdministrator = (UserConstruct)m_Server.Data.GetRecord(AdministratorID, ConstructType.User);

            Assert.True(TestDatabase.Invoke<Boolean>(m_Server.Server, "DeleteConstruct", aWorkflow, anAdministrator, String.Empty));

            // A new data manager loads from the database, so the check reads what was persisted
            // rather than what the fixture's manager holds.
            BPAServerDataManager aReloaded = new BPAServerDataManager();
            aReloaded.LoadDataAdapter(DataStoreType.MySQL, TestDatabase.ConnectionString);
            Assert.Null(aReloaded.GetRecord(aWorkflow.ID, ConstructType.Workflow));
        }

        [Fact]
        public void AnEmailTriggerSecuredForTheClientAndTakenInAgainHasItsClearCredentials()
        {
            EmailTriggerConstruct aTrigger = new EmailTriggerConstruct { Username = "mailer", Password = "s3cret" };

            // With false, both fields change from their clear values.
            TransportHelper.SecureEmailTrigger(aTrigger, false);
            Assert.NotEqual("mailer", aTrigger.Username);
            Assert.NotEqual("s3cret", aTrigger.Password);

            // With true, both fields return to their original clear values.
            TransportHelper.SecureEmailTrigger(aTrigger, true);
            Assert.Equal("mailer", aTrigger.Username);
            Assert.Equal("s3cret", aTrigger.Password);
        }
    }
}
