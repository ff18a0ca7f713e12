using System;
using System.Collections.Generic;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Constructs.v11;
using BelveNex.Licensing;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// Base of the BelveNex servers: the parts a server holds and the checks its handlers share
    /// </summary>
    public abstract class ServerBase
    {
        #region Variables

        protected static IBPAServerDataManager m_DataManager = null;
        protected CommunicationBridgeBase m_CommBridge = null;
        protected LicensingManagerCOMWrapper m_LicenseManager = null;
        protected LoggingManager m_LoggingManager = null;
        protected String m_EventLogSourceName = String.Empty;
        protected ServerPropertiesConstruct m_ServerProperties = null;

        /// <summary>
        /// set once the server is stopping; waits and retries give up when it is set
        /// </summary>
        protected volatile Boolean SHUTTING_DOWN = false;

        #endregion Variables

        #region Server Routines

        /// <summary>
        /// starts the server
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// stops the server
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// loads the server properties from the data store
        /// </summary>
        protected virtual void LoadServerProperties()
        {
            m_ServerProperties = m_DataManager.GetServerProperties("{F910794D-0969-409d-9096-BB9A5BF3D5FE}");
        }

        /// <summary>
        /// saves the server's settings
        /// </summary>
        protected abstract void SaveServerProperties();

        #endregion Server Routines

        #region Response Messages

        /// <summary>
        /// answers Request: copies its IDs to Response and marks Response as successful
        /// </summary>
        protected void SetDefaultResponseMessage(RequestMessageBase Request, ResponseMessageBase Response)
        {
            Response.MessageID = Request.MessageID;
            Response.ConnectionID = Request.ConnectionID;
            Response.ResponseResult = true;
            Response.ResponseResultType = ResponseResultTypes.Success;
            Response.ResponseErrorText = String.Empty;
        }

        /// <summary>
        /// sets the outcome of an open session request: accepted when Reason is NoConnectionRefusal, refused for Reason otherwise
        /// </summary>
        protected void ConfigOpenSessionResponseMessage(ref OpenSessionResponseMessage Response, ConnectionRefusedReason Reason)
        {
            Boolean anAccepted = (Reason == ConnectionRefusedReason.NoConnectionRefusal);
            Response.ConnectionRefusedReason = Reason;
            Response.ResponseResult = anAccepted;
            Response.ResponseResultType = anAccepted ? ResponseResultTypes.Success : ResponseResultTypes.LoginInvalid;
            Response.AuthenticationResultCode = anAccepted ? AuthenticationResult.Success : AuthenticationResult.Failed;

            switch (Reason)
            {
                case ConnectionRefusedReason.NoConnectionRefusal:
                    Response.ResponseErrorText = String.Empty;
                    break;
                case ConnectionRefusedReason.InvalidUser:
                    Response.ResponseErrorText = "Unknown user name or wrong password.";
                    break;
                case ConnectionRefusedReason.ExcessivePasswordFailures:
                    Response.ResponseErrorText = "Too many wrong passwords: the user is locked out.";
                    break;
                case ConnectionRefusedReason.UserConnectionsDisabled:
                    Response.ResponseErrorText = "The user is disabled.";
                    break;
                case ConnectionRefusedReason.ConcurrentLoginDisabled:
                    Response.ResponseErrorText = "The user is already logged in from another session.";
                    break;
                case ConnectionRefusedReason.InvalidClient:
                    Response.ResponseErrorText = "This kind of client may not connect.";
                    break;
                case ConnectionRefusedReason.NoLicensesAvailable:
                case ConnectionRefusedReason.MaximumUserSeats:
                    Response.ResponseErrorText = "No licence is available for this connection.";
                    break;
                default:
                    Response.ResponseErrorText = "The connection failed.";
                    break;
            }
        }

        #endregion Response Messages

        #region Permission Checks

        /// <summary>
        /// whether the user holds the system permission Operation, itself or through a user group it belongs to
        /// </summary>
        protected Boolean ValidateSystemOperation(String UserID, SystemPermissionType Operation)
        {
            HashSet<String> aHolderIDs = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            aHolderIDs.Add(UserID);

            ConstructCollection aUserGroups = m_DataManager.GetAllConstructs(ConstructType.UserGroup);
            for (Int32 i = 0; i < aUserGroups.Count; i++)
            {
                UserGroupConstruct aUserGroup = (UserGroupConstruct)aUserGroups[i];
                if (aUserGroup.UserIDs.Exists(anID => String.Equals(anID, UserID, StringComparison.OrdinalIgnoreCase)))
                    aHolderIDs.Add(aUserGroup.ID);
            }

            foreach (SystemPermissionsConstruct aPermissions in m_DataManager.GetAllSystemPermissions())
            {
                if (aHolderIDs.Contains(aPermissions.GroupID) && aPermissions.Permissions.Contains(Operation))
                    return true;
            }
            return false;
        }

        #endregion Permission Checks
    }
}
