/*
 * Tests how constructs are copied, exported, imported, revised, trimmed and deleted, against the
 * shared session server and its database. Three of the four tests build records with Add, which
 * gives each one a fresh ID so they don't collide within the shared fixture. The first test goes
 * through the service client from a session opened as Administrator and checks how each handler
 * answers. The others call the data manager, the export and import managers and a server method
 * directly, and check what ends up stored.
 */
using System;
using System.Collections.Generic;

using Xunit;

using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    /// <summary>
    /// xUnit doesn't run classes of one collection in parallel, so the classes sharing this
    /// database don't interleave; the class fixture gives one SessionServer to every test here, so
    /// records one test makes stay for the next.
    /// </summary>
    [Collection("Database")]
    public class CopyExportAndRevisionTests : IClassFixture<SessionServer>
    {
        /// <summary>
        /// Used as the acting user for deletes and updates, and read back as a User record by
        /// Administrator.
        /// </summary>
        private const String AdministratorID = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";
        private readonly SessionServer m_Server;

        public CopyExportAndRevisionTests(SessionServer Server)
        {
            m_Server = Server;
        }

        /// <summary>
        /// Gives the construct a new braced, upper-case GUID, then its name and parent, and stores
        /// it; the same instance is returned so the caller can use its ID, e.g. a task added under
        /// the tasks root folder.
        /// </summary>
        private T Add<T>(T Construct, String Name, String ParentID) where T : AutomationConstruct
        {
            Construct.ID = Guid.NewGuid().ToString("B").ToUpper();
            Construct.Name = Name;
            Construct.ParentID = ParentID;
            m_Server.Data.CreateRecord(Construct);
            return Construct;
        }

        /// <summary>
        /// Reads the record again on every access, so it reflects the stored user at that moment.
        /// </summary>
        private UserConstruct Administrator
        {
            get { return (UserConstruct)m_Server.Data.GetRecord(AdministratorID, ConstructType.User); }
        }

        [Fact]
        public void TheHandlersStopAtTheLicenceCheck()
        {
            String aSessionID = m_Server.Open("Administrator", "admin").SessionID;
            IBPAManagementService aClient = m_Server.Client();
            TaskConstruct aTask = Add(new TaskConstruct(), "Refused", ItemFactory.TasksRootFolderID);
            // Deleting with true sends the task to the recycle bin; the bin entry's ID is then
            // passed below as a snapshot ID.
            m_Server.Data.DeleteRecord(aTask.ID, ConstructType.Task, AdministratorID, true);
            String anEntryID = m_Server.Data.GetRecycleBinContents(ConstructType.Task).Find(c => c.ConstructID == aTask.ID).ID;

            // Copy, export and trim answer InvalidLicense; import answers ErrorRepositoryInfo and
            // snapshot listing answers Maintenance, so the handlers do not all refuse in the same
            // way.
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.CopyConstructs(new CopyConstructsRequestMessage { SessionID = aSessionID, ConstructIDs = { aTask.ID }, DestFolderID = ItemFactory.TasksRootFolderID }).ResponseResultType);
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.ExportConstructs(new ExportConstructsRequestMessage { SessionID = aSessionID, ConstructIDs = { aTask.ID } }).ResponseResultType);
            Assert.Equal(ResponseResultTypes.ErrorRepositoryInfo, aClient.ImportPackages(new ImportPackagesRequestMessage { SessionID = aSessionID }).ResponseResultType);
            Assert.Equal(ResponseResultTypes.InvalidLicense, aClient.TrimRevision(new TrimRevisionRequestMessage { SessionID = aSessionID, VersionTrimValue = 1 }).ResponseResultType);
            Assert.Equal(ResponseResultTypes.Maintenance, aClient.GetSnapshotInfos(new GetSnapshotInfosRequestMessage { SessionID = aSessionID, ConstructID = aTask.ID }).ResponseResultType);
            // These calls answer with empty results rather than a result type, although the entry
            // exists in the store.
            Assert.Null(aClient.GetSnapshot(new GetSnapshotRequestMessage { SessionID = aSessionID, SnapshotID = anEntryID }).Snapshot);
            Assert.Empty(aClient.GetRecycleBinContents(new GetRecycleBinContentsRequestMessage { SessionID = aSessionID, ConstructType = ConstructType.Task }).Contents);
            // UpdateRevision and DeleteSnapshot return nothing that is checked here; their effect
            // is tested by reading the entry afterwards.
            aClient.UpdateRevision(new UpdateRevisionRequestMessage { SessionID = aSessionID, SnapshotID = anEntryID, ConstructID = aTask.ID, Comments = "changed" });
            aClient.DeleteSnapshot(new DeleteSnapshotRequestMessage { SessionID = aSessionID, SnapshotIDs = { anEntryID }, ConstructID = aTask.ID });
            Assert.Empty(aClient.DeleteSnapshots(new DeleteSnapshotsRequestMessage { SessionID = aSessionID, SnapshotIDs = { anEntryID } }).NotDeletedItems);

            // The entry still reads back with empty comments, so UpdateRevision did not store
            // "changed", and DeleteSnapshot did not remove the entry.
            Assert.Equal(String.Empty, m_Server.Data.GetSnapshotInfo(anEntryID).Comments);
        }

        [Fact]
        public void AnExportedWorkflowWithItsTaskIsImportedIntoAnotherFolderUnderTheImportsNames()
        {
            FolderConstruct aSource = Add(new FolderConstruct(), "Source", ItemFactory.WorkflowsRootFolderID);
            FolderConstruct aDestination = Add(new FolderConstruct(), "Destination", ItemFactory.WorkflowsRootFolderID);
            // A workflow named "Nightly" already sits in the destination, so the imported one must
            // take another name.
            Add(new WorkFlowConstruct(), "Nightly", aDestination.ID);
            TaskConstruct aTask = Add(new TaskConstruct { AML = "<AML />" }, "Copy files", ItemFactory.TasksRootFolderID);
            WorkFlowConstruct aWorkflow = new WorkFlowConstruct();
            // The workflow's single item points at the task by ID; that link must survive export
            // and import.
            aWorkflow.Items.Add(new WorkFlowItemConstruct { ID = Guid.NewGuid().ToString("B"), ConstructID = aTask.ID, ConstructType = ConstructType.Task });
            Add(aWorkflow, "Nightly", aSource.ID);

            PackageConstruct1100 aPackage = new PackageConstruct1100();
            String aFilename = null;
            String aType = null;
            List<String> aNotExported = new List<String>();
            ExportManager anExport = new ExportManager { DataManager = m_Server.Data, ExportHelper = m_Server.Server };
            // Exporting the source folder fills the package and reports the filename and type from
            // the folder's name and kind.
            Assert.True(anExport.ExportConstructs(new List<String> { aSource.ID }, aPackage, Administrator, 0, ref aFilename, ref aType, ref aNotExported));
            Assert.Equal("Source", aFilename);
            Assert.Equal("Folder", aType);
            // Both constructs are deleted before import, so the import has to bring them back
            // under their original IDs.
            m_Server.Data.DeleteRecord(aWorkflow.ID, ConstructType.Workflow, AdministratorID, true);
            m_Server.Data.DeleteRecord(aTask.ID, ConstructType.Task, AdministratorID, true);

            ImportManager anImport = new ImportManager { DataManager = m_Server.Data, ImportHelper = m_Server.Server };
            ImportPackagesRequest aRequest = new ImportPackagesRequest { PackagesXml = { aPackage.SerializeToXml() }, FolderID = aDestination.ID, FolderContentsType = ConstructType.Workflow };
            // The first import call reports two conflicts; putting them back on the request lets
            // the second call carry the import through.
            aRequest.ImportConflicts = anImport.ImportPackages(aRequest, AdministratorID, String.Empty, false).ImportConflicts;
            Assert.Equal(2, aRequest.ImportConflicts.Count);
            anImport.ImportPackages(aRequest, AdministratorID, String.Empty, false);

            WorkFlowConstruct anImported = (WorkFlowConstruct)m_Server.Data.GetRecord(aWorkflow.ID);
            // The clash with the existing "Nightly" gives the suffix " (2)"; the task keeps its
            // name and its tasks-root parent, not the chosen folder.
            Assert.Equal("Nightly (2)", anImported.Name);
            Assert.Equal(aDestination.ID, anImported.ParentID);
            Assert.Equal(aTask.ID, Assert.Single(anImported.Items).ConstructID);
            AutomationConstruct anImportedTask = m_Server.Data.GetRecord(aTask.ID);
            Assert.Equal("Copy files", anImportedTask.Name);
            Assert.Equal(ItemFactory.TasksRootFolderID, anImportedTask.ParentID);
        }

        [Fact]
        public void SanitizeTextRemovesAndCountsTheCredentialsNotAllowed()
        {
            // Two credential tokens carry allowed names in different case; the other two carry
            // names not in the allowed list.
            String aText = "a %credential:Mine% b %credential:Other% c %CREDENTIAL:mine% %credential:third%";

            Assert.Equal(2, CredentialConstruct.SanitizeText(ref aText, new List<String> { "mine" }));
            // Tokens naming "Other" and "third" are removed and counted, 2. Matching ignores case
            // in both the prefix and the name, so "Mine" and "CREDENTIAL:mine" stay. Each removal
            // leaves the spaces around it, hence "b  c" and the trailing space.
            Assert.Equal("a %credential:Mine% b  c %CREDENTIAL:mine% ", aText);
        }

        [Fact]
        public void RevisionsAreListedCommentedTrimmedAndADeletedConstructIsInTheRecycleBin()
        {
            TaskConstruct aTask = Add(new TaskConstruct(), "Revised", ItemFactory.TasksRootFolderID);
            // Three updates, each with new AML, give three snapshots.
            for (Int32 i = 1; i <= 3; i++)
            {
                aTask.AML = "<AML>" + i + "</AML>";
                m_Server.Data.UpdateRecord(aTask, AdministratorID);
            }

            List<SnapshotInfoConstruct> anInfos = m_Server.Data.GetConstructSnapshotInfos(aTask.ID, AdministratorID);
            Assert.Equal(3, anInfos.Count);
            Assert.All(anInfos, anInfo => Assert.Equal("Revised", anInfo.ConstructName));
            m_Server.Data.UpdateSnapshot(anInfos[0].ID, "before release");
            Assert.Equal("before release", m_Server.Data.GetSnapshotInfo(anInfos[0].ID).Comments);

            // With a limit of 2, the first two entries as listed stay and the third is dropped, as
            // checked next.
            m_Server.Data.TrimSnapshots(VersioningBehavior.Manual, 2);
            Assert.Equal(new[] { anInfos[0].ID, anInfos[1].ID }, m_Server.Data.GetConstructSnapshotInfos(aTask.ID, AdministratorID).ConvertAll(anInfo => anInfo.ID));

            m_Server.Data.DeleteRecord(aTask.ID, ConstructType.Task, AdministratorID, true);
            // The Task list holds the deleted task flagged as in the recycle bin; the Workflow
            // list does not.
            Assert.Contains(m_Server.Data.GetRecycleBinContents(ConstructType.Task), anEntry => anEntry.ConstructID == aTask.ID && anEntry.RecycleBin);
            Assert.DoesNotContain(m_Server.Data.GetRecycleBinContents(ConstructType.Workflow), anEntry => anEntry.ConstructID == aTask.ID);

            TaskConstruct aGone = Add(new TaskConstruct(), "Gone", ItemFactory.TasksRootFolderID);
            // DeleteConstruct is called on the server by name. It returns true, the record is
            // gone, and no bin entry for it is listed under ConstructType.Undefined.
            Assert.True(TestDatabase.Invoke<Boolean>(m_Server.Server, "DeleteConstruct", aGone, Administrator, String.Empty, true));
            Assert.Null(m_Server.Data.GetRecord(aGone.ID));
            Assert.DoesNotContain(m_Server.Data.GetRecycleBinContents(ConstructType.Undefined), anEntry => anEntry.ConstructID == aGone.ID);
        }
    }
}
