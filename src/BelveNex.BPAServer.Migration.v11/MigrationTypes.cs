using System;
using System.Collections.Generic;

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
    }

    /// <summary>
    /// What to import and where
    /// </summary>
    public class ImportPackagesRequest
    {
        /// <summary>the packages (XML)</summary>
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
    }
}
