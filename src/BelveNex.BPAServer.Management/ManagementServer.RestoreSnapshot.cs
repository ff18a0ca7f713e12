using System;
using System.Collections;
using System.Collections.Generic;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        /// <summary>
        /// Restores a construct from a snapshot by feeding the snapshot package to
        /// ImportPackageHelper. The snapshot is either a revision of a live construct or a deleted
        /// one held in the recycle bin. The order is: user check, snapshot lookup, license and
        /// feature checks, locate the construct, permission check, build the import request, import
        /// with at most one conflict retry, then delete the recycle-bin record and log.
        /// </summary>
        public BelveNex.Messages.WCF.RestoreSnapshotResponseMessage RestoreSnapshotRequest( BelveNex.Messages.WCF.RestoreSnapshotRequestMessage Request, BelveNex.Communications.Server.BPAManagementServerSession theSession )
        {
            WCFDebuggingFunnel( theSession );
            ResetSessionTimeout( theSession );

            BelveNex.Messages.WCF.RestoreSnapshotResponseMessage ResponseMessage = new BelveNex.Messages.WCF.RestoreSnapshotResponseMessage( );
            base.SetDefaultResponseMessage( Request, ResponseMessage );

            try
            {
                // The user is read again from storage, so an account deleted after login gets
                // UserDoesNotExist.
                BelveNex.Constructs.v11.UserConstruct User = ( BelveNex.Constructs.v11.UserConstruct ) m_DataManager.GetRecord( theSession.User.ID, BelveNex.Constructs.v11.ConstructType.User );
                if ( User == null )
                {
                    ResponseMessage.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.UserDoesNotExist;
                    return ResponseMessage;
                }

                BelveNex.Constructs.v11.SnapshotInfoConstruct SnapshotInfo = null;

                // With no package from the caller, the full snapshot is loaded and its XML is
                // appended to the request's own list. With packages supplied, only the snapshot
                // info is loaded and the caller's first package is used. Later steps read
                // Request.PackagesXml[0].
                if( Request.PackagesXml.Count == 0 )
                {
                    BelveNex.Constructs.v11.SnapshotConstruct RestoreSnapshot = m_DataManager.GetSnapshot( Request.SnapshotID );

                    //No snapshot was found with the snapshot ID
                    if( RestoreSnapshot == null )
                    {
                        SetSnapshotNotFoundResponse( ResponseMessage );
                        return ResponseMessage;
                    }

                    Request.PackagesXml.Add( RestoreSnapshot.Snapshot );
                    SnapshotInfo = RestoreSnapshot;
                }
                else
                {
                    SnapshotInfo = m_DataManager.GetSnapshotInfo( Request.SnapshotID );
                    if( SnapshotInfo == null )
                    {
                        SetSnapshotNotFoundResponse( ResponseMessage );
                        return ResponseMessage;
                    }
                }

                // A failed license check, or a failed feature check below, returns the response as
                // defaulted from the request, with no error text or result type set.
                if( IsValidLicense() == false ) return ResponseMessage;

                BelveNex.Constructs.v11.Licensing.LicenseKeyInfo info = null;
                m_LicenseManager.GetLicenseKeyInfo( ref info );

                //Need to check whether the license is enabled to restore the snapshot
                if (SnapshotInfo.RecycleBin == true)
                {
                    //Check whether recyclebin is enabled to restore the snapshot from recyclebin
                    if (info.RecycleBinEnabled == false) return ResponseMessage;
                }
                else
                {
                    //else, check whether version control is enabled to restore the snapshot
                    if (info.VersionControlEnabled == false || m_ServerProperties.VersionBehavior == BelveNex.Constructs.v11.VersioningBehavior.Manual) {
                      // Manual versioning blocks revision restores even when version control is
                      // licensed.
                      return ResponseMessage;
                    }
                }
                
                //declare and find the construct to restore the snapshot
                BelveNex.Constructs.v11.AutomationConstruct Version = null;
                // A revision restore needs the live construct, and its ID must equal the
                // snapshot's ConstructID, so a snapshot is applied only to its own construct. A
                // recycle-bin construct has no live record, so it is taken from the package
                // instead.
                if( SnapshotInfo.RecycleBin == false )
                {
                    Version = m_DataManager.GetRecord( Request.ConstructID );

                    if( Version == null || Version.ID != SnapshotInfo.ConstructID )
                    {
                        SetSnapshotNotFoundResponse( ResponseMessage );
                        return ResponseMessage;
                    }
                }
                else
                {
                    //Find the construct with the construct id we want to restore
                    BelveNex.BPAServer.Migration.v11.ImportManager manager = new BelveNex.BPAServer.Migration.v11.ImportManager();
                    // Only workflow, task, trigger and process snapshots select a list here. The
                    // first construct whose ID equals Request.ConstructID is used.
                    BelveNex.Constructs.v11.PackageConstruct1100 package = manager.ConvertXmlToPackage( Request.PackagesXml[0] );
                    ArrayList constructs = null;
                    if( SnapshotInfo.ConstructType == BelveNex.Constructs.v11.ConstructType.WorkFlow )
                        constructs = package.WorkFlows;
                    else if( SnapshotInfo.ConstructType == BelveNex.Constructs.v11.ConstructType.Task )
                        constructs = package.Tasks;
                    else if( SnapshotInfo.ConstructType == BelveNex.Constructs.v11.ConstructType.Trigger )
                        constructs = package.Triggers;
                    else if( SnapshotInfo.ConstructType == BelveNex.Constructs.v11.ConstructType.Process )
                        constructs = package.Processes;

                    foreach( BelveNex.Constructs.v11.AutomationConstruct construct in constructs )
                    {
                        if( construct.ID == Request.ConstructID )
                        {
                            Version = construct;
                            break;
                        }
                    }
                }

                // Revision restores need VersionControl rights and recycle-bin restores need
                // RestoreDeleted. For the recycle bin, rights are checked on the package copy
                // found above.
                if( SnapshotInfo.RecycleBin == false )
                {
                    //do the user rights check: user must have permissions to version control
                    if( !ValidateOperation( Version, User.ID, BelveNex.Constructs.v11.ItemPermissionType.VersionControl ) )
                    {
                        ResponseMessage.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToRestoreThisRevision;
                        ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.RequiresAccessRights;
                        ResponseMessage.ResponseResult = false;
                        return ResponseMessage;
                    }
                }
                else
                {
                    //Check the user persmissions to restore the deleted construct in the recycle bin
                    if (!ValidateOperation(Version, User.ID, BelveNex.Constructs.v11.ItemPermissionType.RestoreDeleted))
                    {
                        ResponseMessage.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToRestoreThisRevisionFromTheRecycleBin;
                        ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.RequiresAccessRights;
                        ResponseMessage.ResponseResult = false;
                        return ResponseMessage;
                    }
                }

                // Copied from the restore request. FolderID, and for some types PackagesXml, are
                // replaced below depending on the kind of snapshot.
                BelveNex.Messages.WCF.ImportPackagesRequestMessage importPackagesRequestMessage = new BelveNex.Messages.WCF.ImportPackagesRequestMessage( );
                importPackagesRequestMessage.ConnectionID = Request.ConnectionID;
                importPackagesRequestMessage.FolderContentsType = Version.Type;
                importPackagesRequestMessage.FolderID = Request.FolderID;
                importPackagesRequestMessage.ImportConflicts = Request.ImportConflicts;
                importPackagesRequestMessage.IsPreviousVersion = Request.IsPreviousVersion;
                importPackagesRequestMessage.MessageID = Request.MessageID;            
                importPackagesRequestMessage.PackagesXml = Request.PackagesXml;
                importPackagesRequestMessage.Timestamp = Request.Timestamp;
                
                if (SnapshotInfo.RecycleBin == false)
                {
                    // A revision goes back into the folder the live construct sits in now, which
                    // may differ from the folder recorded in the snapshot.
                    importPackagesRequestMessage.FolderID = Version.ParentID;
                }
                else
                {
                    //Import into the associated folder ID from the snapshot info
                    //If the folderID no longer exists, import it into the repository folder for the construct type
                    string FolderID = SnapshotInfo.ConstructParentID;
                    BelveNex.Constructs.v11.ObjectConstruct Construct = null;
                    if (FolderID != null && !string.IsNullOrWhiteSpace(FolderID))
                    {
                        Construct = m_DataManager.GetRecord(FolderID, BelveNex.Constructs.v11.ConstructType.Folder);
                    }

                    // The recorded folder is gone or was never recorded, so the construct goes to
                    // the root folder for its type. For tasks, triggers and processes, the
                    // package's first item also gets that root as its ParentID and the package is
                    // reserialized. Workflows only get FolderID changed.
                    if (Construct == null)
                    {
                        if (SnapshotInfo.ConstructType == BelveNex.Constructs.v11.ConstructType.WorkFlow)
                        {
                            importPackagesRequestMessage.FolderID = BelveNex.Utilities.v11.ItemFactory.WorkflowsRootFolderID;
                        }
                        else if (SnapshotInfo.ConstructType == BelveNex.Constructs.v11.ConstructType.Task)
                        {
                            if (Request.PackagesXml.Count > 0)
                            {
                                BelveNex.BPAServer.Migration.v11.ImportManager manager = new BelveNex.BPAServer.Migration.v11.ImportManager();
                                BelveNex.Constructs.v11.PackageConstruct1100 package = manager.ConvertXmlToPackage(Request.PackagesXml[0]);

                                // Only the first task is checked. If the restored task is not
                                // first, the package is left as is and only FolderID points at the
                                // root.
                                if (package.Tasks.Count > 0 && ((BelveNex.Constructs.v11.TaskConstruct)package.Tasks[0]).ID == Request.ConstructID)
                                {
                                    ((BelveNex.Constructs.v11.TaskConstruct)package.Tasks[0]).ParentID = BelveNex.Utilities.v11.ItemFactory.TasksRootFolderID;
                                    importPackagesRequestMessage.PackagesXml.Clear();
                                    importPackagesRequestMessage.PackagesXml.Add(package.SerializeToXml());
                                }
                            }

                            importPackagesRequestMessage.FolderID = BelveNex.Utilities.v11.ItemFactory.TasksRootFolderID;
                        }
                        else if (SnapshotInfo.ConstructType == BelveNex.Constructs.v11.ConstructType.Trigger)
                        {
                            if (Request.PackagesXml.Count > 0)
                            {
                                BelveNex.BPAServer.Migration.v11.ImportManager manager = new BelveNex.BPAServer.Migration.v11.ImportManager();
                                BelveNex.Constructs.v11.PackageConstruct1100 package = manager.ConvertXmlToPackage(Request.PackagesXml[0]);

                                // Same first-item rule as for tasks.
                                if (package.Triggers.Count > 0 && ((BelveNex.Constructs.v11.TriggerConstruct)package.Triggers[0]).ID == Request.ConstructID)
                                {
                                    ((BelveNex.Constructs.v11.TriggerConstruct)package.Triggers[0]).ParentID = BelveNex.Utilities.v11.ItemFactory.TriggersRootFolderID;
                                    importPackagesRequestMessage.PackagesXml.Clear();
                                    importPackagesRequestMessage.PackagesXml.Add(package.SerializeToXml());
                                }
                            }

                            importPackagesRequestMessage.FolderID = BelveNex.Utilities.v11.ItemFactory.TriggersRootFolderID;
                        }
                        else if (SnapshotInfo.ConstructType == BelveNex.Constructs.v11.ConstructType.Process)
                        {
                            if (Request.PackagesXml.Count > 0)
                            {
                                BelveNex.BPAServer.Migration.v11.ImportManager manager = new BelveNex.BPAServer.Migration.v11.ImportManager();
                                BelveNex.Constructs.v11.PackageConstruct1100 package = manager.ConvertXmlToPackage(Request.PackagesXml[0]);

                                // Same first-item rule as for tasks.
                                if (package.Processes.Count > 0 && ((BelveNex.Constructs.v11.ProcessConstruct)package.Processes[0]).ID == Request.ConstructID)
                                {
                                    ((BelveNex.Constructs.v11.ProcessConstruct)package.Processes[0]).ParentID = BelveNex.Utilities.v11.ItemFactory.ProcessesRootFolderID;
                                    importPackagesRequestMessage.PackagesXml.Clear();
                                    importPackagesRequestMessage.PackagesXml.Add(package.SerializeToXml());
                                }
                            }

                            importPackagesRequestMessage.FolderID = BelveNex.Utilities.v11.ItemFactory.ProcessesRootFolderID;
                        }
                    }
                    else
                    {
                        importPackagesRequestMessage.FolderID = SnapshotInfo.ConstructParentID;
                    }
                }

                if ( SnapshotInfo.ConstructType == BelveNex.Constructs.v11.ConstructType.WorkFlow )
                {
                    //Make sure, if we are restoring a snapshot that we ONLY deal with ONE version of a workflow, not all versions
                    //We have to clear the dependants and sub items for all workflows, only having the workflow to restore being in there
                    //Othwerise, BelveNex will think we are restoring all the workflows but only ONE's dependants and subitems
                    //Since WorkFlows have dependants and Tasks such as Triggers and Actions, we need to be very specific
                    if( Request.PackagesXml != null && Request.PackagesXml.Count > 0 )
                    {
                        BelveNex.BPAServer.Migration.v11.ImportManager manager = new BelveNex.BPAServer.Migration.v11.ImportManager( );
                        BelveNex.Constructs.v11.PackageConstruct1100 package = manager.ConvertXmlToPackage( Request.PackagesXml[0] );

                        // A dependant is kept when its ParentID equals the restored workflow's ID.
                        // Everything else in the source package, including constructs of other
                        // types, is left out of the rebuilt package.
                        BelveNex.Constructs.v11.PackageConstruct1100 import = new BelveNex.Constructs.v11.PackageConstruct1100( );

                        //Verify the workflow is being restored
                        foreach( BelveNex.Constructs.v11.WorkFlowConstruct wf in package.WorkFlows )
                        {
                            if( wf.ID == Request.ConstructID )
                            {
                                import.WorkFlows.Add( wf );
                                break;
                            }
                        }

                        //Verify its supporting dependants
                        //Remove all the other dependants objects
                        foreach( BelveNex.Constructs.v11.ExclusionPeriod depExcl in package.Exclusions )
                            if( depExcl.ParentID == Request.ConstructID ) import.Exclusions.Add( depExcl );

                        foreach( BelveNex.Constructs.v11.ItemPermissionsConstruct depPerms in package.ItemPermissions )
                            if( depPerms.ParentID == Request.ConstructID ) import.ItemPermissions.Add( depPerms );

                        foreach( BelveNex.Constructs.v11.TaskPropertiesConstruct depTaskProps in package.TaskProperties )
                            if( depTaskProps.ParentID == Request.ConstructID )
                            {
                                import.TaskProperties.Add( depTaskProps );                                
                            }

                        foreach( BelveNex.Constructs.v11.WorkflowItemPropertiesConstruct depWfItemProps in package.WorkflowItemProperties )
                            if( depWfItemProps.ParentID == Request.ConstructID ) import.WorkflowItemProperties.Add( depWfItemProps );

                        foreach( BelveNex.Constructs.v11.WorkflowPropertiesConstruct depWfProps in package.WorkFlowProperties )
                            if( depWfProps.ParentID == Request.ConstructID ) import.WorkFlowProperties.Add( depWfProps );

                        // The rebuilt package replaces whatever the import list held, including
                        // any package reserialized above.
                        importPackagesRequestMessage.PackagesXml.Clear( );
                        importPackagesRequestMessage.PackagesXml.Add( import.SerializeToXml( ) );
                    }
                }

                BelveNex.Messages.WCF.ImportPackagesResponseMessage importPackagesResponseMessage = null;
                BelveNex.Messages.WCF.ImportPackagesResponseMessage importPackagesResponseMessageSecondary = null;

                // The first import and its conflict retry run under one lock, so two restores
                // cannot interleave between detecting conflicts and resolving them.
                lock( m_RestoreRecycleBinLock )
                {
                    importPackagesResponseMessage = ImportPackageHelper( importPackagesRequestMessage, User.ID, theSession.SessionID, false, true );
                    // Only the first conflict gets a resolution. Revision restores always rename
                    // the import. Recycle-bin restores cancel with
                    // CancelImportRestoreRevisionFromRecycleBin if any conflict is of type
                    // Dependent, and rename otherwise. The conflicts then go back with the same
                    // request for the second import.
                    if( importPackagesResponseMessage.ImportConflicts != null && importPackagesResponseMessage.ImportConflicts.Count > 0 )
                    {
                        if( SnapshotInfo.RecycleBin == false )
                        {
                            importPackagesResponseMessage.ImportConflicts[0].ResolutionType = BelveNex.Constructs.v11.ConflictResolutionType.RenameImport;
                        }
                        else
                        {
                            bool Exists = false;

                            foreach( BelveNex.Constructs.v11.ImportConflict conflict in importPackagesResponseMessage.ImportConflicts )
                                if( conflict.ConflictType == BelveNex.Constructs.v11.ImportConflictType.Dependent ) Exists = true;

                            if( Exists )
                            {
                                importPackagesResponseMessage.ImportConflicts[0].ResolutionType = BelveNex.Constructs.v11.ConflictResolutionType.CancelImportRestoreRevisionFromRecycleBin;
                            }
                            else
                            {
                                importPackagesResponseMessage.ImportConflicts[0].ResolutionType = BelveNex.Constructs.v11.ConflictResolutionType.RenameImport;
                            }
                        }

                        importPackagesRequestMessage.ImportConflicts = importPackagesResponseMessage.ImportConflicts;
                        importPackagesResponseMessageSecondary = ImportPackageHelper( importPackagesRequestMessage, User.ID, theSession.SessionID, false, true );
                    }
                }

                //without conflicts the first import is the result
                if( importPackagesResponseMessageSecondary == null ) importPackagesResponseMessageSecondary = importPackagesResponseMessage;

                // The recycle-bin record is deleted only when the final import reports success and
                // the construct can now be read. Otherwise the record stays, and the restore can
                // be attempted again.
                if (SnapshotInfo.RecycleBin == true && importPackagesResponseMessageSecondary.ResponseResult && m_DataManager.GetRecord(Request.ConstructID) != null)
                {
                    //Delete the SnapshotInfo record from the data management once the construct is restored
                    m_DataManager.DeleteRecord(SnapshotInfo.ID, BelveNex.Constructs.v11.ConstructType.Revision, User.ID, false);
                }

                // Logging reads the first import's conflicts and the resolution set on them above.
                // No conflict, or a rename, logs a plain restore.
                if ( SnapshotInfo.RecycleBin == true )
                {
                    if ( importPackagesResponseMessage.ImportConflicts == null || importPackagesResponseMessage.ImportConflicts.Count == 0 || importPackagesResponseMessage.ImportConflicts[0].ResolutionType == BelveNex.Constructs.v11.ConflictResolutionType.RenameImport )
                        m_LoggingManager.LogRestoreRevisionFromRecycleBinEvent( SnapshotInfo, Version, User, theSession.SessionID );
                    else if ( importPackagesResponseMessage.ImportConflicts[0].ResolutionType == BelveNex.Constructs.v11.ConflictResolutionType.CancelImportRestoreRevisionFromRecycleBin )
                    {
                        //Get the original name
                        string name = Version.Name;

                        // The name is taken from the package copy before Version is replaced by
                        // the live record, so the log call receives both the original name and the
                        // live construct.
                        Version = m_DataManager.GetRecord( Request.ConstructID );

                        string newName = m_LoggingManager.LogRestoreRevisionFromRecycleBinWithRenameEvent( SnapshotInfo, Version, name, User, theSession.SessionID );
                        // The name returned by the log call reaches the client through
                        // ResponseErrorText, after a fixed prefix.
                        importPackagesResponseMessageSecondary.ResponseErrorText = "!@#$%^" + newName;
                    }
                }
                else
                {
                    m_LoggingManager.LogRestoreRevisionEvent( SnapshotInfo, Version, User, theSession.SessionID );
                }

                //return the result of the restoreSnapshot
                ResponseMessage.AuthenticationResult = importPackagesResponseMessageSecondary.AuthenticationResult;
                // Copied from the second import when one ran, otherwise from the first.
                ResponseMessage.ConnectionID = importPackagesResponseMessageSecondary.ConnectionID;
                ResponseMessage.ImportConflicts = importPackagesResponseMessageSecondary.ImportConflicts;
                ResponseMessage.MessageID = importPackagesResponseMessageSecondary.MessageID;
                ResponseMessage.Packages = importPackagesResponseMessageSecondary.Packages;
                ResponseMessage.ResponseErrorText = importPackagesResponseMessageSecondary.ResponseErrorText;
                ResponseMessage.ResponseResult = importPackagesResponseMessageSecondary.ResponseResult;
                ResponseMessage.ResponseResultType = importPackagesResponseMessageSecondary.ResponseResultType;
                ResponseMessage.ResponseToMessageID = importPackagesResponseMessageSecondary.ResponseToMessageID;
                ResponseMessage.Timestamp = importPackagesResponseMessageSecondary.Timestamp;
            }
            catch( Exception e )
            {
                // The exception is only logged; the response is returned as filled in up to that
                // point.
                BelveNex.Utilities.v11.ExceptionManager.HandleServerException( m_EventLogSourceName, e );
            }

            return ResponseMessage;
        }

        /// <summary>
        /// This method gets the snapshotconstruct object from the information we have in the snapshotinfoconstruct object
        /// </summary>
        /// <param name="SnapshotID">The ID of the snapshot to get</param>
        /// <returns>Returns a snapshotconstruct object for further information in the object, including the object xml package</returns>
        private BelveNex.Constructs.v11.SnapshotConstruct GetSnapshotFromSnapshotID( string SnapshotID )
        {
            return m_DataManager.GetSnapshot( SnapshotID );
        }
        /// <summary>
        /// This method gets the PackagesConstruct object of the package which holds the construct we will use to restore the snapshot
        /// </summary>
        /// <param name="Snapshot">A snapshot construct object that holds all the information about that snapshot</param>
        /// <returns>Returns the PackageConstruct object that holds all the objects that's archived in the snapshot, including dependents</returns>
        private BelveNex.Constructs.v11.PackageConstruct1100 GetPackageFromSnapshot( BelveNex.Constructs.v11.SnapshotConstruct Snapshot )
        {
            // The empty instance is used only to call DeserializeFromXml, and the package it
            // returns replaces it.
            BelveNex.Constructs.v11.PackageConstruct1100 package = new BelveNex.Constructs.v11.PackageConstruct1100();
            package = package.DeserializeFromXml( Snapshot.Snapshot );
            return package;
        }
        /// <summary>
        /// This method gets the AutomationConstruct object that's archived in the PackageConstruct object from the snapshot
        /// </summary>
        /// <param name="Snapshot">A snapshot construct object that has the construct type information we will use to get the type of object to restore</param>
        /// <param name="Package">A package construct object that contains the object we will restore</param>
        /// <returns>Returns an AutomationConstruct object that's stored in the PackageConstruct object</returns>
        private BelveNex.Constructs.v11.AutomationConstruct GetConstructFromSnapshot( BelveNex.Constructs.v11.SnapshotConstruct Snapshot, BelveNex.Constructs.v11.PackageConstruct1100 Package )
        {
            // Returns null when the snapshot type is not workflow, task, trigger or process, or
            // when no construct has the snapshot's ConstructID. The first match wins.
            BelveNex.Constructs.v11.AutomationConstruct Version = null;
            ArrayList constructs = null;
            if( Snapshot.Type == BelveNex.Constructs.v11.ConstructType.WorkFlow )
                constructs = Package.WorkFlows;
            else if( Snapshot.Type == BelveNex.Constructs.v11.ConstructType.Task )
                constructs = Package.Tasks;
            else if( Snapshot.Type == BelveNex.Constructs.v11.ConstructType.Trigger )
                constructs = Package.Triggers;
            else if( Snapshot.Type == BelveNex.Constructs.v11.ConstructType.Process )
                constructs = Package.Processes;

            if( constructs != null )
            {
                foreach( BelveNex.Constructs.v11.AutomationConstruct construct in constructs )
                {
                    if( construct.ID == Snapshot.ConstructID )
                    {
                        Version = construct;
                        break;
                    }
                }
            }
            return Version;
        }

        /// <summary>
        /// This function will grab all of the permissions that apply to the object we are restoring via ConstructID
        /// </summary>
        /// <param name="ConstructID">Used to determing the construct we wish to restore</param>
        /// <param name="Permissions">A list of all the permissions from the package</param>
        /// <returns>Returns a list of permissions that apply to the object we are restoring</returns>
        private List<BelveNex.Constructs.v11.ItemPermissionsConstruct> GetPermissionsByConstructID( String ConstructID, ArrayList Permissions )
        {
            // Matches on ConstructID, while the workflow filtering in RestoreSnapshotRequest
            // matches dependants on ParentID. No match gives an empty list, never null.
            List<BelveNex.Constructs.v11.ItemPermissionsConstruct> permissions = new List<BelveNex.Constructs.v11.ItemPermissionsConstruct>();

            //Get all the permissions for the object we wish to restore
            foreach( BelveNex.Constructs.v11.ItemPermissionsConstruct perm in Permissions )
            {
                if( perm.ConstructID == ConstructID ) permissions.Add( perm );
            }

            return permissions;
        }

        /// <summary>
        /// This method gets all of the exclusion dates associated with the construct we are retoring
        /// </summary>
        /// <param name="ConstructID">Used to determine the construct we wish to restore</param>
        /// <param name="Exclusions">A list of exclusions from the package</param>
        /// <returns>Returns a list of exlusion periods that apply to the object we are restoring</returns>
        private List<BelveNex.Constructs.v11.ExclusionPeriod> GetExclusionsByConstructID( String ConstructID, ArrayList Exclusions )
        {
            // Matches on ConstructID. No match gives an empty list, never null.
            List<BelveNex.Constructs.v11.ExclusionPeriod> exclusions = new List<BelveNex.Constructs.v11.ExclusionPeriod>();

            //Get all the exclusions for the object we wish to restore
            foreach( BelveNex.Constructs.v11.ExclusionPeriod ex in Exclusions )
            {
                if( ex.ConstructID == ConstructID ) exclusions.Add( ex );
            }

            return exclusions;
        }
    }
}
