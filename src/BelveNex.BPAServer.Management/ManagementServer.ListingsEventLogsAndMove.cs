/*
 * Serves management-interface queries and the folder move operation for the server. Each handler
 * first reports the session to WCFDebuggingFunnel and resets its timeout, then builds a response
 * seeded from the request by SetDefaultResponseMessage. Most handlers then return early with
 * InvalidLicense when IsValidLicense fails. Listings read constructs from m_DataManager, or from
 * m_CommBridge for connected agents, and copy each item into the typed list of the response;
 * failures go to ExceptionManager with m_EventLogSourceName. The repository listing runs on a
 * worker task with a timeout hand-off to a later push, and the move checks every item before
 * changing any of them.
 */
using System;
using System.Collections.Generic;
using BelveNex.Messages.WCF;
using System.Threading.Tasks;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.BPAServer.Management.Properties;
using BelveNex.Utilities.v11;
using BelveNex.BPAServer.DataManager.v11;

namespace BelveNex.BPAServer.Management
{
    /// <summary>  Handles the request and response of all Management Interface messages  </summary>
    public partial class ManagementServer : ServerBase, IBPAManagementServer
    {
        #region Request/Response Methods

        /// <summary>  Returns the contents of the BPA Server repository  </summary>
        /// <param name="Request">The general request message for this repository</param>
        /// <returns>The response message containing all the contents of the BPA Server repository</returns>
        public GetAllRepositoryContentsResponseMessage GetAllRepositoryContentsRequest(GetAllRepositoryContentsRequestMessage Request, BPAManagementServerSession theSession)
        {
            // Both session calls run on the calling thread before the worker starts, so they
            // happen even when the reply later comes back as TIMEOUT.
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);
            // Timeout and Answered are shared by this thread and the worker task below. Both are
            // read and written inside lock (Request), and that decides whether the reply is the
            // return value of this method or is pushed to the client later.
            bool Timeout = false;
            bool Answered = false;
            // ReturnResponse is the object this method returns. If the worker finishes in time it
            // is replaced by the worker's own response; otherwise this default object is returned
            // marked TIMEOUT.
            GetAllRepositoryContentsResponseMessage ReturnResponse = new GetAllRepositoryContentsResponseMessage();
            SetDefaultResponseMessage(Request, ReturnResponse);

