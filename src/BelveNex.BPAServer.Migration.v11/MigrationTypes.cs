using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Constructs.v11;

namespace BelveNex.BPAServer.Migration.v11
{
    /// <summary>
    /// What the server offers the import manager (ManagementServer implements it)
    /// </summary>
    public interface IImportHelper
    {
        /// <summary>the root folder of the folder FolderParentID</summary>
        string FindRootFolderID(string FolderParentID);

        /// <summary>whether the user UserID may do Operation on Construct</summary>
        bool ValidateOperation(ObjectConstruct Construct, string UserID, ItemPermissionType Operation);

        /// <summary>the task properties in force for a task run by a workflow on an agent, Prototype filled in</summary>
        TaskPropertiesConstruct GetCompositeTaskProperties(string TaskID, string AgentID, string WorkflowID, string ServerID, TaskPropertiesConstruct Prototype);

        /// <summary>the workflow properties in force for a workflow, Prototype filled in</summary>
        WorkflowPropertiesConstruct GetCompositeWorkflowProperties(string WorkflowID, string ServerID, WorkflowPropertiesConstruct Prototype);
    }

    /// <summary>
    /// What the server offers the export manager (ManagementServer implements it)
    /// </summary>
    public interface IExportHelper
    {
        /// <summary>whether the user UserID may do Operation on Construct</summary>
        bool ValidateOperation(ObjectConstruct Construct, string UserID, ItemPermissionType Operation);

        /// <summary>the root folder of the folder FolderParentID</summary>
        string FindRootFolderID(string FolderParentID);
    }

    /// <summary>
    /// Export of packages (PackageConstruct1100, written by its SerializeToXml, read by ImportManager.ConvertXmlToPackage);
    /// the server holds one
    /// </summary>
    public class ExportManager
    {
        #region Constants

        private static readonly ConstructType[] FOLDER_CONTENT_TYPES = { ConstructType.Folder, ConstructType.Workflow, ConstructType.Task,
            ConstructType.Trigger, ConstructType.Schedule, ConstructType.Process };

        #endregion

        #region Accessors

        /// <summary>the data manager the constructs are read with</summary>
        public IBPAServerDataManager DataManager { get; set; }

        /// <summary>the server the export runs for</summary>
        public IExportHelper ExportHelper { get; set; }

        #endregion

        #region Export

