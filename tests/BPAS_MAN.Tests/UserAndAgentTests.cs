/*
 * Checks user, agent and construct handling, name numbering, folder lookup, snapshot trimming and
 * session timeouts against one shared running server. Service calls run on an unlicensed
 * administrator session over net.tcp, HTTP and REST, and each is expected to change nothing.
 * Records are created directly through the fixture's data manager with upper-case IDs from NewID.
 * Private server methods are called through TestDatabase.Invoke, and the server properties object
 * is reached through its private field. Tests that change shared settings set them back, because
 * the fixture's server and database carry on to the next test.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;

using Xunit;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    [Collection("Database")]
    public class UserAndAgentTests : IClassFixture<SessionServer>
    {
        /// <summary>
        /// The built-in administrator's ID, used to attribute direct record updates.
        /// </summary>
        private const String AdministratorID = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";
        private readonly SessionServer m_Server;

        public UserAndAgentTests(SessionServer Server)
        {
            m_Server = Server;
        }

        private static String NewID()
        {
            // A braced GUID in upper case, so IDs here differ in case from those made with plain
            // ToString("B").
            return Guid.NewGuid().ToString("B").ToUpper();
        }

        [Fact]
        public void TheHandlersAnswerOverNetTcpHttpAndRestWithTheLicenceRefusal()
        {
            String aSessionID = m_Server.Open("Administrator", "admin").SessionID;
            IBPAManagementService aClient = m_Server.Client();
            FolderConstruct aFolder = new FolderConstruct { ID = NewID(), Name = "Staff", ParentID = ItemFactory.UsersRootFolderID };
            // Created straight in the database, since the unlicensed session cannot create it
            // through the service.
            m_Server.Data.CreateRecord(aFolder);

            foreach (IBPAManagementService aChannel in new[] { aClient, m_Server.Client(true) })
            {
                // Each transport adds a user with a new ID but the same name.
                ModifyUserRequestMessage aRequest = new ModifyUserRequestMessage { SessionID = aSessionID, Action = ActionType.Add, User = new UserConstruct { ID = NewID(), Name = "grace", ParentID = aFolder.ID } };
                ModifyUserResponseMessage aResponse = aChannel.ModifyUser(aRequest);
                // The call reports success yet returns no user.
                Assert.True(aResponse.ResponseResult);
                Assert.Null(aResponse.User);
            }
            // Neither add stored a user named "grace".
            Assert.Null(m_Server.Data.GetUserByUsername("grace"));
            // Each create returns no construct without a licence.
            Assert.Null(aClient.ModifyUserGroup(new ModifyUserGroupRequestMessage { SessionID = aSessionID, Action = ActionType.Create, UserGroup = new UserGroupConstruct { Name = "Ops", ParentID = ItemFactory.UserGroupsRootFolderID } }).UserGroup);
            Assert.Null(aClient.ModifyAgent(new ModifyAgentRequestMessage { SessionID = aSessionID, Action = ActionType.Create, Agent = new AgentConstruct { Name = "web1", ParentID = ItemFactory.AgentsRootFolderID } }).Agent);
            Assert.Null(aClient.ModifyAgentGroup(new ModifyAgentGroupRequestMessage { SessionID = aSessionID, Action = ActionType.Create, AgentGroup = new AgentGroupConstruct { Name = "Web", ParentID = ItemFactory.AgentGroupRootFolderID } }).AgentGroup);
            Assert.Null(aClient.ModifyServerProperties(new ModifyServerPropertiesRequestMessage { SessionID = aSessionID, Action = ActionType.AddRecord }).ServerProperties);

            RenameConstructResponseMessage aRename = aClient.RenameConstruct(new RenameConstructRequestMessage { SessionID = aSessionID, ConstructID = aFolder.ID, NewName = "People" });
            // Rename, fetch and delete answer in different ways: LicenseInvalid, an empty list and
            // LicenseError.
            Assert.Equal(ResponseResultTypes.LicenseInvalid, aRename.ResponseResultType);
            ModifyConstructInfosRequestMessage anInfos = new ModifyConstructInfosRequestMessage { SessionID = aSessionID, Action = ActionType.Fetch };
            anInfos.ConstructInfos.Add(new AutomationObjectInfoConstruct(aFolder));
            Assert.Empty(aClient.ModifyConstructInfos(anInfos).ConstructInfos);
            ModifyConstructsRequestMessage aDelete = new ModifyConstructsRequestMessage { SessionID = aSessionID, Action = ActionType.Delete };
            aDelete.Constructs.Add(aFolder);
            Assert.Equal(ResponseResultTypes.LicenseError, aClient.ModifyConstructs(aDelete).ResponseResultType);

            ServerPropertiesConstruct aProperties = m_Server.Data.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
            aProperties.AttemptCount = 99;
            // A changed AttemptCount sent through the service must not reach the stored
            // properties.
            aClient.ModifyServerPropertiesRequested(new ModifyServerPropertiesRequestMessage { SessionID = aSessionID, ServerProperties = aProperties });
            Assert.NotEqual(99, m_Server.Data.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID).AttemptCount);
            // The refused rename and delete leave the folder stored under its first name.
            Assert.Equal("Staff", m_Server.Data.GetRecord(aFolder.ID, ConstructType.Folder).Name);

            using (WebClient aWeb = new WebClient())
            {
                // No proxy, so the request goes straight to the local REST port.
                aWeb.Proxy = null;
                aWeb.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The REST endpoint takes the request as JSON, with the action given as the enum's
                // number.
                String aReply = aWeb.UploadString(String.Format("http://localhost:{0}/BPAManagementService/ModifyAgent", m_Server.Properties.RESTPort),
                    "{\"SessionID\":\"" + aSessionID + "\",\"Action\":2,\"Agent\":{\"Name\":\"web2\",\"ParentID\":\"" + ItemFactory.AgentsRootFolderID + "\"}}");
                // The REST reply has the same shape as the other transports: success with no
                // agent.
                Assert.Contains("\"Agent\":null", aReply);
                Assert.Contains("\"ResponseResult\":true", aReply);
            }
            // No call on any transport stored an agent.
            Assert.Empty(m_Server.Data.GetAllConstructs(ConstructType.Agent));
        }

        [Fact]
        public void AGloballyUniqueNameIsNumberedWhenItsTypeHasTheNameAnywhere()
        {
            FolderConstruct aFolder = new FolderConstruct { ID = NewID(), Name = "Sub", ParentID = ItemFactory.AgentGroupRootFolderID };
            m_Server.Data.CreateRecord(aFolder);
            // "Builders" sits at the root and "builders (1)" in a subfolder, so the check covers
            // all folders and ignores case.
            m_Server.Data.CreateRecord(new AgentGroupConstruct { ID = NewID(), Name = "Builders", ParentID = ItemFactory.AgentGroupRootFolderID });
            m_Server.Data.CreateRecord(new AgentGroupConstruct { ID = NewID(), Name = "builders (1)", ParentID = aFolder.ID });
            // A user with the name "Testers", which is a different type from agent groups.
            TestDatabase.AddUser(m_Server.Data, "Testers");

            // With "Builders" and "builders (1)" taken among agent groups, the next free number is
            // 2.
            Assert.Equal("Builders (2)", TestDatabase.Invoke<String>(m_Server.Server, "FindGloballyUniqueName", "Builders", ConstructType.AgentGroup));
            // Only constructs of the requested type count, so the user's name does not block it.
            Assert.Equal("Testers", TestDatabase.Invoke<String>(m_Server.Server, "FindGloballyUniqueName", "Testers", ConstructType.AgentGroup));
        }

        [Fact]
        public void TheFoldersLinkedToAUserAreFoundByTheirIDs()
        {
            // The four folder IDs are new IDs with no stored folders behind them; the lookup is
            // expected to work from the user's fields alone.
            UserConstruct aUser = new UserConstruct { ID = NewID(), Name = "heidi", ParentID = ItemFactory.UsersRootFolderID, WorkflowFolderID = NewID(), TaskFolderID = NewID(), ConditionFolderID = NewID(), ProcessFolderID = NewID() };
            m_Server.Data.CreateRecord(aUser);

            Dictionary<String, UserConstruct> aFolderIDToUser = TestDatabase.Invoke<Dictionary<String, UserConstruct>>(m_Server.Server, "GetFolderIDToUser");

            foreach (String aFolderID in new[] { aUser.WorkflowFolderID, aUser.TaskFolderID, aUser.ConditionFolderID, aUser.ProcessFolderID })
                Assert.Equal(aUser.ID, aFolderIDToUser[aFolderID].ID);
            // The user's parent folder is not one of its linked folders, so it is no key.
            Assert.False(aFolderIDToUser.ContainsKey(ItemFactory.UsersRootFolderID));
        }

        [Fact]
        public void TrimSnapshotsKeepsTheStoredVersionTrimValueOfRevisionsOfAConstruct()
        {
            WorkFlowConstruct aWorkflow = new WorkFlowConstruct { ID = NewID(), Name = "Nightly", ParentID = ItemFactory.WorkflowsRootFolderID };
            m_Server.Data.CreateRecord(aWorkflow);
            // Four updates after the create; the count below shows each update stores one
            // snapshot.
            for (Int32 i = 0; i < 4; i++)
            {
                aWorkflow.Notes = i.ToString();
                m_Server.Data.UpdateRecord(aWorkflow, AdministratorID);
            }
            ServerPropertiesConstruct aProperties = m_Server.Data.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
            aProperties.VersionTrimValue = 2;
            // Keep only the latest two snapshots of each construct.
            m_Server.Data.UpdateRecord(aProperties, AdministratorID);

            BPAServerDataManager aData = new BPAServerDataManager();
            aData.LoadDataAdapter(DataStoreType.MySQL, TestDatabase.ConnectionString);
            Assert.Equal(4, aData.GetConstructSnapshotInfos(aWorkflow.ID, AdministratorID).Count);
            // Trimming drops the older snapshots until two are left, so four become two.
            aData.TrimSnapshots();

            Assert.Equal(2, aData.GetConstructSnapshotInfos(aWorkflow.ID, AdministratorID).Count);
            // Sets the trim value back to 0 so later tests on the shared fixture do not run with
            // it set to 2.
            aProperties.VersionTrimValue = 0;
            m_Server.Data.UpdateRecord(aProperties, AdministratorID);
        }

        [Fact]
        public void ASessionWhoseTimeoutIsTurnedOffIsNotClosedWhenIdle()
        {
            String aTimedID = m_Server.Open("Administrator", "admin").SessionID;
            String anUntimedID = m_Server.Open("Administrator", "admin").SessionID;
            // The server objects behind the two session IDs, found by the private FindSession.
            BPAManagementServerSession aTimed = TestDatabase.Invoke<BPAManagementServerSession>(m_Server.Server, "FindSession", aTimedID);
            BPAManagementServerSession anUntimed = TestDatabase.Invoke<BPAManagementServerSession>(m_Server.Server, "FindSession", anUntimedID);
            // The field is private to ServerBase, and GetField on a subclass does not return a
            // base class's private fields. This is the live properties object, so changing it
            // changes what the server uses.
            ServerPropertiesConstruct aProperties = (ServerPropertiesConstruct)typeof(ServerBase).GetField("m_ServerProperties", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_Server.Server);
            Int32 aPeriod = aProperties.TimeoutPeriod;

            // Turning the timeout on and then off should leave the untimed session with no timer.
            TestDatabase.Invoke<Object>(m_Server.Server, "TurnOnSessionTimeout", anUntimed);
            TestDatabase.Invoke<Object>(m_Server.Server, "TurnOffSessionTimeout", anUntimed);
            // With a period of 0, the timer turned on for the timed session comes due right away.
            aProperties.TimeoutPeriod = 0;
            TestDatabase.Invoke<Object>(m_Server.Server, "TurnOnSessionTimeout", aTimed);
            // The untimed session's timeout is off, so a reset is expected not to start a timer,
            // even with the period at 0.
            TestDatabase.Invoke<Object>(m_Server.Server, "ResetSessionTimeout", anUntimed);
            // Restores the saved period now that the timed session's timer has started.
            aProperties.TimeoutPeriod = aPeriod;

            IBPAManagementService aClient = m_Server.Client();
            // Waits up to 5 seconds (50 steps of 100 ms) for the timed session's timer to be
            // cleared.
            for (Int32 i = 0; i < 50 && aTimed.TimeoutTimer != null; i++)
                Thread.Sleep(100);
            // The idle session timed out and got exactly one close message; the untimed one got
            // none and still has no timer.
            Assert.Single(aClient.QueryMessageQueue(new QueryMessageQueueRequestMessage { SessionID = aTimedID }).CloseSessionMessages);
            Assert.Empty(aClient.QueryMessageQueue(new QueryMessageQueueRequestMessage { SessionID = anUntimedID }).CloseSessionMessages);
            Assert.Null(anUntimed.TimeoutTimer);
        }
    }
}
