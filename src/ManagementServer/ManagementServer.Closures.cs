#region Using Directives

using System;

using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;

#endregion Using Directives

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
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
