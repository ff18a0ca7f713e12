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
        LoginInvalid = 1,
        /// <summary>Alias of LoginInvalid.</summary>
        AuthenticationError = LoginInvalid,
        /// <summary>Alias of LoginInvalid.</summary>
        NotAuthenticatedUser = LoginInvalid,
        /// <summary>The request was not carried out because of an error (the error text says which).</summary>
        GeneralError = 2,
        /// <summary>Alias of GeneralError.</summary>
        generalError = GeneralError,
        /// <summary>Alias of GeneralError.</summary>
        GeneralFailure = GeneralError,
        /// <summary>Alias of GeneralError.</summary>
        Error = GeneralError,
        /// <summary>Alias of GeneralError.</summary>
        Exception = GeneralError,
        /// <summary>Alias of GeneralError.</summary>
        FatalError = GeneralError,
        /// <summary>Alias of GeneralError.</summary>
        UnhandledException = GeneralError,
        /// <summary>Alias of GeneralError.</summary>
        UnknownServerFailure = GeneralError,
        /// <summary>Alias of GeneralError.</summary>
        NonSpecificFailure = GeneralError,
        /// <summary>Alias of GeneralError.</summary>
        EditError = GeneralError,
        /// <summary>The request was tried and failed (the error text says why).</summary>
        Failed = 3,
        /// <summary>The server has no valid licence.</summary>
        InvalidLicense = 4,
        /// <summary>Alias of InvalidLicense.</summary>
        UnlicensedServer = InvalidLicense,
        /// <summary>Alias of InvalidLicense.</summary>
        License = InvalidLicense,
        /// <summary>Alias of InvalidLicense.</summary>
        LicenseError = InvalidLicense,
        /// <summary>Alias of InvalidLicense.</summary>
        LicenseInvalid = InvalidLicense,
        /// <summary>Alias of InvalidLicense.</summary>
        LicenseKeyInvalid = InvalidLicense,
        /// <summary>Alias of InvalidLicense.</summary>
        NoLicense = InvalidLicense,
        /// <summary>Alias of InvalidLicense.</summary>
        InvalideLicenseFileError = InvalidLicense,
        /// <summary>Alias of InvalidLicense.</summary>
        LicenseViolation = InvalidLicense,
        /// <summary>The user lacks the rights the request needs.</summary>
        Unauthorized = 5,
        /// <summary>Alias of Unauthorized.</summary>
        unAuthorized = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        NoRightsToComplete = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        UserDoesNotHaveRights = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        RequiresAccessRights = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        AccessDenied = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        AuthorizationError = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        FailureUserPermission = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        InsufficientPrivilege = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        InsufficientRights = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        PermissionsError = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        RightsError = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        TheUserDoesntHaveSufficientAccessLevel = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        UserDoesNotHaveRightToModifyConstruct = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        UserDoesNotHaveRightsForOperation = Unauthorized,
        /// <summary>Alias of Unauthorized.</summary>
        UserNotAuthorized = Unauthorized,
        /// <summary>An item the request names does not exist.</summary>
        DoesNotExist = 6,
        /// <summary>Alias of DoesNotExist.</summary>
        BPAServerObjectNotExist = DoesNotExist,
        /// <summary>Alias of DoesNotExist.</summary>
        ItemDoesNotExist = DoesNotExist,
        /// <summary>Alias of DoesNotExist.</summary>
        ItemNotFound = DoesNotExist,
        /// <summary>Alias of DoesNotExist.</summary>
        NotFound = DoesNotExist,
        /// <summary>Alias of DoesNotExist.</summary>
        ObjectNoLongerExist = DoesNotExist,
        /// <summary>The user of the session is no longer registered.</summary>
        UserDoesNotExist = 7,
        /// <summary>Alias of UserDoesNotExist.</summary>
        FailureUserNoLongerRegistered = UserDoesNotExist,
        /// <summary>Alias of UserDoesNotExist.</summary>
        UserNoLongerExists = UserDoesNotExist,
        /// <summary>Alias of UserDoesNotExist.</summary>
        UserNoLongerInSystem = UserDoesNotExist,
        /// <summary>Alias of UserDoesNotExist.</summary>
        InvalidSession = UserDoesNotExist,
        /// <summary>The answer took too long; it is queued for the session when ready.</summary>
        RequestTimedOut = 8,
        /// <summary>Alias of RequestTimedOut.</summary>
        TIMEOUT = RequestTimedOut,
        /// <summary>Alias of RequestTimedOut.</summary>
        Timeout = RequestTimedOut,
        /// <summary>A value of the request is not valid.</summary>
        InvalidParameter = 9,
        /// <summary>Alias of InvalidParameter.</summary>
        InvalidData = InvalidParameter,
        /// <summary>Alias of InvalidParameter.</summary>
        InvalidRequest = InvalidParameter,
        /// <summary>Alias of InvalidParameter.</summary>
        ObjectNameInvalid = InvalidParameter,
        /// <summary>Alias of InvalidParameter.</summary>
        ValidationError = InvalidParameter,
        /// <summary>The Execution Server could not be reached.</summary>
        ServerCommunicationProblem = 10,
        /// <summary>The feature needs a licence that allows it.</summary>
        EnterpriseFeatureRequested = 11,
        /// <summary>The user may not place items in the target folder.</summary>
        Control = 12,
        /// <summary>The request was not carried out; only the error text tells why.</summary>
        noSpecifiedFeedback = 13,
        /// <summary>The request failed on the users or items as the client knows them: the client reloads them.</summary>
        ErrorReloadUsers = 14,
        /// <summary>The licence does not allow managing users and credentials.</summary>
        ErrorMaintUsers = 15,
        /// <summary>The repository could not be read or changed.</summary>
        ErrorRepositoryInfo = 16,
        /// <summary>A package (XML) could not be converted.</summary>
        ErrorConversionXML = 17,
        /// <summary>The item is locked by another user.</summary>
        ObjectLocked = 18,
        /// <summary>Alias of ObjectLocked.</summary>
        ConstructLocked = ObjectLocked,
        /// <summary>Alias of ObjectLocked.</summary>
        ItemLocked = ObjectLocked,
        /// <summary>Alias of ObjectLocked.</summary>
        LockedByOtherUser = ObjectLocked,
        /// <summary>An item of that name exists already.</summary>
        ObjectAlreadyExists = 19,
        /// <summary>Alias of ObjectAlreadyExists.</summary>
        FailureDuplicateData = ObjectAlreadyExists,
        /// <summary>Alias of ObjectAlreadyExists.</summary>
        NameConflict = ObjectAlreadyExists,
        /// <summary>The request does not apply to the item.</summary>
        NotApplicable = 20,
        /// <summary>The server is in maintenance and does not carry out the request.</summary>
        Maintenance = 21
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

    #region Execution Enums

    /// <summary>
    /// When a breakpoint on a workflow item stops the workflow instance.
    /// </summary>
    public enum BreakpointType
    {
        /// <summary>Before the item runs.</summary>
        Before = 0,
        /// <summary>After the item ran.</summary>
        After = 1
    }

    #endregion Execution Enums
}
