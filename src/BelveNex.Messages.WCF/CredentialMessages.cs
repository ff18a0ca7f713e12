using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    #region Credential Messages

    /// <summary>
    /// Asks to list, read, add, delete or change credentials.
    /// </summary>
    public class ModifyCredentialsRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        /// <summary>The credential to read, add, delete or change.</summary>
        public CredentialConstruct Credential { get; set; }

        /// <summary>True to list, when vault connections exist, the keys the credential broker holds for the user too.</summary>
        public Boolean RemoteConnections { get; set; }
    }

    /// <summary>
    /// The credentials after the request.
    /// </summary>
    public class ModifyCredentialsResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        /// <summary>The credentials listed, read, added or changed.</summary>
        public List<CredentialConstruct> Credentials { get; set; } = new List<CredentialConstruct>();
    }

    /// <summary>
    /// Asks to list, read, add, delete or change vault connections.
    /// </summary>
    public class ModifyVaultConnectionsRequestMessage : RequestMessageBase
    {
        /// <summary>What to do.</summary>
        public ActionType Action { get; set; }

        /// <summary>The vault connection to read, add, delete or change.</summary>
        public VaultConnectionConstruct VaultConnection { get; set; }
    }

    /// <summary>
    /// The vault connections after the request.
    /// </summary>
    public class ModifyVaultConnectionsResponseMessage : ResponseMessageBase
    {
        /// <summary>What was asked.</summary>
        public ActionType Action { get; set; }

        /// <summary>The vault connections listed, read, added or changed.</summary>
        public List<VaultConnectionConstruct> VaultConnections { get; set; } = new List<VaultConnectionConstruct>();
    }

    #endregion Credential Messages
}
