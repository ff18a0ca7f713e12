// STAND-IN for the BelveNex credential broker client (BelveNex.Communications.CredentialBroker.Client). The credential
// broker is a vault service on another machine that cannot be had here, and its protocol is not part of this program.
// The client tries the configured host and port within the configured timeout; as no credential broker answers
// there, every request gives CredentialRequestStatus.Error with a message naming that host and port, and no keys.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

using BelveNex.Constructs.v11;

namespace BelveNex.Communications.CredentialBroker.Client
{
    /// <summary>
    /// Where the credential broker is reached
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// creates the settings for the broker at Host:Port (the protocol is the broker's, which this client does not speak)
        /// </summary>
        public Configuration(String Host, Int32 Port, HttpProtocol Protocol)
        {
            this.Host = Host;
            this.Port = Port;
        }

        /// <summary>the broker's host</summary>
        public String Host { get; private set; }

        /// <summary>the broker's port</summary>
        public Int32 Port { get; private set; }

        /// <summary>how long the client waits for the broker, in seconds</summary>
        public Int32 Timeout { get; set; }
    }

    /// <summary>
    /// The outcome of a request to the credential broker
    /// </summary>
    public enum CredentialRequestStatus
    {
        Ok = 0,
        Error = 1
    }

    /// <summary>
    /// The keys a vault of the broker holds
    /// </summary>
    public class KeyInfo
    {
        /// <summary>the kind of vault</summary>
        public String Type { get; set; }

        /// <summary>the names of the keys</summary>
        public List<String> Objects { get; set; } = new List<String>();

        /// <summary>the name of the credential in the broker</summary>
        public String CCName { get; set; }

        /// <summary>the comment on the credential</summary>
        public String Comment { get; set; }
    }

    /// <summary>
    /// The keys the broker holds for a user, by vault
    /// </summary>
    public class KeysData
    {
        /// <summary>the keys, a vault each</summary>
        public List<KeyInfo> KeyInfos { get; set; } = new List<KeyInfo>();
    }

    /// <summary>
    /// The broker's answer to a request for keys
    /// </summary>
    public class KeysResponse
    {
        /// <summary>whether the request succeeded</summary>
        public CredentialRequestStatus Result { get; set; }

        /// <summary>what went wrong, when Result is not Ok</summary>
        public String Info { get; set; }

        /// <summary>the keys, when Result is Ok</summary>
        public KeysData Data { get; set; }
    }

    /// <summary>
    /// A client of the credential broker
    /// </summary>
    public interface ICredentialBrokerClient
    {
        /// <summary>the keys the broker holds for the user</summary>
        Task<KeysResponse> GetAllKeysAsync(String UserID);
    }

    /// <summary>
    /// The client of the credential broker at the configured host and port
    /// </summary>
    public class CredentialBrokerClient : ICredentialBrokerClient
    {
        private readonly Configuration m_Configuration;

        /// <summary>creates the client of the broker theConfiguration names</summary>
        public CredentialBrokerClient(Configuration theConfiguration)
        {
            m_Configuration = theConfiguration;
        }

        /// <summary>
        /// tries the broker's host and port: no credential broker answers there, so the answer is an error naming them
        /// </summary>
        public async Task<KeysResponse> GetAllKeysAsync(String UserID)
        {
            String aReason;
            try
            {
                using (TcpClient aClient = new TcpClient())
                {
                    Task aConnect = aClient.ConnectAsync(m_Configuration.Host, m_Configuration.Port);
                    if (await Task.WhenAny(aConnect, Task.Delay(TimeSpan.FromSeconds(m_Configuration.Timeout))) != aConnect)
                    {
                        aReason = String.Format("no answer within {0} seconds", m_Configuration.Timeout);
                    }
                    else
                    {
                        await aConnect;
                        aReason = "what listens there is not a credential broker this client speaks to";
                    }
                }
            }
            catch (Exception ex)
            {
                aReason = ex.Message;
            }
            return new KeysResponse
            {
                Result = CredentialRequestStatus.Error,
                Info = String.Format("No credential broker answers at {0}:{1} ({2}).", m_Configuration.Host, m_Configuration.Port, aReason),
                Data = new KeysData()
            };
        }
    }

    /// <summary>
    /// An error of the credential broker or of its client
    /// </summary>
    public class CredentialBrokerException : Exception
    {
        /// <summary>creates the error with its message</summary>
        public CredentialBrokerException(String Message) : base(Message)
        {
        }
    }
}
