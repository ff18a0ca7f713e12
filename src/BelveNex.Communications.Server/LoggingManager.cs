using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Licensing;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// Records the server's general (audit) events in the data store and passes general and execution events
    /// on to the sessions subscribed to them. While started, events are recorded on a background thread.
    /// </summary>
    public class LoggingManager
    {
        #region Variables

        private const String SOURCE_NAME = "BelveNex Logging Manager";
        private const Int32 MAX_LOG_ENTRY_SIZE = 32768;

        private readonly IBPAServerDataManager m_DataManager;
        private readonly IServiceImplementor m_ServiceImplementor;
        private readonly Dictionary<String, HashSet<EventTypes>> m_Subscriptions = new Dictionary<String, HashSet<EventTypes>>();
        private readonly object m_WriterLock = new object();
        private BlockingCollection<GeneralEventConstruct> m_PendingEvents = null;
        private Thread m_Writer = null;

        #endregion Variables

        #region Initialization

        /// <summary>
        /// creates the logging manager recording through DataManager and passing events on through ServiceImplementor
        /// </summary>
        public LoggingManager(IBPAServerDataManager DataManager, IServiceImplementor ServiceImplementor)
        {
            m_DataManager = DataManager;
            m_ServiceImplementor = ServiceImplementor;
        }

        #endregion Initialization

        #region Accessors

        /// <summary>
        /// the licence manager, whose key state is recorded when logging starts
        /// </summary>
        public LicensingManagerCOMWrapper LicenseManager { get; set; }

        /// <summary>
        /// the longest event text recorded (in characters): longer texts are cut
        /// </summary>
        public Int32 MaxLogEntrySize
        {
            get { return MAX_LOG_ENTRY_SIZE; }
        }

        #endregion Accessors

        #region Start and Stop

        /// <summary>
        /// starts recording on the background thread and records the licence key state
        /// </summary>
        public void Start()
        {
            lock (m_WriterLock)
            {
                if (m_Writer != null)
                    return;
                m_PendingEvents = new BlockingCollection<GeneralEventConstruct>();
                m_Writer = new Thread(WritePendingEvents);
                m_Writer.Name = "Logging Thread";
                m_Writer.IsBackground = true;
                m_Writer.Start();
            }

            LicenseKeyInfo anInfo = null;
            LicenseManager.GetLicenseKeyInfo(ref anInfo);
            Log(NewEvent(String.Format("Logging started. Licence key: {0} ({1}).", anInfo.IsKeyValid ? "valid" : "not valid", anInfo.StatusFlag),
                anInfo.IsKeyValid ? EventStatusType.Information : EventStatusType.Error, EventTypes.OperationSuccessful, null));
        }

        /// <summary>
        /// records what is still pending and stops the background thread; later events are recorded at once
        /// </summary>
        public void Stop()
        {
            Thread aWriter;
            lock (m_WriterLock)
            {
                if (m_Writer == null)
                    return;
                m_PendingEvents.CompleteAdding();
                aWriter = m_Writer;
                m_Writer = null;
            }
            aWriter.Join();
        }

        private void WritePendingEvents()
        {
            foreach (GeneralEventConstruct anEvent in m_PendingEvents.GetConsumingEnumerable())
                Record(anEvent);
        }

        #endregion Start and Stop

        #region Logging

        /// <summary>
        /// records a refused connection attempt
        /// </summary>
        public void LogClientConnectAttempt(ClientType theClientType, AgentConstruct theAgent, String SessionID, String ClientIP, UserConstruct theUser, String ClientName, String OSUser)
        {
            Log(NewEvent(String.Format("Connection refused: {0}.", DescribeClient(theClientType, theAgent, ClientIP, theUser, ClientName, OSUser)),
                EventStatusType.Error, EventTypes.OperationFailed, theUser == null ? null : theUser.ID));
        }

        /// <summary>
        /// records an accepted connection
        /// </summary>
        public void LogClientConnect(ClientType theClientType, AgentConstruct theAgent, String SessionID, String ClientIP, UserConstruct theUser, String ClientHostname, String OSUser)
        {
            Log(NewEvent(String.Format("Connected: {0}.", DescribeClient(theClientType, theAgent, ClientIP, theUser, ClientHostname, OSUser)),
                EventStatusType.Information, EventTypes.OperationSuccessful, theUser == null ? null : theUser.ID));
        }

        /// <summary>
        /// records a disconnection; the session's event subscriptions end with it
        /// </summary>
        public void LogClientDisconnect(ClientType theClientType, AgentConstruct theAgent, String SessionID, String ClientIP, UserConstruct theUser, String ClientHostname, String OSUser)
        {
            lock (m_Subscriptions)
            {
                m_Subscriptions.Remove(SessionID);
            }
            Log(NewEvent(String.Format("Disconnected: {0}.", DescribeClient(theClientType, theAgent, ClientIP, theUser, ClientHostname, OSUser)),
                EventStatusType.Information, EventTypes.OperationSuccessful, theUser == null ? null : theUser.ID));
        }

        /// <summary>
        /// records that a construct was disabled by the user UserID
        /// </summary>
        public void LogDisableEvent(AutomationConstruct theConstruct, String UserID, String SessionID)
        {
            LogDisableEvent(theConstruct, m_DataManager.GetRecord(UserID, ConstructType.User) as UserConstruct, SessionID);
        }

        /// <summary>
        /// records that the user enabled a construct
        /// </summary>
        public void LogEnableEvent(AutomationConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} enabled by {1}.", theUser);
        }

        /// <summary>
        /// records that the user disabled a construct
        /// </summary>
        public void LogDisableEvent(AutomationConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} disabled by {1}.", theUser);
        }

        /// <summary>
        /// records that the user added a construct
        /// </summary>
        public void LogAddEvent(ObjectConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} added by {1}.", theUser);
        }

        /// <summary>
        /// records that the user changed a construct (or the server properties)
        /// </summary>
        public void LogEditEvent(ObjectConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} changed by {1}.", theUser);
        }

        /// <summary>
        /// records that the user changed the properties (or exclusion periods) of a construct
        /// </summary>
        public void LogPropertiesEditEvent(AutomationConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "Properties of {0} changed by {1}.", theUser);
        }

        /// <summary>
        /// records that the user UserID changed the properties (or exclusion periods) of a construct: the same event as the form taking the user
        /// </summary>
        public void LogPropertiesEditEvent(AutomationConstruct theConstruct, String UserID, String SessionID)
        {
            LogPropertiesEditEvent(theConstruct, m_DataManager.GetRecord(UserID, ConstructType.User) as UserConstruct, SessionID);
        }

        /// <summary>
        /// records that the user changed the permissions on a construct
        /// </summary>
        public void LogPermissionsEditEvent(AutomationConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "Permissions on {0} changed by {1}.", theUser);
        }

        /// <summary>
        /// records that the user renamed a construct from OldName
        /// </summary>
        public void LogRenameEvent(AutomationConstruct theConstruct, String OldName, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} renamed from '{2}' by {1}.", theUser, OldName);
        }

        /// <summary>
        /// records that the user added a user (Member) to a user group or removed one from it, as theEventCode says
        /// </summary>
        public void LogUserGroupPropertiesEditEvent(AutomationConstruct Member, UserGroupConstruct theUserGroup, UserConstruct theUser, String SessionID, GeneralEventCode theEventCode)
        {
            LogConstructEvent(theUserGroup, theEventCode == GeneralEventCode.AddedUserToUserGroup ? "User '{2}' added to {0} by {1}." : "User '{2}' removed from {0} by {1}.",
                theUser, Member == null ? String.Empty : Member.Name);
        }

        /// <summary>
        /// records that the user changed the revision management settings of the server
        /// </summary>
        public void LogRevisionManagementPropertiesEditEvent(UserConstruct theUser, String SessionID)
        {
            LogServerEvent("Revision management settings changed by {0}.", theUser);
        }

        /// <summary>
        /// records that the user changed the system properties of the server
        /// </summary>
        public void LogSystemPropertiesEditEvent(UserConstruct theUser, String SessionID)
        {
            LogServerEvent("System properties changed by {0}.", theUser);
        }

        /// <summary>
        /// records that the user changed the system permissions
        /// </summary>
        public void LogSystemPermissionsEditEvent(UserConstruct theUser, String SessionID)
        {
            LogServerEvent("System permissions changed by {0}.", theUser);
        }

        /// <summary>
        /// records that the user changed the API permissions
        /// </summary>
        public void LogApiPermissionsEditEvent(UserConstruct theUser, String SessionID)
        {
            LogServerEvent("API permissions changed by {0}.", theUser);
        }

        /// <summary>
        /// records a successful change of the user to the server's settings: Format gets the user as {0}
        /// </summary>
        private void LogServerEvent(String Format, UserConstruct theUser)
        {
            Log(NewEvent(String.Format(Format, DescribeUser(theUser)), EventStatusType.Information, EventTypes.OperationSuccessful, theUser == null ? null : theUser.ID));
        }

        /// <summary>
        /// records that the user moved a construct from one folder to another
        /// </summary>
        public void LogMoveEvent(AutomationConstruct theConstruct, FolderConstruct SourceFolder, FolderConstruct DestinationFolder, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} moved from '{2}' to '{3}' by {1}.", theUser,
                SourceFolder == null ? theConstruct.ParentID : SourceFolder.Name, DestinationFolder == null ? theConstruct.ParentID : DestinationFolder.Name);
        }

        /// <summary>
        /// records that the user deleted a construct
        /// </summary>
        public void LogDeleteEvent(ObjectConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} deleted by {1}.", theUser);
        }

        /// <summary>
        /// records that the user added a construct (a credential, a vault connection)
        /// </summary>
        public void LogObjectConstrucAddEvent(ObjectConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogAddEvent(theConstruct, theUser, SessionID);
        }

        /// <summary>
        /// records that the user changed a construct (a credential, a vault connection)
        /// </summary>
        public void LogObjectConstructEditEvent(ObjectConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogEditEvent(theConstruct, theUser, SessionID);
        }

        /// <summary>
        /// records that the user deleted a construct (a credential, a vault connection)
        /// </summary>
        public void LogObjectConstructRemoveEvent(ObjectConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogDeleteEvent(theConstruct, theUser, SessionID);
        }

        /// <summary>
        /// records that the credential broker could not be asked or answered with an error
        /// </summary>
        public void LogCredentialBrokerClientErrorEvent(String ErrorMessage, String ConnectionID)
        {
            Log(NewEvent(ErrorMessage, EventStatusType.Error, EventTypes.OperationFailed, null));
        }

        /// <summary>
        /// records that the user UserID imported a construct
        /// </summary>
        public void LogImportEvent(AutomationConstruct theConstruct, String UserID, String ConnectionID)
        {
            LogConstructEvent(theConstruct, "{0} imported by {1}.", m_DataManager.GetRecord(UserID, ConstructType.User) as UserConstruct);
        }

        /// <summary>
        /// records that the user restored a construct to a revision
        /// </summary>
        public void LogRestoreRevisionEvent(SnapshotInfoConstruct theSnapshot, AutomationConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} restored to revision {2} by {1}.", theUser, theSnapshot.ID);
        }

        /// <summary>
        /// records that the user restored a deleted construct from the recycle bin
        /// </summary>
        public void LogRestoreRevisionFromRecycleBinEvent(SnapshotInfoConstruct theSnapshot, AutomationConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} restored from the recycle bin (revision {2}) by {1}.", theUser, theSnapshot.ID);
        }

        /// <summary>
        /// records that the user restored a deleted construct from the recycle bin under a new name, since OriginalName was taken;
        /// gives the name it was restored under
        /// </summary>
        public String LogRestoreRevisionFromRecycleBinWithRenameEvent(SnapshotInfoConstruct theSnapshot, AutomationConstruct theConstruct, String OriginalName, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} restored from the recycle bin (revision {2}) by {1}, renamed from '{3}'.", theUser, theSnapshot.ID, OriginalName);
            return theConstruct.Name;
        }

        /// <summary>
        /// records that the user changed the comments of a revision of a construct
        /// </summary>
        public void LogUpdateRevisionEvent(SnapshotInfoConstruct theSnapshot, AutomationConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0}: comments of revision {2} changed by {1}.", theUser, theSnapshot.ID);
        }

        /// <summary>
        /// records that the user deleted a revision of a construct
        /// </summary>
        public void LogDeleteRevisionEvent(SnapshotInfoConstruct theSnapshot, AutomationConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0}: revision {2} deleted by {1}.", theUser, theSnapshot.ID);
        }

        /// <summary>
        /// records that the user deleted a construct from the recycle bin (revision theSnapshot) for good
        /// </summary>
        public void LogDeleteRevisionFromRecycleBinEvent(SnapshotInfoConstruct theSnapshot, AutomationConstruct theConstruct, UserConstruct theUser, String SessionID)
        {
            LogConstructEvent(theConstruct, "{0} deleted from the recycle bin (revision {2}) by {1}.", theUser, theSnapshot.ID);
        }

        /// <summary>
        /// records a successful operation of a user on a construct: Format gets the construct as {0}, the user as {1}, then Arguments
        /// </summary>
        private void LogConstructEvent(ObjectConstruct theConstruct, String Format, UserConstruct theUser, params Object[] Arguments)
        {
            AutomationConstruct anAutomationConstruct = theConstruct as AutomationConstruct;
            Object[] aValues = new Object[Arguments.Length + 2];
            aValues[0] = anAutomationConstruct == null ? theConstruct.GetType().Name.Replace("Construct", String.Empty) : String.Format("{0} '{1}'", anAutomationConstruct.Type, anAutomationConstruct.Name);
            aValues[1] = DescribeUser(theUser);
            Arguments.CopyTo(aValues, 2);

            GeneralEventConstruct anEvent = NewEvent(String.Format(Format, aValues), EventStatusType.Information, EventTypes.OperationSuccessful, theUser == null ? null : theUser.ID);
            anEvent.ConstructID = theConstruct.ID;
            anEvent.ConstructType = anAutomationConstruct == null ? ConstructType.Undefined : anAutomationConstruct.Type;
            Log(anEvent);
        }

        private static String DescribeUser(UserConstruct theUser)
        {
            return theUser == null || String.IsNullOrEmpty(theUser.Name) ? "the server" : String.Format("'{0}'", theUser.Name);
        }

        private static String DescribeClient(ClientType theClientType, AgentConstruct theAgent, String ClientIP, UserConstruct theUser, String ClientName, String OSUser)
        {
            return String.Format("user '{0}', {1} client '{2}'{3} at {4}, OS user '{5}'",
                theUser == null ? "(unknown)" : theUser.Name, theClientType, ClientName,
                theAgent == null ? String.Empty : String.Format(" (agent '{0}')", theAgent.Name), ClientIP, OSUser);
        }

        private static GeneralEventConstruct NewEvent(String EventText, EventStatusType StatusType, EventTypes EventType, String UserID)
        {
            GeneralEventConstruct anEvent = new GeneralEventConstruct();
            anEvent.ID = InfoManager.NewGUID();
            anEvent.EventDateTime = DateTime.UtcNow;
            anEvent.EventText = EventText.Length > MAX_LOG_ENTRY_SIZE ? EventText.Substring(0, MAX_LOG_ENTRY_SIZE) : EventText;
            anEvent.StatusType = StatusType;
            anEvent.EventType = EventType;
            anEvent.UserID = UserID;
            return anEvent;
        }

        /// <summary>
        /// records the event: on the background thread while started, at once otherwise
        /// </summary>
        private void Log(GeneralEventConstruct anEvent)
        {
            lock (m_WriterLock)
            {
                if (m_Writer != null)
                {
                    m_PendingEvents.Add(anEvent);
                    return;
                }
            }
            Record(anEvent);
        }

        /// <summary>
        /// stores the event and passes it on to the subscribed sessions
        /// </summary>
        private void Record(GeneralEventConstruct theEvent)
        {
            try
            {
                m_DataManager.CreateRecord(theEvent);
                SendGeneralEventLoggedMessage(theEvent, theEvent.EventType, String.Empty);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(SOURCE_NAME, ex);
            }
        }

        #endregion Logging

        #region Subscriptions

        /// <summary>
        /// subscribes a new session to every kind of general event and to the execution events
        /// </summary>
        public void AddDefaultSubscription(String SessionID)
        {
            lock (m_Subscriptions)
            {
                m_Subscriptions[SessionID] = new HashSet<EventTypes>((EventTypes[])Enum.GetValues(typeof(EventTypes)));
            }
        }

        /// <summary>
        /// subscribes a session to a kind of event, or ends its subscription to it
        /// </summary>
        public void ModifySubscription(String SessionID, EventTypes EventType, EventSubscriptionTypes SubscriptionType)
        {
            lock (m_Subscriptions)
            {
                HashSet<EventTypes> anEventTypes;
                if (!m_Subscriptions.TryGetValue(SessionID, out anEventTypes))
                {
                    anEventTypes = new HashSet<EventTypes>();
                    m_Subscriptions[SessionID] = anEventTypes;
                }
                if (SubscriptionType == EventSubscriptionTypes.Subscribe)
                    anEventTypes.Add(EventType);
                else
                    anEventTypes.Remove(EventType);
            }
        }

        /// <summary>
        /// passes a logged general event on to the sessions subscribed to its kind
        /// </summary>
        public void SendGeneralEventLoggedMessage(GeneralEventConstruct GeneralEvent, EventTypes theEventType, String ConnectionID)
        {
            NotifyOfGeneralEventLoggedRequestMessage aMessage = new NotifyOfGeneralEventLoggedRequestMessage();
            aMessage.ConnectionID = ConnectionID;
            aMessage.GeneralEvent = GeneralEvent;
            Send(aMessage, theEventType);
        }

        /// <summary>
        /// passes a logged execution event on to the sessions subscribed to execution events
        /// </summary>
        public void SendExecutionEventLoggedMessage(RunningWorkflowItemInstanceInfo ItemInstanceInfo, String ConnectionID)
        {
            NotifyOfExecutionEventLoggedRequestMessage aMessage = new NotifyOfExecutionEventLoggedRequestMessage();
            aMessage.ConnectionID = ConnectionID;
            aMessage.Info = ItemInstanceInfo;
            Send(aMessage, EventTypes.ExecutionEvent);
        }

        private void Send(MessageBase theMessage, EventTypes theEventType)
        {
            List<String> aSessionIDs = new List<String>();
            lock (m_Subscriptions)
            {
                foreach (KeyValuePair<String, HashSet<EventTypes>> aSubscription in m_Subscriptions)
                {
                    if (aSubscription.Value.Contains(theEventType))
                        aSessionIDs.Add(aSubscription.Key);
                }
            }
            foreach (String aSessionID in aSessionIDs)
                m_ServiceImplementor.SendMessageToSpecificClientRequested(theMessage, aSessionID);
        }

        #endregion Subscriptions
    }
}
