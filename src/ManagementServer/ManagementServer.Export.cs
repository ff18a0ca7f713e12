#region Using Directives

using System;
using System.Threading.Tasks;

using BelveNex.Communications.Server;
using BelveNex.Utilities.v11;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.BPAServer.Migration.v11;

#endregion Using Directives

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        #region Export

        /// <summary>
        /// Exports the constructs Request names (see ExportManager.ExportConstructs) for the session's user into ReturnResponse;
        /// when Timeout was reached meanwhile, the response is sent to the session. An export that fails is run once more
        /// through Restart when one is given.
        /// </summary>
        private void RestartableExportConstructsRequest(ExportConstructsRequestMessage Request, BPAManagementServerSession theSession, ref bool Timeout,
            ref ExportConstructsResponseMessage ReturnResponse, Func<Task> Restart = null)
        {
            ExportConstructsResponseMessage aResponse = new ExportConstructsResponseMessage();
            SetDefaultResponseMessage(Request, aResponse);
            try
            {
                UserConstruct theUser = null;
                if (!IsValidLicense())
                {
                    aResponse.ResponseResult = false;
                    aResponse.ResponseResultType = ResponseResultTypes.InvalidLicense;
                }
                else if ((theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User)) == null)
                {
                    aResponse.ResponseResult = false;
                    aResponse.ResponseResultType = ResponseResultTypes.UserDoesNotExist;
                    aResponse.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                }
                else
                {
                    ExportManager anExportManager = new ExportManager();
                    anExportManager.DataManager = m_DataManager;
                    anExportManager.ExportHelper = this;
                    PackageConstruct1100 aPackage = new PackageConstruct1100();
                    aResponse.NamesOfConstructsNotExported = anExportManager.ExportConstructs(Request.ConstructIDs, aPackage, theUser.ID);
                    aResponse.PackageXml = aPackage.SerializeToXml();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                if (Restart != null)
                {
                    Restart().Wait();
                    return;
                }
                aResponse.ResponseResult = false;
                aResponse.ResponseResultType = ResponseResultTypes.GeneralError;
                aResponse.ResponseErrorText = ex.Message;
            }

            //if timeout was reached, then send the message already
            if (Timeout)
            {
                SendMessageToSpecificClientRequested(aResponse, theSession.SessionID);
            }
            ReturnResponse = aResponse;
        }

        #endregion Export
    }
}
