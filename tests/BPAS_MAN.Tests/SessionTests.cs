/*
 * Provides a server started from a fresh database and a data folder with lockout and single-login
 * settings, and tests sessions against it. The SessionServer fixture resets the MySQL database,
 * writes the data folder, stores the lockout settings and only then starts the ManagementServer.
 * Tests reach the server through Client channels, whose factories are kept for Dispose to abort,
 * or read and change records through the fixture's own data manager. Open uses a throwaway
 * channel, so a session outlives the channel that opened it and its ID is reused on others. The
 * tests cover unlicensed calls, lockout, disabled users, concurrent logins and event
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

using Xunit;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Management;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;

namespace BPAS_MAN.Tests
{
    /// <summary>
    /// A server started as Program starts it, on the test database, with lockout (3 failures in 10 minutes lock for
    /// 5 minutes) and no concurrent logins; clients reach it over net.tcp or HTTP.
    /// </summary>
    public class SessionServer : IDisposable
    {
        /// <summary>
        /// The fixture's own data manager on the test database, for tests that create, read or
        /// change records without going through the service.
        /// </summary>
        public readonly BPAServerDataManager Data = new BPAServerDataManager();
        /// <summary>
        /// Holds the ports and store written to the data folder; Client builds its addresses from
        /// them.
        /// </summary>
        public readonly ManagementServerPropertiesConstruct Properties;
        public readonly ManagementServer Server;

        public SessionServer()
        {
            // The database is laid anew and the data folder written before the server object
            // exists. The lockout settings are stored before Start, so the started server runs
            // with them.
            TestDatabase.Reset();
            Properties = TestDatabase.UseDataFolder();
            Data.LoadDataAdapter(DataStoreType.MySQL, TestDatabase.ConnectionString);
            // The single server properties record, fetched by the data manager's fixed ID.
            ServerPropertiesConstruct aProperties = Data.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
            aProperties.EnableLockout = true;
            // Three failures within 10 minutes lock the account for 5 minutes, the values the
            // lockout test counts on.
            aProperties.AttemptCount = 3;
            aProperties.AttemptPeriod = 10;
            aProperties.LockoutPeriod = 5;
            aProperties.DisableConcurrentLogin = true;
            // Stored under the same ID the test classes use as AdministratorID.
            Data.UpdateRecord(aProperties, "{6AD627E8-373B-4104-81B7-9670A9D2F430}");
            Server = new ManagementServer();
            Server.Start();
        }

        /// <summary>
        /// Every channel factory handed out by Client, kept so Dispose can abort them before the
        /// server stops.
        /// </summary>
        private readonly List<ChannelFactory> m_Factories = new List<ChannelFactory>();

        public IBPAManagementService Client(Boolean Http = false)
        {
            // net.tcp runs without security, and HTTP uses the basic binding; the port comes from
            // the matching field of Properties.
            Binding aBinding = Http ? (Binding)new BasicHttpBinding() : new NetTcpBinding(SecurityMode.None);
            String anAddress = Http ? String.Format("http://localhost:{0}/BPAManagementService", Properties.HTTPPort)
                                    : String.Format("net.tcp://localhost:{0}/BPAManagementService", Properties.ManagementServerPort);
            ChannelFactory<IBPAManagementService> aFactory = new ChannelFactory<IBPAManagementService>(aBinding, anAddress);
            m_Factories.Add(aFactory);
            // The channel is left open; callers close it or leave it to Dispose.
            return aFactory.CreateChannel();
        }

        /// <summary>
        /// Opens a session on a new channel and closes that channel right away. The session stays
        /// open on the server, so the returned SessionID can be used on other channels.
        /// </summary>
        public OpenSessionResponseMessage Open(String Username, String Password, ClientType theClientType = ClientType.Admin, Boolean Http = false)
        {
            IBPAManagementService aClient = Client(Http);
            OpenSessionResponseMessage aResponse = aClient.OpenSession(new OpenSessionRequestMessage { ClientType = theClientType, Username = Username, Password = Password });
            ((ICommunicationObject)aClient).Close();
            return aResponse;
        }

        public void Dispose()
        {
            // Abort tears channels down at once without a graceful close, so a faulted channel
            // cannot throw here and keep the server from stopping.
            m_Factories.ForEach(f => f.Abort());
            Server.Stop();
        }
    }

    [Collection("Database")]
    public class SessionTests : IClassFixture<SessionServer>
    {
        /// <summary>
        /// The built-in administrator's ID, used when stored records need a user to attribute a
        /// change to.
        /// </summary>
        private const String AdministratorID = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";
        private readonly SessionServer m_Server;

        public SessionTests(SessionServer Server)
        {
            m_Server = Server;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AClientReachesTheCallsThatPassNoLicenceCheck(Boolean Http)
        {
            // Without a licence the administrator still gets a session, flagged
            // NoLicenseFoundAdminUser.
            OpenSessionResponseMessage anOpen = m_Server.Open("Administrator", "admin", ClientType.Admin, Http);
            IBPAManagementService aClient = m_Server.Client(Http);
            Assert.Equal(AuthenticationResult.NoLicenseFoundAdminUser, anOpen.AuthenticationResultCode);
            String aSessionID = anOpen.SessionID;

            // One licence key info is listed, and it is not valid.
            Assert.False(Assert.Single(aClient.GetLicenseKeyInfo(new GetLicenseKeyInfoRequestMessage { SessionID = aSessionID }).LicenseKeyInfos).IsKeyValid);
            // A made-up key is refused with a text answer rather than a fault.
            ApplyLicenseKeyResponseMessage anApply = aClient.ApplyLicenseKey(new ApplyLicenseKeyRequestMessage { SessionID = aSessionID, LicenseKey = "AAAA-BBBB" });
            Assert.False(anApply.ResponseResult);
            Assert.Equal("License key not applied", anApply.ResponseErrorText);
            GetAllAgentsResponseMessage anAgents = aClient.GetAllAgents(new GetAllAgentsRequestMessage { SessionID = aSessionID });
            Assert.True(anAgents.ResponseResult);
            // No test of this class adds an agent, and its fixture starts from a fresh database,
            // so the list is empty.
            Assert.Empty(anAgents.Agents);
            Assert.True(aClient.ValidateSystemPermission(new ValidateSystemPermissionRequestMessage { SessionID = aSessionID, UserID = AdministratorID, Operation = SystemPermissionType.ManageLicenseKeys }).Result);
            // Asks for the queue after message "0"; nothing has been queued yet for this session.
            QueryMessageQueueResponseMessage aQueue = aClient.QueryMessageQueue(new QueryMessageQueueRequestMessage { SessionID = aSessionID, LastMessageID = "0" });
            Assert.True(aQueue.ResponseResult);
            Assert.Empty(aQueue.Messages);

            aClient.CloseSession(new CloseSessionRequestMessage { SessionID = aSessionID });
            // Once the session is closed, the same ID no longer passes the session check.
            Assert.False(aClient.GetAllAgents(new GetAllAgentsRequestMessage { SessionID = aSessionID }).ResponseResult);
        }

        [Fact]
        public void AttemptCountWrongPasswordsLockTheUserOutUntilTheLockoutPeriodHasPassed()
        {
            // Creates an enabled user whose password is "pw".
            UserConstruct aUser = TestDatabase.AddUser(m_Server.Data, "carol");

            // The first two wrong passwords are plain failures.
            Assert.Equal(ConnectionRefusedReason.InvalidUser, m_Server.Open("carol", "wrong").ConnectionRefusedReason);
            Assert.Equal(ConnectionRefusedReason.InvalidUser, m_Server.Open("carol", "wrong").ConnectionRefusedReason);
            // The third failure reaches AttemptCount (3 within 10 minutes) and locks the account.
            Assert.Equal(ConnectionRefusedReason.ExcessivePasswordFailures, m_Server.Open("carol", "wrong").ConnectionRefusedReason);
            // While locked, even the right password is refused, because the lockout disabled the
            // user.
            Assert.Equal(ConnectionRefusedReason.UserConnectionsDisabled, m_Server.Open("carol", "pw").ConnectionRefusedReason);

            UserConstruct aLockedUser = (UserConstruct)m_Server.Data.GetRecord(aUser.ID, ConstructType.User);
            Assert.False(aLockedUser.Enabled);
            // Moves the lockout start 6 minutes back, past the 5-minute LockoutPeriod; the time is
            // written in UTC.
            aLockedUser.LockedOutOn = DateTime.UtcNow.AddMinutes(-6);
            m_Server.Data.UpdateRecord(aLockedUser, AdministratorID);

            // With the lockout expired, the right password is expected to get in again as an
            // unlicensed non-admin user.
            Assert.Equal(AuthenticationResult.NoLicenseFoundNonAdminUser, m_Server.Open("carol", "pw").AuthenticationResultCode);
        }

        [Fact]
        public void ADisabledUserThatWasNeverLockedOutIsRefused()
        {
            // Unlike a locked user, this one has no LockedOutOn time that could expire and let it
            // back in.
            TestDatabase.AddUser(m_Server.Data, "dave", false);

            OpenSessionResponseMessage aResponse = m_Server.Open("dave", "pw");

            Assert.Equal(ConnectionRefusedReason.UserConnectionsDisabled, aResponse.ConnectionRefusedReason);
            Assert.Equal(AuthenticationResult.Failed, aResponse.AuthenticationResultCode);
        }

        [Fact]
        public void ASecondDesignerSessionOfAUserIsRefused()
        {
            TestDatabase.AddUser(m_Server.Data, "erin");

            // DisableConcurrentLogin is on, so the first User-type session is accepted while the
            // second, with the first still open, is refused.
            Assert.Equal(AuthenticationResult.NoLicenseFoundNonAdminUser, m_Server.Open("erin", "pw", ClientType.User).AuthenticationResultCode);
            Assert.Equal(ConnectionRefusedReason.ConcurrentLoginDisabled, m_Server.Open("erin", "pw", ClientType.User).ConnectionRefusedReason);
        }

        [Fact]
        public void GeneralEventsReachOnlyTheSessionsSubscribedToTheirKind()
        {
            String aFailures = m_Server.Open("Administrator", "admin").SessionID;
            String aSuccesses = m_Server.Open("Administrator", "admin").SessionID;
            // A logging manager over the fixture's data and server, so its messages are queued on
            // that server's sessions.
            LoggingManager aLogging = new LoggingManager(m_Server.Data, m_Server.Server);
            // Each session subscribes to one event kind only.
            aLogging.ModifySubscription(aFailures, EventTypes.OperationFailed, EventSubscriptionTypes.Subscribe);
            aLogging.ModifySubscription(aSuccesses, EventTypes.OperationSuccessful, EventSubscriptionTypes.Subscribe);

            // Only the session subscribed to OperationFailed should have this event queued.
            aLogging.SendGeneralEventLoggedMessage(new GeneralEventConstruct { EventText = "it failed" }, EventTypes.OperationFailed, String.Empty);

            IBPAManagementService aClient = m_Server.Client();
            // The failures session gets exactly the sent event and the successes session gets
            // none.
            Assert.Equal("it failed", Assert.Single(aClient.QueryMessageQueue(new QueryMessageQueueRequestMessage { SessionID = aFailures }).NotifyOfGeneralEventLoggedMessages).GeneralEvent.EventText);
            Assert.Empty(aClient.QueryMessageQueue(new QueryMessageQueueRequestMessage { SessionID = aSuccesses }).NotifyOfGeneralEventLoggedMessages);
        }
    }
}
