using BelveNex.BPAServer.Migration.v11;
using BelveNex.Messages.WCF;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        #region Import

        /// <summary>
        /// Imports the request's packages with an ImportManager working for this server (see ImportManager.ImportPackages):
        /// workflows written are passed on to the Execution Server; with Log each construct imported is logged as an import.
        /// The response carries the conflicts to settle (or those left) and the packages as imported.
        /// </summary>
        ImportPackagesResponseMessage ImportPackageHelper(ImportPackagesRequestMessage Request, string UserID, string SessionID, bool Log, bool RestoreCall = false)
        {
            ImportPackagesRequest anImportRequest = new ImportPackagesRequest();
            anImportRequest.PackagesXml = Request.PackagesXml;
            anImportRequest.FolderID = Request.FolderID;
            anImportRequest.FolderContentsType = Request.FolderContentsType;
            anImportRequest.ImportConflicts = Request.ImportConflicts;

            ImportManager anImportManager = new ImportManager();
            anImportManager.DataManager = m_DataManager;
            anImportManager.ImportHelper = this;
            anImportManager.OnWorkflowModified += ImportManager_OnWorkflowModified;
            if (Log)
                anImportManager.OnConstructImported += ImportManager_OnConstructImported;

            ImportPackagesResponse anImportResponse = anImportManager.ImportPackages(anImportRequest, UserID, SessionID, RestoreCall);

            ImportPackagesResponseMessage aResponse = new ImportPackagesResponseMessage();
            SetDefaultResponseMessage(Request, aResponse);
            aResponse.ResponseToMessageID = Request.MessageID;
            aResponse.Packages = anImportResponse.Packages;
            aResponse.ImportConflicts = anImportResponse.ImportConflicts;
            return aResponse;
        }

        #endregion Import
    }
}
