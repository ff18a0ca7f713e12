/*
 * Checks how the management server decides item and system permissions from stored rows. As in the
 * folder tests, each test resets the database, makes the server over the MySQLORM data folder and
 * writes through a separate data manager on the same connection. The constructor also adds a user
 * and a Shared folder under the workflows root. Grant stores one permissions row per call for a
 * user or group ID on an item, and the tests then ask the server whether an action is allowed.
 */
using System;
using System.Collections.Generic;

using Xunit;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Management;
using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    [Collection("Database")]
    public class PermissionTests
    {
        private readonly BPAServerDataManager m_Data = new BPAServerDataManager();
        private readonly ManagementServer m_Server;
        private readonly UserConstruct m_User;
        private readonly FolderConstruct m_Folder;

        public PermissionTests()
        {
            TestDatabase.Reset();
            TestDatabase.UseDataFolder(DataStoreType.MySQLORM);
            m_Server = new ManagementServer();
            m_Data.LoadDataAdapter(DataStoreType.MySQL, TestDatabase.ConnectionString);
            m_User = TestDatabase.AddUser(m_Data, "frank");
            m_Folder = new FolderConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Shared", ParentID = ItemFactory.WorkflowsRootFolderID };
            m_Data.CreateRecord(m_Folder);
        }

        private void Grant(String GroupID, String ConstructID, params ItemPermissionType[] Permissions)
        {
            // The row hangs under the item through ParentID; GroupID may be a user's own ID, as
            // the first test shows.
            m_Data.CreateRecord(new ItemPermissionsConstruct { ID = Guid.NewGuid().ToString("B"), GroupID = GroupID, ParentID = ConstructID, Permissions = new List<ItemPermissionType>(Permissions) });
        }

        [Fact]
        public void AUserHasTheItemPermissionsGrantedToItAndToItsGroups()
        {
            Grant(m_User.ID, m_Folder.ID, ItemPermissionType.View);
            Assert.True(m_Server.AuthorizeAction(m_User.ID, m_Folder.ID, ConstructType.Folder, ItemPermissionType.View));
            // View granted alone does not bring Execute with it.
            Assert.False(m_Server.AuthorizeAction(m_User.ID, m_Folder.ID, ConstructType.Folder, ItemPermissionType.Execute));

            UserGroupConstruct aGroup = new UserGroupConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Operators", ParentID = ItemFactory.UserGroupsRootFolderID };
            aGroup.UserIDs.Add(m_User.ID);
            m_Data.CreateRecord(aGroup);
            // Execute granted to a group the user belongs to is enough, alongside the user's own
            // View row.
            Grant(aGroup.ID, m_Folder.ID, ItemPermissionType.Execute);
            Assert.True(m_Server.AuthorizeAction(m_User.ID, m_Folder.ID, ConstructType.Folder, ItemPermissionType.Execute));
        }

        [Fact]
        public void AnItemWithoutPermissionsOfItsOwnTakesItsFoldersAndAMissingItemIsRefused()
        {
            TaskConstruct aTask = new TaskConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Backup", ParentID = m_Folder.ID };
            m_Data.CreateRecord(aTask);
            // Granted on the folder only; the task has no permissions row of its own.
            Grant(m_User.ID, m_Folder.ID, ItemPermissionType.FullControl);

            // FullControl on the parent folder covers Modify on the task inside it.
            Assert.True(m_Server.AuthorizeAction(m_User.ID, aTask.ID, ConstructType.Task, ItemPermissionType.Modify));
            // An ID with no stored item is refused, even for View.
            Assert.False(m_Server.AuthorizeAction(m_User.ID, Guid.NewGuid().ToString("B"), ConstructType.Task, ItemPermissionType.View));
        }

        [Fact]
        public void SystemPermissionsComeFromTheStoredRows()
        {
            // The Administrator ID holds ManageLicenseKeys through the rows present after Reset;
            // the new user has no system row and is refused.
            Assert.True(m_Server.AuthorizeAction("{6AD627E8-373B-4104-81B7-9670A9D2F430}", SystemPermissionType.ManageLicenseKeys));
            Assert.False(m_Server.AuthorizeAction(m_User.ID, SystemPermissionType.ManageLicenseKeys));
        }
    }
}
