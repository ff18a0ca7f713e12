namespace BelveNex.Messages.WCF
{
    #region Response Enums

    /// <summary>
    /// The kind of outcome a response message reports.
    /// </summary>
    public enum ResponseResultTypes
    {
        /// <summary>The request was carried out.</summary>
        Success = 0,
        /// <summary>The login was refused.</summary>
        LoginInvalid = 1
    }

    #endregion Response Enums

    #region Session Enums

    /// <summary>
    /// The outcome of the authentication of an open session request.
    /// </summary>
    public enum AuthenticationResult
    {
        /// <summary>The user was authenticated and the session opened.</summary>
        Success = 0,
        /// <summary>There is no valid licence and the user has the rights to license the server.</summary>
        NoLicenseFoundAdminUser = 1,
        /// <summary>There is no valid licence and the user has no rights to license the server.</summary>
        NoLicenseFoundNonAdminUser = 2,
        /// <summary>The user was not authenticated.</summary>
        Failed = 3
    }

    /// <summary>
    /// Why an open session request was refused.
    /// </summary>
    public enum ConnectionRefusedReason
    {
        /// <summary>The session was not refused.</summary>
        NoConnectionRefusal = 0,
        /// <summary>The user name or the password is wrong.</summary>
        InvalidUser = 1,
        /// <summary>The user is locked out after too many failed passwords.</summary>
        ExcessivePasswordFailures = 2,
        /// <summary>The user may not connect (disabled, or no rights for this kind of client).</summary>
        UserConnectionsDisabled = 3,
        /// <summary>The user is already connected and may not log in twice.</summary>
        ConcurrentLoginDisabled = 4,
        /// <summary>The kind of client is not accepted.</summary>
        InvalidClient = 5,
        /// <summary>The licence allows no connection of this kind.</summary>
        NoLicensesAvailable = 6,
        /// <summary>All the user seats of the licence are taken.</summary>
        MaximumUserSeats = 7,
        /// <summary>The session could not be opened because of an error.</summary>
        ConnectFailed = 8
    }

    #endregion Session Enums
}
