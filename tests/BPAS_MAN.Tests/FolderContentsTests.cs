/*
 * Checks two ManagementServer behaviours against a freshly reset database: how a taken name is
 * numbered inside a folder, and what the listing of a folder's contents holds. Each test resets
 * the database, points the data folder at the MySQLORM store and makes the server. It then loads a
 * separate BPAServerDataManager on the same connection string. Records are written through that
 * separate manager and read back through the server, so every test relies on the server seeing
 * rows the other manager wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xunit;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Management;
using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    /// <summary>
    /// xUnit runs classes in one collection one after another, so these tests never share the
    /// database with another class's test running at the same time.
    /// </summary>
    [Collection("Database")]
    public class FolderContentsTests
    {

        private readonly BPAServerDataManager m_Data = new BPAServerDataManager();
        private readonly ManagementServer m_Server;

        public FolderContentsTests()
        {
            // Reset comes first so no folder, user or trigger from an earlier test is in the
            // workflows root when the names below are counted.
            TestDatabase.Reset();
            // MySQLORM: the server loads its data manager when it is made, without a Start
            TestDatabase.UseDataFolder(DataStoreType.MySQLORM);
            m_Server = new ManagementServer();
            m_Data.LoadDataAdapter(DataStoreType.MySQL, TestDatabase.ConnectionString);
        }

        private FolderConstruct AddFolder(String Name)
        {
            // Each folder gets a new braced GUID as its ID and sits directly under the workflows
            // root, which is the folder both tests query.
            FolderConstruct aFolder = new FolderConstruct { ID = Guid.NewGuid().ToString("B"), Name = Name, ParentID = ItemFactory.WorkflowsRootFolderID };
            m_Data.CreateRecord(aFolder);
            return aFolder;
        }

        [Fact]
        public void FindLocallyUniqueNameNumbersANameThatIsTaken()
        {
            AddFolder("Reports");
            AddFolder("Reports (1)");

            // With "Reports" and "Reports (1)" both taken, the next free number is 2; a name
            // nobody holds comes back unchanged.
            Assert.Equal("Reports (2)", m_Server.FindLocallyUniqueName(ItemFactory.WorkflowsRootFolderID, "Reports", ConstructType.Folder));
            Assert.Equal("Invoices", m_Server.FindLocallyUniqueName(ItemFactory.WorkflowsRootFolderID, "Invoices", ConstructType.Folder));
        }

        [Fact]
        public void FolderContentsListFoldersAndTriggersAndNameTheLinkedUser()
        {
            FolderConstruct aLinked = AddFolder("Private");
            // Linking the user to the folder through WorkflowFolderID is what the listing reports
            // in that folder's MetaData, using the user's Name.
            UserConstruct aUser = new UserConstruct { ID = Guid.NewGuid().ToString("B"), Name = "bob", ParentID = ItemFactory.UsersRootFolderID, WorkflowFolderID = aLinked.ID };
            m_Data.CreateRecord(aUser);
            // ResultCode 3 and its ResultText are set so the test can check that the listing
            // carries a trigger's result into its info.
            m_Data.CreateRecord(new TriggerConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Nightly", ParentID = ItemFactory.WorkflowsRootFolderID, ResultCode = 3, ResultText = "Timed out" });
            m_Data.CreateRecord(new ScheduleTriggerConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Weekly", ParentID = ItemFactory.WorkflowsRootFolderID });

            List<AutomationObjectInfoConstruct> anInfos = m_Server.GetObjectInfosOfFolderContents(ItemFactory.WorkflowsRootFolderID);

            // Names are sorted before comparing because the listing's order is not asserted; the
            // plain trigger and the schedule trigger both appear beside the folder.
            Assert.Equal(new[] { "Nightly", "Private", "Weekly" }, anInfos.Select(i => i.Name).OrderBy(n => n));
            Assert.Equal("Linked to user bob", anInfos.Single(i => i.Name == "Private").MetaData);
            AutomationObjectInfoConstruct aNightly = anInfos.Single(i => i.Name == "Nightly");
            Assert.Equal(3, aNightly.ResultCode);
            Assert.Equal("Timed out", aNightly.ResultText);
        }
    }
}
