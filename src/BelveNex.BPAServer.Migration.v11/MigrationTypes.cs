using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using BelveNex.Constructs.v11;

namespace BelveNex.BPAServer.Migration.v11
{
    /// <summary>
    /// What the server offers the import manager (ManagementServer implements it)
    /// </summary>
    public interface IImportHelper
    {
    }

    /// <summary>
    /// What the server offers the export manager (ManagementServer implements it)
    /// </summary>
    public interface IExportHelper
    {
    }

    /// <summary>
    /// Export of packages. A package is the XmlSerializer form of a ConstructCollection (root element
    /// ArrayOfObjectConstruct), folders before their contents, as PackageSerializer writes and ImportManager reads it.
    /// </summary>
    public class ExportManager
    {
        /// <summary>reads and writes the package form</summary>
        internal static readonly XmlSerializer PackageSerializer = new XmlSerializer(typeof(ConstructCollection));
    }

    /// <summary>
    /// How a conflict between a construct of a package and the stored construct with the same ID is settled
    /// </summary>
    public enum ConflictResolutionType
    {
        /// <summary>not settled yet: the stored construct stays</summary>
        None = 0,
        /// <summary>the package's construct replaces the stored one</summary>
        Override = 1
    }

    /// <summary>
    /// A construct of a package whose ID is already stored
    /// </summary>
    public class ImportConflict
    {
        /// <summary>the ID of the construct</summary>
        public string ConstructID { get; set; }

        /// <summary>how the conflict is settled</summary>
        public ConflictResolutionType ResolutionType { get; set; }
    }

    /// <summary>
    /// What to import and where
    /// </summary>
    public class ImportPackagesRequest
    {
        /// <summary>the packages (XML)</summary>
        public List<String> PackagesXml { get; set; } = new List<String>();

        /// <summary>the folder that receives the package's top constructs of kind FolderContentsType</summary>
        public string FolderID { get; set; }

        /// <summary>the kind of construct the folder holds</summary>
        public ConstructType FolderContentsType { get; set; }

        /// <summary>the conflicts of an earlier call, settled</summary>
        public List<ImportConflict> ImportConflicts { get; set; } = new List<ImportConflict>();
    }

    /// <summary>
    /// The result of an import
    /// </summary>
    public class ImportPackagesResponse
    {
        /// <summary>the conflicts still to be settled; when there are any, nothing was written</summary>
        public List<ImportConflict> ImportConflicts { get; set; } = new List<ImportConflict>();
    }
}
