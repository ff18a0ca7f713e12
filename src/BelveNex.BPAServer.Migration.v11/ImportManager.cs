using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Constructs.v11;

namespace BelveNex.BPAServer.Migration.v11
{
    /// <summary>
    /// Imports packages (see ExportManager for their form) into the data store
    /// </summary>
    public class ImportManager
    {
        #region Accessors

        /// <summary>the data manager the constructs are written with</summary>
        public IBPAServerDataManager DataManager { get; set; }

        /// <summary>the server the import runs for</summary>
        public IImportHelper ImportHelper { get; set; }

        #endregion

        #region Import

        /// <summary>
        /// Imports the constructs of the request's packages. The package's constructs whose parent is not in the
        /// package and whose kind is the request's FolderContentsType are placed in the request's FolderID.
        /// A construct whose ID is already stored is a conflict: unless the request carries it settled, it is
        /// returned and nothing is written. With every conflict settled, new constructs are created and the
        /// stored ones of conflicts settled Override are replaced (their revision is kept under UserID).
        /// SessionID names the importing session; RestoreCall marks an import that restores a revision.
        /// </summary>
        public ImportPackagesResponse ImportPackages(ImportPackagesRequest Request, string UserID, string SessionID, bool RestoreCall)
        {
            ImportPackagesResponse aResponse = new ImportPackagesResponse();
            List<ObjectConstruct> aConstructs = new List<ObjectConstruct>();
            foreach (string aPackage in Request.PackagesXml)
            {
                using (StringReader aReader = new StringReader(aPackage))
                    aConstructs.AddRange((ConstructCollection)ExportManager.PackageSerializer.Deserialize(aReader));
            }

            HashSet<string> aPackageIDs = new HashSet<string>(aConstructs.Select(c => c.ID));
            foreach (AutomationConstruct aConstruct in aConstructs.OfType<AutomationConstruct>())
            {
                if (!aPackageIDs.Contains(aConstruct.ParentID ?? String.Empty) && aConstruct.Type == Request.FolderContentsType)
                    aConstruct.ParentID = Request.FolderID;
            }

            Dictionary<string, ImportConflict> aSettled = new Dictionary<string, ImportConflict>();
            if (Request.ImportConflicts != null)
            {
                foreach (ImportConflict aConflict in Request.ImportConflicts)
                    aSettled[aConflict.ConstructID] = aConflict;
            }

            List<ObjectConstruct> aNew = new List<ObjectConstruct>();
            List<ObjectConstruct> aReplacing = new List<ObjectConstruct>();
            foreach (ObjectConstruct aConstruct in aConstructs)
            {
                AutomationConstruct anAutomationConstruct = aConstruct as AutomationConstruct;
                ConstructType aType = anAutomationConstruct != null ? anAutomationConstruct.Type : ConstructType.Undefined;
                ImportConflict aConflict;
                if (DataManager.GetRecord(aConstruct.ID, aType) == null)
                    aNew.Add(aConstruct);
                else if (!aSettled.TryGetValue(aConstruct.ID, out aConflict))
                    aResponse.ImportConflicts.Add(new ImportConflict { ConstructID = aConstruct.ID });
                else if (aConflict.ResolutionType == ConflictResolutionType.Override)
                    aReplacing.Add(aConstruct);
            }

            if (aResponse.ImportConflicts.Count > 0)
                return aResponse;

            foreach (ObjectConstruct aConstruct in aNew)
                DataManager.CreateRecord(aConstruct);
            foreach (ObjectConstruct aConstruct in aReplacing)
                DataManager.UpdateRecord(aConstruct, UserID);
            return aResponse;
        }

        #endregion
    }
}
