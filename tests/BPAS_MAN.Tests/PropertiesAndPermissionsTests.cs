/*
 * Tests the handlers and server methods behind properties, exclusions and permissions, on the
 * shared SessionServer fixture. The first test sends create, read and get requests over two
 * service clients and one raw REST POST. It expects the licence refusal or an empty reply, with
 * nothing stored. The other tests write constructs straight into the data store with Store and
 * call the server's composite and validation methods by name. In the composite tests, each
 * result's InheritancePath field or ConstructID shows which owner a property group or exclusion
 * period came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Xunit;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    [Collection("Database")]
    public class PropertiesAndPermissionsTests : IClassFixture<SessionServer>
    {
        /// <summary>
        /// The server's own properties ID; rows parented to it serve as the server-wide defaults in
        /// the composite tests.
        /// </summary>
        private const String ServerID = BPAServerDataManager.BPASERVERPROPERTIESGUID;
        private readonly SessionServer m_Server;

        public PropertiesAndPermissionsTests(SessionServer Server)
        {
            m_Server = Server;
        }

        private static String NewID()
        {
            // IDs are upper-case braced GUIDs; the last test lower-cases one to show that the
            // group lookup ignores case.
            return Guid.NewGuid().ToString("B").ToUpper();
        }

        private T Store<T>(T Construct) where T : ObjectConstruct
        {
            // An ID already set is kept, and only a null one gets a new GUID, so callers may pick
            // IDs they need to refer to.
            Construct.ID = Construct.ID ?? NewID();
            m_Server.Data.CreateRecord(Construct);
            return Construct;
        }

        [Fact]
        public void TheHandlersAnswerOverNetTcpHttpAndRestWithTheLicenceRefusal()
        {
            String aSessionID = m_Server.Open("Administrator", "admin").SessionID;
            IBPAManagementService aClient = m_Server.Client();

            foreach (IBPAManagementService aChannel in new[] { aClient, m_Server.Client(true) })
            {
                // A new row on each pass, so the second channel does not reuse the first one's ID.
                TaskPropertiesConstruct aDefaults = new TaskPropertiesConstruct { ID = NewID(), ParentID = ServerID, LogonPropertiesSpecified = true, LogonUsername = "svc" };
                // Create reports ResponseResult true yet returns no properties; the check at the
                // end of the loop shows nothing was saved under the server.
                ModifyTaskPropertiesResponseMessage aTask = aChannel.ModifyTaskProperties(new ModifyTaskPropertiesRequestMessage { SessionID = aSessionID, Action = ActionType.Create, UnsecureCredentials = true, TaskProperties = aDefaults });
                Assert.True(aTask.ResponseResult);
                Assert.Null(aTask.TaskProperties);
                // Reading system permissions is refused with InvalidLicense on both channels.
                Assert.Equal(ResponseResultTypes.InvalidLicense, aChannel.ModifySystemPermissions(new ModifySystemPermissionsRequestMessage { SessionID = aSessionID, Action = ActionType.Read }).ResponseResultType);
                Assert.DoesNotContain(m_Server.Data.GetConstructsByParentID(ConstructType.TaskProperties, ServerID), p => p.ID == aDefaults.ID);
            }

            // Get, Add and Get with empty constructs all come back with null properties.
            Assert.Null(aClient.ModifyWorkflowProperties(new ModifyWorkflowPropertiesRequestMessage { SessionID = aSessionID, Action = ActionType.Get, WorkflowProperties = new WorkflowPropertiesConstruct(), ServerID = ServerID }).WorkflowProperties);
            Assert.Null(aClient.ModifyAgentProperties(new ModifyAgentPropertiesRequestMessage { SessionID = aSessionID, Action = ActionType.Add, AgentProperties = new AgentPropertiesConstruct { ParentID = ServerID } }).AgentProperties);
            Assert.Null(aClient.ModifyWorkflowItemProperties(new ModifyWorkflowItemPropertiesRequestMessage { SessionID = aSessionID, Action = ActionType.Get, WorkflowItemProperties = new WorkflowItemPropertiesConstruct(), ServerID = ServerID }).WorkflowItemProperties);
            ModifyItemPermissionsRequestMessage aPermissions = new ModifyItemPermissionsRequestMessage { SessionID = aSessionID, Action = ActionType.Get };
            // One query entry naming the workflows root; the reply's list is expected to be empty.
            aPermissions.ItemPermissions.Add(new ItemPermissionsConstruct { ConstructID = ItemFactory.WorkflowsRootFolderID });
            Assert.Empty(aClient.ModifyItemPermissions(aPermissions).ItemPermissions);
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.ModifyApiPermissions(new ModifyApiPermissionsRequestMessage { SessionID = aSessionID, Action = ActionType.Read }).ResponseResultType);
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.ModifyItemExclusions(new ModifyItemExclusionsRequestMessage { SessionID = aSessionID, Action = ActionType.Read, ConstructID = ServerID }).ResponseResultType);
            // The folder list is refused but still returns a non-null, empty Folders collection.
            GetAllFoldersResponseMessage aFolders = aClient.GetAllFolders(new GetAllFoldersRequestMessage { SessionID = aSessionID });
            Assert.Equal(ResponseResultTypes.InvalidLicense, aFolders.ResponseResultType);
            Assert.Empty(aFolders.Folders);
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.GetFolderContents(new GetFolderContentsRequestMessage { SessionID = aSessionID, FolderID = ItemFactory.WorkflowsRootFolderID }).ResponseResultType);

            using (WebClient aWeb = new WebClient())
            {
                // The proxy is cleared so the localhost request goes straight to the service.
                aWeb.Proxy = null;
                aWeb.Headers[HttpRequestHeader.ContentType] = "application/json";
                String aReply = aWeb.UploadString(String.Format("http://localhost:{0}/BPAManagementService/ModifyItemExclusions", m_Server.Properties.RESTPort),
                    "{\"SessionID\":\"" + aSessionID + "\",\"Action\":0,\"ConstructID\":\"" + ServerID + "\"}");
                // Over REST the refusal keeps its result type as an integer and an empty
                // ItemExclusions array.
                Assert.Contains("\"ResponseResultType\":" + (Int32)ResponseResultTypes.InvalidLicense, aReply);
                Assert.Contains("\"ItemExclusions\":[]", aReply);
            }
        }

        [Fact]
        public void CompositePropertiesTakeTheItemsOwnGroupsOverTheServerDefaultsAndSaySoInTheirPaths()
        {
            String aTaskID = NewID(), anAgentID = NewID(), aWorkflowID = NewID(), anItemID = NewID();
            // Server defaults specify the logon and priority groups.
            Store(new TaskPropertiesConstruct { ParentID = ServerID, LogonPropertiesSpecified = true, LogonUsername = "svc", PriorityPropertiesSpecified = true });
            // The task's own row specifies only logon, so logon comes from it and priority falls
            // back to the server.
            Store(new TaskPropertiesConstruct { ParentID = aTaskID, LogonPropertiesSpecified = true, LogonUsername = "alice", LogonDomain = "corp" });
            Store(new AgentPropertiesConstruct { ParentID = ServerID, SMTPPropertiesSpecified = true, ProxyPropertiesSpecified = true });
            Store(new AgentPropertiesConstruct { ParentID = anAgentID, SMTPPropertiesSpecified = true });
            Store(new WorkflowItemPropertiesConstruct { ParentID = ServerID, OnErrorPropertiesSpecified = true, ErrorCausesPropertiesSpecified = true });
            Store(new WorkflowItemPropertiesConstruct { ParentID = aWorkflowID, DistributionPropertiesSpecified = true });
            Store(new WorkflowItemPropertiesConstruct { ParentID = anItemID, OnErrorPropertiesSpecified = true });

            // Arguments are the task, agent, workflow and server IDs and a null prototype; no
            // task-properties rows exist for the agent or workflow.
            TaskPropertiesConstruct aTask = TestDatabase.Invoke<TaskPropertiesConstruct>(m_Server.Server, "GetCompositeTaskProperties", aTaskID, anAgentID, aWorkflowID, ServerID, null);
            // Logon fields come from the task's own row, and their path is the task ID.
            Assert.Equal(new[] { "alice", "corp", aTaskID }, new[] { aTask.LogonUsername, aTask.LogonDomain, aTask.LogonPropertiesInheritancePath });
            Assert.Equal(ServerID, aTask.PriorityPropertiesInheritancePath);
            // A group specified nowhere gets an empty path rather than null.
            Assert.Equal(String.Empty, aTask.ErrorNotificationPropertiesInheritancePath);

            // The agent's own row wins for SMTP, the server supplies proxy, and SNMP, set nowhere,
            // stays empty.
            AgentPropertiesConstruct anAgent = TestDatabase.Invoke<AgentPropertiesConstruct>(m_Server.Server, "GetCompositeAgentProperties", anAgentID, aWorkflowID, ServerID, null);
            Assert.Equal(new[] { anAgentID, ServerID, String.Empty }, new[] { anAgent.SMTPPropertiesInheritancePath, anAgent.ProxyPropertiesInheritancePath, anAgent.SNMPPropertiesInheritancePath });

            WorkflowItemPropertiesConstruct anItem = TestDatabase.Invoke<WorkflowItemPropertiesConstruct>(m_Server.Server, "GetCompositeWorkflowItemProperties", anItemID, aWorkflowID, ServerID, null);
            // Three levels: the item supplies on-error, the workflow distribution and the server
            // error causes; the item's on-error shadows the server's.
            Assert.Equal(new[] { anItemID, aWorkflowID, ServerID }, new[] { anItem.OnErrorPropertiesInheritancePath, anItem.DistributionPropertiesInheritancePath, anItem.ErrorCausesPropertiesInheritancePath });

            // When the caller's prototype already specifies on-error, that group's path comes back
            // empty instead of the item's ID.
            WorkflowItemPropertiesConstruct aPrototype = new WorkflowItemPropertiesConstruct { OnErrorPropertiesSpecified = true };
            Assert.Equal(String.Empty, TestDatabase.Invoke<WorkflowItemPropertiesConstruct>(m_Server.Server, "GetCompositeWorkflowItemProperties", anItemID, aWorkflowID, ServerID, aPrototype).OnErrorPropertiesInheritancePath);
        }

        [Fact]
        public void CompositeExclusionsIncludeTheFoldersPeriodsOnlyWhenAsked()
        {
            // Two nested folders under the tasks root, with the task in the inner one.
            FolderConstruct aFolder = Store(new FolderConstruct { Name = "Nightly", ParentID = ItemFactory.TasksRootFolderID });
            FolderConstruct aSubfolder = Store(new FolderConstruct { Name = "Backups", ParentID = aFolder.ID });
            TaskConstruct aTask = Store(new TaskConstruct { Name = "Copy", ParentID = aSubfolder.ID });
            // One identical period per owner, so each result's ConstructID shows where it came
            // from.
            foreach (String anOwnerID in new[] { aTask.ID, aFolder.ID, aSubfolder.ID, ServerID })
                Store(new ExclusionPeriod { ConstructID = anOwnerID, Start = new DateTime(2024, 12, 24), End = new DateTime(2024, 12, 27) });

            // Arguments are the task ID, null, the server ID, the include-folders flag and the
            // type; without folders only the task's and the server's periods come back.
            List<ExclusionPeriod> anOwn = TestDatabase.Invoke<List<ExclusionPeriod>>(m_Server.Server, "GetCompositeExclusions", aTask.ID, null, ServerID, false, ConstructType.Task);
            List<ExclusionPeriod> aWithFolders = TestDatabase.Invoke<List<ExclusionPeriod>>(m_Server.Server, "GetCompositeExclusions", aTask.ID, null, ServerID, true, ConstructType.Task);

            Assert.Equal(new[] { aTask.ID, ServerID }.OrderBy(i => i), anOwn.Select(e => e.ConstructID).Distinct().OrderBy(i => i));
            // With the flag both enclosing folders are added, the outer one too, so the walk goes
            // past the immediate parent.
            Assert.Equal(new[] { aTask.ID, aFolder.ID, aSubfolder.ID, ServerID }.OrderBy(i => i), aWithFolders.Select(e => e.ConstructID).Distinct().OrderBy(i => i));
        }

        [Fact]
        public void ValidateSystemPermissionActionRefusesWhatTheCodeRefuses()
        {
            // The first stored system permissions row is taken as the existing row whose ID and
            // GroupID the cases below reuse.
            SystemPermissionsConstruct anAdministrators = m_Server.Data.GetAllSystemPermissions().First();
            UserConstruct aUser = TestDatabase.AddUser(m_Server.Data, "ivan");

            // Starts each call from a successful response; the return value must match
            // ResponseResult, with InvalidParameter on refusal and Success otherwise.
            Func<SystemPermissionsConstruct, ActionType, Boolean> aValidate = (aPermission, anAction) =>
            {
                ModifySystemPermissionsResponseMessage aResponse = new ModifySystemPermissionsResponseMessage { ResponseResult = true };
                Boolean aValid = TestDatabase.Invoke<Boolean>(m_Server.Server, "ValidateSystemPermissionAction", aResponse, aPermission, anAction);
                Assert.Equal(aValid, aResponse.ResponseResult);
                Assert.Equal(aValid ? ResponseResultTypes.Success : ResponseResultTypes.InvalidParameter, aResponse.ResponseResultType);
                return aValid;
            };

            // Create accepts a new ID for an existing user that has no row yet.
            Assert.True(aValidate(new SystemPermissionsConstruct { ID = NewID(), GroupID = aUser.ID }, ActionType.Create));
            // Create refuses an ID already in use.
            Assert.False(aValidate(new SystemPermissionsConstruct { ID = anAdministrators.ID, GroupID = aUser.ID }, ActionType.Create));
            // Create refuses a group that already has a row.
            Assert.False(aValidate(new SystemPermissionsConstruct { ID = NewID(), GroupID = anAdministrators.GroupID }, ActionType.Create));
            // Create refuses a group ID that names nothing stored.
            Assert.False(aValidate(new SystemPermissionsConstruct { ID = NewID(), GroupID = NewID() }, ActionType.Create));
            // Create refuses a row with no ID.
            Assert.False(aValidate(new SystemPermissionsConstruct { GroupID = aUser.ID }, ActionType.Create));
            // Update accepts the row unchanged but refuses moving it to another group.
            Assert.True(aValidate(new SystemPermissionsConstruct { ID = anAdministrators.ID, GroupID = anAdministrators.GroupID }, ActionType.Update));
            Assert.False(aValidate(new SystemPermissionsConstruct { ID = anAdministrators.ID, GroupID = aUser.ID }, ActionType.Update));
            // Delete accepts a new ID and no group.
            Assert.True(aValidate(new SystemPermissionsConstruct { ID = NewID() }, ActionType.Delete));
        }

        [Fact]
        public void AnItemsPermissionsAreReadBackAllTogetherAndForOneGroup()
        {
            String anItemID = NewID(), anOperators = NewID(), anAuditors = NewID();
            Store(new ItemPermissionsConstruct { ConstructID = anItemID, GroupID = anOperators, Permissions = new List<ItemPermissionType> { ItemPermissionType.Execute } });
            Store(new ItemPermissionsConstruct { ConstructID = anItemID, GroupID = anAuditors, Permissions = new List<ItemPermissionType> { ItemPermissionType.View } });
            // A row for another item, which the per-item reads must leave out.
            Store(new ItemPermissionsConstruct { ConstructID = NewID(), GroupID = anAuditors, Permissions = new List<ItemPermissionType> { ItemPermissionType.FullControl } });

            Assert.Equal(new[] { anAuditors, anOperators }.OrderBy(i => i), m_Server.Data.GetAllItemPermissionsForItem(anItemID).Select(p => p.GroupID).OrderBy(i => i));
            // The group ID is lower-cased here, yet the lookup still finds the row stored in upper
            // case.
            Assert.Equal(ItemPermissionType.View, Assert.Single(m_Server.Data.GetItemPermissionsByItemAndGroup(anItemID, anAuditors.ToLower()).Permissions));
            // A group with no row on the item yields null.
            Assert.Null(m_Server.Data.GetItemPermissionsByItemAndGroup(anItemID, NewID()));
        }
    }
}
