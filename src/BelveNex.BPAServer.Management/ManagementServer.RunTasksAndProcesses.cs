/*
 * Starts tasks or processes on agents for a management-server request. RunTasksRequest and
 * RunProcessesRequest both pass their message to RunTaskOrProcess with a construct type, and that
 * type decides which request fields are read and which response type is built. RunTaskOrProcess
 * checks the license and the session user. It then gathers the requested items into one list, by
 * name (optionally under a folder path) and by ID. Each item is checked for execute rights,
 * enabled state and the first requested agent or agent group, then stored as a one-item workflow
 * and started through the communications bridge once per agent and agent group ID. Instance IDs
 * from those starts go on the response, and failed checks return early with their own error text
 * and result type.
 */
using System;
using System.Collections.Generic;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.BPAServer.Management.Properties;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Revisions;
using BelveNex.Utilities.v11;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper,IExportHelper
    {
        #region IBPAManagementServer Members
        /// <summary>
        /// Shared body of both public entry points. Request must already be the message class
        /// matching theType, because the casts below are unchecked; the public wrappers pair them
        /// up.
        /// </summary>
        private ResponseMessageBase RunTaskOrProcess(MessageBase Request, BPAManagementServerSession theSession,ConstructType theType)
        {
            ResponseMessageBase ReturnResponse = null;
            // These locals are filled from whichever request class applies, so the rest of the
            // method can treat tasks and processes alike.
            List<string> IDsToRun = null;
            List<string> NamesToRun = null;
            List<string> PathsToRun = null;
            List<string> agentIDs = null;
            List<string> agentGroupIDs = null;
            // Only task requests carry variables; for processes this stays null and null is what
            // gets passed to the workflow start.
            Dictionary<string, string> variables = null;

            if (theType == ConstructType.Task)
            {
                RunTasksRequestMessage theRequest = (RunTasksRequestMessage)Request;
                IDsToRun = theRequest.TaskIDs;
                NamesToRun = theRequest.TaskNames;
                PathsToRun = theRequest.TaskPaths;
                agentIDs = theRequest.AgentIDs;
                agentGroupIDs = theRequest.AgentGroupIDs;
                variables = theRequest.Variables;

                // The response object exists before any check runs, so every early return below
                // has something to fill in and send back.
                ReturnResponse = new RunTasksResponseMessage();
            }
            else if (theType == ConstructType.BelvenexProcess)
            {
                RunProcessesRequestMessage theRequest = (RunProcessesRequestMessage)Request;
                IDsToRun = theRequest.ProcessIDs;
                NamesToRun = theRequest.ProcessNames;
                PathsToRun = theRequest.ProcessPaths;
                agentIDs = theRequest.AgentIDs;
                agentGroupIDs = theRequest.AgentGroupIDs;

                ReturnResponse = new RunProcessesResponseMessage();
            }


            // Called outside the try so the response is prepared from the request before any check
            // can return it.
            SetDefaultResponseMessage(Request, ReturnResponse);

            try
            {
              



                // The license is checked before any data lookup, so an invalid key costs no
                // database work.
                if (!IsValidLicense())
                {
                    ReturnResponse.ResponseResultType = ResponseResultTypes.LicenseKeyInvalid;
                    return ReturnResponse;
                }



                // The user is re-read by ID rather than trusted from the session, because a
                // session can outlive its account; a null record means the account is gone.
                UserConstruct sessionUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                if (sessionUser == null)
                {
                    ReturnResponse.ResponseErrorText = Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                    ReturnResponse.ResponseResult = false;
                    ReturnResponse.ResponseResultType = ResponseResultTypes.NotAuthenticatedUser;
                    return ReturnResponse;
                }
                // Both caches start null and are loaded at most once per request, only when a name
                // lookup needs them, then reused for every later name.
                ConstructCollection AllConstructs = null;
                Dictionary<string, FolderConstruct> folders = null;

                List<AutomationConstruct> constructsToRun = new List<AutomationConstruct>();

                // NamesToRun and PathsToRun are paired by index: when paths are given,
                // PathsToRun[i] is the folder path for NamesToRun[i]. Any exception for one name
                // fails the whole request through the catch below.
                for (int i = 0; i < NamesToRun.Count; i++)
                {
                    try
                    {
                        string NameToRun = NamesToRun[i];

                        // With no paths, the name is searched across every construct of this type
                        // regardless of folder.
                        if (PathsToRun == null || PathsToRun.Count==0)
                        {
                            if (AllConstructs == null) AllConstructs = m_DataManager.GetAllConstructs(theType);
                            List<AutomationConstruct> matchingConstructs = new List<AutomationConstruct>();

                            for (int j = 0; j < AllConstructs.Count; j++)
                            {
                                AutomationConstruct theConstruct = (AutomationConstruct)AllConstructs[j];

                                // Names compare case-insensitively by lowering both sides, so
                                // "Backup" matches a stored "backup".
                                if (theConstruct.Name.ToLower() == NameToRun.ToLower()) matchingConstructs.Add(theConstruct);
                            }

                            // Zero matches skips the name silently (the empty-list check further
                            // down reports it if nothing at all was found), one match is queued,
                            // and two or more stop the whole request.
                            switch (matchingConstructs.Count)
                            {

                                case 0:

                                    break;
                                case 1:
                                    AutomationConstruct gotConstruct = matchingConstructs[0];
                                    constructsToRun.Add(gotConstruct);


                                    break;
                                default:
                                    List<string> matchingPaths = new List<string>();
                                    // Folders are indexed by ID so each duplicate's path can be
                                    // built by walking ParentID links without more lookups.
                                    if (folders==null)
                                    {
                                        folders = new Dictionary<string, FolderConstruct>();
                                        ConstructCollection allFolders = m_DataManager.GetAllConstructs(ConstructType.Folder);
                                        for (int folderIndex= 0; folderIndex < allFolders.Count; folderIndex++)
                                        {
                                            FolderConstruct fo = (FolderConstruct)allFolders[folderIndex];
                                            folders.Add(fo.ID, fo);
                                        }
                                    }

                                    // Each path is built from the item's folder upward, prepending
                                    // folder names. Example: an item in folder B whose parent is
                                    // A, where A's parent is not in the map, gives "\A\B", and
                                    // then "\Task\A\B" after the prefix step.
                                    foreach(AutomationConstruct matchingConstruct in matchingConstructs)
                                    {
                                        string thepath = string.Empty;
                                        FolderConstruct fo = null;
                                        if (folders.ContainsKey(matchingConstruct.ParentID)) fo = folders[matchingConstruct.ParentID];

                                        while (fo != null)
                                        {
                                            thepath = string.Format(@"\{0}{1}", fo.Name, thepath);
                                            if (folders.ContainsKey(fo.ParentID)) fo = folders[fo.ParentID];
                                            else fo = null;
                                        }
                                        thepath = string.Format(@"\{0}{1}", "Task", thepath);
                                        matchingPaths.Add(thepath);
                                    }
                                    // The candidate paths go back on the response so the caller
                                    // can repeat the request with a path that picks one item.
                                    if (theType == ConstructType.Task)
                                    {
                                        ReturnResponse.ResponseErrorText = string.Format(Properties.Resources.MultipleTasksWithTheNameXFound, NameToRun);
                                        (ReturnResponse as RunTasksResponseMessage).PathsOfNonuniqueTasks = matchingPaths;
                                    }
                                    else if (theType == ConstructType.BelvenexProcess)
                                    {
                                        ReturnResponse.ResponseErrorText = string.Format("Multiple processes with the name '{0}' found", NameToRun);
                                        (ReturnResponse as RunProcessesResponseMessage).PathsOfNonuniqueProcesses = matchingPaths;
                                    }
                                    ReturnResponse.ResponseResult = false;
                                    ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                                    return ReturnResponse;

                            }
                        }
                        else
                        {
                            // Path mode: the path is split on backslashes with empty pieces
                            // dropped, and the first piece is skipped because the search starts at
                            // the root folder ID for this type.
                            string thePath = PathsToRun[i];
                            string[] splits = thePath.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
                            string currentParent = string.Empty;
                            string ParentToSearch = ItemFactory.TasksRootFolderID;
                            if (theType==ConstructType.BelvenexProcess)
                                ParentToSearch = ItemFactory.ProcessesRootFolderID;

                            // Example: "\Task\Reports\Daily" splits into Task, Reports, Daily;
                            // "reports" is looked up under the root, then "daily" under that
                            // folder, and the item is searched for inside "daily".
                            for (int level=1;level<splits.Length;level++)
                            {
                                string nextFolderName = splits[level].ToLower();
                                currentParent = string.Empty;
                                
                                ConstructCollection childFolders = m_DataManager.GetConstructInfosByParentID(ConstructType.Folder, ParentToSearch);
                                for(int childIndex=0;childIndex< childFolders.Count;childIndex++)
                                {
                                    AutomationObjectInfoConstruct folderInfo = (AutomationObjectInfoConstruct)childFolders[childIndex];
                                    // There is no break here, so if two child folders share the
                                    // name, the last one in the collection wins.
                                    if (folderInfo.Name.ToLower() == nextFolderName) currentParent = folderInfo.ID;
                                }
                                ParentToSearch = currentParent;
                                // A missing folder leaves ParentToSearch empty and ends the walk,
                                // and that empty ID is what the item lookup below then searches
                                // under.
                                if (string.IsNullOrEmpty(currentParent)) break;
                            }
                            AutomationConstruct final = null;
                            ConstructCollection constructsInFolder = m_DataManager.GetConstructsByParentID(theType, ParentToSearch);
                            for(int constructIndex=0;constructIndex<constructsInFolder.Count;constructIndex++)
                            {
                                AutomationConstruct candidate = (AutomationConstruct)constructsInFolder[constructIndex];
                                // The first case-insensitive name match in the final folder is
                                // taken; no match leaves the name unqueued, as in name mode.
                                if (candidate.Name.ToLower()==NameToRun.ToLower())
                                {
                                    final = candidate;
                                    break;
                                }
                            }
                            if (final != null) constructsToRun.Add(final);
                        }
                        
                    }
                    catch (Exception)
                    {
                        // Reached by any failure while resolving a name. For example, a PathsToRun
                        // list shorter than NamesToRun throws on PathsToRun[i] and lands here as
                        // an invalid name.
                        if (theType == ConstructType.Task)
                        {
                            ReturnResponse.ResponseErrorText = Resources.TaskNameIsInvalid;
                        }
                        else if (theType == ConstructType.BelvenexProcess)
                        {
                            ReturnResponse.ResponseErrorText = "Process name is invalid";
                        }
                        ReturnResponse.ResponseResult = false;
                        ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                        return ReturnResponse;
                    }
                }

                // ID lookups are appended after the name results. There is no de-duplication, so
                // an item requested both by name and by ID is started twice.
                for (int i = 0; i < IDsToRun.Count; i++)
                {
                    try
                    {
                        string IDToRun = IDsToRun[i];

                        AutomationConstruct GotConstruct = m_DataManager.GetRecord(IDToRun, theType);
                        // An ID with no record is skipped rather than rejected; only an exception
                        // from the lookup fails the request.
                        if (GotConstruct != null) constructsToRun.Add(GotConstruct);


                    }
                    catch (Exception)
                    {
                        if (theType == ConstructType.Task) ReturnResponse.ResponseErrorText = Resources.TaskIDIsInvalid;
                        else if (theType == ConstructType.BelvenexProcess) ReturnResponse.ResponseErrorText = Resources.ProcessIDIsInvalid;
                        ReturnResponse.ResponseResult = false;
                        ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                        return ReturnResponse;
                    }
                }

                // Reached when every name and ID resolved to nothing, including the silent
                // zero-match cases above.
                if (constructsToRun.Count == 0)
                {
                    if (theType == ConstructType.Task) ReturnResponse.ResponseErrorText = "No tasks found"; else if (theType == ConstructType.BelvenexProcess) ReturnResponse.ResponseErrorText = "No processes found";
                    ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                    ReturnResponse.ResponseResult = false;
                    return ReturnResponse;
                }
                // Collects instance IDs across all items and agents; it is copied to the response
                // only after the loop finishes.
                List<string> instanceIDs = new List<string>();


                // Checks run item by item inside this loop. When a later item fails a check, the
                // method returns before InstanceIDs is set, so instances already started for
                // earlier items are not listed on that response.
                foreach (AutomationConstruct tsk in constructsToRun)
                {
                    // The session user needs execute permission on each item; the first item
                    // without it ends the request.
                    if (!ValidateOperation(tsk, sessionUser.ID, ItemPermissionType.Execute))
                    {
                        ReturnResponse.ResponseErrorText = Resources.YouDoNotHaveTheRightsToStartThisTask;
						if (theType == ConstructType.Task) ReturnResponse.ResponseErrorText = Resources.YouDoNotHaveTheRightsToStartThisTask;
						else if (theType == ConstructType.BelvenexProcess) ReturnResponse.ResponseErrorText = Resources.YouDoNotHaveTheRightsToStartThisProcess;

						ReturnResponse.ResponseResultType = ResponseResultTypes.UserNotAuthorized;
                        ReturnResponse.ResponseResult = false;
                        return ReturnResponse;
                    }

                    // A disabled item stops the whole request rather than being skipped.
                    if(!tsk.Enabled){

                        if (theType == ConstructType.Task)
                        {
                            ReturnResponse.ResponseErrorText = "Task cannot start because it is disabled.";
             
                        }
                        else if (theType == ConstructType.BelvenexProcess)
                        {
                            ReturnResponse.ResponseErrorText = "Process cannot start because it is disabled.";
                        }
                        ReturnResponse.ResponseResult = false;
                        ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                        return ReturnResponse;
                    
                    }


                    // Only the first agent ID is checked for existence, state, type and
                    // connection, though every listed agent ID is used for starting below.
                    if(agentIDs!=null && agentIDs.Count>0)
                    {

                        AgentConstruct agentInfo = (AgentConstruct)m_DataManager.GetRecord(agentIDs[0], ConstructType.Agent);
                        if(agentInfo==null)
                        {
                            ReturnResponse.ResponseErrorText = "Agent is invalid.";
                            ReturnResponse.ResponseResult = false;
                            ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                            return ReturnResponse;
                        }
                        if(agentInfo!=null)
                        {

                            if (!agentInfo.Enabled)
                            {
                                if (theType == ConstructType.Task)
                                {
                                    ReturnResponse.ResponseErrorText = "Task cannot be started because Task Agent is disabled.";
                                }
                                if (theType == ConstructType.BelvenexProcess)
                                {
                                    ReturnResponse.ResponseErrorText = "Process cannot be started because Process Agent is disabled.";
                                }
                                ReturnResponse.ResponseResult = false;
                                ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                                return ReturnResponse;
                            }


                            // The agent type must suit the construct type: a process agent refuses
                            // tasks, and a task agent refuses processes; any other agent type
                            // passes both checks.
                            if (agentInfo.AgentType == AgentType.Process)
                            {

                                if (theType == ConstructType.Task)
                                {
                                    ReturnResponse.ResponseErrorText = "The Agent is invalid for the requested action.";
                                    ReturnResponse.ResponseResult = false;
                                    ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                                    return ReturnResponse;
                                }
                            }

                            if (agentInfo.AgentType == AgentType.Task)
                            {

                                if (theType == ConstructType.BelvenexProcess)
                                {
                                    ReturnResponse.ResponseErrorText = "The Agent is invalid for the requested action.";
                                    ReturnResponse.ResponseResult = false;
                                    ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                                    return ReturnResponse;
                                }
                            }




                        }

                        // The agent must appear in the bridge's list of connected agents, matched
                        // by exact ID equality.
                        List<ConnectionInformation> agentsOnline = new List<ConnectionInformation>();
                        try
                        {
                            agentsOnline = m_CommBridge.GetConnectedAgentInfoListRequested();
                            bool found = false;
                            foreach(ConnectionInformation info in agentsOnline)
                            {
                                if (info.AgentID.Equals(agentIDs[0]))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                if (theType == ConstructType.Task)
                                {
                                    ReturnResponse.ResponseErrorText = "Task Agent is not Online.";
                                }
                                if (theType == ConstructType.BelvenexProcess)
                                {
                                    ReturnResponse.ResponseErrorText = "Process Agent is not Online.";
                                }
                                ReturnResponse.ResponseResult = false;
                                ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                                return ReturnResponse;
                            }
                        }
                        catch (Exception)
                        {

                        }


                    }


                    // The first agent group is checked only for existence and enabled state; there
                    // is no online or type check for groups.
                    if(agentGroupIDs!=null && agentGroupIDs.Count>0)
                    {

                        AgentGroupConstruct agentGroupInfo =(AgentGroupConstruct)m_DataManager.GetRecord(agentGroupIDs[0], ConstructType.AgentGroup);
                        if(agentGroupInfo==null){
                            ReturnResponse.ResponseErrorText = "Agent Group is invalid.";
                            ReturnResponse.ResponseResult = false;
                            ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                            return ReturnResponse;
                        }

                        if(agentGroupInfo!=null)
                        {

                            if(!agentGroupInfo.Enabled)
                            {
                                if (theType == ConstructType.Task)
                                {
                                    ReturnResponse.ResponseErrorText = "Task cannot be started because Agent Group is disabled.";
                                }
                                if (theType == ConstructType.BelvenexProcess)
                                {
                                    ReturnResponse.ResponseErrorText = "Process cannot be started because Agent Group is disabled.";
                                }
                                ReturnResponse.ResponseResult = false;
                                ReturnResponse.ResponseResultType = ResponseResultTypes.ObjectNameInvalid;
                                return ReturnResponse;
                            }
                        }



                    }


                    // Agent IDs and agent group IDs are merged and each becomes a separate start.
                    // Example: two agents and one group give three workflows for this item.
                    List<string> agentsToStartOn = new List<string>();
                    if (agentIDs != null) agentsToStartOn.AddRange(agentIDs);
                    if (agentGroupIDs != null) agentsToStartOn.AddRange(agentGroupIDs);

                    foreach(string agentOrAgentGroupID in agentsToStartOn)
                    {
                        // Each start wraps the single task or process in its own one-item workflow
                        // under a fixed parent ID, created by the built-in user.
                        WorkFlowConstruct wfc = new WorkFlowConstruct();
                        wfc.ParentID = "{7A6D4D66-90FF-404D-807B-97C403F6198A}";
                        wfc.Name = "This is a meta workflow";
                        wfc.CreatedBy = ServerConstants.c_BuiltInHLUser;


                        WorkFlowItemConstruct wfic = new WorkFlowItemConstruct();
                        // The workflow item's AgentID field receives either an agent ID or an
                        // agent group ID from the merged list.
                        wfic.AgentID = agentOrAgentGroupID;
                        wfic.ConstructID = tsk.ID;
                        wfic.ConstructType = tsk.Type;
                        // Links the item back to its new workflow through the workflow's ID.
                        wfic.WorkflowID = wfc.ID;
                        wfc.Items.Add(wfic);


                        // The workflow is stored before the start call, so the record remains even
                        // if the start throws.
                        m_DataManager.CreateRecord(wfc);

                        // No breakpoints or startup input parameters are sent, and each start gets
                        // its own new request ID.
                        Dictionary<string, List<WorkflowBreakpoint>> breakpoints = new Dictionary<string, List<WorkflowBreakpoint>>();
						List<string> startupInputParameters = new List<string>();

						List<string> newInstance = null;
						string requestID = InfoManager.NewGUID();
                        try
                        {

                            newInstance = m_CommBridge.StartWorkflowFromGUIRequested(wfc, breakpoints, startupInputParameters, theSession.SessionID, false, requestID, sessionUser, variables);
                        }
                        catch (Exception ex)
                        {
                            // A failed start marks the response as failed with the latest error
                            // text but continues with the remaining agents. Nothing later sets the
                            // result back to true, so the response can report failure while still
                            // listing instances that did start.
                            ReturnResponse.ResponseResult = false;
                            ReturnResponse.ResponseResultType = ResponseResultTypes.Failed;
                            ReturnResponse.ResponseErrorText = ex.Message;
                            continue;
                        }
 
                        // A null result from the bridge adds nothing; otherwise every returned
                        // instance ID is kept.
                        if (newInstance != null) instanceIDs.AddRange(newInstance);

                    }
                }
				// The cast matches the response class created at the top for this type.
				if (theType == ConstructType.Task) (ReturnResponse as RunTasksResponseMessage).InstanceIDs = instanceIDs;
                else if (theType == ConstructType.BelvenexProcess) (ReturnResponse as RunProcessesResponseMessage).InstanceIDs = instanceIDs;
            }
            catch (Exception ex)
            {

                // Any exception not caught closer in is logged under the server's event source and
                // reported as an unhandled exception with its message.
                ExceptionManager.HandleServerException(m_EventLogSourceName, ex);
                ReturnResponse.ResponseResult = false;
                ReturnResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
                ReturnResponse.ResponseErrorText = ex.Message;
            }
           
               
            

          

			// Every path that reaches here returns the same response object, successful or not.
			return ReturnResponse;
        }

        public RunTasksResponseMessage RunTasksRequest(RunTasksRequestMessage Request,BPAManagementServerSession theSession)
		{
            // The cast holds because RunTaskOrProcess builds a RunTasksResponseMessage for the
            // Task type.
            return (RunTasksResponseMessage)RunTaskOrProcess(Request, theSession, ConstructType.Task);
		}

		public RunProcessesResponseMessage RunProcessesRequest(RunProcessesRequestMessage Request,BPAManagementServerSession theSession)
        {
            // The process counterpart of RunTasksRequest; the cast holds because the process
            // branch builds a RunProcessesResponseMessage.
            return (RunProcessesResponseMessage)RunTaskOrProcess(Request,theSession,ConstructType.BelvenexProcess);
		}
		#endregion IBPAManagementServer Members
		



	
	}
}
