/*
 * Handles folder requests, server-property edits, credential-broker setup and a few event
 * callbacks for the management server, and routes import and export helper calls to base-class
 * methods. A folder request passes a license check and a reload of the session's user, then
 * branches on the action. Read fetches the folder and fills in its path. Add picks a unique name
 * under a lock before creating. Delete checks rights, lock state and user links. Write checks each
 * changed field against its own permission. A server-property edit is saved right away; a
 * background task then compares old and new constants, finds triggers whose string properties
 * mention a changed constant between percent signs, finds the workflows that use those triggers,
 * and sends the reloaded workflows through the comm bridge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Threading.Tasks;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Revisions;
using BelveNex.Messages.WCF;
using BelveNex.Triggers;
using System.IO;
using System.Diagnostics;
using BelveNex.Licensing;
using BelveNex.Utilities.v11;
using BelveNex.BPAServer.Migration.v11;
using System.ServiceModel;
using BelveNex.Communications.CredentialBroker.Client;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {

        public void NotifyOfLicenseChangedRequested(NotifyOfLicenseChangedRequestMessage Request)
        {

        }

        /// <summary>
        /// Works out which host the credential broker settings should use, then loads
        /// CredentialBroker.config.xml from the server database folder for that host. A load
        /// failure is written to the event log and not rethrown, so this method still returns
        /// normally.
        /// </summary>
        protected override void LoadCredentialBrokerInfo()
        {
            //Credential Broker
            string credBrokerHost = m_ManagementServerProperties.ExecutionServerHost;
            NetworkHelper iNetworkHelper = new NetworkHelper();
            // When the configured execution server host names this machine, the local IP address
            // is used in its place.
            if (iNetworkHelper.IsLocalHost(credBrokerHost))
            {
                credBrokerHost = InfoManager.GetLocalIPAddress();
            }
            try
            {
                //Setup Credential Broker
                m_CredentialBrokerPropertiesConstruct = new CredentialBrokerPropertiesConstruct();
                // A new construct is made before the load, so after a failed load the field still
                // refers to this new, possibly partly filled, object.
                m_CredentialBrokerPropertiesConstruct.Load(InfoManager.ServerDatabaseFolder, "CredentialBroker.config.xml", credBrokerHost);
            }
            catch (Exception e)
            {
                // The event log entry holds the client error text from the resources, a newline,
                // and then the full exception text.
                BelveNex.Utilities.v11.StringManager.GuardedWriteToEventLog(m_EventLogSourceName, string.Format("{0}{1}{2}", CredentialBrokerClientErrorMessage, Environment.NewLine, e), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Marks a response with the standard "revision no longer exists" error: resource text,
        /// result false, and a generalError result type.
        /// </summary>
        private void SetSnapshotNotFoundResponse(ResponseMessageBase Response)
        {
            Response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.RevisionNoLongerExists;
            Response.ResponseResult = false;
            Response.ResponseResultType = ResponseResultTypes.generalError;
        }

        /// <summary>
        /// Handles a lost database connection by first stopping this server and then killing one
        /// process named BPAS_MAN. Process.GetProcessesByName matches names without the .exe
        /// extension, so the second lookup without the extension is the one that normally finds it.
        /// When several processes match, only the first one returned is killed.
        /// </summary>
        private void DataManager_OnDatabaseConnectionFailure()
        {
            Stop();

            Process[] processes = Process.GetProcessesByName("BPAS_MAN.exe");
            if (processes.Length == 0)
                processes = Process.GetProcessesByName("BPAS_MAN");

            if (processes.Length > 0)
            {
                Process theProcess = processes[0];
                theProcess.Kill();
            }
        }

        /// <summary>
        /// Sends a single modified workflow to the comm bridge. It is wrapped in a list because the
        /// bridge calls take a collection. Any exception from the bridge is swallowed, so a failed
        /// notification never reaches the import manager that raised this event.
        /// </summary>
        protected void ImportManager_OnWorkflowModified(WorkFlowConstruct ModifiedWorkflow)
        {
            List<WorkFlowConstruct> recordList = new List<WorkFlowConstruct>();
            recordList.Add(ModifiedWorkflow);

            try
            {
                if (USE_ASYNC_COMMBRIDGE)
                {
                    m_CommBridge.WorkflowsModifiedAsync(recordList);
                }
                else
                {
                    m_CommBridge.WorkflowsModified(recordList);
                }
            }
            catch (Exception)
            {
                //Dont care if this fails.
            }
        }

        /// <summary>
        /// Records an import in the log, including the user and connection IDs that the import
        /// manager supplies.
        /// </summary>
        protected void ImportManager_OnConstructImported(AutomationConstruct theConstruct, string UserID, string ConnectionID)
        {
            m_LoggingManager.LogImportEvent(theConstruct, UserID, ConnectionID);
        }

        #region IBPAMangementServer Implementation

        #region Folder

        /// <summary>
        /// Serves one folder request for Read, Add, Delete or Write. Each refusal sets
        /// ResponseResult to false and a result type, then returns early. Any other Action value
        /// drops out of the switch, and the response just echoes the request. An exception is
        /// logged and turned into an UnhandledException response. When Request.Timeout is set and
        /// the session exists, the final response is also pushed to that client; the early returns
        /// skip that push.
        /// </summary>
        public ModifyFolderResponseMessage ModifyFolderRequested(ModifyFolderRequestMessage Request)
        {
            ModifyFolderResponseMessage Response = new ModifyFolderResponseMessage();
            // FindSession can yield null. theSession.User is read below inside the try, so a
            // missing session ends as an UnhandledException response.
            BPAManagementServerSession theSession = (BPAManagementServerSession)FindSession(Request.SessionID);
            bool Timeout = Request.Timeout;
            try
            {
                // With no valid license, the freshly built response goes back without this method
                // setting any result fields.
                if (!IsValidLicense())
                {
                    return Response;
                }

                FolderConstruct TheFolder = Request.Folder;
                // The user is reloaded from the data manager, not taken from the session. An
                // account that was deleted after login is refused here.
                UserConstruct CurrentUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (CurrentUser == null)
                {
                    Response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    Response.ResponseResultType = ResponseResultTypes.noSpecifiedFeedback;
                    Response.ResponseResult = false;
                    return Response;
                }
                // Echoes the request's folder and action. Read and Add then replace Folder with
                // what the store holds.
                Response.Folder = Request.Folder;
                Response.Action = Request.Action;

                switch (Request.Action)
                {
                    case ActionType.Read:
                        // If the folder no longer exists, Folder in the response becomes null and
                        // no error is set.
                        TheFolder = (FolderConstruct)m_DataManager.GetRecord(TheFolder.ID, ConstructType.Folder);
                        if (TheFolder != null)
                            TheFolder.Path = m_DataManager.GetPath(TheFolder);
                        Response.Folder = TheFolder;
                        break;

                    case ActionType.Add:
                        // Create rights are checked against the requested folder, which carries
                        // the target parent.
                        if (!ValidateOperation(Request.Folder, CurrentUser.ID, ItemPermissionType.Create))
                        {
                            Response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToAddAFolder;
                            Response.ResponseResultType = ResponseResultTypes.unAuthorized;
                            Response.ResponseResult = false;
                            return Response;
                        }
                        // m_AddFolderLock makes name selection and record creation one step, so
                        // two adds running at once in this server cannot both claim the same free
                        // name.
                        lock (m_AddFolderLock)
                        {
                            // The requested name is replaced by the name FindLocallyUniqueName
                            // returns for this parent and type, so Add itself never refuses a name
                            // clash.
                            string newName = FindLocallyUniqueName(TheFolder.ParentID, TheFolder.Name, TheFolder.Type);
                            ServerPropertiesConstruct serverProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);
                            TheFolder.Name = newName;
                            TheFolder.CreatedBy = CurrentUser.ID;
                            // A new folder always takes the server's default staging as its
                            // completion state, whatever the client sent.
                            TheFolder.CompletionState = serverProperties.DefaultStaging;
                            try
                            {
                                m_DataManager.CreateRecord(TheFolder);
                                // The record is read back after creation so the response carries
                                // the stored values. Any failure in create, read-back or logging
                                // is reported as a rights error.
                                TheFolder = (FolderConstruct)m_DataManager.GetRecord(TheFolder.ID, ConstructType.Folder);
                                Response.Folder = TheFolder;
                                m_LoggingManager.LogAddEvent(TheFolder, CurrentUser, theSession.SessionID);
                            }
                            catch (Exception)
                            {
                                Response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToAddAFolder;
                                Response.ResponseResultType = ResponseResultTypes.unAuthorized;
                                Response.ResponseResult = false;
                                return Response;
                            }
                        }

                        break;

                    case ActionType.Delete:
                        // Delete goes through three gates in order: delete permission, the lock
                        // held by another user, then any user linked to this folder.
                        if (!ValidateOperation(TheFolder, CurrentUser.ID, ItemPermissionType.Delete))
                        {
                            Response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToDeleteAFolder;
                            Response.ResponseResultType = ResponseResultTypes.unAuthorized;
                            Response.ResponseResult = false;
                            return Response;
                        }
                        string lockMessage = string.Empty;
                        // ValidateAutomationConstructForLockedBy fills lockMessage through the ref
                        // parameter when it refuses.
                        if (!ValidateAutomationConstructForLockedBy(TheFolder, CurrentUser.ID, ref lockMessage))
                        {
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.unAuthorized;
                            Response.ResponseErrorText = lockMessage;
                            return Response;
                        }
                        // A folder that appears in the folder-ID-to-user map cannot be deleted.
                        // The error text names both the folder and the linked user.
                        Dictionary<string, UserConstruct> folderIDToUser = GetFolderIDToUser();
                        if (folderIDToUser.ContainsKey(TheFolder.ID))
                        {
                            UserConstruct linkedUserConstruct = folderIDToUser[TheFolder.ID];
                            Response.ResponseResult = false;
                            Response.ResponseResultType = ResponseResultTypes.generalError;
                            Response.ResponseErrorText = string.Format(BelveNex.BPAServer.Management.Properties.Resources.CannotDeleteLinkedFolder, TheFolder.Name, linkedUserConstruct.Name);
                            return Response;
                        }
                        DeleteConstruct(TheFolder, CurrentUser, theSession.SessionID);
                        break;

                    case ActionType.Write:
                        // The stored copy is the baseline, so each field the client changed needs
                        // its own right. A change to Enabled needs EnableDisable, and a change to
                        // LockedBy needs LockUnlock. Modify is always needed. A new parent must
                        // pass ValidateRootFolder, and the lock check and the rename check come
                        // last.
                        FolderConstruct DatabaseFolder = (FolderConstruct)m_DataManager.GetRecord(TheFolder.ID, ConstructType.Folder);
                        if (DatabaseFolder != null)
                        {
                            if (TheFolder.Enabled != DatabaseFolder.Enabled)
                            {
                                if (!ValidateOperation(TheFolder, CurrentUser.ID, ItemPermissionType.EnableDisable))
                                {
                                    Response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
                                    Response.ResponseResultType = ResponseResultTypes.unAuthorized;
                                    Response.ResponseResult = false;
                                    return Response;
                                }
                            }
                            if (TheFolder.LockedBy != DatabaseFolder.LockedBy)
                            {
                                // LockUnlock rights are checked on the stored folder, not on the
                                // copy the client sent.
                                if (!ValidateOperation(DatabaseFolder, CurrentUser.ID, ItemPermissionType.LockUnlock))
                                {
                                    Response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToLockThisObject;
                                    Response.ResponseResultType = ResponseResultTypes.unAuthorized;
                                    Response.ResponseResult = false;
                                    return Response;
                                }
                            }
                            if (!ValidateOperation(TheFolder, CurrentUser.ID, ItemPermissionType.Modify))
                            {
                                Response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.YouDoNotHaveTheRightsToModifyThisTask;
                                Response.ResponseResultType = ResponseResultTypes.unAuthorized;
                                Response.ResponseResult = false;
                                return Response;
                            }
                            if (TheFolder.ParentID != DatabaseFolder.ParentID)
                            {
                                // Only a move to a different parent is checked for whether a
                                // folder may be placed there.
                                if (!ValidateRootFolder(TheFolder.ParentID, ConstructType.Folder))
                                {
                                    Response.ResponseErrorText = string.Format(BelveNex.BPAServer.Management.Properties.Resources.ThisXXXCannotBePlacedInThisFolder, "folder");
                                    Response.ResponseResultType = ResponseResultTypes.generalError;
                                    Response.ResponseResult = false;
                                    return Response;
                                }
                            }
                            string lockedByMessage = string.Empty;
                            // The lock check uses the stored copy, so the lock in force before
                            // this write decides the outcome, not the LockedBy value the request
                            // carries.
                            if (!ValidateAutomationConstructForLockedBy(DatabaseFolder, CurrentUser.ID, ref lockedByMessage))
                            {
                                Response.ResponseResult = false;
                                Response.ResponseResultType = ResponseResultTypes.generalError;
                                Response.ResponseErrorText = lockedByMessage;
                                return Response;
                            }
                            if (TheFolder.Name != DatabaseFolder.Name)
                            {
                                string oldName = DatabaseFolder.Name;
                                // Unlike Add, a rename is refused, not adjusted. If
                                // FindLocallyUniqueName returns anything other than the requested
                                // name, that name is already taken in the target parent.
                                string UniqueName = FindLocallyUniqueName(TheFolder.ParentID, TheFolder.Name, TheFolder.Type);
                                if (TheFolder.Name != UniqueName)
                                {
                                    Response.ResponseErrorText = BelveNex.BPAServer.Management.Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
                                    Response.ResponseResultType = ResponseResultTypes.generalError;
                                    Response.ResponseResult = false;
                                    return Response;
                                }
                                // The rename is logged with the old name before the record is
                                // saved; the general edit event is logged after the save.
                                m_LoggingManager.LogRenameEvent(TheFolder, oldName, CurrentUser, theSession.SessionID);
                            }
                            Response.Folder = TheFolder;
                            // The update is attributed to the session's user ID.
                            m_DataManager.ManualUpdateRecord(TheFolder, theSession.User.ID);
                            m_LoggingManager.LogEditEvent(TheFolder, CurrentUser, theSession.SessionID);
                        }
                        else
                        {
                            // This message is fixed text, unlike the other errors, which come from
                            // the resources.
                            Response.ResponseErrorText = "Folder does not exists.";
                            Response.ResponseResultType = ResponseResultTypes.generalError;
                            Response.ResponseResult = false;
                            return Response;
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception in the branches above ends here. Its message is returned as the
                // error text.
                ExceptionManager.HandleServerException(m_EventLogSourceName, e);
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = e.Message;
            }
            // This push happens only on paths that fall out of the try or catch normally.
            if (Timeout && theSession != null)
                SendMessageToSpecificClientRequested(Response, theSession.SessionID);

            return Response;
        }
        #endregion

        #region Server Properties
        /// <summary>
        /// Saves new server properties, then starts a background task that finds workflows affected
        /// by changed constants and sends them to clients. It returns with no feedback when the
        /// session or its user is missing, the license is invalid, or the user lacks Modify rights.
        /// The method returns as soon as the task starts. Exceptions thrown inside the task are
        /// held by that task and never reach the catch below.
        /// </summary>
        public void ModifyServerPropertiesRequested(ModifyServerPropertiesRequestMessage Request)
        {
            try
            {
                BPAManagementServerSession theSession = (BPAManagementServerSession)FindSession(Request.SessionID);
                if (theSession == null || theSession.User == null)
                {
                    return;
                }
                string sessionUserID = theSession.User.ID;

                if ((!IsValidLicense()) || !(ValidateOperation(Request.ServerProperties, sessionUserID, ItemPermissionType.Modify)))
                {
                    return;
                }

                // Whatever the client sent for MaximumLogEntrySize is replaced by the logging
                // manager's current value before the save.
                Request.ServerProperties.MaximumLogEntrySize = m_LoggingManager.MaxLogEntrySize;

                // The old properties are read before UpdateRecord, so the background comparison
                // sees the constants as they were before this edit.
                ServerPropertiesConstruct OldServerProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);

                UpdateRecord(Request.ServerProperties, sessionUserID);

                m_LoggingManager.LogEditEvent(Request.ServerProperties, theSession.User, Request.SessionID);

                // The task captures OldServerProperties and Request.ServerProperties. All later
                // work reads those two objects, not the store.
                Task.Factory.StartNew(() =>
                {
                    // Identify any constants that need to have their referencing triggers resaved
                    // Get List of all constant objects that have been edited
                    // Get List of all triggers
                    // Loop through properties of triggers and match with any keyword that is now a constant

                    //Lets load all trigger necessary
                    StringBuilder builder = new StringBuilder();
                    // Stopwatches record the time of each phase into the string builder.
                    Stopwatch timer_1 = new Stopwatch();
                    timer_1.Start();

                    Stopwatch new_timer_1 = new Stopwatch();
                    new_timer_1.Start();


                    Dictionary<string, ConstantConstruct> old_constant_dictionary = new Dictionary<string, ConstantConstruct>();
                    // Dictionary.Add throws on a repeated constant ID, which would end the
                    // background task before any scan.
                    foreach (ConstantConstruct constant in OldServerProperties.Constants)
                        old_constant_dictionary.Add(constant.ID, constant);


                    Dictionary<string, ConstantConstruct> new_constant_dictionary = new Dictionary<string, ConstantConstruct>();
                    foreach (ConstantConstruct constant in Request.ServerProperties.Constants)
                        new_constant_dictionary.Add(constant.ID, constant);


                    new_timer_1.Stop();
                    builder.AppendFormat("Part 1: {0:D3} ms\n", new_timer_1.ElapsedMilliseconds);

                    Stopwatch new_timer_2 = new Stopwatch();
                    new_timer_2.Start();

                    // Names to search for are collected as follows: a removed constant gives its
                    // old name, a change to Enabled or Value gives the old name, a rename gives
                    // both names, and an added constant gives its new name. For example, renaming
                    // constant c1 from Path to Root while also changing its value gives Path,
                    // Path, Root. Duplicates are harmless, since the scan only tests whether a
                    // name is contained.
                    List<string> NamesOfUpdatedConstants = new List<string>();
                    // Deleted, Modified
                    foreach (ConstantConstruct old_constant in old_constant_dictionary.Values)
                    {
                        if (!new_constant_dictionary.ContainsKey(old_constant.ID))
                        {
                            NamesOfUpdatedConstants.Add(old_constant.Name);
                        }
                        else
                        {
                            ConstantConstruct new_constant = new_constant_dictionary[old_constant.ID];
                            if (old_constant.Enabled != new_constant.Enabled ||
                                old_constant.Value != new_constant.Value)
                            {
                                NamesOfUpdatedConstants.Add(old_constant.Name);
                            }
                            if (old_constant.Name != new_constant.Name)
                            {
                                NamesOfUpdatedConstants.Add(old_constant.Name);
                                NamesOfUpdatedConstants.Add(new_constant.Name);
                            }
                        }
                    }
                    // Added
                    foreach (ConstantConstruct new_constant in new_constant_dictionary.Values)
                    {
                        if (!old_constant_dictionary.ContainsKey(new_constant.ID))
                        {
                            NamesOfUpdatedConstants.Add(new_constant.Name);
                        }
                    }

                    new_timer_2.Stop();
                    builder.AppendFormat("Part 2: {0:D3} ms\n", new_timer_2.ElapsedMilliseconds);


                    // When no constant changed, the task ends without loading any triggers or
                    // workflows.
                    if (NamesOfUpdatedConstants.Count > 0)
                    {
                        ConstructCollection AllWorkflows = null;
                        Task workflowTask = Task.Factory.StartNew(() =>
                        {
                            AllWorkflows = m_DataManager.GetAllWorkflows(false);
                        });
                        Stopwatch new_timer_3 = new Stopwatch();
                        new_timer_3.Start();

                        Task[] taskArray = null;
                        //Do Search In Parallel
                        List<Task> taskList = new List<Task>();
                        Dictionary<string, TriggerConstruct> EffectedTriggers = new Dictionary<string, TriggerConstruct>();

                        Stopwatch timerpart_3a = new Stopwatch();
                        timerpart_3a.Start();

                        // Every trigger is loaded and scanned; triggers are not narrowed down
                        // first by name or type.
                        ConstructCollection AllTriggers = m_DataManager.GetAllConstructs(ConstructType.Trigger);

                        timerpart_3a.Stop();
                        builder.AppendFormat("Part 3a: {0:D3} ms\n", timerpart_3a.ElapsedMilliseconds);

                        taskList = new List<Task>();
                        for (int j = 0; j < AllTriggers.Count; j++)
                        {
                            TriggerConstruct theTrigger = (TriggerConstruct)AllTriggers[j];
                            // One task per trigger. theTrigger is declared inside the loop body,
                            // so each lambda captures its own trigger.
                            Task t = Task.Factory.StartNew(() =>
                            {

                                // Reflection scans every public string property that can be both
                                // read and written. For example, a property holding "%Root%\in"
                                // matches the constant name Root, because the search string is the
                                // name wrapped in percent signs.
                                Type _Type = theTrigger.GetType();
                                PropertyInfo[] FoundProperties = _Type.GetProperties();
                                foreach (PropertyInfo prop in FoundProperties)
                                {
                                    if (prop.PropertyType == typeof(string))
                                    {
                                        if (prop.CanRead && prop.CanWrite)
                                        {
                                            string PropertyValue = (string)prop.GetValue(theTrigger, null);
                                            if (!String.IsNullOrWhiteSpace(PropertyValue))
                                            {
                                                for (int i = 0; i < NamesOfUpdatedConstants.Count; i++)
                                                {
                                                    string ConstantName = "%" + NamesOfUpdatedConstants[i] + "%";
                                                    if (PropertyValue.Contains(ConstantName))
                                                    {
                                                        // The tasks run at the same time and Dictionary is
                                                        // not thread-safe, so adds are locked. The
                                                        // ContainsKey test keeps each trigger only once even
                                                        // when several names match.
                                                        lock (EffectedTriggers)
                                                        {
                                                            if (!EffectedTriggers.ContainsKey(theTrigger.ID))
                                                                EffectedTriggers.Add(theTrigger.ID, theTrigger);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            });
                            taskList.Add(t);
                        }
                        taskArray = taskList.ToArray();
                        // All trigger scans must finish before EffectedTriggers is read.
                        Task.WaitAll(taskArray);


                        new_timer_3.Stop();
                        builder.AppendFormat("Part 3: {0:D3} ms\n", new_timer_3.ElapsedMilliseconds);
                        // At this point we've correlated all triggers to their corresponding names, lets resave all workflow that contain these effected triggers
                        if (EffectedTriggers.Count > 0)
                        {
                            Stopwatch new_timer_4 = new Stopwatch();
                            new_timer_4.Start();


                            Dictionary<string, WorkFlowConstruct> EffectedWorkflows = new Dictionary<string, WorkFlowConstruct>();
                            Stopwatch timerpart_4a = new Stopwatch();
                            timerpart_4a.Start();

                            // WaitAny on this single task simply blocks until the workflow load
                            // has finished.
                            Task.WaitAny(workflowTask);

                            timerpart_4a.Stop();
                            builder.AppendFormat("Part 4a: {0:D3} ms\n", timerpart_4a.ElapsedMilliseconds);

                            taskList = new List<Task>();
                            foreach (var theTrigger in EffectedTriggers.Values)
                            {
                                // One task per affected trigger scans every workflow's trigger
                                // references. IDs are compared after ToLower, so the match ignores
                                // case.
                                Task t = Task.Factory.StartNew(() =>
                                {
                                    for (int i = 0; i < AllWorkflows.Count; i++)
                                    {
                                        WorkFlowConstruct theConstruct = (WorkFlowConstruct)AllWorkflows[i];
                                        foreach (WorkFlowTriggerConstruct wfTrigger in theConstruct.Triggers)
                                        {
                                            if (wfTrigger.ConstructID.ToLower() == theTrigger.ID.ToLower())
                                            {
                                                // Locked for the same reason as the trigger map. A
                                                // workflow that uses several affected triggers is
                                                // recorded once.
                                                lock (EffectedWorkflows)
                                                {
                                                    if (!EffectedWorkflows.ContainsKey(theConstruct.ID))
                                                        EffectedWorkflows.Add(theConstruct.ID, theConstruct);
                                                }

                                            }
                                        }
                                    }
                                });
                                taskList.Add(t);
                            }
                            taskArray = taskList.ToArray();
                            Task.WaitAll(taskArray);


                            new_timer_4.Stop();
                            builder.AppendFormat("Part 4: {0:D3} ms\n", new_timer_4.ElapsedMilliseconds);
                            //Load workflows into message, let the interface deal with reloading the designer.
                            Stopwatch new_timer_5 = new Stopwatch();
                            new_timer_5.Start();

                            List<WorkFlowConstruct> recordList = new List<WorkFlowConstruct>();
                            foreach (var construct in EffectedWorkflows.Values)
                            {
                                // Each affected workflow is fetched again by ID, and that fetched
                                // copy is what gets sent, not the one from the bulk load.
                                WorkFlowConstruct MassagedConstruct = (WorkFlowConstruct)m_DataManager.GetRecord(construct.ID, ConstructType.Workflow);
                                recordList.Add(MassagedConstruct);
                            }
                            // As in the import callback, bridge failures are swallowed. The
                            // server-property save has already happened and is not affected.
                            try
                            {
                                if (USE_ASYNC_COMMBRIDGE)
                                {
                                    m_CommBridge.WorkflowsModifiedAsync(recordList);
                                }
                                else
                                {
                                    m_CommBridge.WorkflowsModified(recordList);
                                }
                            }
                            catch (Exception)
                            {
                                //Dont care if this fails.
                            }

                            new_timer_5.Stop();
                            builder.AppendFormat("Part 5: {0:D3} ms\n", new_timer_5.ElapsedMilliseconds);
                        }
                    }
                    timer_1.Stop();
                });
            }
            catch (Exception e)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, e);
            }
        }
        #endregion Server Properties
        #endregion

        void CommBridgeThread_OnConnected()
        {
        }

        #region IImportHelper Methods
        /// <summary>
        /// These explicit IImportHelper members hand the calls on unchanged to the ServerBase
        /// methods of the same names.
        /// </summary>
        string IImportHelper.FindRootFolderID(string FolderParentID)
        {
            return base.FindRootFolderID(FolderParentID);
        }

        bool IImportHelper.ValidateOperation(ObjectConstruct Construct, string UserID, ItemPermissionType Operation)
        {
            return base.ValidateOperation(Construct, UserID, Operation);
        }

        TaskPropertiesConstruct IImportHelper.GetCompositeTaskProperties(string TaskID, string AgentID, string WorkflowID, string ServerID, TaskPropertiesConstruct Prototype)
        {
            return base.GetCompositeTaskProperties(TaskID, AgentID, WorkflowID, ServerID, Prototype);
        }

        WorkflowPropertiesConstruct IImportHelper.GetCompositeWorkflowProperties(string WorkflowID, string ServerID, WorkflowPropertiesConstruct Prototype)
        {
            return base.GetCompositeWorkflowProperties(WorkflowID, ServerID, Prototype);
        }
        #endregion

        #region IExportHelper Methods

        /// <summary>
        /// These explicit IExportHelper members hand the calls on unchanged to the ServerBase
        /// methods of the same names, just as the import helper members do.
        /// </summary>
        bool IExportHelper.ValidateOperation(ObjectConstruct Construct, string UserID, ItemPermissionType Operation)
        {
            return base.ValidateOperation(Construct, UserID, Operation);
        }

        string IExportHelper.FindRootFolderID(string FolderParentID)
        {
            return base.FindRootFolderID(FolderParentID);
        }
        #endregion
    }
}
