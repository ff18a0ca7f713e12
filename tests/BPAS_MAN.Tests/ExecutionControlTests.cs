using System;

using Xunit;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;

namespace BPAS_MAN.Tests
{
    [Collection("Database")]
    public class ExecutionControlTests : IClassFixture<SessionServer>
    {
        private const String TasksFolderID = "{E893A7FD-2758-4315-9181-93F8728332E5}";
        private const String MetaWorkflowsFolderID = "{7A6D4D66-90FF-404D-807B-97C403F6198A}";
        private readonly SessionServer m_Server;

        public ExecutionControlTests(SessionServer Server)
        {
            m_Server = Server;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RunStopPauseAndResumeAnswerWithTheLicenceRefusal(Boolean Http)
        {
            String aSessionID = m_Server.Open("Administrator", "admin", ClientType.Admin, Http).SessionID;
            IBPAManagementService aClient = m_Server.Client(Http);

            ResponseMessageBase[] aResponses =
            {
                aClient.RunTasks(new RunTasksRequestMessage { SessionID = aSessionID, TaskNames = { "Backup" } }),
                aClient.RunProcesses(new RunProcessesRequestMessage { SessionID = aSessionID, ProcessIDs = { Guid.NewGuid().ToString("B") } }),
                aClient.RunWorkflow(new RunWorkflowRequestMessage { SessionID = aSessionID, WorkFlowName = "Nightly", Variables = { { "Day", "Monday" } } }),
                aClient.StopWorkflows(new StopWorkflowsRequestMessage { SessionID = aSessionID, WorkflowInstanceIDs = { "1" } }),
                aClient.StopAllWorkflows(new StopAllWorkflowsRequestMessage { SessionID = aSessionID }),
                aClient.StopWorkflowItems(new StopWorkflowItemsRequestMessage { SessionID = aSessionID, WorkflowInstanceIDs = { "1" }, WorkflowItemInstanceIDs = { "2" } }),
                aClient.PauseWorkflow(new PauseWorkflowRequestMessage { SessionID = aSessionID, InstanceID = "1" }),
                aClient.PauseWorkflowItems(new PauseWorkflowItemsRequestMessage { SessionID = aSessionID, WorkflowInstanceIDs = { "1" }, WorkflowItemInstanceIDs = { "2" } }),
                aClient.ResumeWorkflow(new ResumeWorkflowRequestMessage { SessionID = aSessionID, InstanceID = "1" })
            };

            Assert.All(aResponses, aResponse => Assert.Equal(ResponseResultTypes.LicenseViolation, aResponse.ResponseResultType));
        }

        [Fact]
        public void ATaskIsFoundByItsPathAndKindAndItsMetaWorkflowIsKeptInTheMetaWorkflowsFolder()
        {
            BPAServerDataManager aData = m_Server.Data;
            FolderConstruct aFolder = new FolderConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Nightly", ParentID = TasksFolderID };
            aData.CreateRecord(aFolder);
            TaskConstruct aTask = new TaskConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Backup", ParentID = aFolder.ID, Enabled = true };
            aData.CreateRecord(aTask);

            // \Tasks\Nightly: the folder by its name among the root's folders, then the task by its name in it
            AutomationObjectInfoConstruct aFound = (AutomationObjectInfoConstruct)Assert.Single(aData.GetConstructInfosByParentID(ConstructType.Folder, TasksFolderID));
            Assert.Equal("Nightly", aFound.Name);
            Assert.Equal("Backup", ((AutomationConstruct)Assert.Single(aData.GetConstructsByParentID(ConstructType.Task, aFound.ID))).Name);
            Assert.Empty(aData.GetConstructsByParentID(ConstructType.BelvenexProcess, aFound.ID));
            Assert.NotNull(aData.GetRecord(aTask.ID, ConstructType.Task));
            Assert.Null(aData.GetRecord(aTask.ID, ConstructType.BelvenexProcess));

            String anAgentID = Guid.NewGuid().ToString("B");
            WorkFlowConstruct aMeta = new WorkFlowConstruct { ParentID = MetaWorkflowsFolderID, Name = "This is a meta workflow" };
            aMeta.Items.Add(new WorkFlowItemConstruct { AgentID = anAgentID, ConstructID = aTask.ID, ConstructType = aTask.Type });
            aData.CreateRecord(aMeta);

            Assert.NotNull(aData.GetRecord(MetaWorkflowsFolderID, ConstructType.Folder));
            WorkFlowConstruct aStored = (WorkFlowConstruct)Assert.Single(aData.GetConstructsByParentID(ConstructType.Workflow, MetaWorkflowsFolderID));
            Assert.Equal(aMeta.ID, aStored.ID);
            Assert.NotEqual(DateTime.MinValue, aStored.LastModifiedOn);
            WorkFlowItemConstruct anItem = Assert.Single(aStored.Items);
            Assert.Equal(new[] { anAgentID, aTask.ID }, new[] { anItem.AgentID, anItem.ConstructID });
            Assert.Equal(ConstructType.Task, anItem.ConstructType);
        }
    }
}