        /// <summary>
        /// Puts into Package the workflows, tasks, triggers and processes ConstructIDs names, with what they need: of a folder,
        /// everything in it; of a workflow, the constructs its items and triggers run; of each, its exclusions, item permissions
        /// and properties. A construct the user may not View is left out (with what it would bring), as is one of another kind;
        /// their names are added to NamesOfConstructsNotExported. Level is 0 for the constructs a caller names (what they need
        /// is exported at the levels below): there the file name suggestion becomes the name of the first of them, and the
        /// export type their kind ("Workflow", "Task", "Trigger", "Process", "Folder"; "Mixed" when of several kinds).
        /// True when nothing was left out.
        /// </summary>
        public Boolean ExportConstructs(List<String> ConstructIDs, PackageConstruct1100 Package, UserConstruct User, Int32 Level,
            ref String FilenameSuggestion, ref String ExportType, ref List<String> NamesOfConstructsNotExported)
        {
            Int32 aNotExported = NamesOfConstructsNotExported.Count;
            foreach (String anID in ConstructIDs)
            {
                AutomationConstruct aConstruct = DataManager.GetRecord(anID);
                if (aConstruct == null)
                    continue;

                ConstructType aKind = aConstruct.Type;
                ArrayList aList = aKind == ConstructType.Workflow ? Package.WorkFlows : aKind == ConstructType.Task ? Package.Tasks
                    : aKind == ConstructType.Trigger || aKind == ConstructType.Schedule ? Package.Triggers : aKind == ConstructType.Process ? Package.Processes : null;
                if (Level == 0)
                {
                    String aKindName = aList == Package.WorkFlows ? "Workflow" : aList == Package.Tasks ? "Task" : aList == Package.Triggers ? "Trigger"
                        : aList == Package.Processes ? "Process" : "Folder";
                    FilenameSuggestion = String.IsNullOrEmpty(FilenameSuggestion) ? aConstruct.Name : FilenameSuggestion;
                    ExportType = String.IsNullOrEmpty(ExportType) || ExportType == aKindName ? aKindName : "Mixed";
                }
                if (Exported(Package, aConstruct.ID))
                    continue;
                if ((aList == null && aKind != ConstructType.Folder) || !ExportHelper.ValidateOperation(aConstruct, User.ID, ItemPermissionType.View))
                {
                    if (!NamesOfConstructsNotExported.Contains(aConstruct.Name))
                        NamesOfConstructsNotExported.Add(aConstruct.Name);
                    continue;
                }

                List<String> aNeeded = new List<String>();
                if (aList == null)
                {
                    foreach (ConstructType aContentKind in FOLDER_CONTENT_TYPES)
                        aNeeded.AddRange(DataManager.GetConstructsByParentID(aContentKind, aConstruct.ID).Select(c => c.ID));
                }
                else
                {
                    aList.Add(aConstruct);
                    Package.Exclusions.AddRange(DataManager.GetAllItemExclusionsForItem(aConstruct.ID, aKind));
                    Package.ItemPermissions.AddRange(DataManager.GetAllItemPermissionsForItem(aConstruct.ID));
                    Package.TaskProperties.AddRange(DataManager.GetConstructsByParentID(ConstructType.TaskProperties, aConstruct.ID));
                    WorkFlowConstruct aWorkflow = aConstruct as WorkFlowConstruct;
                    if (aWorkflow != null)
                    {
                        Package.WorkFlowProperties.AddRange(DataManager.GetConstructsByParentID(ConstructType.WorkflowProperties, aWorkflow.ID));
                        Package.WorkflowItemProperties.AddRange(DataManager.GetConstructsByParentID(ConstructType.WorkflowItemProperties, aWorkflow.ID));
                        aNeeded.AddRange(aWorkflow.Items.Concat(aWorkflow.Triggers).Select(i => i.ConstructID));
                    }
                }
                ExportConstructs(aNeeded, Package, User, Level + 1, ref FilenameSuggestion, ref ExportType, ref NamesOfConstructsNotExported);
            }
            return NamesOfConstructsNotExported.Count == aNotExported;
        }

        /// <summary>whether Package holds the workflow, task, trigger or process with the ID</summary>
        private static Boolean Exported(PackageConstruct1100 Package, String ID)
        {
            return Package.WorkFlows.Cast<ObjectConstruct>().Concat(Package.Tasks.Cast<ObjectConstruct>()).Concat(Package.Triggers.Cast<ObjectConstruct>())
                .Concat(Package.Processes.Cast<ObjectConstruct>()).Any(c => String.Equals(c.ID, ID, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }

    /// <summary>
    /// What to import and where
    /// </summary>
    public class ImportPackagesRequest
    {
        public List<String> PackagesXml { get; set; } = new List<String>();

        /// <summary>the folder that receives the packages' constructs of kind FolderContentsType</summary>
        public string FolderID { get; set; }

        /// <summary>the kind of construct the folder holds</summary>
        public ConstructType FolderContentsType { get; set; }

        /// <summary>the entries of an earlier call, settled</summary>
        public List<ImportConflict> ImportConflicts { get; set; } = new List<ImportConflict>();
    }

    /// <summary>
    /// The result of an import
    /// </summary>
    public class ImportPackagesResponse
    {
        /// <summary>the entries to settle, or the constructs left as stored for want of rights</summary>
        public List<ImportConflict> ImportConflicts { get; set; } = new List<ImportConflict>();

        /// <summary>for each package, a package (XML) of what was written from it</summary>
        public List<String> Packages { get; set; } = new List<String>();

        /// <summary>the names of the tasks written without the credentials the user may not use</summary>
        public List<String> SanitizedTasks { get; set; } = new List<String>();

        /// <summary>false when a construct was left for want of rights</summary>
        public bool ResponseResult { get; set; } = true;

        /// <summary>why ResponseResult is false (empty otherwise)</summary>
        public String ResponseErrorText { get; set; } = String.Empty;
    }
}
