using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

using BelveNex.Constructs.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// Builds the service hosts of the Management Server: net.tcp and HTTP endpoints of <see cref="IBPAManagementService"/>
    /// on the configured ports, with transport security from the certificate settings when UseSecurity is set
    /// </summary>
    public class BPAManagementServerWCFServerHost
    {
        #region Constants

        /// <summary>
        /// the path of the service under each base address
        /// </summary>
        public const String SERVICE_PATH = "BPAManagementService";

        /// <summary>
        /// the host name the endpoints listen under (Mono binds net.tcp to the address of this name)
        /// </summary>
        public const String HOST_NAME = "localhost";

        #endregion Constants

        #region Variables

        private readonly BPAManagementService m_Service;
        private readonly ManagementServerPropertiesConstruct m_Properties;

        #endregion Variables

        #region Initialization

        /// <summary>
        /// creates the builder for the service instance and the settings holding the ports
        /// </summary>
        public BPAManagementServerWCFServerHost(BPAManagementService Service, ManagementServerPropertiesConstruct Properties)
        {
            m_Service = Service;
            m_Properties = Properties;
        }

        #endregion Initialization

        #region Accessors

        /// <summary>whether the endpoints use transport security</summary>
        public Boolean UseSecurity { get; set; }

        /// <summary>the store location of the certificate</summary>
        public StoreLocation CertStoreLocation { get; set; }

        /// <summary>the store of the certificate</summary>
        public StoreName CertStoreName { get; set; }

        /// <summary>how the certificate is looked up</summary>
        public X509FindType CertSearchType { get; set; }

        /// <summary>the value the certificate is looked up by</summary>
        public String CertSearchValue { get; set; }

        /// <summary>the net.tcp host (built by Init)</summary>
        public ServiceHost TCPServiceHost { get; private set; }

        /// <summary>the HTTP host (built by Init)</summary>
        public ServiceHost HTTPServiceHost { get; private set; }

        #endregion Accessors

        #region Init

        /// <summary>
        /// builds the net.tcp and HTTP service hosts (not yet opened)
        /// </summary>
        public void Init()
        {
            NetTcpBinding aTcpBinding = new NetTcpBinding(UseSecurity ? SecurityMode.Transport : SecurityMode.None);
            BasicHttpBinding anHttpBinding = new BasicHttpBinding(UseSecurity ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            if (UseSecurity)
            {
                aTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                anHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            }
            aTcpBinding.MaxReceivedMessageSize = Int32.MaxValue;
            aTcpBinding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            anHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
            anHttpBinding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;

            TCPServiceHost = CreateHost(String.Format("net.tcp://{0}:{1}/{2}", HOST_NAME, m_Properties.ManagementServerPort, SERVICE_PATH), aTcpBinding);
            HTTPServiceHost = CreateHost(String.Format("{0}://{1}:{2}/{3}", UseSecurity ? "https" : "http", HOST_NAME, m_Properties.HTTPPort, SERVICE_PATH), anHttpBinding);
        }

        private ServiceHost CreateHost(String Address, System.ServiceModel.Channels.Binding theBinding)
        {
            ServiceHost aHost = new ServiceHost(m_Service, new Uri(Address));
            aHost.AddServiceEndpoint(typeof(IBPAManagementService), theBinding, String.Empty);
            if (UseSecurity)
                aHost.Credentials.ServiceCertificate.SetCertificate(CertStoreLocation, CertStoreName, CertSearchType, CertSearchValue);
            return aHost;
        }

        #endregion Init
    }
}
