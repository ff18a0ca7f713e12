/*
 * Starts a ManagementServer from a prepared data folder and checks what it prints and answers,
 * once for a normal start on each store and once for a schema version that does not match. Each
 * test lays the database anew and writes its own data folder, so it runs without a fixture.
 * Console output is captured before the server starts so its status lines can be asserted on.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;

using Xunit;

using BelveNex.BPAServer.Management;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;

namespace BPAS_MAN.Tests
{
    [Collection("Database")]
    public class StartTests
    {
        [Theory]
        [InlineData(DataStoreType.MySQL)]
        [InlineData(DataStoreType.PostgreSQLORM)]
        public void StartOpensTheServiceAndAClientGetsTheLicenceAnswer(DataStoreType DataStore)
        {
            TestDatabase.Reset();
            // Both stores are laid anew whichever one the server will use.
            TestDatabase.ResetPostgreSQL();
            ManagementServerPropertiesConstruct aProperties = TestDatabase.UseDataFolder(DataStore);
            StringWriter anOutput = CaptureConsole();

            ManagementServer aServer = new ManagementServer();
            aServer.Start();
            try
            {
                // Start has returned, so the server is expected to have printed its ready line
                // already.
                Assert.Contains("online and fully operational", anOutput.ToString());

                ChannelFactory<IBPAManagementService> aFactory = new ChannelFactory<IBPAManagementService>(new NetTcpBinding(SecurityMode.None),
                    String.Format("net.tcp://localhost:{0}/BPAManagementService", aProperties.ManagementServerPort));
                IBPAManagementService aClient = aFactory.CreateChannel();
                OpenSessionRequestMessage aRequest = new OpenSessionRequestMessage { ClientType = ClientType.Admin, Username = "Administrator", Password = "admin" };

                OpenSessionResponseMessage aResponse = aClient.OpenSession(aRequest);

                // The request is refused for lack of licences, yet the administrator still gets a
                // session ID.
                Assert.Equal(ConnectionRefusedReason.NoLicensesAvailable, aResponse.ConnectionRefusedReason);
                Assert.Equal(AuthenticationResult.NoLicenseFoundAdminUser, aResponse.AuthenticationResultCode);
                Assert.False(String.IsNullOrEmpty(aResponse.SessionID));
                aFactory.Close();
            }
            finally
            {
                aServer.Stop();
            }
        }

        [Fact]
        public void ADifferentSchemaVersionStopsTheStart()
        {
            TestDatabase.Reset();
            // Execute turns on ANSI_QUOTES, so the double-quoted column name works on MySQL; any
            // stored version different from the server's expected one triggers the mismatch.
            TestDatabase.Execute("UPDATE bpasystem SET \"SchemaVersion\" = '21.0.0.1'");
            TestDatabase.UseDataFolder();
            StringWriter anOutput = CaptureConsole();

            ManagementServer aServer = new ManagementServer();
            // Start runs on its own thread so the test can watch the console and call Stop while
            // it runs.
            Thread aStart = new Thread(aServer.Start);
            aStart.Start();
            // Waits up to 30 seconds for the mismatch line; the wait's result is not used, the
            // assertions below decide.
            SpinWait.SpinUntil(() => anOutput.ToString().Contains("Schema version mismatch"), 30000);
            aServer.Stop();

            // Start must return within 10 seconds after Stop, and the server must never have
            // reported itself ready.
            Assert.True(aStart.Join(10000));
            Assert.Contains("Schema version mismatch", anOutput.ToString());
            Assert.DoesNotContain("online and fully operational", anOutput.ToString());
        }

        private static StringWriter CaptureConsole()
        {
            StringWriter anOutput = new StringWriter();
            // The server writes from its own threads while the test reads, so the writer is
            // wrapped as synchronized; standard error goes to the same writer as standard output.
            TextWriter aWriter = TextWriter.Synchronized(anOutput);
            Console.SetOut(aWriter);
            Console.SetError(aWriter);
            return anOutput;
        }
    }
}
