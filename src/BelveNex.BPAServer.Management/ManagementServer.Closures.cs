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
        #region REST Messages

        private sealed partial class t
        {
            public void cd()
            {
                FolderConstruct folder = new FolderConstruct { ID = SourceFolderID };
                if (SourceFolderID == "{589D12C2-1282-4466-B7E3-FE547509AF31}")
                    folder.Name = StringManager.WORKFLOW_ROOTNODE_CAPTION;
                else if (SourceFolderID == "{E893A7FD-2758-4315-9181-93F8728332E5}")
                    folder.Name = StringManager.TASK_ROOTNODE_CAPTION;
                else if (SourceFolderID == "{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}")
                    folder.Name = StringManager.TRIGGER_ROOTNODE_CAPTION;
                else if (SourceFolderID == "{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}")
                    folder.Name = StringManager.PROCESS_ROOTNODE_CAPTION;
                else if (SourceFolderID == "{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}")
                    folder.Name = StringManager.USERS_ROOTNODE_CAPTION;
                else if (SourceFolderID == "{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}")
                    folder.Name = StringManager.USERSGROUPS_ROOTNODE_CAPTION;
                else if (SourceFolderID == "{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}")
                    folder.Name = StringManager.AGENTS_ROOTNODE_CAPTION;
                else if (SourceFolderID == "{84334DCF-3643-4988-83CA-79019097AA7D}")
                    folder.Name = StringManager.PROCESSAGENT_ROOTNODE_CAPTION;
                else if (SourceFolderID == "{65B26C46-C286-45d8-88AE-2E16774F0DAB}")
                    folder.Name = StringManager.AGENTGROUPS_ROOTNODE_CAPTION;
                else
                    folder = (FolderConstruct)ServerBase.m_DataManager.GetRecord(SourceFolderID, ConstructType.Folder);

                cc.cb.ca.bz.m_LoggingManager.LogMoveEvent(cc.Construct, folder, cc.cb.theDestFolder, cc.cb.CurrentUser, ((BelveNex.Communications.Server.Session)cc.cb.ca.theSession).SessionID);
            }
        }
        private class u
        {
            public KeyValuePair<string, UserConstruct> entry;
            public bool ce(ObjectConstruct x)
            {
                return x.ID == entry.Key;
            }

            public bool cf(ObjectConstruct x)
            {
                return x.ID == entry.Key;
            }
        }
        private class v
        {
            public ManagementServer cg;
            public ExportConstructsRequestMessage Request;
            public BPAManagementServerSession theSession;
            public bool Timeout;
            public ExportConstructsResponseMessage ReturnResponse;
            public ExportConstructsResponseMessage ch()
            {
                ExportConstructsResponseMessage TimeOutMessage = new ExportConstructsResponseMessage();
                cg.SetDefaultResponseMessage(Request, TimeOutMessage);

                try
                {
                    if (!cg.IsValidLicense())
                    {
                        TimeOutMessage.ResponseResultType = ResponseResultTypes.License;
                        return TimeOutMessage;
                    }

                    UserConstruct CurrentUser = (UserConstruct)ServerBase.m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);
                    if (CurrentUser == null)
                    {
                        TimeOutMessage.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
                        TimeOutMessage.ResponseResultType = ResponseResultTypes.BPAServerObjectNotExist;
                        TimeOutMessage.ResponseResult = false;
                        return TimeOutMessage;
                    }

                    BelveNex.Constructs.v11.PackageConstruct1100 thePackage = new BelveNex.Constructs.v11.PackageConstruct1100();
                    string theFilenameSuggestion = string.Empty;
                    string theExportType = string.Empty;
                    List<string> NamesOfConstructsNotExported = new List<string>();
                    ExportManager m = new ExportManager();
                    m.DataManager = ServerBase.m_DataManager;
                    m.ExportHelper = cg;
                    bool theSuccess = m.ExportConstructs(Request.ConstructIDs, thePackage, CurrentUser, 0,
                        ref theFilenameSuggestion, ref theExportType, ref NamesOfConstructsNotExported);
                    if (Request.ConstructIDs.Count > 1)
                        theFilenameSuggestion = string.Format("Exported Belvenex Enterprise {0} [{1} items]", theExportType, Request.ConstructIDs.Count);
                    TimeOutMessage.PackageXml = thePackage.SerializeToXml();
                    TimeOutMessage.Filename = theFilenameSuggestion;
                    TimeOutMessage.NamesOfConstructsNotExported = NamesOfConstructsNotExported;
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleServerException(cg.m_EventLogSourceName, ex);
                }
                if (Timeout)
                    cg.SendMessageToSpecificClientRequested(TimeOutMessage, theSession.SessionID);
                ReturnResponse = TimeOutMessage;
                return TimeOutMessage;
            }
        }
        #endregion

        #region Move Logging

        /// <summary>
        /// logs the move of a construct out of its source folder (cd) into the destination folder of the move its chain holds
        /// </summary>
        private sealed partial class t
        {
            /// <summary>the folder the construct was moved out of</summary>
            public String SourceFolderID;

            /// <summary>the construct moved, and the rest of the move</summary>
            public s cc;
        }

        /// <summary>a construct of a move</summary>
        private sealed class s
        {
            public AutomationConstruct Construct;
            public r cb;
        }

        /// <summary>where a move goes, and for whom</summary>
        private sealed class r
        {
            public FolderConstruct theDestFolder;
            public UserConstruct CurrentUser;
            public q ca;
        }

        /// <summary>the server and the session a move is asked in</summary>
        private sealed class q
        {
            public ManagementServer bz;
            public BPAManagementServerSession theSession;
        }

        #endregion Move Logging
    }
}
