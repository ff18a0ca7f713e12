/*
 * Tests how credentials and vault connections are stored, read, listed, changed, deleted and
 * checked for unique names. The first test goes through the service client and checks that an Add
 * through each handler returns no items and stores nothing. The other tests use a data manager
 * directly. The theory runs once with the fixture's own data manager and once with a fresh manager
 * on a PostgreSQL database that is reset first. The uniqueness test calls two server methods by
 * name.
 */
using System;
using System.Linq;

using Xunit;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    /// <summary>
    /// Shares the database collection and one SessionServer across these tests, so records made
    /// here persist between them.
    /// </summary>
    [Collection("Database")]
    public class CredentialTests : IClassFixture<SessionServer>
    {
        private const String AdministratorID = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";
        private readonly SessionServer m_Server;

        public CredentialTests(SessionServer Server)
        {
            m_Server = Server;
        }

        [Fact]
        public void TheCredentialAndVaultConnectionHandlersStopAtTheLicenceCheck()
        {
            String aSessionID = m_Server.Open("Administrator", "admin").SessionID;
            IBPAManagementService aClient = m_Server.Client();
            CredentialConstruct aCredential = new CredentialConstruct { ID = Guid.NewGuid().ToString("B"), Name = "refused", AllowedUsers = ItemFactory.UsersRootFolderID };
            VaultConnectionConstruct aVaultConnection = new VaultConnectionConstruct { ID = Guid.NewGuid().ToString("B"), Name = "refused" };

            // Each Add goes through its handler from an open administrator session.
            ModifyCredentialsResponseMessage aCredentials = aClient.ModifyCredentials(new ModifyCredentialsRequestMessage { SessionID = aSessionID, Action = ActionType.Add, Credential = aCredential });
            ModifyVaultConnectionsResponseMessage aVaultConnections = aClient.ModifyVaultConnections(new ModifyVaultConnectionsRequestMessage { SessionID = aSessionID, Action = ActionType.Add, VaultConnection = aVaultConnection });

            // Both responses list nothing, and neither ID can be read from the store afterwards.
            Assert.Empty(aCredentials.Credentials);
            Assert.Empty(aVaultConnections.VaultConnections);
            Assert.Null(m_Server.Data.GetObjectConstruct(aCredential.ID, ConstructType.Credential));
            Assert.Null(m_Server.Data.GetObjectConstruct(aVaultConnection.ID, ConstructType.VaultConnection));
        }

        [Theory]
        [InlineData(DataStoreType.MySQL)]
        [InlineData(DataStoreType.PostgreSQLORM)]
        public void CredentialsAndVaultConnectionsAreStoredReadListedChangedAndDeleted(DataStoreType DataStore)
        {
            BPAServerDataManager aData = m_Server.Data;
            // Only the PostgreSQL case swaps the data manager: the database is reset, and a new
            // manager is loaded with the PostgreSQL adapter and connection string; the MySQL case
            // keeps the fixture's manager.
            if (DataStore == DataStoreType.PostgreSQLORM)
            {
                TestDatabase.ResetPostgreSQL();
                aData = new BPAServerDataManager();
                aData.LoadDataAdapter(DataStore, TestDatabase.PostgreSQLConnectionString);
            }
            CredentialConstruct aCredential = new CredentialConstruct { ID = Guid.NewGuid().ToString("B"), Name = "database", AllowedUsers = ItemFactory.UsersRootFolderID, Value = "secret", Comment = "the reports database" };
            VaultConnectionConstruct aVaultConnection = new VaultConnectionConstruct { ID = Guid.NewGuid().ToString("B"), Name = "vault" };
            aData.CreateRecord(aCredential);
            aData.CreateRecord(aVaultConnection);

            CredentialConstruct aRead = Assert.IsType<CredentialConstruct>(aData.GetObjectConstruct(aCredential.ID, ConstructType.Credential));
            Assert.Equal(new[] { "database", ItemFactory.UsersRootFolderID, "secret", "the reports database" }, new[] { aRead.Name, aRead.AllowedUsers, aRead.Value, aRead.Comment });
            Assert.Equal("vault", Assert.IsType<VaultConnectionConstruct>(aData.GetObjectConstruct(aVaultConnection.ID, ConstructType.VaultConnection)).Name);
            // Asking for a credential's ID as a vault connection gives null, and each listing
            // holds only its own kind.
            Assert.Null(aData.GetObjectConstruct(aCredential.ID, ConstructType.VaultConnection));
            Assert.Contains(aCredential.ID, aData.GetAllCredentialConstructs().Select(c => c.ID));
            Assert.DoesNotContain(aVaultConnection.ID, aData.GetAllCredentialConstructs().Select(c => c.ID));
            Assert.Contains(aVaultConnection.ID, aData.GetAllVaultConnectionConstructs().Select(c => c.ID));

            // The copy read back is changed and saved, not the original credential object; the
            // vault connection is saved from its original object.
            aRead.Value = "changed";
            aVaultConnection.Name = "renamed vault";
            aData.UpdateRecord(aRead, AdministratorID);
            aData.UpdateRecord(aVaultConnection, AdministratorID);
            Assert.Equal("changed", ((CredentialConstruct)aData.GetObjectConstruct(aCredential.ID, ConstructType.Credential)).Value);
            Assert.Equal("renamed vault", ((VaultConnectionConstruct)aData.GetAllVaultConnectionConstructs().Single(c => c.ID == aVaultConnection.ID)).Name);

            // Deleted with an empty user and false as the last argument; after that, neither ID
            // appears in its listing.
            aData.DeleteRecord(aCredential.ID, ConstructType.Credential, "", false);
            aData.DeleteRecord(aVaultConnection.ID, ConstructType.VaultConnection, "", false);
            Assert.DoesNotContain(aCredential.ID, aData.GetAllCredentialConstructs().Select(c => c.ID));
            Assert.DoesNotContain(aVaultConnection.ID, aData.GetAllVaultConnectionConstructs().Select(c => c.ID));
        }

        [Fact]
        public void ANameMayBeTakenOnlyOnceAmongTheCredentialsAndOnceAmongTheVaultConnections()
        {
            CredentialConstruct aCredential = new CredentialConstruct { ID = Guid.NewGuid().ToString("B"), Name = "ftp" };
            VaultConnectionConstruct aVaultConnection = new VaultConnectionConstruct { ID = Guid.NewGuid().ToString("B"), Name = "keys" };
            m_Server.Data.CreateRecord(aCredential);
            m_Server.Data.CreateRecord(aVaultConnection);

            // A new credential with a taken name is not unique. The stored credential itself is
            // unique, so its own name doesn't count against it. "keys", held only by a vault
            // connection, is still free for a credential.
            Assert.False(TestDatabase.Invoke<Boolean>(m_Server.Server, "isCredentialUnique", new CredentialConstruct { ID = Guid.NewGuid().ToString("B"), Name = "ftp" }));
            Assert.True(TestDatabase.Invoke<Boolean>(m_Server.Server, "isCredentialUnique", aCredential));
            Assert.True(TestDatabase.Invoke<Boolean>(m_Server.Server, "isCredentialUnique", new CredentialConstruct { ID = Guid.NewGuid().ToString("B"), Name = "keys" }));
            // Vault connections mirror this: names are checked only among vault connections, so
            // "ftp", a credential's name, is free here.
            Assert.False(TestDatabase.Invoke<Boolean>(m_Server.Server, "IsVaultConnectionUnique", new VaultConnectionConstruct { ID = Guid.NewGuid().ToString("B"), Name = "keys" }));
            Assert.True(TestDatabase.Invoke<Boolean>(m_Server.Server, "IsVaultConnectionUnique", aVaultConnection));
            Assert.True(TestDatabase.Invoke<Boolean>(m_Server.Server, "IsVaultConnectionUnique", new VaultConnectionConstruct { ID = Guid.NewGuid().ToString("B"), Name = "ftp" }));
        }
    }
}
