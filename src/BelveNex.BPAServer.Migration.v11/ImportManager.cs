using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;

namespace BelveNex.BPAServer.Migration.v11
{
    /// <summary>
    /// Imports packages (PackageConstruct1100) into the data store
    /// </summary>
    public class ImportManager
    {
        #region Constants

        private const string ADMINISTRATOR_ID = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

        #endregion

        #region Events

        /// <summary>a workflow was written</summary>
        public delegate void OnWorkflowModifiedEvent(WorkFlowConstruct ModifiedWorkflow);

        /// <summary>a construct was imported for the user UserID in the session ConnectionID</summary>
        public delegate void OnConstructImportedEvent(AutomationConstruct theConstruct, string UserID, string ConnectionID);

        /// <summary>raised for each workflow written</summary>
        public event OnWorkflowModifiedEvent OnWorkflowModified;

        /// <summary>raised for each construct imported (not in a restore)</summary>
        public event OnConstructImportedEvent OnConstructImported;

        #endregion

        #region Accessors

        /// <summary>the data manager the constructs are written with</summary>
        public IBPAServerDataManager DataManager { get; set; }

        /// <summary>the server the import runs for</summary>
        public IImportHelper ImportHelper { get; set; }

        #endregion

        #region Import

        /// <summary>
        /// reads a package from its XML
        /// </summary>
        public PackageConstruct1100 ConvertXmlToPackage(string PackageXml)
        {
            return new PackageConstruct1100().DeserializeFromXml(PackageXml);
        }

