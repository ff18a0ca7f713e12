using System.ServiceModel;

using BelveNex.BPAServer.Migration.v11;
using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using BelveNex.BPAServer.DataManager.v11;

namespace BelveNex.BPAServer.Management
{
    public partial class ManagementServer
    {
    }
}