            // The work runs on its own task so the caller can stop waiting after RECEIVE_TIMEOUT
            // while the fetch keeps going.
            Task<GetAllRepositoryContentsResponseMessage> t = Task.Factory.StartNew(() =>
            {
                // Create a response message
                GetAllRepositoryContentsResponseMessage Response = new GetAllRepositoryContentsResponseMessage();
                // The worker builds its own response rather than filling ReturnResponse, so the
                // object handed back on timeout is never touched by the worker.
                SetDefaultResponseMessage(Request, Response);

                try
                {
                    if (!IsValidLicense())
                    {
                        Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                        // This path returns without taking the lock or setting Answered. The
                        // caller picks the response up through ReturnResponse because the task has
                        // then completed within the wait, so the !t.IsCompleted check below fails.
                        ReturnResponse = Response;
                        return Response;
                    }

                    // Get all the constructs in the server
                    ConstructCollection Folders = null;
                    // Each collection is assigned by one of the parallel fetches. If a fetch
                    // throws, WaitAll throws an AggregateException, so the copy loops are skipped
                    // and the catch handles it instead of a null collection being read.
                    ConstructCollection WorkFlows = null;
                    ConstructCollection Tasks = null;
                    ConstructCollection Triggers = null;
                    ConstructCollection Processes = null;

                    // The five construct types are fetched at the same time, and WaitAll blocks
                    // this worker until all have finished, so the copy loops below see every
                    // collection assigned.
                    Task.WaitAll(
                        Task.Factory.StartNew(() =>
                        {
                            Folders = m_DataManager.GetAllConstructInfos(ConstructType.Folder);

                        }),
                        Task.Factory.StartNew(() =>
                        {
                            WorkFlows = m_DataManager.GetAllConstructInfos(ConstructType.WorkFlow);

                        }),
                        Task.Factory.StartNew(() =>
                        {
                            Tasks = m_DataManager.GetAllConstructInfos(ConstructType.Task);

                        }),
                        Task.Factory.StartNew(() =>
                        {
                            Triggers = m_DataManager.GetAllConstructInfos(ConstructType.Trigger);

                        }),
                        Task.Factory.StartNew(() =>
                        {
                            Processes = m_DataManager.GetAllConstructInfos(ConstructType.AgentProcessDefinition);

                        })
                    );

                    // Add each construct to the response message content
                    for (int i = 0; i < Folders.Count; i++)
                    {
                        // Contents are appended in a fixed order (folders, workflows, tasks,
                        // triggers, then agent process definitions) regardless of which fetch
                        // finished first. Every item must be an AutomationObjectInfoConstruct; any
                        // other type throws InvalidCastException, which the catch handles, leaving
                        // the items already added in the response.
                        AutomationObjectInfoConstruct construct = (AutomationObjectInfoConstruct)Folders[i];
                        Response.Contents.Add(construct);
                    }

                    for (int i = 0; i < WorkFlows.Count; i++)
                    {
                        AutomationObjectInfoConstruct construct = (AutomationObjectInfoConstruct)WorkFlows[i];
                        Response.Contents.Add(construct);
                    }

                    for (int i = 0; i < Tasks.Count; i++)
                    {
                        AutomationObjectInfoConstruct construct = (AutomationObjectInfoConstruct)Tasks[i];
                        Response.Contents.Add(construct);
                    }

                    for (int i = 0; i < Triggers.Count; i++)
                    {
                        AutomationObjectInfoConstruct construct = (AutomationObjectInfoConstruct)Triggers[i];
                        Response.Contents.Add(construct);
                    }

                    for (int i = 0; i < Processes.Count; i++)
                    {
                        AutomationObjectInfoConstruct construct = (AutomationObjectInfoConstruct)Processes[i];
                        Response.Contents.Add(construct);
                    }

                }
                catch (Exception ex)
                {
                    // After an exception the worker still falls through to the hand-off below, so
                    // whatever was added before the failure is still delivered.
                    ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                }

                // Locking on the request object makes the worker's check of Timeout and the
                // caller's check of Answered mutually exclusive. Whichever side takes the lock
                // first decides how the reply is delivered.
                lock (Request)
                {
                    // If the caller has already returned TIMEOUT, the finished result is sent to
                    // this session's client as a separate message, so it still reaches the client.
                    if (Timeout)
                        this.SendMessageToSpecificClientRequested(Response, theSession.SessionID);
                    ReturnResponse = Response;
                    Answered = true;
                }
                return Response;
            });

            // Waits at most RECEIVE_TIMEOUT. The return value is not used; the state is checked
            // again under the lock, because the worker may finish between the wait and the check.
            t.Wait(RECEIVE_TIMEOUT);

            lock (Request)
            {
                // Answered covers the moment when the worker has stored its response under the
                // lock but its task is not yet marked complete. In that case the stored response
                // is returned instead of TIMEOUT.
                if (!t.IsCompleted && !Answered)
                {
                    ReturnResponse.ResponseResultType = ResponseResultTypes.TIMEOUT;
                    // Setting Timeout here tells the worker, when it reaches its own lock, to push
                    // its result to the client.
                    Timeout = true;
                }
                // Returning inside the lock stops the worker from replacing ReturnResponse between
                // the check above and the return.
                return ReturnResponse;
            }
        }

        /// <summary>  Returns the list of agents connected to the BPA Server  </summary>
        /// <param name="Request">The general request message for this repository</param>
        /// <returns>The response message containing all the agents connected</returns>
        public GetAllConnectedAgentsResponseMessage GetAllConnectedAgentsRequest(GetAllConnectedAgentsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            // Create a response message
            GetAllConnectedAgentsResponseMessage Response = new GetAllConnectedAgentsResponseMessage();
            SetDefaultResponseMessage(Request, Response);
            List<ConnectionInformation> List = new List<ConnectionInformation>();
            try
            {
                // Unlike the other listings, this reads from m_CommBridge rather than
                // m_DataManager, and there is no license check.
                List = m_CommBridge.GetConnectedAgentInfoListRequested();
            }
            catch(Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                // On failure the response is marked unsuccessful with the exception text. The
                // empty list created above is still attached, so callers get an empty list rather
                // than null.
                Response.ResponseResult = false;
                Response.ResponseResultType = ResponseResultTypes.UnhandledException;
                Response.ResponseErrorText = ex.Message;
            }
            Response.ConnectionInformationList = List;
            return Response;
        }