        /// <summary>
        /// Imports the workflows, tasks, triggers and processes of the request's packages, with the exclusions, item permissions
        /// and properties whose ParentID is one of them. Each construct needs an entry in the request's ImportConflicts; while
        /// one lacks it, nothing is written and the response gives an entry for each that lacks one (those of kind
        /// FolderContentsType first): ConflictType None (not stored; resolution RenameImport), ConflictOverwrite (stored, of
        /// kind FolderContentsType), LaterCreatedVersion (the same, but the stored one was written after the imported one) or
        /// Dependent (stored, of another kind), those three with resolution None and ExistingObjectInfo. Then each construct is
        /// written as its entry's resolution says: None leaves it (the stored one stays), Override writes it under its ID,
        /// RenameImport too but under a name unique among the others of its kind in its folder, and
        /// CancelImportRestoreRevisionFromRecycleBin writes it as RenameImport does and leaves every other construct.
        /// Constructs of kind FolderContentsType go into the request's FolderID, the others stay in their folder when it is
        /// stored, else go to the root folder of their kind. Overwriting a stored construct needs Modify and ManageParents rights
        /// on it, except in a restore (RestoreCall: the caller checked the rights to restore); one refused is left, its entry
        /// given back and the response fails. Outside a restore, a task imported by another user than the Administrator loses
        /// each %credential:Name% of a credential the user may not use, and is named in SanitizedTasks.
        /// OnWorkflowModified is raised for each workflow written and, outside a restore, OnConstructImported for each
        /// construct written (for UserID in session SessionID).
        /// </summary>
        public ImportPackagesResponse ImportPackages(ImportPackagesRequest Request, string UserID, string SessionID, bool RestoreCall)
        {
            ImportPackagesResponse aResponse = new ImportPackagesResponse();
            // Every package is deserialized on each call, including the pass that only reports
            // conflicts.
            List<PackageConstruct1100> aPackages = Request.PackagesXml.Select(ConvertXmlToPackage).ToList();
            Dictionary<string, ImportConflict> aSettled = new Dictionary<string, ImportConflict>();
            // A null list counts as empty. A later entry for the same ConstructID replaces an
            // earlier one.
            foreach (ImportConflict aConflict in Request.ImportConflicts ?? new List<ImportConflict>())
                aSettled[aConflict.ConstructID] = aConflict;

            //the constructs with the root folder of their kind, those of kind FolderContentsType first
            List<KeyValuePair<AutomationConstruct, string>> aConstructs = aPackages.SelectMany(p =>
                Roots(p.WorkFlows, ItemFactory.WorkflowsRootFolderID).Concat(Roots(p.Tasks, ItemFactory.TasksRootFolderID))
                .Concat(Roots(p.Triggers, ItemFactory.TriggersRootFolderID)).Concat(Roots(p.Processes, ItemFactory.ProcessesRootFolderID)))
                .OrderBy(c => c.Key.Type == Request.FolderContentsType ? 0 : 1).ToList();

            foreach (AutomationConstruct anImported in aConstructs.Select(c => c.Key).Where(c => !aSettled.ContainsKey(c.ID)))
            {
                AutomationConstruct aStored = DataManager.GetRecord(anImported.ID);
                ImportConflict aConflict = new ImportConflict { ConstructID = anImported.ID, ConflictType = ImportConflictType.None, ResolutionType = ConflictResolutionType.RenameImport };
                if (aStored != null)
                {
                    aConflict.ResolutionType = ConflictResolutionType.None;
                    aConflict.ExistingObjectInfo = new AutomationObjectInfoConstruct(aStored);
                    // A ModifiedOn of DateTime.MinValue means the import has no date, so it is
                    // never LaterCreatedVersion. For example, stored 10:00 and imported 09:00 give
                    // LaterCreatedVersion.
                    aConflict.ConflictType = anImported.Type != Request.FolderContentsType ? ImportConflictType.Dependent
                        : anImported.ModifiedOn != DateTime.MinValue && aStored.ModifiedOn > anImported.ModifiedOn ? ImportConflictType.LaterCreatedVersion : ImportConflictType.ConflictOverwrite;
                }
                aResponse.ImportConflicts.Add(aConflict);
            }
            // While any construct lacks a settled entry, nothing is written. The caller resends
            // the request with ImportConflicts filled in from this response.
            if (aResponse.ImportConflicts.Count > 0)
                return aResponse;

            ImportConflict aRestoreOnly = aSettled.Values.FirstOrDefault(c => c.ResolutionType == ConflictResolutionType.CancelImportRestoreRevisionFromRecycleBin);
            HashSet<string> aWritten = new HashSet<string>();
            List<string> aCredentialNames = null;
            foreach (KeyValuePair<AutomationConstruct, string> aConstruct in aConstructs)
            {
                AutomationConstruct theConstruct = aConstruct.Key;
                // This lookup cannot miss, because the pass above returns whenever any construct
                // lacks an entry.
                ImportConflict aConflict = aSettled[theConstruct.ID];
                // With a CancelImportRestoreRevisionFromRecycleBin entry present, only the
                // construct of that one entry is written. If several entries carry it, only the
                // first one found counts.
                if (aConflict.ResolutionType == ConflictResolutionType.None || (aRestoreOnly != null && aRestoreOnly != aConflict))
                    continue;
                // ConstructType.Undefined finds a stored record of any kind, so rights are checked
                // even when the stored kind differs.
                ObjectConstruct aStored = DataManager.GetRecord(theConstruct.ID, ConstructType.Undefined);
                if (aStored != null && !RestoreCall && !(ImportHelper.ValidateOperation(aStored, UserID, ItemPermissionType.Modify)
                    && ImportHelper.ValidateOperation(aStored, UserID, ItemPermissionType.ManageParents)))
                {
                    // A refused construct is skipped, but the loop goes on. Others may already be
                    // written, or be written later, even though the response reports failure.
                    aConflict.ResolutionType = ConflictResolutionType.None;
                    aResponse.ImportConflicts.Add(aConflict);
                    aResponse.ResponseResult = false;
                    aResponse.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyAtLeastOneOfTheseObjects;
                    continue;
                }

                // ParentID must be final before UniqueName runs, since uniqueness is checked
                // within that folder.
                if (theConstruct.Type == Request.FolderContentsType)
                    theConstruct.ParentID = Request.FolderID;
                else if (String.IsNullOrEmpty(theConstruct.ParentID) || DataManager.GetRecord(theConstruct.ParentID, ConstructType.Folder) == null)
                    theConstruct.ParentID = aConstruct.Value;
                // Override keeps the imported name even if another construct in the folder already
                // has it.
                if (aConflict.ResolutionType != ConflictResolutionType.Override)
                    theConstruct.Name = UniqueName(theConstruct);

                TaskConstruct aTask = theConstruct as TaskConstruct;
                // Restores and the Administrator keep every credential reference unchanged.
                if (aTask != null && !RestoreCall && UserID != ADMINISTRATOR_ID)
                {
                    string anAML = aTask.AML;
                    // The usable credential names are loaded once per call, and only when the
                    // first eligible task reaches this point. A count above zero means the AML was
                    // changed.
                    if (CredentialConstruct.SanitizeText(ref anAML, aCredentialNames ?? (aCredentialNames = GetUsableCredentialNames(UserID))) > 0)
                    {
                        aTask.AML = anAML;
                        aResponse.SanitizedTasks.Add(aTask.Name);
                    }
                }

                DataManager.UpdateRecord(theConstruct, UserID);
                // Only IDs in aWritten are returned or get their dependants written. A construct
                // that was left or refused drops its exclusions, permissions and properties too.
                aWritten.Add(theConstruct.ID);
                if (theConstruct is WorkFlowConstruct && OnWorkflowModified != null)
                    OnWorkflowModified((WorkFlowConstruct)theConstruct);
                if (!RestoreCall && OnConstructImported != null)
                    OnConstructImported(theConstruct, UserID, SessionID);
            }

            foreach (PackageConstruct1100 aPackage in aPackages)
            {
                // Each response package holds only what was written from the matching request
                // package, in the same order.
                PackageConstruct1100 anImported = new PackageConstruct1100();
                Copy(aPackage.WorkFlows, anImported.WorkFlows, aWritten, null);
                Copy(aPackage.Tasks, anImported.Tasks, aWritten, null);
                Copy(aPackage.Triggers, anImported.Triggers, aWritten, null);
                Copy(aPackage.Processes, anImported.Processes, aWritten, null);
                Copy(aPackage.Exclusions, anImported.Exclusions, aWritten, UserID);
                Copy(aPackage.ItemPermissions, anImported.ItemPermissions, aWritten, UserID);
                Copy(aPackage.TaskProperties, anImported.TaskProperties, aWritten, UserID);
                Copy(aPackage.WorkFlowProperties, anImported.WorkFlowProperties, aWritten, UserID);
                Copy(aPackage.WorkflowItemProperties, anImported.WorkflowItemProperties, aWritten, UserID);
                aResponse.Packages.Add(anImported.SerializeToXml());
            }
            return aResponse;
        }

