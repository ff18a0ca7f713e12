/*
 * Handles management requests that list, get, add, delete and update credentials and vault
 * connections, plus a folder request, for a client session. Each handler resets the session
 * timeout and builds a default response. It then runs the work on a thread-pool task and blocks
 * the caller for at most RECEIVE_TIMEOUT. If the wait ends first, a separate timeout response is
 * returned at once, and a captured flag makes the task push its late result to the session when it
 * finishes. Credential listing merges stored credential records with keys fetched from a
 * credential broker for the current user, but only when vault connections exist.
 */
using BelveNex.BPAServer.Management.Properties;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Communications.CredentialBroker.Client;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Triggers.Stock.Runtime;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor
        , IManagementServer, IImportHelper, IExportHelper
    {
        /// <summary>
        /// Runs the credential action named by Request.Action for the session's user. It returns
        /// the task's result or, if RECEIVE_TIMEOUT passes first, a Timeout response. After a
        /// timeout the work keeps running, and its result is later sent to the session.
        /// </summary>
        public ModifyCredentialsResponseMessage ModifyCredentialsRequest(ModifyCredentialsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);

            ResetSessionTimeout(theSession);

            // Captured by the task below. It is set only after the wait gives up, and the task
            // reads it after its work, so it tells the task that the caller already got a timeout
            // response.
            bool Timeout = false;

            ModifyCredentialsResponseMessage Response = new ModifyCredentialsResponseMessage();
            // The task fills this object. The timeout path returns a fresh message instead, so a
            // task that is still running cannot change what the caller received.
            SetDefaultResponseMessage(Request, Response);

            // Task.Run with an async lambda unwraps the inner task, so RequestTask completes only
            // after the awaited broker call below finishes, not at its first await.
            var RequestTask = Task.Run(async () =>
            {
                try
                {
                    // With no valid license the default response is returned as is; Action is not
                    // copied onto it.
                    if (!IsValidLicense())
                        return Response;

                    // The user is reread from storage by the session's user ID. A null record
                    // means the account is gone, and the request is refused with NotFound.
                    var CurrentUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

                    if (CurrentUser == null)
                    {
                        Response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                        Response.ResponseResultType = ResponseResultTypes.NotFound;
                        Response.ResponseResult = false;

                        return Response;
                    }

                    Response.Action = Request.Action;

                    var credential = Request.Credential;

                    switch (Request.Action)
                    {
                        case ActionType.List:
                            try
                            {
                                // Failures reading stored credentials are logged and swallowed.
                                // Listing then goes on to the broker step with whatever was added
                                // before the failure.
                                ConstructCollection credentials = m_DataManager.GetAllCredentialConstructs();

                                for (int i = 0; i < credentials.Count; i++)
                                {
                                    CredentialConstruct c = (CredentialConstruct)credentials[i];

                                    Response.Credentials.Add(c);
                                }
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                            }

                            // Broker keys are merged in only when the request asks for remote
                            // connections.
                            if (Request.RemoteConnections)
                            {
                                ConstructCollection vaultConnections = null;

                                try
                                {
                                    // A failure here leaves vaultConnections null, which the check
                                    // below treats as no connections, so the broker is skipped.
                                    vaultConnections = m_DataManager.GetAllVaultConnectionConstructs();
                                }
                                catch (Exception ex)
                                {
                                    ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                                }

                                // The lifted comparison is false for both null and zero, so the
                                // broker is queried only when at least one vault connection is
                                // stored.
                                if (vaultConnections?.Count > 0)
                                {
                                    try
                                    {
                                        //also add the credentials in the credential broker
                                        var configuration = new BelveNex.Communications.CredentialBroker.Client.Configuration(
                                            m_CredentialBrokerPropertiesConstruct.CredentialBrokerHost,
                                            m_CredentialBrokerPropertiesConstruct.CredentialBrokerPort,
                                            BelveNex.Constructs.v11.HttpProtocol.NotSpecified);

                                        // The broker client timeout is a separate value from
                                        // RECEIVE_TIMEOUT, so a slow broker can still push the
                                        // whole request past the outer wait.
                                        configuration.Timeout = m_CredentialBrokerClientTimeout;

                                        // Created through the virtual factory below, so a derived
                                        // server can supply another client.
                                        var client = InvokeCreateCredentialBrokerClient(configuration);

                                        // Keys are requested for the current user's ID only.
                                        var keysResponse = await client.GetAllKeysAsync(CurrentUser.ID);

                                        if (keysResponse?.Data != null)
                                        {
                                            // Each name in a KeyInfo's Objects becomes its own
                                            // credential, sharing that KeyInfo's VaultType, CCName
                                            // (as Value) and Comment. For example, one KeyInfo
                                            // with Objects a and b yields two credentials named a
                                            // and b. These are built in memory only and are not
                                            // stored.
                                            if (keysResponse.Result != CredentialRequestStatus.Error)
                                            {
                                                foreach (var info in keysResponse.Data.KeyInfos)
                                                {
                                                    foreach (var key in info.Objects)
                                                    {
                                                        CredentialConstruct c = new CredentialConstruct()
                                                        {
                                                            VaultType = info.Type,
                                                            Name = key,
                                                            Value = info.CCName,
                                                            Comment = info.Comment,
                                                            AllowedUsers = CurrentUser.ID
                                                        };

                                                        Response.Credentials.Add(c);
                                                    }
                                                }
                                            }

                                            // The two checks are independent. A result that is
                                            // neither Ok nor Error both adds the keys above and is
                                            // logged here, while Error is only logged.
                                            if (keysResponse.Result != CredentialRequestStatus.Ok)
                                            {
                                                // When the broker's Info text is present, it
                                                // replaces the generic message in the exception log.
                                                // The event log entry below always uses the generic
                                                // message.
                                                var errorMessage = CredentialBrokerClientErrorMessage;

                                                if (keysResponse.Info != null)
                                                {
                                                    errorMessage = keysResponse.Info;
                                                }

                                                ExceptionManager.HandleServerException(m_EventLogSourceName, new CredentialBrokerException(errorMessage));

                                                m_LoggingManager.LogCredentialBrokerClientErrorEvent(CredentialBrokerClientErrorMessage, Response.ConnectionID);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any broker failure, such as a connection error, is
                                        // logged and swallowed, so the response still carries the
                                        // stored credentials.
                                        ExceptionManager.HandleServerException(m_EventLogSourceName, ex);

                                        m_LoggingManager.LogCredentialBrokerClientErrorEvent(CredentialBrokerClientErrorMessage, Response.ConnectionID);
                                    }
                                }
                            }

                            break;
                        case ActionType.Get:
                            // Only the ID of the requested credential is used. A missing record
                            // adds nothing, and the result fields stay as
                            // SetDefaultResponseMessage set them.
                            credential = (CredentialConstruct)m_DataManager.GetObjectConstruct(credential.ID, ConstructType.Credential);

                            if (credential != null)
                            {
                                Response.Credentials.Add(credential);
                            }

                            break;
                        case ActionType.Add:
                            // Names are checked with isCredentialUnique before anything is stored;
                            // a conflict returns NameConflict without touching storage.
                            if (!isCredentialUnique(credential))
                            {
                                Response.ResponseErrorText = Properties.Resources.ACredentialWithThatNameAlreadyExists;

                                Response.ResponseResultType = ResponseResultTypes.NameConflict;

                                Response.ResponseResult = false;

                                return Response;
                            }

                            // Serializes the create and the reread that follows among concurrent
                            // add requests on this server.
                            lock (m_AddCredentialLock)
                            {
                                try
                                {
                                    m_DataManager.CreateRecord(credential);

                                    // The record is reread by ID after creation, so the response
                                    // and the add log carry the stored form rather than the
                                    // request's copy.
                                    credential = (CredentialConstruct)m_DataManager.GetObjectConstruct(
                                        credential.ID, ConstructType.Credential);

                                    Response.Credentials.Add(credential);

                                    m_LoggingManager.LogObjectConstrucAddEvent(credential, CurrentUser, theSession.SessionID);
                                }
                                catch (Exception)
                                {
                                    // Any failure while creating, rereading or logging is reported
                                    // as NameConflict with the add-failure text.
                                    Response.ResponseErrorText = Properties.Resources.ThereWasAProblemAddingTheCredential;

                                    Response.ResponseResultType = ResponseResultTypes.NameConflict;

                                    Response.ResponseResult = false;

                                    return Response;
                                }
                            }
                            break;
                        case ActionType.Delete:
                            try
                            {
                                // Deletes by ID. Nothing is reread, so the log entry below uses
                                // the credential as sent in the request.
                                m_DataManager.DeleteRecord(credential.ID, ConstructType.Credential, "", false);

                                m_LoggingManager.LogObjectConstructRemoveEvent(credential, CurrentUser, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                // Any delete failure is reported with the NameConflict result
                                // type.
                                Response.ResponseErrorText = Properties.Resources.ThereWasAProblemAddingTheCredential;

                                Response.ResponseResultType = ResponseResultTypes.NameConflict;

                                Response.ResponseResult = false;

                                return Response;
                            }
                            break;
                        case ActionType.Update:
                            // Update runs the same uniqueness check as Add but without the lock.
                            if (!isCredentialUnique(credential))
                            {
                                Response.ResponseErrorText = Properties.Resources.ACredentialWithThatNameAlreadyExists;

                                Response.ResponseResultType = ResponseResultTypes.NameConflict;

                                Response.ResponseResult = false;

                                return Response;
                            }

                            // Stores the request's credential under the current user's ID; the
                            // response then returns that same object, not a reread copy.
                            m_DataManager.UpdateRecord(credential, CurrentUser.ID);

                            m_LoggingManager.LogObjectConstructEditEvent(credential, CurrentUser, theSession.SessionID);

                            Response.Credentials.Add(credential);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception escaping the cases, such as a null credential in Get or
                    // Delete, becomes an UnhandledException response carrying the exception
                    // message.
                    ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                    Response.ResponseResult = false;
                    Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                    Response.ResponseErrorText = ex.Message;
                }


                // True only if the caller has already received the timeout response; the finished
                // result is then sent to the session directly.
                if (Timeout) SendMessageToSpecificClientRequested(Response, theSession.SessionID);

                return Response;
            });

            // Blocks the calling thread until the task finishes or RECEIVE_TIMEOUT passes; the
            // delay task is not cancelled when the request wins.
            if (Task.WhenAny(RequestTask, Task.Delay(RECEIVE_TIMEOUT)).GetAwaiter().GetResult() == RequestTask)
            {
                // The task has already completed here, so GetResult returns without waiting.
                return RequestTask.GetAwaiter().GetResult();
            }
            else
            {
                // A new message is returned so the caller's response is independent of Response,
                // which the running task still writes to.
                ModifyCredentialsResponseMessage TimeoutResponse = new ModifyCredentialsResponseMessage();
                SetDefaultResponseMessage(Request, TimeoutResponse);
                TimeoutResponse.ResponseResultType = ResponseResultTypes.Timeout;

                // The task reads this once its work ends, which makes it forward its result to the
                // session.
                Timeout = true;

                return TimeoutResponse;
            }
        }

        /// <summary>
        /// Builds the broker client for the List action. Because it is protected virtual, a derived
        /// server can return a different ICredentialBrokerClient.
        /// </summary>
        protected virtual ICredentialBrokerClient InvokeCreateCredentialBrokerClient(Configuration configuration)
        {
            return new CredentialBrokerClient(configuration);
        }

        /// <summary>
        /// Handles vault connection actions with the same flow as credential requests, but with no
        /// broker step and with a synchronous task.
        /// </summary>
        public ModifyVaultConnectionsResponseMessage ModifyVaultConnectionsRequest(ModifyVaultConnectionsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);

            ResetSessionTimeout(theSession);

            bool Timeout = false;

            ModifyVaultConnectionsResponseMessage Response = new ModifyVaultConnectionsResponseMessage();
            SetDefaultResponseMessage(Request, Response);

            // The lambda is synchronous, so the task StartNew returns completes when the work does
            // and needs no unwrapping.
            var RequestTask = Task.Factory.StartNew<ModifyVaultConnectionsResponseMessage>(() =>
            {
                try
                {
                    if (!IsValidLicense())
                        return Response;

                    var CurrentUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

                    if (CurrentUser == null)
                    {
                        Response.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                        Response.ResponseResultType = ResponseResultTypes.NotFound;
                        Response.ResponseResult = false;

                        return Response;
                    }

                    Response.Action = Request.Action;

                    var vaultConnection = Request.VaultConnection;

                    switch (Request.Action)
                    {
                        case ActionType.List:
                            try
                            {
                                // Read errors are logged, and the response keeps whatever
                                // connections were added before the failure.
                                ConstructCollection vaultConnections = m_DataManager.GetAllVaultConnectionConstructs();

                                for (int i = 0; i < vaultConnections.Count; i++)
                                {
                                    VaultConnectionConstruct c = (VaultConnectionConstruct)vaultConnections[i];

                                    Response.VaultConnections.Add(c);
                                }
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                            }
                            break;
                        case ActionType.Get:
                            // Only the requested ID is used; a missing record adds nothing to
                            // VaultConnections.
                            vaultConnection = (VaultConnectionConstruct)m_DataManager.GetObjectConstruct(vaultConnection.ID, ConstructType.VaultConnection);

                            if (vaultConnection != null)
                            {
                                Response.VaultConnections.Add(vaultConnection);
                            }

                            break;
                        case ActionType.Add:
                            // A name conflict returns before the lock is taken and before anything
                            // is stored.
                            if (!IsVaultConnectionUnique(vaultConnection))
                            {
                                Response.ResponseErrorText = Properties.Resources.AVaultConnectionWithThatNameAlreadyExists;

                                Response.ResponseResultType = ResponseResultTypes.NameConflict;

                                Response.ResponseResult = false;

                                return Response;
                            }

                            // Serializes the create and the reread by ID among concurrent add
                            // requests, so the response carries the stored form.
                            lock (m_AddVaultConnectionLock)
                            {
                                try
                                {
                                    m_DataManager.CreateRecord(vaultConnection);

                                    vaultConnection = (VaultConnectionConstruct)m_DataManager.GetObjectConstruct(
                                        vaultConnection.ID, ConstructType.VaultConnection);

                                    Response.VaultConnections.Add(vaultConnection);

                                    m_LoggingManager.LogObjectConstrucAddEvent(vaultConnection, CurrentUser, theSession.SessionID);
                                }
                                catch (Exception)
                                {
                                    // Any failure while creating, rereading or logging is reported
                                    // as NameConflict.
                                    Response.ResponseErrorText = Properties.Resources.ThereWasAProblemAddingTheVaultConnection;

                                    Response.ResponseResultType = ResponseResultTypes.NameConflict;

                                    Response.ResponseResult = false;

                                    return Response;
                                }
                            }
                            break;
                        case ActionType.Delete:
                            try
                            {
                                // Deletes by ID only; the log entry uses the object as sent in the
                                // request.
                                m_DataManager.DeleteRecord(vaultConnection.ID, ConstructType.VaultConnection, "", false);

                                m_LoggingManager.LogObjectConstructRemoveEvent(vaultConnection, CurrentUser, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                Response.ResponseErrorText = Properties.Resources.ThereWasAProblemDeletingTheVaultConnection;

                                Response.ResponseResultType = ResponseResultTypes.NameConflict;

                                Response.ResponseResult = false;

                                return Response;
                            }
                            break;
                        case ActionType.Update:
                            if (!IsVaultConnectionUnique(vaultConnection))
                            {
                                Response.ResponseErrorText = Properties.Resources.AVaultConnectionWithThatNameAlreadyExists;

                                Response.ResponseResultType = ResponseResultTypes.NameConflict;

                                Response.ResponseResult = false;

                                return Response;
                            }

                            // The request's object is stored and echoed back as is, without a
                            // reread.
                            m_DataManager.UpdateRecord(vaultConnection, CurrentUser.ID);

                            m_LoggingManager.LogObjectConstructEditEvent(vaultConnection, CurrentUser, theSession.SessionID);

                            Response.VaultConnections.Add(vaultConnection);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Unexpected exceptions, including a null VaultConnection in Get or Delete,
                    // become an UnhandledException response carrying the exception message.
                    ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                    Response.ResponseResult = false;
                    Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                    Response.ResponseErrorText = ex.Message;
                }
                // Forwards the result to the session only when the caller already received a
                // timeout response.
                if (Timeout) SendMessageToSpecificClientRequested(Response, theSession.SessionID);

                return Response;
            });

            // The boolean result of Wait is ignored; completion is checked through IsCompleted
            // instead.
            RequestTask.Wait(RECEIVE_TIMEOUT);

            if (!RequestTask.IsCompleted)
            {
                // A fresh message keeps the returned timeout response apart from Response, which
                // the unfinished task may still change.
                ModifyVaultConnectionsResponseMessage TimeoutResponse = new ModifyVaultConnectionsResponseMessage();
                SetDefaultResponseMessage(Request, TimeoutResponse);
                TimeoutResponse.ResponseResultType = ResponseResultTypes.Timeout;

                Timeout = true;

                return TimeoutResponse;
            }

            // Response is the same object the finished task returned, so it is returned directly
            // instead of being read from RequestTask.
            return Response;
        }

        /// <summary>
        /// Handles folder requests with the same timeout wrapper. The task only returns the default
        /// response built by SetDefaultResponseMessage.
        /// </summary>
        public ModifyFolderResponseMessage ModifyFolderRequest(ModifyFolderRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);

            ResetSessionTimeout(theSession);

            bool Timeout = false;

            ModifyFolderResponseMessage Response = new ModifyFolderResponseMessage();
            SetDefaultResponseMessage(Request, Response);

            var RequestTask = Task.Factory.StartNew<ModifyFolderResponseMessage>(() =>
            {
                // Reached only if the wait below already gave up; the default response is then
                // sent to the session.
                if (Timeout) SendMessageToSpecificClientRequested(Response, theSession.SessionID);

                return Response;
            });

            RequestTask.Wait(RECEIVE_TIMEOUT);

            // Unlike the other handlers, the timeout path marks the shared Response itself as
            // Timeout and returns it.
            if (!RequestTask.IsCompleted)
            {
                Response.ResponseResultType = ResponseResultTypes.Timeout;

                Timeout = true;
            }

            return Response;
        }
    }
}
