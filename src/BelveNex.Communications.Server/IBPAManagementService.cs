using System;
using System.ServiceModel;

using BelveNex.Messages.WCF;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The one WCF service contract of the Management Server: an operation a handler.
    /// Served over net.tcp, HTTP (SOAP) and REST (JSON, POST to the operation's name).
    /// Every request after OpenSession names its session by the SessionID that OpenSession returned.
    /// </summary>
    [ServiceContract(Namespace = "http://belvenex.com/BPAManagementService")]
    public interface IBPAManagementService
    {
        /// <summary>
        /// logs a client on; the response carries the SessionID of the new session
        /// </summary>
        [OperationContract]
        OpenSessionResponseMessage OpenSession(OpenSessionRequestMessage Request);

        /// <summary>
        /// ends the session Request.SessionID
        /// </summary>
        [OperationContract]
        void CloseSession(CloseSessionRequestMessage Request);
    }
}
