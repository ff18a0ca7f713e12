/*
 * Handles management-server requests for snapshot difference reports, agent upgrades and license
 * keys, and holds the checks for system-permission records and the AuthorizeAction overloads. Each
 * request handler calls WCFDebuggingFunnel, ResetSessionTimeout and SetDefaultResponseMessage in
 * that order, then runs its work inside a try block whose catch passes the exception to
 * ExceptionManager.HandleServerException and returns the response as it stands. Handlers that need
 * a licensed, registered caller return early when IsValidLicense fails or when the session's user
 * ID no longer resolves to a user record. License handlers also ask m_CommBridge about another
 * server's key and drop any exception from that call, so the local result is still returned.
 */
using System;
using System.Collections.Generic;

using System.Net.Sockets;
using System.ServiceModel;

using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Communications.Server;
using BelveNex.Communications.CredentialBroker.Client;
using BelveNex.Communications;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using System.Linq;
using BelveNex.Revisions;
using BelveNex.BPAServer.Migration.v11;
using System.Text;
using System.Data;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        #region Service Calls

        /// <summary>
        /// Builds a plain-text report of the differences between two snapshots. A snapshot ID that
        /// does not resolve gets the snapshot-not-found response. Any exception leaves the response
        /// as SetDefaultResponseMessage built it, with no DifferenceReport set.
        /// </summary>
        public GetDifferenceReportResponseMessage GetDifferenceReportRequest(GetDifferenceReportRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            GetDifferenceReportResponseMessage theResponse = new GetDifferenceReportResponseMessage();

            SetDefaultResponseMessage(Request, theResponse);

            try
            {
                // An invalid license returns the default response without touching the data
                // manager.
                if (!IsValidLicense())
                {
                    return theResponse;
                }

                // The session only carries the user's ID, so the record is re-read to confirm the
                // account still exists before any snapshot is loaded.
                UserConstruct theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (theUser == null)
                {
                    theResponse.ResponseErrorText = BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    theResponse.ResponseResult = false;
                    theResponse.ResponseResultType = ResponseResultTypes.Failed;
                    return theResponse;
                }

                SnapshotConstruct snapshotOne = GetSnapshotFromSnapshotID(Request.Snapshot1ID);
                SnapshotConstruct snapshotTwo = GetSnapshotFromSnapshotID(Request.Snapshot2ID);

                if (snapshotOne == null || snapshotTwo == null)
                {
                    // ERROR NOT FOUND:
                    SetSnapshotNotFoundResponse(theResponse);
                    return theResponse;
                }

                // SORT SNAPSHOTS BY DATE:
                if (snapshotOne.ArchivedOn > snapshotTwo.ArchivedOn)
                {
                    SnapshotConstruct tempSnapshot = snapshotOne;
                    snapshotOne = snapshotTwo;
                    snapshotTwo = tempSnapshot;
                }

                // Each construct is resolved against the package from its own snapshot, so the two
                // sides can come from different package contents.
                PackageConstruct1100 packageOne = GetPackageFromSnapshot(snapshotOne);
                AutomationConstruct constructOne = GetConstructFromSnapshot(snapshotOne, packageOne);
                PackageConstruct1100 packageTwo = GetPackageFromSnapshot(snapshotTwo);
                AutomationConstruct constructTwo = GetConstructFromSnapshot(snapshotTwo, packageTwo);
                string diffOutput = string.Empty;

                // The revision manager takes both construct/package pairs in older-then-newer
                // order and returns one Difference per change found.
                List<Difference> diffReport = m_RevisionManager.GetDifferences(constructOne, packageOne, constructTwo, packageTwo);

                // GENERATE PROPERTIES REPORT:
                StringBuilder propertiesDifferenceReport = new StringBuilder();
                // One Description per line, in the order GetDifferences returned them; an empty
                // list yields an empty report string.
                foreach (Difference propertyDifference in diffReport)
                {
                    propertiesDifferenceReport.AppendLine(propertyDifference.Description);
                }

                diffOutput = propertiesDifferenceReport.ToString();

                switch (constructOne.Type)
                {
                    case ConstructType.Automation:
                        // do nothing -- at this point, all diff reports should be equal:
                        break;

                    default:
                        break;
                }

                theResponse.DifferenceReport = diffOutput;
            }
            catch (Exception anException)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, anException);
            }

            return theResponse;
        }

        /// <summary>
        /// Asks the comm bridge to upgrade an agent for the current user, after the license, user
        /// and item-permission checks pass.
        /// </summary>
        public UpgradeAgentResponseMessage UpgradeAgentRequest(UpgradeAgentRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            UpgradeAgentResponseMessage theResponse = new UpgradeAgentResponseMessage();
            SetDefaultResponseMessage(Request, theResponse);

            try
            {
                if (!IsValidLicense())
                {
                    return theResponse;
                }

                UserConstruct theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (theUser == null)
                {
                    theResponse.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    theResponse.ResponseResult = false;
                    theResponse.ResponseResultType = ResponseResultTypes.Failed;
                    return theResponse;
                }

                // The permission check needs the agent record and uses ModifyUserAgentSettings,
                // the same permission getCRUDPermission gives to updates.
                AgentConstruct theAgent = (AgentConstruct)m_DataManager.GetRecord(Request.AgentID, ConstructType.Agent);
                if (!ValidateOperation(theAgent, theUser.ID, ItemPermissionType.ModifyUserAgentSettings))
                {
                    theResponse.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToUpgradeThisAgent;
                    theResponse.ResponseResultType = ResponseResultTypes.Unauthorized;
                    theResponse.ResponseResult = false;
                    return theResponse;
                }

                // The inner try turns a comm-bridge failure into a Failed response carrying the
                // exception message, so the caller sees why the upgrade was not started instead of
                // the outer handler only logging it.
                try
                {
                    m_CommBridge.UpgradeAgentRequested(Request.AgentID, theUser);
                }
                catch (Exception anException)
                {
                    theResponse.ResponseResult = false;
                    theResponse.ResponseResultType = ResponseResultTypes.Failed;
                    theResponse.ResponseErrorText = anException.Message;
                }
            }
            catch (Exception anException)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, anException);
            }
            return theResponse;
        }



        #region System Permissions




        /// <summary>
        /// Accepts a permission whose GroupID, after trimming, matches either a user record or a
        /// user-group record; the same ID is looked up as both types and either hit is enough.
        /// </summary>
        private bool isValidSystemPermissionUserID(SystemPermissionsConstruct aPermission)
        {
            var trimedGroupID = aPermission.GroupID.Trim();
            UserConstruct aUser = (UserConstruct)m_DataManager.GetRecord(trimedGroupID, ConstructType.User);
            UserGroupConstruct aUserGroup = (UserGroupConstruct)m_DataManager.GetRecord(trimedGroupID, ConstructType.UserGroup);

            return aUser != null || aUserGroup != null;
        }

        /// <summary>
        /// True only when exactly one stored permission has this ID; zero or duplicate matches both
        /// give false.
        /// </summary>
        private bool isValidSystemPermission(SystemPermissionsConstruct aPermission, List<SystemPermissionsConstruct> allPermissions)
        {

            return allPermissions.Count(s => s.ID.Equals(aPermission.ID)) == 1;
        }

        /// <summary>
        /// A new permission must reuse neither an existing ID nor an existing GroupID. For example,
        /// with {ID "P1", GroupID "G1"} stored, {ID "P2", GroupID "G1"} is rejected because G1 is
        /// already present.
        /// </summary>
        private bool isNewSystemPermmision(SystemPermissionsConstruct aPermission, List<SystemPermissionsConstruct> allPermissions)
        {
            bool idNotExist = allPermissions.Count(s => s.ID.Equals(aPermission.ID)) == 0;
            bool groupIdNotExist = allPermissions.Count(s => s.GroupID.Equals(aPermission.GroupID)) == 0;
            // The non-short-circuit & evaluates both counts; with bools the result matches &&.
            return idNotExist & groupIdNotExist;
        }

        /// <summary>
        /// True only when exactly one stored record matches on both ID and GroupID together.
        /// </summary>
        private bool isCurrentSystemPermmision(SystemPermissionsConstruct aPermission, List<SystemPermissionsConstruct> allPermissions)
        {
            return allPermissions.Count(s => s.ID.Equals(aPermission.ID) && s.GroupID.Equals(aPermission.GroupID)) == 1;
        }

        /// <summary>
        /// Compares against the first stored record with the same ID, so an update may not move a
        /// permission to a different GroupID.
        /// </summary>
        private bool isValidSysPermissionModification(SystemPermissionsConstruct aPermission, List<SystemPermissionsConstruct> allPermissions)
        {
            var current = allPermissions.Where(s => s.ID.Equals(aPermission.ID)).FirstOrDefault();
            return current.GroupID.Equals(aPermission.GroupID);
        }

        /// <summary>
        /// Rejects a null permission and any ID or GroupID that is null, empty or only whitespace.
        /// </summary>
        private bool isValidSysPermissionConstrcut(SystemPermissionsConstruct aPermission)
        {
            return aPermission != null && aPermission.ID != null && !string.IsNullOrWhiteSpace(aPermission.ID)
                && aPermission.GroupID != null && !string.IsNullOrWhiteSpace(aPermission.GroupID);
        }

        /// <summary>
        /// True when no stored permission has this ID.
        /// </summary>
        private bool isUniqueSystemPermission(SystemPermissionsConstruct aPermission, List<SystemPermissionsConstruct> allPermissions)
        {

            return allPermissions.Count(s => s.ID.Equals(aPermission.ID)) == 0;
        }

        /// <summary>
        /// Checks a system-permission change against all stored permissions, writing an
        /// InvalidParameter failure into theResponse when a check fails. Delete and Read, and any
        /// action not listed, pass without checks. The full permission list is loaded from the data
        /// manager on every call, including Delete and Read.
        /// </summary>
        private bool ValidateSystemPermissionAction(ModifySystemPermissionsResponseMessage theResponse, SystemPermissionsConstruct thePermission, ActionType theAction)
        {

            //GetAllSystemPermissions from DB
            var allPermissions = m_DataManager.GetAllSystemPermissions();
            switch (theAction)
            {
                case ActionType.Delete:
                    return true;


                case ActionType.Read:
                    return true;


                case ActionType.Update:
                    // Update needs a well-formed record, exactly one stored record with the same
                    // ID and GroupID, and the stored GroupID for that ID unchanged. The checks run
                    // left to right and stop at the first failure.
                    if (!isValidSysPermissionConstrcut(thePermission) || !isCurrentSystemPermmision(thePermission, allPermissions) || !isValidSysPermissionModification(thePermission, allPermissions))
                    {

                        theResponse.ResponseErrorText = "Invalid parameter";
                        theResponse.ResponseResult = false;
                        theResponse.ResponseResultType = ResponseResultTypes.InvalidParameter;

                        return false;
                    }

                    break;

                case ActionType.Create:
                    // Create needs a well-formed record whose GroupID names an existing user or
                    // group, and whose ID and GroupID are both still unused.
                    if (!isValidSysPermissionConstrcut(thePermission) || !isValidSystemPermissionUserID(thePermission) || !isNewSystemPermmision(thePermission, allPermissions))
                    {

                        theResponse.ResponseErrorText = "Invalid parameter";
                        theResponse.ResponseResult = false;
                        theResponse.ResponseResultType = ResponseResultTypes.InvalidParameter;
                        return false;
                    }
                    break;

            }

            return true;
        }

        #endregion
        /// <summary>
        /// Applies a new license key locally and, when the key actually changes, tells connected
        /// server and administrator clients. The response starts as a failure and only becomes
        /// Success once the applied key differs from the previous one.
        /// </summary>
        public ApplyLicenseKeyResponseMessage ApplyLicenseKeyRequest(ApplyLicenseKeyRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            ApplyLicenseKeyResponseMessage theResponse = new ApplyLicenseKeyResponseMessage();

            SetDefaultResponseMessage(Request, theResponse);

            // Pre-filled failure values are what the caller gets on every path that does not reach
            // the success branch, including an exception or a key equal to the current one.
            theResponse.ResponseResult = false;
            theResponse.ResponseErrorText = "License key not applied";
            theResponse.ResponseResultType = ResponseResultTypes.Failed;

            try
            {
                // With a null session the user and ManageLicenseKeys checks are skipped and the
                // key is applied directly.
                if (theSession != null)
                {
                    UserConstruct theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                    if (theUser == null)
                    {
                        theResponse.ResponseErrorText = "License key not applied. The current user does not have permissions to modify licensing.";
                        theResponse.ResponseResultType = ResponseResultTypes.Unauthorized;
                        theResponse.ResponseResult = false;
                        return theResponse;
                    }

                    // The user must hold the ManageLicenseKeys system permission; without it the
                    // request is answered as Unauthorized.
                    if (!ValidateSystemOperation(theUser.ID, SystemPermissionType.ManageLicenseKeys))
                    {
                        theResponse.ResponseErrorText = "License key not applied. The current user does not have permissions to modify licensing.";
                        theResponse.ResponseResultType = ResponseResultTypes.Unauthorized;
                        theResponse.ResponseResult = false;
                        return theResponse;
                    }
                }

                LicenseKeyInfo aLicenseKeyInfo = null;
                // Captures the current key before applying the new one, so the two can be compared
                // afterwards.
                m_LicenseManager.GetLicenseKeyInfo(ref aLicenseKeyInfo);

                //Ask the comm bridge if any BPAServer is already hosting a nodelocked and in use license.
                try
                {
                    ApplyLicenseKeyResponseMessage responseArg = null;
                    // Any exception from the comm bridge is caught and dropped, so the local key
                    // is applied whether or not the bridge answers.
                    responseArg = m_CommBridge.ApplyLicenseKeyRequested(Request);
                }
                catch (Exception)
                {
                }

                //Apply the license key after asking the comm bridge.  If we apply the license
                //key before asking the comm bridge, this local management server is actually the
                //license key server that the comm bridge would report.

                LicenseKeyInfo aNewLicenseKeyInfo = null;
                m_LicenseManager.ApplyLicenseKey(Request.LicenseKey, ref aNewLicenseKeyInfo);

                // Only a changed key counts as success. For example, re-applying the key already
                // installed leaves the response Failed with "License key not applied" and sends no
                // notifications.
                if (aLicenseKeyInfo.LicenseKey != aNewLicenseKeyInfo.LicenseKey)
                {
                    theResponse.LicenseKeyInfos.Add(aNewLicenseKeyInfo);
                    theResponse.ResponseResult = true;
                    theResponse.ResponseResultType = ResponseResultTypes.Success;
                    theResponse.ResponseErrorText = string.Empty;

                    NotifyOfLicenseChangedRequestMessage lNotifyMessage = new NotifyOfLicenseChangedRequestMessage();
                    lNotifyMessage.LicenseKeyInfo = aNewLicenseKeyInfo;

                    // The same notification object goes to every Server client and then every
                    // Administrator client.
                    SendMessageToAllClientsOfTypeRequested(lNotifyMessage, ClientType.Server);
                    SendMessageToAllClientsOfTypeRequested(lNotifyMessage, ClientType.Administrator);

                }
            }
            catch (Exception anException)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, anException);
            }

            return theResponse;
        }

        /// <summary>
        /// Returns the local license info first and, when the comm bridge reports a key on
        /// different hardware, appends that as a second entry.
        /// </summary>
        public GetLicenseKeyInfoResponseMessage GetLicenseKeyInfoRequest(GetLicenseKeyInfoRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            GetLicenseKeyInfoResponseMessage theResponse = new GetLicenseKeyInfoResponseMessage();

            SetDefaultResponseMessage(Request, theResponse);
            try
            {
                LicenseKeyInfo aLicenseKeyInfo = null;
                m_LicenseManager.GetLicenseKeyInfo(ref aLicenseKeyInfo);

                theResponse.LicenseKeyInfos.Add(aLicenseKeyInfo);

                // The trial notice is looked up by the local hardware ID.
                theResponse.TrialRequestNotice = m_LicenseManager.GetTrialRequestNotice(aLicenseKeyInfo.HardwareID);

                // Failures reaching the comm bridge are swallowed, so the caller still receives
                // the local entry already added.
                try
                {
                    GetLicenseKeyInfoResponseMessage outMessage = null;
                    outMessage = m_CommBridge.GetLicenseKeyInfoRequested(Request);
                    LicenseKeyInfo theOtherLicensedKey = null;
                    if (outMessage.LicenseKeyInfos.Count > 0)
                    {
                        theOtherLicensedKey = (LicenseKeyInfo)outMessage.LicenseKeyInfos[0];

                        // A bridge answer with the same HardwareID describes this machine and is
                        // not added twice.
                        if (theOtherLicensedKey.HardwareID != aLicenseKeyInfo.HardwareID)
                            theResponse.LicenseKeyInfos.Add(theOtherLicensedKey);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception anException)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, anException);
            }

            return theResponse;
        }

        /// <summary>
        /// Obtains trial license keys for this server and, when the comm bridge reports a key on
        /// different hardware, for that server too.
        /// </summary>
        public GetTrialLicenseKeyResponseMessage GetTrialLicenseKeyRequest(GetTrialLicenseKeyRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            GetTrialLicenseKeyResponseMessage theResponse = new GetTrialLicenseKeyResponseMessage();
            SetDefaultResponseMessage(Request, theResponse);

            try
            {
                LicenseKeyInfo aLicenseKeyInfo = null;
                m_LicenseManager.GetLicenseKeyInfo(ref aLicenseKeyInfo);
                // A trial key is requested only when no local license key is installed, that is,
                // the stored key is null, empty or whitespace.
                if (string.IsNullOrWhiteSpace(aLicenseKeyInfo.LicenseKey))
                {
                    string licensekey = m_LicenseManager.RequestTrialLicenseKey(aLicenseKeyInfo.HardwareID);
                    theResponse.TrialLicenseKey = licensekey;
                }
                try
                {
                    GetLicenseKeyInfoRequestMessage req = new GetLicenseKeyInfoRequestMessage();
                    GetLicenseKeyInfoResponseMessage outMessage = null;
                    // A fresh request message is built here because the incoming message is the
                    // trial-key type, not the license-info type the bridge call expects.
                    outMessage = m_CommBridge.GetLicenseKeyInfoRequested(req);
                    if (outMessage.LicenseKeyInfos.Count > 0)
                    {
                        LicenseKeyInfo theOtherLicensedKey = (LicenseKeyInfo)outMessage.LicenseKeyInfos[0];
                        if (theOtherLicensedKey.HardwareID != aLicenseKeyInfo.HardwareID)
                        {
                            GetTrialLicenseKeyResponseMessage outMessage2 = null;
                            outMessage2 = m_CommBridge.GetTrialLicenseKeyRequested(Request);
                            // The other server's trial key is appended after a newline, so two
                            // keys come back as two lines in one string.
                            if (!string.IsNullOrWhiteSpace(outMessage2.TrialLicenseKey))
                                theResponse.TrialLicenseKey = theResponse.TrialLicenseKey + "\n" + outMessage2.TrialLicenseKey;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception anException)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, anException);
            }

            return theResponse;
        }

        #endregion

        #region IExport Helpers

        #endregion

        #region Helpers

        #region Security Methods
        /// <summary>
        /// Maps a CRUD action to the item permission checked for it: Create to Add, Update to
        /// ModifyUserAgentSettings, Read to View, Delete to Remove, and any other value to View.
        /// </summary>
        private ItemPermissionType getCRUDPermission(ActionType theAction)
        {
            ItemPermissionType ipType;

            switch (theAction)
            {
                case ActionType.Create:
                    ipType = ItemPermissionType.Add;
                    break;
                case ActionType.Update:
                    ipType = ItemPermissionType.ModifyUserAgentSettings;
                    break;
                case ActionType.Read:
                    ipType = ItemPermissionType.View;
                    break;
                case ActionType.Delete:
                    ipType = ItemPermissionType.Remove;
                    break;
                default:
                    ipType = ItemPermissionType.View;
                    break;
            }


            return ipType;
        }

        /// <summary>
        /// Resolves userID as a user record and, when none exists, as a user group with the same
        /// ID, then checks the mapped item permission against that record for the same ID.
        /// </summary>
        public bool AuthorizeAction(string userID, ConstructType theType, ActionType theAction)
        {
            ObjectConstruct construct = m_DataManager.GetRecord(userID, ConstructType.User);
            if (construct == null)
                construct = m_DataManager.GetRecord(userID, ConstructType.UserGroup);
            return ValidateOperation(construct, userID, getCRUDPermission(theAction));
        }

        //Authorize an action that depends on a system object (ex. Security/Keys/Log management)
        public bool AuthorizeAction(string theUserID, string theConstructID, ConstructType theConstructType, SystemPermissionType theSystemPermissionType, ItemPermissionType thePermissionType)
        {
            ObjectConstruct theConstruct = m_DataManager.GetRecord(theConstructID, theConstructType);

            bool systemPermission = ValidateSystemOperation(theUserID, theSystemPermissionType);
            bool itemPermission = ValidateOperation(theConstruct, theUserID, thePermissionType);

            return systemPermission && itemPermission;
        }

        //Authorize an action that depends only on a system level credential (ex. Subscribing / Logging / Managing File System)
        public bool AuthorizeAction(string theUserID, SystemPermissionType theSystemPermissionType)
        {
            return ValidateSystemOperation(theUserID, theSystemPermissionType);
        }

        //Authorize an action that depends on an item-level credential (ex Deploying)
        public bool AuthorizeAction(string theUserID, string theConstructID, ConstructType theConstructType, ItemPermissionType thePermissionType)
        {
            ObjectConstruct theConstruct = m_DataManager.GetRecord(theConstructID, theConstructType);

            return ValidateOperation(theConstruct, theUserID, thePermissionType);
        }

        /// <summary>
        /// Delegates to ValidateAPIOperation with no item or system permission involved.
        /// </summary>
        public bool AuthorizeAction(string theUserID, ApiPermissionType theApiPermissionType)
        {
            return ValidateAPIOperation(theUserID, theApiPermissionType);
        }

        /// <summary>
        /// Public wrapper that returns the result of chkAPIEnabled.
        /// </summary>
        public bool APIEnabled()
        {
            return chkAPIEnabled();
        }
        #endregion
        #endregion
    }

}
