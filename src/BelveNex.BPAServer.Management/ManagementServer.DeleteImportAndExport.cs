/*
 * Serves three management requests: deleting constructs, exporting constructs as XML, and
 * importing packages. A delete runs its checks in order over the whole set before deleting
 * anything: license, session user, locks, folders linked to users, then license rights over users
 * and credentials. Export and import do their work on a background task and wait at most
 * RECEIVE_TIMEOUT; if the task has not finished, the response is marked as a timeout. Import calls
 * ImportPackageHelper, which wires up an ImportManager, runs the import, lowers conflict choices
 * the user lacks rights for, then unhooks the manager. During an import, the waiting thread and
 * the task share Timeout, Answered and ReturnResponse, and a lock on the request object guards
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BelveNex.BPAServer;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// Management Server
    /// </summary>
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        #region Delete, Import and Export Requests And Responses

        /// <summary>
        /// Deletes constructs
        /// </summary>
        public DeleteConstructsResponseMessage DeleteConstructsRequest(DeleteConstructsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            var ReturnResponse = new DeleteConstructsResponseMessage();
            SetDefaultResponseMessage(Request, ReturnResponse);

            try
            {
                //check license before continuing
                if (IsValidLicense() == false)
                {
                    // The response goes back as SetDefaultResponseMessage left it; no error fields
                    // are set on this path.
                    return ReturnResponse;
                }

                var theUser = theSession.User;
                if (theUser == null)
                {
                    ReturnResponse.ResponseResult = false;
                    ReturnResponse.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ReturnResponse.ResponseResultType = ResponseResultTypes.ErrorReloadUsers;
                    return ReturnResponse;
                }

                // All records are loaded first so that each check below runs over the full set
                // before any construct is deleted.
                var theConstructs = new List<AutomationConstruct>();
                foreach (var thisConstructID in Request.ConstructIDs)
                {
                    //this gets the lastest record and returns the result
                    var thisACon = m_DataManager.GetRecord(thisConstructID);

                    theConstructs.Add(thisACon);
                }

                string LockMessage = string.Empty;

                // The validator writes its reason into LockMessage by ref, and that text becomes
                // the error; the first construct that fails ends the request with nothing deleted.
                foreach (var aCon in theConstructs)
                {
                    //do not continue if we can't validate even one construct
                    if (!ValidateAutomationConstructForLockedBy(aCon, theUser.ID, ref LockMessage))
                    {
                        ReturnResponse.ResponseResult = false;
                        ReturnResponse.ResponseErrorText = LockMessage;
                        ReturnResponse.ResponseResultType = ResponseResultTypes.ErrorReloadUsers;
                        return ReturnResponse;
                    }
                }

                //cannot remove folders linked to users
                Dictionary<string, UserConstruct> folderIDToUser = null;
                // The folder-to-user map is built lazily, at most once, and only if the set holds
                // a folder; deleting three non-folder constructs never calls GetFolderIDToUser.
                foreach (var acon in theConstructs)
                {
                    if (acon.Type == ConstructType.FolderConstruct)
                    {
                        if (folderIDToUser == null) folderIDToUser = GetFolderIDToUser();
                        if (folderIDToUser.ContainsKey(acon.ID))
                        {
                            var linkedUser = folderIDToUser[acon.ID];
                            ReturnResponse.ResponseResult = false;
                            ReturnResponse.ResponseResultType = ResponseResultTypes.ErrorReloadUsers;
                            ReturnResponse.ResponseErrorText = string.Format(@"The folder '{0}' is linked to user '{1}' and cannot be removed.", acon.Name, linkedUser.Name);
                            return ReturnResponse;
                        }
                    }
                }

                LicenseKeyInfo NewLicenseInfo = null;
                // NewLicenseInfo is filled by ref and read by the user and credential check below.
                m_LicenseManager.GetLicenseKeyInfo(ref NewLicenseInfo);

                //are we trying to remove a user but can't, in that case, short circuit the op
                foreach (var aCon in theConstructs)
                {
                    // Removing a user or credential needs both a primary management server and
                    // users enabled in the license; either flag being false rejects the whole
                    // request.
                    if ((aCon.Type == ConstructType.CredentialConstruct || aCon.Type == ConstructType.UserConstruct) 
                        && (!NewLicenseInfo.PrimaryManagementServer || !NewLicenseInfo.UsersEnabled)
                        )
                    {
                        ReturnResponse.ResponseErrorText = Properties.Resources.YourLicenseDoesNotAllowYouToManageUsers;
                        ReturnResponse.ResponseResultType = ResponseResultTypes.ErrorMaintUsers;
                        ReturnResponse.ResponseResult = false;
                        return ReturnResponse;
                    }
                }

                //we need to be able to validate all of them, or we don't do anything.
                //delete each construct one at a time
                foreach (var aCon in theConstructs)
                {
                    // Unlike the checks above, a failed delete does not stop the loop. For A, B
                    // and C where B fails, A and C are still deleted and the response ends as
                    // Failed with the generic message.
                    if (!DeleteConstruct(aCon, theUser, theSession.SessionID))
                    {
                        ReturnResponse.ResponseResult = false;
                        ReturnResponse.ResponseResultType = ResponseResultTypes.Failed;
                        ReturnResponse.ResponseErrorText = Properties.Resources.ThereWasAProblemDeletingAtLeastOneOfTheseObjects;
                    }
                }

                return ReturnResponse;
            }
            catch (Exception ex)
            {
                // The exception is passed to the server handler and its message goes to the client
                // as the error text.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                ReturnResponse.ResponseResult = false;
                ReturnResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
                ReturnResponse.ResponseErrorText = ex.Message;
            }

            return ReturnResponse;
        }

        /// <summary>
        /// Exports specified constructs as XML
        /// </summary>
        public ExportConstructsResponseMessage ExportConstructsRequest(ExportConstructsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            var Timeout = false;
            var ReturnResponse = new ExportConstructsResponseMessage();
            SetDefaultResponseMessage(Request, ReturnResponse);
            // ReturnResponse and Timeout are captured locals, so the ref arguments point at the
            // shared closure fields and the export's writes show up in the value returned below.
            // The last argument is a delegate that, when invoked, starts one more call on a new
            // task, and that call gets no such delegate.
            var t = Task.Factory.StartNew(() => 
                RestartableExportConstructsRequest(Request, theSession, ref Timeout, ref ReturnResponse, () => Task.Factory.StartNew(() => RestartableExportConstructsRequest(Request, theSession, ref Timeout, ref ReturnResponse))));

            // The wait does not cancel the task; after the timeout it keeps running against the
            // same shared variables.
            t.Wait(RECEIVE_TIMEOUT);
            if (!t.IsCompleted)
            {
                ReturnResponse.ResponseResultType = ResponseResultTypes.Timeout;
                // Timeout is set through the shared variable, so the still-running export can read
                // it.
                Timeout = true;
            }

            return ReturnResponse;
        }

        /// <summary>
        /// Import a package request
        /// </summary>
        ImportPackagesResponseMessage ImportPackageHelper(ImportPackagesRequestMessage Request, string UserID, string SessionID, bool Log, bool RestoreCall = false)
        {
            // Only these four request fields are passed on to the import manager.
            var anImportRequest = new ImportPackagesRequest();
            anImportRequest.PackagesXml = Request.PackagesXml;
            anImportRequest.FolderID = Request.FolderID;
            anImportRequest.FolderContentsType = Request.FolderContentsType;
            anImportRequest.ImportConflicts = Request.ImportConflicts;

            ImportManager MyImportManager = new ImportManager();
            MyImportManager.DataManager = m_DataManager;
            MyImportManager.ImportHelper = this;
            MyImportManager.OnWorkflowModified += new ImportManager.OnWorkflowModifiedEvent(ImportManager_OnWorkflowModified);
            // The import handler is attached only when Log is true, so the detach below must use
            // the same condition.
            if (Log) MyImportManager.OnConstructImported += new ImportManager.OnConstructImportedEvent(ImportManager_OnConstructImported);

            var anImportResponse = MyImportManager.ImportPackages(anImportRequest, UserID, SessionID, RestoreCall);

            // A conflict whose planned overwrite would replace an existing object is lowered when
            // the user lacks ManageParents on that object; other conflict types pass through
            // unchanged.
            foreach (var ic in anImportResponse.ImportConflicts)
            {
                if (ic.ConflictType == ImportConflictType.ConflictOverwrite ||
                    ic.ConflictType == ImportConflictType.LaterCreatedVersion)
                {
                    var mayManageParents = ValidateOperation(ic.ExistingObjectInfo, UserID, ItemPermissionType.ManageParents);
                    if (!mayManageParents)
                    {
                        // The two ifs cannot both fire: once the type becomes ConflictCancel it no
                        // longer equals LaterCreatedVersion.
                        if (ic.ConflictType == ImportConflictType.ConflictOverwrite) ic.ConflictType = ImportConflictType.ConflictCancel;
                        if (ic.ConflictType == ImportConflictType.LaterCreatedVersion) ic.ConflictType = ImportConflictType.LaterCreatedVersionNoAccess;
                    }
                }
            }

            //clean up
            MyImportManager.DataManager = null;
            MyImportManager.ImportHelper = null;
            // Removing a new delegate instance works because delegate equality compares target and
            // method, so this detaches the handler added earlier.
            MyImportManager.OnWorkflowModified -= new ImportManager.OnWorkflowModifiedEvent(ImportManager_OnWorkflowModified);
            if (Log) MyImportManager.OnConstructImported -= new ImportManager.OnConstructImportedEvent(ImportManager_OnConstructImported);

            // A fresh message is built, and only these fields are copied from the manager's
            // response; ResponseResultType keeps its default.
            var aResponse = new ImportPackagesResponseMessage();
            SetDefaultResponseMessage(Request, aResponse);
            aResponse.SanitizedTasks = anImportResponse.SanitizedTasks;
            aResponse.Packages = anImportResponse.Packages;
            aResponse.ImportConflicts = anImportResponse.ImportConflicts;
            aResponse.ResponseErrorText = anImportResponse.ResponseErrorText;
            aResponse.ResponseResult = anImportResponse.ResponseResult;
            return aResponse;
        }

        /// <summary>
        /// Determine if we can import constructs
        /// </summary>
        public ImportPackagesResponseMessage ImportPackagesRequest(ImportPackagesRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            // Timeout and Answered are captured by the task and by the waiting thread below; the
            // lock on Request coordinates the final read and write of each.
            var Timeout = false;
            var Answered = false;
            var ReturnResponse = new ImportPackagesResponseMessage();
            SetDefaultResponseMessage(Request, ReturnResponse);

            var t = Task.Factory.StartNew(() =>
            {
                // The task builds its own message and publishes it through ReturnResponse, so the
                // caller never sees a half-filled result.
                var Return = new ImportPackagesResponseMessage();
                SetDefaultResponseMessage(Request, Return);

                try
                {
                    if (IsValidLicense() == false)
                    {
                        Return.ResponseResultType = ResponseResultTypes.ErrorRepositoryInfo;
                        ReturnResponse = Return;
                        return Return;
                    }

                    Stopwatch sw = new Stopwatch();
                    sw.Restart();

                    // The user is read again from the data manager, not taken from the session, so
                    // an account removed after login is caught here.
                    var theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.UserConstruct);
                    if (theUser == null)
                    {
                        Return.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                        Return.ResponseResult = false;
                        Return.ResponseResultType = ResponseResultTypes.ErrorConversionXML;
                        ReturnResponse = Return;
                        return Return;
                    }

                    Return = ImportPackageHelper(Request, theUser.ID, theSession.SessionID, true);
                    sw.Stop();
                    string msg = string.Format("Import: {0:D4} ms", sw.ElapsedMilliseconds);
                }
                catch (Exception)
                {
                    // Any exception from the lookup or the import is replaced by the generic
                    // import error; the exception details are not returned.
                    Return.ResponseErrorText = Properties.Resources.ThereWasAnErrorDuringTheImport;
                    Return.ResponseResult = false;
                    Return.ResponseResultType = ResponseResultTypes.ErrorReloadUsers;
                    ReturnResponse = Return;
                    return Return;
                }

                // This lock pairs with the one below so exactly one side delivers the result. If
                // the caller timed out first, the task sends the result to the session itself;
                // otherwise it publishes the result and sets Answered for the caller.
                lock (Request)
                {
                    //if timeout was reached, then send the message already
                    if (Timeout)
                    {
                        SendMessageToSpecificClientRequested(Return, theSession.SessionID);
                    }

                    //othereise, make sure that the main thread gets the info.
                    ReturnResponse = Return;
                    Answered = true;
                }

                return Return;
            });

            //wait for warnings
            t.Wait(RECEIVE_TIMEOUT);
            lock (Request)
            {
                // Answered covers the case where the task has published inside its lock but has
                // not yet returned, so IsCompleted is still false; without it that finished import
                // would be marked a timeout.
                if (!t.IsCompleted && !Answered)
                {
                    // The caller returns ReturnResponse as it stands, either the default message
                    // or an early error result, marked Timeout; the full result reaches the client
                    // later through the session.
                    ReturnResponse.ResponseResultType = ResponseResultTypes.Timeout;
                    Timeout = true;
                }
                return ReturnResponse;
            }
        }
        #endregion
    }
}
