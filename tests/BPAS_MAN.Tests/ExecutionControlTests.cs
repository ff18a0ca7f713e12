/*
 * Checks that nine run, stop, pause and resume calls made through the service client from an
 * administrator session each answer with LicenseViolation.
 */
using System;

using Xunit;

using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;

namespace BPAS_MAN.Tests
{
    [Collection("Database")]
    public class ExecutionControlTests : IClassFixture<SessionServer>
    {
        private readonly SessionServer m_Server;

        public ExecutionControlTests(SessionServer Server)
        {
            m_Server = Server;
        }

        [Fact]
        public void RunStopPauseAndResumeAnswerWithTheLicenceRefusal()
        {
            String aSessionID = m_Server.Open("Administrator", "admin").SessionID;
            IBPAManagementService aClient = m_Server.Client();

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

            // These calls answer LicenseViolation, not the InvalidLicense that the copy and export
            // handlers return.
            Assert.All(aResponses, aResponse => Assert.Equal(ResponseResultTypes.LicenseViolation, aResponse.ResponseResultType));
        }
    }
}
