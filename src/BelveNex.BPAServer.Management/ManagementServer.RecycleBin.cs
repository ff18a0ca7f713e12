/*
 * Answers a client request for the recycle bin contents of one construct type, after the session,
 * the license and the session's user have been checked.
 */
using System;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        public BelveNex.Messages.WCF.GetRecycleBinContentsResponseMessage GetRecycleBinContentsRequest( BelveNex.Messages.WCF.GetRecycleBinContentsRequestMessage Request, BelveNex.Communications.Server.BPAManagementServerSession theSession )
        {
            WCFDebuggingFunnel( theSession );
            ResetSessionTimeout( theSession );

            BelveNex.Messages.WCF.GetRecycleBinContentsResponseMessage ResponseMessage = new BelveNex.Messages.WCF.GetRecycleBinContentsResponseMessage();
            base.SetDefaultResponseMessage( Request, ResponseMessage );

            try
            {
                // Without a valid license, the response prepared by SetDefaultResponseMessage is
                // returned as it is, with Contents left unset.
                if ( IsValidLicense() == false ) return ResponseMessage;

                // The user is looked up again by the session's user ID, so an account removed
                // after login is refused with UserDoesNotExist.
                BelveNex.Constructs.v11.UserConstruct User = (BelveNex.Constructs.v11.UserConstruct)m_DataManager.GetRecord( theSession.User.ID, BelveNex.Constructs.v11.ConstructType.User );
                if ( User == null )
                {
                    ResponseMessage.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ResponseMessage.ResponseResult = false;
                    ResponseMessage.ResponseResultType = BelveNex.Messages.WCF.ResponseResultTypes.UserDoesNotExist;
                    return ResponseMessage;
                }

                ResponseMessage.Contents = m_DataManager.GetRecycleBinContents( Request.ConstructType );
            }
            catch ( Exception e )
            {
                // Any exception goes to the server exception handler, and the partly filled
                // response is still returned.
                BelveNex.Utilities.v11.ExceptionManager.HandleServerException( m_EventLogSourceName, e );
            }

            return ResponseMessage;
        }
    }
}
