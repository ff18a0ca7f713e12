using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

using BelveNex.Utilities.v11;

namespace BelveNex.Constructs.v11
{
    /// <summary>
    /// The server properties kept in the data store (row {F910794D-0969-409d-9096-BB9A5BF3D5FE}):
    /// transport security and the login rules.
    /// </summary>
    public class ServerPropertiesConstruct : ObjectConstruct
    {
        #region Security

        /// <summary>Whether the WCF endpoints use transport security with the certificate below.</summary>
        public bool UseSSL { get; set; }

        /// <summary>The store location of the certificate.</summary>
        public StoreLocation CertStoreLocation { get; set; } = StoreLocation.LocalMachine;

        /// <summary>The store of the certificate.</summary>
        public StoreName CertStoreName { get; set; } = StoreName.My;

        /// <summary>How the certificate is looked up.</summary>
        public X509FindType CertSearchType { get; set; } = X509FindType.FindBySubjectName;

        /// <summary>The value the certificate is looked up by.</summary>
        public string CertSearchValue { get; set; }

        #endregion Security

        #region Login Rules

        /// <summary>Whether a user is locked out after too many failed passwords.</summary>
        public bool EnableLockout { get; set; }

        /// <summary>The number of failed passwords that locks a user out.</summary>
        public int AttemptCount { get; set; }

        /// <summary>The minutes in which the failed passwords are counted.</summary>
        public int AttemptPeriod { get; set; }

        /// <summary>The minutes a locked out user stays locked out.</summary>
        public int LockoutPeriod { get; set; }

        /// <summary>Whether a user (other than Administrator) may hold only one designer or web session.</summary>
        public bool DisableConcurrentLogin { get; set; }

        /// <summary>Whether idle sessions of the users in <see cref="TimeoutUserIDs"/> time out.</summary>
        public bool EnableTimeout { get; set; }

        /// <summary>The idle minutes after which a session times out.</summary>
        public int TimeoutPeriod { get; set; }

        /// <summary>The users whose sessions time out.</summary>
        public List<string> TimeoutUserIDs { get; set; } = new List<string>();

        #endregion Login Rules

        #region Repository and Logging

        /// <summary>The staging state new objects start in.</summary>
        public int DefaultStaging { get; set; }

        /// <summary>When revisions of constructs are kept.</summary>
        public VersioningBehavior VersionBehavior { get; set; }

        /// <summary>How many revisions are kept of each construct (0: all).</summary>
        public int VersionTrimValue { get; set; }

        /// <summary>The date the revision settings refer to.</summary>
        public DateTime VersionDate { get; set; }

        /// <summary>The default holidays of schedules, as written to Holidays.aho.</summary>
        public string DefaultHolidays { get; set; }

        /// <summary>The server constants.</summary>
        public List<ConstantConstruct> Constants { get; set; } = new List<ConstantConstruct>();

        /// <summary>The longest text of a logged event, as the logging manager keeps it.</summary>
        public int MaximumLogEntrySize { get; set; }

        #endregion Repository and Logging

        #region Triggering and Execution Server

        /// <summary>Whether triggers start workflows anywhere on the server.</summary>
        public bool GlobalTriggering { get; set; }

        /// <summary>The server's triggering switch (the same value as <see cref="GlobalTriggering"/>).</summary>
        [XmlIgnore, IgnoreDataMember]
        public bool Enabled
        {
            get { return GlobalTriggering; }
            set { GlobalTriggering = value; }
        }

        /// <summary>The endpoints the Execution Server is bound at.</summary>
        public List<AutomationServerEndpoint> ExecutionServerDnsNames { get; set; } = new List<AutomationServerEndpoint>();

        /// <summary>The kind of data store (filled in from the Management Server's settings when read; not stored with the properties).</summary>
        [XmlIgnore]
        public DataStoreType DataStore { get; set; }

        /// <summary>The connection string of the data store (filled in from the Management Server's settings when read; not stored with the properties).</summary>
        [XmlIgnore]
        public string ConnectionString { get; set; }

        #endregion Triggering and Execution Server
    }

    /// <summary>
    /// A host and port an Execution Server is reached at.
    /// </summary>
    public class AutomationServerEndpoint
    {
        public string Host { get; set; }

        public int Port { get; set; }
    }

    /// <summary>
    /// The properties of the Execution Server, kept by it and passed through the Execution Server link.
    /// </summary>
    public class ExecutionServerPropertiesConstruct
    {
        /// <summary>The kind of data store.</summary>
        public DataStoreType DataStore { get; set; }

        /// <summary>The connection string of the data store.</summary>
        public string ConnectionString { get; set; }

        /// <summary>The port the Execution Server listens on for the Management Server.</summary>
        public int InterServerPort { get; set; }

        /// <summary>The endpoints the Execution Server is bound at.</summary>
        public List<AutomationServerEndpoint> ExecutionServerDnsNames { get; set; } = new List<AutomationServerEndpoint>();
    }

