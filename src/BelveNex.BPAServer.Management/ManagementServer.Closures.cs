/*
 * Holds small state objects that let ManagementServer run move logging and construct export as
 * instance methods over fields filled in beforehand. A move is logged through a chain of holders:
 * MoveLogging holds the source folder ID and a MovedConstruct, which points to a MoveDestination,
 * which points to a MoveRequestContext with the server and session. UserFolderEntry wraps one
 * string-to-user pair and offers predicates that match a construct by that key. ConstructsExport
 * runs an export for one request and session and keeps the response it built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel.Design;
using Oracle.ManagedDataAccess.Client;

using BelveNex.Communications.Server;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;
using BelveNex.Messages.WCF;

using BelveNex.BPAServer;

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// Implementation of the BelveNex BPA Server
    /// </summary>
    public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
    {
        #region Closures of the Move, the User Folder Rename and the Export

        private sealed partial class MoveLogging
        {
            public void LogMove()
            {
                // Root folders are not loaded from storage; they get a folder with only the ID and
                // a fixed caption. Any other ID is read through the data manager.
                FolderConstruct folder = new FolderConstruct { ID = SourceFolderID };
                if (SourceFolderID == ItemFactory.WorkflowsRootFolderID)
                    folder.Name = StringManager.WORKFLOW_ROOTNODE_CAPTION;
                else if (SourceFolderID == ItemFactory.TasksRootFolderID)
                    folder.Name = StringManager.TASK_ROOTNODE_CAPTION;
                else if (SourceFolderID == ItemFactory.TriggersRootFolderID)
                    folder.Name = StringManager.TRIGGER_ROOTNODE_CAPTION;
                else if (SourceFolderID == ItemFactory.ProcessesRootFolderID)
                    folder.Name = StringManager.PROCESS_ROOTNODE_CAPTION;
                else if (SourceFolderID == ItemFactory.UsersRootFolderID)
                    folder.Name = StringManager.USERS_ROOTNODE_CAPTION;
                else if (SourceFolderID == ItemFactory.UserGroupsRootFolderID)
                    folder.Name = StringManager.USERSGROUPS_ROOTNODE_CAPTION;
                else if (SourceFolderID == ItemFactory.AgentsRootFolderID)
                    folder.Name = StringManager.AGENTS_ROOTNODE_CAPTION;
                else if (SourceFolderID == ItemFactory.AgentProcessRootFolderID)
                    folder.Name = StringManager.PROCESSAGENT_ROOTNODE_CAPTION;
                else if (SourceFolderID == ItemFactory.AgentGroupRootFolderID)
                    folder.Name = StringManager.AGENTGROUPS_ROOTNODE_CAPTION;
                else
                    folder = (FolderConstruct)ServerBase.m_DataManager.GetRecord(SourceFolderID, ConstructType.Folder);

                // Every link of the chain, from theMovedConstruct up to theServer and theSession,
                // must be set before LogMove runs.
                theMovedConstruct.theMove.theRequest.theServer.m_LoggingManager.LogMoveEvent(theMovedConstruct.Construct, folder, theMovedConstruct.theMove.theDestFolder, theMovedConstruct.theMove.CurrentUser, theMovedConstruct.theMove.theRequest.theSession.SessionID);
            }
        }
        private class UserFolderEntry
        {
            public KeyValuePair<string, UserConstruct> entry;
            /// <summary>
            /// Matches a construct whose ID equals the entry's string key.
            /// </summary>
            public bool IsUsersFolder(ObjectConstruct x)
            {
                return x.ID == entry.Key;
            }

            public bool IsUsersFolderForParent(ObjectConstruct x)
            {
                return x.ID == entry.Key;
            }
        }
        private class ConstructsExport
        {
            public ManagementServer theServer;
            public ExportConstructsRequestMessage Request;
            public BPAManagementServerSession theSession;
            public bool Timeout;
            public ExportConstructsResponseMessage ReturnResponse;
            /// <summary>
            /// Builds the response from the request's defaults. It checks the license and whether
            /// the session's user still exists, then exports the requested IDs into a package
            /// serialized as XML.
            /// </summary>
            public ExportConstructsResponseMessage Export()
            {
                ExportConstructsResponseMessage theResponse = new ExportConstructsResponseMessage();
                theServer.SetDefaultResponseMessage(Request, theResponse);

                try
                {
                    if (!theServer.IsValidLicense())
                    {
                        theResponse.ResponseResultType = ResponseResultTypes.License;
                        return theResponse;
                    }

                    // The user is read again from storage, so an account removed after login is
                    // reported instead of exported for.
                    UserConstruct CurrentUser = (UserConstruct)ServerBase.m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                    if (CurrentUser == null)
                    {
                        theResponse.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                        theResponse.ResponseResultType = ResponseResultTypes.BPAServerObjectNotExist;
                        theResponse.ResponseResult = false;
                        return theResponse;
                    }

                    PackageConstruct1100 thePackage = new PackageConstruct1100();
                    string theFilenameSuggestion = string.Empty;
                    string theExportType = string.Empty;
                    List<string> NamesOfConstructsNotExported = new List<string>();
                    ExportManager anExportManager = new ExportManager();
                    anExportManager.DataManager = ServerBase.m_DataManager;
                    anExportManager.ExportHelper = theServer;
                    bool theSuccess = anExportManager.ExportConstructs(Request.ConstructIDs, thePackage, CurrentUser, 0,
                        ref theFilenameSuggestion, ref theExportType, ref NamesOfConstructsNotExported);
                    // With more than one ID, the suggestion is replaced by a generic name. For
                    // example, three IDs and export type T give "Exported Belvenex Enterprise T [3
                    // items]".
                    if (Request.ConstructIDs.Count > 1)
                        theFilenameSuggestion = string.Format("Exported Belvenex Enterprise {0} [{1} items]", theExportType, Request.ConstructIDs.Count);
                    theResponse.PackageXml = thePackage.SerializeToXml();
                    theResponse.Filename = theFilenameSuggestion;
                    theResponse.NamesOfConstructsNotExported = NamesOfConstructsNotExported;
                }
                catch (Exception ex)
                {
                    // A failure is logged, and the response is still sent and returned with
                    // whatever was filled in before the error.
                    ExceptionManager.HandleServerException(theServer.m_EventLogSourceName, ex);
                }
                // When Timeout is set, the response is also sent straight to the requesting
                // session, besides being returned.
                if (Timeout)
                    theServer.SendMessageToSpecificClientRequested(theResponse, theSession.SessionID);
                // Stores the result, so code holding this object can read it after Export has run.
                ReturnResponse = theResponse;
                return theResponse;
            }
        }
        #endregion

        #region Move Logging

        /// <summary>
        /// logs the move of a construct out of its source folder (LogMove) into the destination folder of the move its chain holds
        /// </summary>
        private sealed partial class MoveLogging
        {
            /// <summary>the folder the construct was moved out of</summary>
            public String SourceFolderID;

            /// <summary>the construct moved, and the rest of the move</summary>
            public MovedConstruct theMovedConstruct;
        }

        /// <summary>a construct of a move</summary>
        private sealed class MovedConstruct
        {
            public AutomationConstruct Construct;
            public MoveDestination theMove;
        }

        /// <summary>where a move goes, and for whom</summary>
        private sealed class MoveDestination
        {
            public FolderConstruct theDestFolder;
            public UserConstruct CurrentUser;
            /// <summary>
            /// Gives access to the server whose logging manager records the move, and to the
            /// session ID written with it.
            /// </summary>
            public MoveRequestContext theRequest;
        }

        /// <summary>the server and the session a move is asked in</summary>
        private sealed class MoveRequestContext
        {
            public ManagementServer theServer;
            public BPAManagementServerSession theSession;
        }

        #endregion Move Logging
    }
}
