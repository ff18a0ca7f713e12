#region Using Directives

using System;
using System.Threading.Tasks;

using BelveNex.Communications.Server;
using BelveNex.Utilities.v11;
using BelveNex.Messages.WCF;

#endregion Using Directives

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
        #region Export

        /// <summary>
        /// Exports the constructs Request names for the session's user into ReturnResponse, through the export body (ConstructsExport.Export).
        /// When Timeout was set meanwhile (by ExportConstructsRequest, which stopped waiting), the response is queued for the
        /// session. An export that throws past Export is run once more through Restart when one is given.
        /// </summary>
        private void RestartableExportConstructsRequest(ExportConstructsRequestMessage Request, BPAManagementServerSession theSession, ref bool Timeout,
            ref ExportConstructsResponseMessage ReturnResponse, Func<Task> Restart = null)
        {
            // ConstructsExport receives copies. Timeout is the flag's value at this moment, so a
            // later timeout is seen only through the ref parameter.
            ConstructsExport anExport = new ConstructsExport { theServer = this, Request = Request, theSession = theSession, Timeout = Timeout, ReturnResponse = ReturnResponse };
            ExportConstructsResponseMessage aResponse = ReturnResponse;
            try
            {
                //Export answers on every path (its early answers it keeps out of anExport.ReturnResponse)
                aResponse = anExport.Export();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                // Only the first run has a Restart. The retry's own failure falls through to the
                // error response below.
                if (Restart != null)
                {
                    Restart().Wait();
                    // The retry writes ReturnResponse and queues any late answer itself, so this
                    // run leaves both alone.
                    return;
                }
                aResponse.ResponseResult = false;
                aResponse.ResponseResultType = ResponseResultTypes.GeneralError;
                aResponse.ResponseErrorText = ex.Message;
            }

            //Export queues the answer itself only when it reaches its end with its copy of the flag set; ExportConstructsRequest
            //sets the flag later, so the late answer is queued here
            Boolean aQueued = anExport.Timeout && anExport.ReturnResponse == aResponse;
            if (Timeout && !aQueued)
            {
                SendMessageToSpecificClientRequested(aResponse, theSession.SessionID);
            }
            ReturnResponse = aResponse;
        }

        #endregion Export
    }
}