        /// <summary>  Returns all the agents of the BPA Server repository  </summary>
        /// <param name="Request">The general request message for this repository</param>
        /// <returns>The response message containing all the agents of the BPA Server repository</returns>
        public GetAllAgentsResponseMessage GetAllAgentsRequest(GetAllAgentsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            // Create a response message
            GetAllAgentsResponseMessage Response = new GetAllAgentsResponseMessage();
            SetDefaultResponseMessage(Request, Response);
            try
            {
                ConstructCollection agents = null;
                // This calls GetAllConstructs, not GetAllConstructInfos as the repository listing
                // does, and casts each entry to AgentConstruct. No license check is made here.
                agents = m_DataManager.GetAllConstructs(ConstructType.Agent);

                for (int i = 0; i < agents.Count; i++)
                {
                    AgentConstruct construct = (AgentConstruct)agents[i];
                    Response.Agents.Add(construct);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The response keeps the fields set by
                // SetDefaultResponseMessage plus any agents added before the failure, and no error
                // fields are set here.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return Response;
        }

        /// <summary>  Returns all the agent groups of the BPA Server repository  </summary>
        /// <param name="Request">The general request message for this repository</param>
        /// <returns>The response message containing all the agent groups of the BPA Server repository</returns>
        public GetAllAgentGroupsResponseMessage GetAllAgentGroupsRequest(GetAllAgentGroupsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            // Create a response message
            GetAllAgentGroupsResponseMessage Response = new GetAllAgentGroupsResponseMessage();
            SetDefaultResponseMessage(Request, Response);
            try
            {
                if (!IsValidLicense())
                {
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                    return Response;
                }
                ConstructCollection agentGroups = null;
                // Same pattern as the agent listing, but gated on the license. Each entry is cast
                // to AgentGroupConstruct.
                agentGroups = m_DataManager.GetAllConstructs(ConstructType.AgentGroup);

                for (int i = 0; i < agentGroups.Count; i++)
                {
                    AgentGroupConstruct construct = (AgentGroupConstruct)agentGroups[i];
                    Response.AgentGroups.Add(construct);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return Response;
        }

        /// <summary>  Returns all the users of the BPA Server repository  </summary>
        /// <param name="Request">The general request message for this repository</param>
        /// <returns>The response message containing all the users of the BPA Server repository</returns>
        public GetAllUsersResponseMessage GetAllUsersRequest(GetAllUsersRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            // Create a response message
            GetAllUsersResponseMessage Response = new GetAllUsersResponseMessage();
            SetDefaultResponseMessage(Request, Response);
            try
            {
                if (!IsValidLicense())
                {
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                    return Response;
                }
                ConstructCollection users = null;
                // Every stored user is returned. No per-user filtering or permission check is
                // applied to the list.
                users = m_DataManager.GetAllConstructs(ConstructType.User);

                for (int i = 0; i < users.Count; i++)
                    Response.Users.Add((UserConstruct)users[i]);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return Response;
        }

        /// <summary>  Returns all the user groups of the BPA Server repository  </summary>
        /// <param name="Request">The general request message for this repository</param>
        /// <returns>The response message containing all the user groups of the BPA Server repository</returns>
        public GetAllUserGroupsResponseMessage GetAllUserGroupsRequest(GetAllUserGroupsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            // Create a response message
            GetAllUserGroupsResponseMessage Response = new GetAllUserGroupsResponseMessage();
            SetDefaultResponseMessage(Request, Response);
            try
            {
                if (!IsValidLicense())
                {
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                    return Response;
                }
                ConstructCollection userGroups = null;
                // Each entry must be a UserGroupConstruct. A failed cast stops the loop, and the
                // catch leaves the groups added so far in the response.
                userGroups = m_DataManager.GetAllConstructs(ConstructType.UserGroup);

                for (int i = 0; i < userGroups.Count; i++)
                    Response.UserGroups.Add((UserGroupConstruct)userGroups[i]);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return Response;
        }

        /// <summary>  Gets the server log  </summary>
        /// <param name="Request">The general request message for this repository</param>
        /// <returns>The response message containing a page of the general events that are not successful operations</returns>
        public GetLogEventsResponseMessage GetLogEventsRequest(GetLogEventsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            // Create a response message
            GetLogEventsResponseMessage Response = new GetLogEventsResponseMessage();
            SetDefaultResponseMessage(Request, Response);
            try
            {
                if (!IsValidLicense())
                {
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                    return Response;
                }
                // WhereClause, PageSize and MinimumIndex are passed through unchanged, so
                // filtering and paging happen in the data manager before the success filter below.
                ConstructCollection events = m_DataManager.GetConstructsWithPagedWhereClause(ConstructType.GeneralEvent, Request.WhereClause, Request.PageSize, Request.MinimumIndex);
                for (int i = 0; i < events.Count; i++)
                {
                    GeneralEventConstruct construct = (GeneralEventConstruct)events[i];
                    // Successful-operation events are dropped after paging, so a page can hold
                    // fewer than PageSize entries. For example, with PageSize 50 and 12 successful
                    // events in the page, 38 are returned. A short page is therefore not a
                    // reliable sign that the last page was reached.
                    if(construct.EventType != EventTypes.OperationSuccessful)
                        Response.GeneralEvents.Add(construct);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return Response;
        }

        /// <summary>  Gets the execution events  </summary>
        /// <param name="Request">The general request message for this repository</param>
        /// <returns>The response message containing a page of the execution events</returns>
        public GetExecutedConstructsEventsResponseMessage GetExecutedConstructsEventsRequest(GetExecutedConstructsEventsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            // Create a response message
            GetExecutedConstructsEventsResponseMessage Response = new GetExecutedConstructsEventsResponseMessage();
            SetDefaultResponseMessage(Request, Response);
            try
            {
                if (!IsValidLicense())
                {
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                    return Response;
                }
                ConstructCollection events = null;
                // Unlike the log listing, every execution event in the page is returned, so the
                // count matches what the data manager returned.
                events = m_DataManager.GetConstructsWithPagedWhereClause(ConstructType.ExecutionEvent, Request.WhereClause, Request.PageSize, Request.MinimumIndex);

                for (int i = 0; i < events.Count; i++)
                    Response.ExecutionEvents.Add((ExecutionEventConstruct)events[i]);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }
            return Response;
        }

        /// <summary>  Moves constructs to a new folder  </summary>
        /// <param name="Request">The general request message for this repository</param>
        /// <returns>The response message containing the result of the move</returns>
        public MoveConstructsResponseMessage MoveConstructsRequest(MoveConstructsRequestMessage Request, BPAManagementServerSession theSession)
        {
            WCFDebuggingFunnel(theSession);
            ResetSessionTimeout(theSession);

            // Create a response message
            MoveConstructsResponseMessage Response = new MoveConstructsResponseMessage();
            SetDefaultResponseMessage(Request, Response);

            try
            {
                if (!IsValidLicense())
                {
                    Response.ResponseResultType = ResponseResultTypes.InvalidLicense;
                    return Response;
                }
                // The user is read again from the store by the session's user ID instead of using
                // theSession.User directly, so an account removed after login is refused with
                // DoesNotExist.
                UserConstruct CurrentUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (CurrentUser == null)
                {
                    Response.ResponseErrorText = Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    Response.ResponseResultType = ResponseResultTypes.DoesNotExist;
                    Response.ResponseResult = false;
                    return Response;
                }

                // Get the construct list
                List<String> ConstructIDs = Request.ConstructIDs;
                String DestFolderID = Request.DestFolderID;
                // Root folders are matched by fixed IDs from ItemFactory. For these, a
                // FolderConstruct is built in memory with only the ID and the caption name,
                // without a Folder lookup. Any other ID is loaded from the store as a Folder.
                FolderConstruct theDestFolder = new FolderConstruct();
                theDestFolder.ID = DestFolderID;
                if (DestFolderID == ItemFactory.WorkflowsRootFolderID)
                    theDestFolder.Name = StringManager.WORKFLOW_ROOTNODE_CAPTION;
                else if (DestFolderID == ItemFactory.TasksRootFolderID)
                    theDestFolder.Name = StringManager.TASK_ROOTNODE_CAPTION;
                else if (DestFolderID == ItemFactory.TriggersRootFolderID)
                    theDestFolder.Name = StringManager.TRIGGER_ROOTNODE_CAPTION;
                else if (DestFolderID == ItemFactory.ProcessesRootFolderID)
                    theDestFolder.Name = StringManager.PROCESS_ROOTNODE_CAPTION;
                else if (DestFolderID == ItemFactory.UsersRootFolderID)
                    theDestFolder.Name = StringManager.USERS_ROOTNODE_CAPTION;
                else if (DestFolderID == ItemFactory.UserGroupsRootFolderID)
                    theDestFolder.Name = StringManager.USERSGROUPS_ROOTNODE_CAPTION;
                else if (DestFolderID == ItemFactory.AgentsRootFolderID)
                    theDestFolder.Name = StringManager.AGENTS_ROOTNODE_CAPTION;
                else if (DestFolderID == ItemFactory.AgentProcessRootFolderID)
                    theDestFolder.Name = StringManager.PROCESSAGENT_ROOTNODE_CAPTION;
                else if (DestFolderID == ItemFactory.AgentGroupRootFolderID)
                    theDestFolder.Name = StringManager.AGENTGROUPS_ROOTNODE_CAPTION;
                else
                    theDestFolder = (FolderConstruct)m_DataManager.GetRecord(DestFolderID, ConstructType.Folder);
                // Null here means the destination ID matched no root ID and no stored folder. It
                // is reported as AccessDenied with the rights message, not as a missing folder.
                if (theDestFolder == null)
                {
                    Response.ResponseErrorText = Resources.YouDoNotHaveTheRightsToMoveItemsIntoTheDestinationFolder;
                    Response.ResponseResultType = ResponseResultTypes.AccessDenied;
                    Response.ResponseResult = false;
                    return Response;
                }

                // A failed check returns Control as the result type, which sets it apart from the
                // AccessDenied used for an unknown folder.
                if (!ValidateOperation(theDestFolder, CurrentUser.ID, ItemPermissionType.Execute)) // User needs Execute rights to destination folder
                {
                    Response.ResponseErrorText = Resources.YouDoNotHaveTheRightsToMoveItemsIntoTheDestinationFolder;
                    Response.ResponseResultType = ResponseResultTypes.Control;
                    Response.ResponseResult = false;
                    return Response;
                }

                // Validate writable access on each construct to move
                List<AutomationConstruct> MovableConstructs = new List<AutomationConstruct>();
                // Check messages are collected here, but only the first is ever reported.
                List<String> errMsg = new List<string>();
                List<Task> Tasks = new List<Task>();
                // Each construct is checked in turn, and the method returns at the end of the
                // first iteration that recorded any error. No construct is moved unless all of
                // them pass. Every such failure uses the DoesNotExist result type; only
                // ResponseErrorText tells them apart.
                foreach (String ID in ConstructIDs)
                {
                    // Looked up without a construct type. Whether that type may go into the
                    // destination is checked below by ValidateRootFolder, using construct.Type.
                    AutomationConstruct construct = m_DataManager.GetRecord(ID);
                    if (!ValidateOperation(construct, CurrentUser.ID, ItemPermissionType.Execute))// User needs Execute rights to parent
                    {
                        String strErr = Resources.YouDoNotHaveTheRightsToMoveAtLeastOneOfTheseItems;
                        lock (errMsg)
                            errMsg.Add(strErr);
                    }
                    if (!ValidateRootFolder(DestFolderID, construct.Type))
                    {
                        String strErr = "This object cannot be placed in this folder";
                        lock (errMsg)
                            errMsg.Add(strErr);
                    }
                    String locker = String.Empty;
                    // On failure, ValidateAutomationConstructForLockedBy fills locker through the
                    // ref parameter, and that string is used as the error message as it is.
                    if (!ValidateAutomationConstructForLockedBy(construct, CurrentUser.ID, ref locker))
                    {
                        String strErr = locker;
                        lock (errMsg)
                            errMsg.Add(strErr);
                    }
                    // FindLocallyUniqueName is used only as a test. A result that differs from the
                    // current name means the destination already holds a same-named item of this
                    // type, and the move is refused rather than renamed.
                    String UniqueName = FindLocallyUniqueName(DestFolderID, construct.Name, construct.Type);
                    if (UniqueName != construct.Name)
                    {
                        String strErr = String.Format(Resources.AnItemWithTheNameXAlreadyExistsInTheDestinationFolder, construct.Name);
                        lock (errMsg)
                            errMsg.Add(strErr);
                    }
                    // The construct is queued before the error check. If the check returns, the
                    // queue is dropped along with the method's locals.
                    lock (MovableConstructs)
                        MovableConstructs.Add(construct);
                    if (errMsg.Count > 0)
                    {
                        // Only the first message is shown, even if several checks failed.
                        Response.ResponseErrorText = errMsg[0];
                        Response.ResponseResult = false;
                        Response.ResponseResultType = ResponseResultTypes.DoesNotExist;
                        return Response;
                    }
                }

                Task[] tArr = Tasks.ToArray();
                Task.WaitAll(tArr);

                // Move the constructs
                foreach (AutomationConstruct Construct in MovableConstructs)
                {
                    // The old parent ID is captured before ParentID is overwritten, because the
                    // move log needs the source folder.
                    String SourceFolderID = Construct.ParentID;
                    // Changing ParentID and saving the record is the whole move. Records are saved
                    // one at a time, so an exception on a later construct leaves the earlier ones
                    // already moved, and the catch below only logs it.
                    Construct.ParentID = DestFolderID;

                    // Move the construct
                    m_DataManager.ManualUpdateRecord(Construct, theSession.User.ID);

                    // Log the move operation
                    Task.Factory.StartNew(() =>
                    {
                        // Logging runs on a task that is not awaited, so the response can return
                        // before the entry is written, and an exception thrown here does not reach
                        // this method's catch. SourceFolderID and Construct are fresh for each
                        // iteration, so each task logs its own item. The source name is resolved
                        // the same way as the destination.
                        FolderConstruct theSourceFolder = new FolderConstruct();
                        theSourceFolder.ID = SourceFolderID;
                        if (SourceFolderID == ItemFactory.WorkflowsRootFolderID)
                            theSourceFolder.Name = StringManager.WORKFLOW_ROOTNODE_CAPTION;
                        else if (SourceFolderID == ItemFactory.TasksRootFolderID)
                            theSourceFolder.Name = StringManager.TASK_ROOTNODE_CAPTION;
                        else if (SourceFolderID == ItemFactory.TriggersRootFolderID)
                            theSourceFolder.Name = StringManager.TRIGGER_ROOTNODE_CAPTION;
                        else if (SourceFolderID == ItemFactory.ProcessesRootFolderID)
                            theSourceFolder.Name = StringManager.PROCESS_ROOTNODE_CAPTION;
                        else if (SourceFolderID == ItemFactory.UsersRootFolderID)
                            theSourceFolder.Name = StringManager.USERS_ROOTNODE_CAPTION;
                        else if (SourceFolderID == ItemFactory.UserGroupsRootFolderID)
                            theSourceFolder.Name = StringManager.USERSGROUPS_ROOTNODE_CAPTION;
                        else if (SourceFolderID == ItemFactory.AgentsRootFolderID)
                            theSourceFolder.Name = StringManager.AGENTS_ROOTNODE_CAPTION;
                        else if (SourceFolderID == ItemFactory.AgentProcessRootFolderID)
                            theSourceFolder.Name = StringManager.PROCESSAGENT_ROOTNODE_CAPTION;
                        else if (SourceFolderID == ItemFactory.AgentGroupRootFolderID)
                            theSourceFolder.Name = StringManager.AGENTGROUPS_ROOTNODE_CAPTION;
                        else
                            theSourceFolder = (FolderConstruct)m_DataManager.GetRecord(SourceFolderID, ConstructType.Folder);
                        // The destination folder and user objects from the checks above are reused
                        // for every log entry.
                        m_LoggingManager.LogMoveEvent(Construct, theSourceFolder, theDestFolder, CurrentUser, theSession.SessionID);
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception while checking or moving is logged here, and the response is
                // returned with only the fields set before the failure.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
            }

            return Response;
        }

        #endregion
    }
}
