/*
 * Changes the comments stored on one snapshot of an automation construct. The request passes
 * through a fixed chain of checks, each returning early with its own result type: valid license,
 * user still registered, construct and snapshot both found and matching, UpdateVersion item
 * permission, and no lock held by another user. Only then does UpdateSnapshot write the comments,
 * after which the snapshot info is read again and passed with the construct and user to the
 * logging manager. A caught exception marks the response as failed with UnhandledException.
 */
using System;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        public BelveNex.Messages.WCF.UpdateRevisionResponseMessage UpdateRevisionRequest( BelveNex.Messages.WCF.UpdateRevisionRequestMessage Request, BelveNex.Communications.Server.BPAManagementServerSession theSession )
        {
            WCFDebuggingFunnel( theSession );
            ResetSessionTimeout( theSession );

            BelveNex.Messages.WCF.UpdateRevisionResponseMessage ResponseMessage = new BelveNex.Messages.WCF.UpdateRevisionResponseMessage();
            base.SetDefaultResponseMessage( Request, ResponseMessage );

            try
            {
                // A license failure returns the default response without setting error text or
                // result type.
                if ( IsValidLicense() == false )
                {
                    return ResponseMessage;
                }

                BelveNex.Constructs.v11.UserConstruct User = (BelveNex.Constructs.v11.UserConstruct)m_DataManager.GetRecord( theSession.User.ID, BelveNex.Constructs.v11.ConstructType.User );
                if ( User == null )
                {
                    ResponseMessage.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.UserDoesNotExist;
                    return ResponseMessage;
                }

                //get the construct for validation
                BelveNex.Constructs.v11.AutomationConstruct Version = m_DataManager.GetRecord( Request.ConstructID );

                //the snapshot must be one of that construct
                BelveNex.Constructs.v11.SnapshotInfoConstruct RequestedSnapshot = m_DataManager.GetSnapshotInfo( Request.SnapshotID );

                // The snapshot must belong to the requested construct because the permission and
                // lock checks below are made on that construct. For example, a snapshot whose
                // ConstructID is A, sent with ConstructID B, is reported as not found even if the
                // user has rights on B.
                if ( Version == null || RequestedSnapshot == null || RequestedSnapshot.ConstructID != Version.ID )
                {
                    SetSnapshotNotFoundResponse( ResponseMessage );
                    return ResponseMessage;
                }

                //verify that the UpdateRevision user operation is flagged on the ConstructID
                if ( !ValidateOperation( Version, User.ID, BelveNex.Constructs.v11.ItemPermissionType.UpdateVersion ) )
                {
                    ResponseMessage.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToUpdateThisRevision;
                    ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.RequiresAccessRights;
                    ResponseMessage.ResponseResult = false;
                    return ResponseMessage;
                }

                //validate that ConstructID is not checked out by another person
                string ConstructLockedBy = string.Empty;
                // The text filled in through the ref parameter is returned as the error text, with
                // result type ConstructLocked.
                if ( !ValidateAutomationConstructForLockedBy( Version, User.ID, ref ConstructLockedBy ) )
                {
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.ConstructLocked;
                    ResponseMessage.ResponseErrorText = ConstructLockedBy;
                    return ResponseMessage;
                }

                //update the information in the Snapshot record
                m_DataManager.UpdateSnapshot( Request.SnapshotID, Request.Comments );

                //get the SnapshotInfoConstruct for the logging event
                BelveNex.Constructs.v11.SnapshotInfoConstruct SnapshotInfo = m_DataManager.GetSnapshotInfo( Request.SnapshotID );

                //This logic just displays an error message to the client if for some reason one of these objects is null
                if ( Version == null || SnapshotInfo == null )
                {
                    // The snapshot info is fetched again after UpdateSnapshot rather than reusing
                    // RequestedSnapshot. If it is missing by then, the comments are already
                    // written, but no event is logged and a not-found response is returned.
                    SetSnapshotNotFoundResponse( ResponseMessage );
                    return ResponseMessage;
                }

                //log the UpdateRevision event
                m_LoggingManager.LogUpdateRevisionEvent( SnapshotInfo, Version, User, theSession.SessionID );
            }
            catch ( Exception e )
            {
                BelveNex.Utilities.v11.ExceptionManager.HandleServerException( m_EventLogSourceName, e );
                // The exception message is sent back to the client as the error text.
                ResponseMessage.ResponseResult = false;
                ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.UnhandledException;
                ResponseMessage.ResponseErrorText = e.Message;
            }

            return ResponseMessage;
        }
    }
}
