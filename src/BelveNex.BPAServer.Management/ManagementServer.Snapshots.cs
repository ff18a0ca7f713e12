/*
 * Serves revision snapshot requests for the management server: listing a construct's snapshot
 * infos, fetching one snapshot, and deleting one or many snapshots. Each handler follows the same
 * sequence: build a default response, check the license, re-read the session user from the data
 * manager, then do the operation. Exceptions raised inside the try are passed to ExceptionManager
 * and the response is returned as far as it was filled. Deletion finds the owning automation
 * construct either among the live records or, for recycle-bin snapshots, by parsing the snapshot's
 * XML package, then checks permissions and lock state before deleting and logging.
 */
using System;
using System.Collections;
using System.Timers;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Messages.WCF;
using BelveNex.Constructs.v11;
using BelveNex.Revisions;
using BelveNex.Utilities.v11;
using BelveNex.BPAServer.Migration.v11;


namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IManagementServer, IImportHelper, IExportHelper
    {
        #region Snapshots / Revisions


        /// <summary>
        /// Returns the snapshot infos for Request.ConstructID. A failed license check is reported
        /// as Maintenance, and a session user who no longer exists is reported as LoginInvalid.
        /// </summary>
        public GetSnapshotInfosResponseMessage GetSnapshotInfosRequest(GetSnapshotInfosRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            GetSnapshotInfosResponseMessage ResponseMessage = new GetSnapshotInfosResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);
            try
            {
                if (!IsValidLicense())
                {
                    ResponseMessage.ResponseResultType = ResponseResultTypes.Maintenance;
                    return ResponseMessage;
                }
                // The user is looked up again instead of trusting the session object, so an
                // account removed while its session is still open is rejected.
                UserConstruct theUser = m_DataManager.GetRecord(theSession.User.ID, ConstructType.User) as UserConstruct;
                if (theUser == null)
                {
                    ResponseMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.LoginInvalid;
                    return ResponseMessage;
                }
                // Both the construct ID and the caller's user ID are passed to the data manager,
                // and its result is returned as is.
                ResponseMessage.SnapshotInfos = m_DataManager.GetConstructSnapshotInfos(Request.ConstructID, theUser.ID);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. The caller gets the defaults from
                // SetDefaultResponseMessage plus anything set before the failure.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return ResponseMessage;
        }


        /// <summary>
        /// Returns a single snapshot by ID, but only if the caller has View rights on the construct
        /// it belongs to.
        /// </summary>
        public GetSnapshotResponseMessage GetSnapshotRequest(GetSnapshotRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            GetSnapshotResponseMessage ResponseMessage = new GetSnapshotResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);
            try
            {
                if (!IsValidLicense())
                {
                    // On a failed license check the default response is returned unchanged, with
                    // no result type set.
                    return ResponseMessage;
                }
                UserConstruct theUser = m_DataManager.GetRecord(theSession.User.ID, ConstructType.User) as UserConstruct;
                if (theUser == null)
                {
                    ResponseMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.LoginInvalid;
                    return ResponseMessage;
                }
                // A null snapshot means the ID is unknown, and the response is marked not found.
                ResponseMessage.Snapshot = m_DataManager.GetSnapshot(Request.SnapshotID);
                if (ResponseMessage.Snapshot == null)
                {
                    SetSnapshotNotFoundResponse(ResponseMessage);
                }
                else if (!ValidateOperation(m_DataManager.GetRecord(ResponseMessage.Snapshot.ConstructID) ?? GetConstructFromSnapshot(ResponseMessage.Snapshot, GetPackageFromSnapshot(ResponseMessage.Snapshot)), theUser.ID, ItemPermissionType.View))
                {
                    // The View check above uses the live construct when it still exists, and
                    // otherwise the construct rebuilt from the snapshot's own package. The
                    // snapshot is cleared here so its content is not sent to a user without View
                    // rights.
                    ResponseMessage.Snapshot = null;
                    ResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToCompleteThisAction;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.TheUserDoesntHaveSufficientAccessLevel;
                    ResponseMessage.ResponseResult = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return ResponseMessage;
        }


        /// <summary>
        /// Deletes one or more snapshots of one construct. The first ID decides which construct is
        /// used, whether the snapshots are live revisions or recycle-bin entries, and which
        /// permission is required.
        /// </summary>
        public DeleteSnapshotResponseMessage DeleteSnapshotRequest(DeleteSnapshotRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            DeleteSnapshotResponseMessage ResponseMessage = new DeleteSnapshotResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);
            try
            {
                if (!IsValidLicense())
                {
                    return ResponseMessage;
                }
                UserConstruct theUser = m_DataManager.GetRecord(theSession.User.ID, ConstructType.User) as UserConstruct;
                if (theUser == null)
                {
                    ResponseMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.LoginInvalid;
                    return ResponseMessage;
                }

                // SnapshotIDs must hold at least one entry. With an empty list, indexing throws
                // here and the outer catch handles it.
                SnapshotInfoConstruct info = m_DataManager.GetSnapshotInfo(Request.SnapshotIDs[0]);
                
                if (info == null)
                {
                    SetSnapshotNotFoundResponse(ResponseMessage);
                    return ResponseMessage;
                }

                AutomationConstruct ac = null;
                // A live revision requires its construct to still exist in the data store under
                // Request.ConstructID.
                if (!info.RecycleBin)
                {
                    ac = m_DataManager.GetRecord(Request.ConstructID);
                    if (ac == null)

                    {
                        SetSnapshotNotFoundResponse(ResponseMessage);
                        return ResponseMessage;
                    }
                }
                else
                {
                    // A recycle-bin entry has no live construct, so the construct is rebuilt from
                    // the XML stored in the snapshot.
                    SnapshotConstruct snap = m_DataManager.GetSnapshot(Request.SnapshotIDs[0]);
                    if (snap == null) 
                    {
                        SetSnapshotNotFoundResponse(ResponseMessage);
                        return ResponseMessage;
                    }

                    ImportManager manager = new ImportManager();
                    PackageConstruct1100 package = manager.ConvertXmlToPackage(snap.Snapshot);
                    ArrayList theList = null;

                    // The snapshot's construct type selects which package list to search. For
                    // example, a Trigger snapshot searches package.Triggers for an entry whose ID
                    // equals Request.ConstructID.
                    if (info.ConstructType == ConstructType.Workflow)
                        theList = package.WorkFlows;
                    else if (info.ConstructType == ConstructType.Task)
                        theList = package.Tasks;
                    else if (info.ConstructType == ConstructType.Trigger)
                        theList = package.Triggers;
                    else if (info.ConstructType == ConstructType.Process)
                        theList = package.Processes;

                    // When no entry matches, ac stays null and is passed on to the permission and
                    // lock checks as null.
                    foreach (AutomationConstruct construct in theList)
                    {
                        if (construct.ID == Request.ConstructID)
                        {
                            ac = construct;
                            break;
                        }
                    }
                }
                

                // Live revisions need DeleteRevisions, while recycle-bin entries need
                // DeleteFromRecycleBin. Each has its own error text.
                if (!info.RecycleBin)
                {
                    if (!ValidateOperation(ac, theUser.ID, ItemPermissionType.DeleteRevisions))
                    {
                        ResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToDeleteThisRevision;
                        ResponseMessage.ResponseResultType = ResponseResultTypes.TheUserDoesntHaveSufficientAccessLevel;
                        ResponseMessage.ResponseResult = false;
                        return ResponseMessage;
                    }
                }
                else
                {
                    if (!ValidateOperation(ac, theUser.ID, ItemPermissionType.DeleteFromRecycleBin))
                    {
                        ResponseMessage.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToDeleteThisRevisionFromTheRecycleBin;
                        ResponseMessage.ResponseResultType = ResponseResultTypes.TheUserDoesntHaveSufficientAccessLevel;
                        ResponseMessage.ResponseResult = false;
                        return ResponseMessage;
                    }
                }

                

                // ValidateAutomationConstructForLockedBy fills this string through ref, and it
                // becomes the error text when the construct is locked by another user.
                String strLockedBy = String.Empty;

                if (!ValidateAutomationConstructForLockedBy(ac, theUser.ID, ref strLockedBy))
                {
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseErrorText = strLockedBy;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.LockedByOtherUser;
                    return ResponseMessage;

                }

                // The kind of the first snapshot is saved here because info is reassigned for each
                // ID in the loop below.
                Boolean bRecycleBin = info.RecycleBin;
                foreach (String snapshotID in Request.SnapshotIDs)
                {
                    info = m_DataManager.GetSnapshotInfo(snapshotID);

                    //only the snapshots of the construct checked above, of the kind checked
                    if (info == null || info.ConstructID != ac.ID || info.RecycleBin != bRecycleBin)
                    {
                        // An ID that belongs to another construct, or to the other kind, marks the
                        // response not found, but the loop goes on. The response can therefore
                        // report not found even though other IDs were deleted.
                        SetSnapshotNotFoundResponse(ResponseMessage);
                        continue;
                    }

                    // A NullReferenceException for one ID is swallowed so the remaining IDs are
                    // still processed.
                    try
                    {
                        // The snapshot record is deleted as ConstructGeneric under the session
                        // user's ID.
                        m_DataManager.DeleteRecord(snapshotID, ConstructType.ConstructGeneric, theSession.User.ID, false);
                        // For a recycle-bin entry, DeleteConstruct is also called on the rebuilt
                        // construct. The DeleteConstruct call is issued once per deleted snapshot.
                        if (info.RecycleBin) DeleteConstruct(ac, theUser, theSession.SessionID, true);
                        if (!info.RecycleBin)
                            m_LoggingManager.LogDeleteRevisionEvent(info, ac, theUser, theSession.SessionID);
                        else
                            m_LoggingManager.LogDeleteRevisionFromRecycleBinEvent(info, ac, theUser, theSession.SessionID);
                    }
                    catch (NullReferenceException)
                    { }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return ResponseMessage;

        }


        /// <summary>
        /// Deletes a list of snapshots one by one and keeps going past failures. Each refused ID is
        /// added to NotDeletedItems with its reason instead of failing the whole request. Unlike
        /// the handlers above, this one does not call WCFDebuggingFunnel or ResetSessionTimeout.
        /// </summary>
        public DeleteSnapshotsResponseMessage DeleteSnapshotsRequest(DeleteSnapshotsRequestMessage Request, BPAManagementServerSession theSession)
        {
            DeleteSnapshotsResponseMessage ResponseMessage = new DeleteSnapshotsResponseMessage();
            SetDefaultResponseMessage(Request, ResponseMessage);
            try
            {
                if (!IsValidLicense())
                {
                    return ResponseMessage;
                }
                UserConstruct theUser = m_DataManager.GetRecord(theSession.User.ID, ConstructType.User) as UserConstruct;
                if (theUser == null)
                {
                    ResponseMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = ResponseResultTypes.LoginInvalid;
                    return ResponseMessage;
                }

                foreach (String snapshotID in Request.SnapshotIDs)
                {
                    SnapshotInfoConstruct info = m_DataManager.GetSnapshotInfo(snapshotID);
                    // An ID with no info, or with no stored snapshot, is skipped without any entry
                    // in NotDeletedItems.
                    if (info != null)
                    {
                        AutomationConstruct ac = null;
                        SnapshotConstruct snap = m_DataManager.GetSnapshot(snapshotID);
                        if (snap != null)
                        {
                            ImportManager manager = new ImportManager();
                            PackageConstruct1100 package = manager.ConvertXmlToPackage(snap.Snapshot);
                            ArrayList theList = null;

                            // The construct is always rebuilt from the snapshot package and looked
                            // up by info.ConstructID. The live records are not consulted.
                            if (info.ConstructType == ConstructType.Workflow)
                                theList = package.WorkFlows;
                            else if (info.ConstructType == ConstructType.Task)
                                theList = package.Tasks;
                            else if (info.ConstructType == ConstructType.Trigger)
                                theList = package.Triggers;
                            else if (info.ConstructType == ConstructType.Process)
                                theList = package.Processes;

                            foreach (AutomationConstruct construct in theList)
                            {
                                if (construct.ID == info.ConstructID)
                                {
                                    ac = construct;
                                    break;
                                }
                            }


                            String strLockedBy = String.Empty;

                            // The lock check runs before the permission check, so a locked item
                            // reports the lock message even when the user also lacks rights.
                            if (!ValidateAutomationConstructForLockedBy(ac, theUser.ID, ref strLockedBy))
                            {
                                ResponseMessage.NotDeletedItems.Add(snapshotID, strLockedBy);
                                continue;
                            }

                            // DeleteFromRecycleBin is the permission checked for every snapshot in
                            // this handler.
                            if (!ValidateOperation(ac, theUser.ID, ItemPermissionType.DeleteFromRecycleBin))
                            {
                                // The refusal text is formatted with the snapshot's stored
                                // ConstructName.
                                ResponseMessage.NotDeletedItems.Add(snapshotID, String.Format(Properties.Resources.YouDoNotHaveTheRightsToDeleteObjcetFromTheRecycleBin, snap.ConstructName));
                                continue;
                            }

                            // Only the snapshot record is deleted here. DeleteConstruct is not
                            // called in this handler.
                            m_DataManager.DeleteRecord(snapshotID, ConstructType.ConstructGeneric, theSession.User.ID, false);
                            m_LoggingManager.LogDeleteRevisionFromRecycleBinEvent(info, ac, theUser, theSession.SessionID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return ResponseMessage;
        }
        #endregion
    }
}
