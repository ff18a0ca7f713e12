/*
 * Lets an administrator remove stored snapshots in bulk. Once the session, license, user and
 * administrator-permission checks pass, the request's versioning behavior and trim value go
 * straight to the data manager's TrimSnapshots, which does the removal. The response carries no
 * result data beyond the defaults set at the start, so a successful trim returns that default
 * message, and so does an exception once it has been handled.
 */
using System;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        public BelveNex.Messages.WCF.TrimRevisionResponseMessage TrimRevisionRequest( BelveNex.Messages.WCF.TrimRevisionRequestMessage Request, BelveNex.Communications.Server.BPAManagementServerSession theSession )
        {
            WCFDebuggingFunnel( theSession );
            ResetSessionTimeout( theSession );

            BelveNex.Messages.WCF.TrimRevisionResponseMessage ResponseMessage = new BelveNex.Messages.WCF.TrimRevisionResponseMessage();
            base.SetDefaultResponseMessage( Request, ResponseMessage );

            try
            {
                // Unlike the user and rights checks, a license failure only sets the result type
                // to NoLicense, while the error text and result flag keep their defaults.
                if ( IsValidLicense() == false )
                {
                    ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.NoLicense;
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

                //verify that user is an administrator
                if ( !ValidateSystemOperation( User.ID, BelveNex.Constructs.v11.SystemPermissionType.AdministratorPermissions ) )
                {
                    // Administrator permission is checked system-wide by user ID rather than per
                    // item, since the trim is not tied to any one construct.
                    ResponseMessage.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToCompleteThisAction;
                    ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.RequiresAccessRights;
                    ResponseMessage.ResponseResult = false;
                    return ResponseMessage;
                }

                //do the snapshot trim
                m_DataManager.TrimSnapshots( Request.VersioningBehaviorToTrim, Request.VersionTrimValue );
            }
            catch ( Exception e )
            {
                // The exception is only handed to the handler, and the response is not marked as
                // failed here.
                BelveNex.Utilities.v11.ExceptionManager.HandleServerException( m_EventLogSourceName, e );
            }

            return ResponseMessage;
        }
    }
}