    /// <summary>
    /// The settings of the Management Server kept in ManagementServer.config.xml: the data store and the ports.
    /// </summary>
    public class ManagementServerPropertiesConstruct
    {
        #region Properties

        /// <summary>The kind of data store.</summary>
        public DataStoreType DataStore { get; set; } = DataStoreType.MySQL;

        /// <summary>The connection string of the data store.</summary>
        public string ConnectionString { get; set; } = "Server=127.0.0.1;Port=3306;Database=bpas;Uid=bpas;Pwd=bpas;";

        /// <summary>The TCP port of the WCF service.</summary>
        public int ManagementServerPort { get; set; } = 8810;

        /// <summary>The HTTP port of the WCF service.</summary>
        public int HTTPPort { get; set; } = 8811;

        /// <summary>The port of the REST service.</summary>
        public int RESTPort { get; set; } = 8812;

        public string ExecutionServerHost { get; set; } = "127.0.0.1";

        /// <summary>The port the Execution Server listens on for the Management Server.</summary>
        public int InterServerPort { get; set; } = 8814;

        public string ServerID { get; set; } = string.Empty;

        #endregion Properties

        #region Load and Save

        /// <summary>
        /// Loads the settings from an XML file; when the file does not exist the current values stay.
        /// </summary>
        public void LoadFromXml(string theFilename)
        {
            string aFilename = FileUtilities.NormalizePath(theFilename);
            if (!File.Exists(aFilename))
            {
                return;
            }

            ManagementServerPropertiesConstruct aLoaded;
            using (FileStream aStream = File.OpenRead(aFilename))
            {
                aLoaded = (ManagementServerPropertiesConstruct)new XmlSerializer(typeof(ManagementServerPropertiesConstruct)).Deserialize(aStream);
            }

            DataStore = aLoaded.DataStore;
            ConnectionString = aLoaded.ConnectionString;
            ManagementServerPort = aLoaded.ManagementServerPort;
            HTTPPort = aLoaded.HTTPPort;
            RESTPort = aLoaded.RESTPort;
            ExecutionServerHost = aLoaded.ExecutionServerHost;
            InterServerPort = aLoaded.InterServerPort;
            ServerID = aLoaded.ServerID;
        }

        /// <summary>
        /// Saves the settings to an XML file, creating its folder when missing.
        /// </summary>
        public void SaveToXml(string theFilename)
        {
            string aFilename = FileUtilities.NormalizePath(theFilename);
            string aFolder = Path.GetDirectoryName(aFilename);
            if (!string.IsNullOrEmpty(aFolder))
            {
                Directory.CreateDirectory(aFolder);
            }

            using (FileStream aStream = File.Create(aFilename))
            {
                new XmlSerializer(typeof(ManagementServerPropertiesConstruct)).Serialize(aStream, this);
            }
        }

        #endregion Load and Save
    }

    /// <summary>
    /// Where the credential broker is reached, kept in its own XML settings file.
    /// </summary>
    public class CredentialBrokerPropertiesConstruct
    {
        /// <summary>The port the credential broker listens on unless its settings file names another.</summary>
        public const int DEFAULT_PORT = 8813;

        /// <summary>How long the credential broker client waits for the broker (in seconds) unless its settings file names another time.</summary>
        public const int DEFAULT_CLIENT_TIMEOUT = 10;

        public string CredentialBrokerHost { get; set; }

        public int CredentialBrokerPort { get; set; } = DEFAULT_PORT;

        /// <summary>How long the credential broker client waits for the broker, in seconds.</summary>
        public int CredentialBrokerClientTimeout { get; set; } = DEFAULT_CLIENT_TIMEOUT;

        /// <summary>
        /// Loads the settings from the file theFile in theFolder. When the file does not exist it is created
        /// with theHost and the default port.
        /// </summary>
        public void Load(string theFolder, string theFile, string theHost)
        {
            string aFilename = FileUtilities.NormalizePath(Path.Combine(theFolder, theFile));
            XmlSerializer aSerializer = new XmlSerializer(typeof(CredentialBrokerPropertiesConstruct));
            if (File.Exists(aFilename))
            {
                using (FileStream aStream = File.OpenRead(aFilename))
                {
                    CredentialBrokerPropertiesConstruct aLoaded = (CredentialBrokerPropertiesConstruct)aSerializer.Deserialize(aStream);
                    CredentialBrokerHost = aLoaded.CredentialBrokerHost;
                    CredentialBrokerPort = aLoaded.CredentialBrokerPort;
                    CredentialBrokerClientTimeout = aLoaded.CredentialBrokerClientTimeout;
                }
                return;
            }

            CredentialBrokerHost = theHost;
            CredentialBrokerPort = DEFAULT_PORT;
            Directory.CreateDirectory(Path.GetDirectoryName(aFilename));
            using (FileStream aStream = File.Create(aFilename))
            {
                aSerializer.Serialize(aStream, this);
            }
        }
    }
}
