using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

using BelveNex.Constructs.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The REST face of <see cref="IBPAManagementService"/>: the same operations as JSON over WebHttpBinding on its own port
    /// (POST http://host:RESTPort/BPAManagementService/OperationName with the request message as JSON; an operation of several
    /// parameters takes a JSON object with a member for each parameter, see <see cref="WrappedJsonWebHttpBehavior"/>)
    /// </summary>
    public class BPAManagementService_REST
    {
        #region Variables

        private readonly BPAManagementService m_Service;
        private readonly ManagementServerPropertiesConstruct m_Properties;
        private readonly BPAManagementServerWCFServer m_WCFServer;

        #endregion Variables

        #region Initialization

        /// <summary>
        /// creates the REST face of the service instance; the port comes from the settings,
        /// and the WCF server closes the host with its own
        /// </summary>
        public BPAManagementService_REST(BPAManagementService Service, ManagementServerPropertiesConstruct Properties, BPAManagementServerWCFServer WCFServer)
        {
            m_Service = Service;
            m_Properties = Properties;
            m_WCFServer = WCFServer;
        }

        #endregion Initialization

        #region Host

        /// <summary>
        /// builds the host (not yet opened) and hands it to the WCF server, which closes it
        /// </summary>
        public void Init()
        {
            String anAddress = String.Format("http://{0}:{1}/{2}", BPAManagementServerWCFServerHost.HOST_NAME, m_Properties.RESTPort, BPAManagementServerWCFServerHost.SERVICE_PATH);
            WebHttpBinding aBinding = new WebHttpBinding();
            // This lifts the default limit of 65536 bytes, so large request bodies, such as
            // packages, can be read.
            aBinding.MaxReceivedMessageSize = Int32.MaxValue;

            // A ServiceHost built over an instance serves every REST request with that one object,
            // and WCF demands InstanceContextMode.Single on its class for this constructor.
            ServiceHost aHost = new ServiceHost(m_Service, new Uri(anAddress));
            ServiceEndpoint anEndpoint = aHost.AddServiceEndpoint(typeof(IBPAManagementService), aBinding, String.Empty);
            WebHttpBehavior aBehavior = new WrappedJsonWebHttpBehavior();
            aBehavior.DefaultOutgoingResponseFormat = WebMessageFormat.Json;
            // Bare is overridden per operation by the BodyStyle of its WebInvoke.
            aBehavior.DefaultBodyStyle = WebMessageBodyStyle.Bare;
            anEndpoint.Behaviors.Add(aBehavior);
            // The host is handed over before Open, so the WCF server's Close closes or aborts it
            // even when Open fails.
            m_WCFServer.RESTServiceHost = aHost;
        }

        /// <summary>
        /// opens the host
        /// </summary>
        public void Open()
        {
            // Init must have run first; otherwise RESTServiceHost is null here.
            m_WCFServer.RESTServiceHost.Open();
        }

        #endregion Host
    }
}