        /// <summary>
        /// the names of the credentials the user may use: those allowed to everyone (the users root folder), to the user or to
        /// an enabled user group holding it
        /// </summary>
        private List<string> GetUsableCredentialNames(string UserID)
        {
            // The users root folder ID stands for everyone. Matching ignores case.
            HashSet<string> aHolderIDs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { UserID, ItemFactory.UsersRootFolderID };
            foreach (UserGroupConstruct aGroup in DataManager.GetAllConstructs(ConstructType.UserGroup).OfType<UserGroupConstruct>())
            {
                if (aGroup.Enabled && aGroup.UserIDs.Exists(anID => String.Equals(anID, UserID, StringComparison.OrdinalIgnoreCase)))
                    aHolderIDs.Add(aGroup.ID);
            }
            // Each holder ID is matched anywhere inside the AllowedUsers text. A credential with
            // empty AllowedUsers is usable by no one.
            return DataManager.GetAllCredentialConstructs().OfType<CredentialConstruct>().Where(c => !String.IsNullOrEmpty(c.AllowedUsers) && aHolderIDs.Any(anID => c.AllowedUsers.IndexOf(anID, StringComparison.OrdinalIgnoreCase) >= 0)).Select(c => c.Name).ToList();
        }

        private static IEnumerable<KeyValuePair<AutomationConstruct, string>> Roots(ArrayList theList, string RootFolderID)
        {
            return theList.OfType<AutomationConstruct>().Select(c => new KeyValuePair<AutomationConstruct, string>(c, RootFolderID));
        }

        /// <summary>
        /// copies to Imported the constructs of Source that were written (IDs in Written); with a DependantsUserID, Source holds
        /// dependants: those of the constructs written are written here (for that user) and copied
        /// </summary>
        private void Copy(ArrayList Source, ArrayList Imported, HashSet<string> Written, string DependantsUserID)
        {
            // Dependants are matched by ParentID and constructs by ID. A null value becomes the
            // empty string before the lookup.
            foreach (ObjectConstruct aConstruct in Source.OfType<ObjectConstruct>().Where(c => Written.Contains((DependantsUserID != null ? c.ParentID : c.ID) ?? String.Empty)))
            {
                if (DependantsUserID != null)
                    DataManager.UpdateRecord(aConstruct, DependantsUserID);
                Imported.Add(aConstruct);
            }
        }

        /// <summary>
        /// theConstruct's name, or when another construct of its kind in its folder has it, the name with the first free " (n)", n from 2
        /// </summary>
        private string UniqueName(AutomationConstruct theConstruct)
        {
            // The construct itself is excluded, so re-importing under its own ID keeps its name.
            // Comparison ignores case.
            HashSet<string> aNames = new HashSet<string>(DataManager.GetConstructInfosByParentID(theConstruct.Type, theConstruct.ParentID)
                .OfType<AutomationConstruct>().Where(c => c.ID != theConstruct.ID).Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
            string aName = theConstruct.Name;
            // For example, with "Report" and "Report (2)" taken, "Report" becomes "Report (3)".
            for (int n = 2; aNames.Contains(aName); n++)
                aName = String.Format("{0} ({1})", theConstruct.Name, n);
            return aName;
        }

        #endregion
    }
}
