using System;

using Mono.Unix;
using Mono.Unix.Native;

namespace BelveNex.BPAServer.Management
{
    /// <summary>
    /// Entry point of BPAS_MAN: starts the Management Server and runs it until Ctrl+C or SIGTERM.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Any exception from Start is printed to stderr and the process exits with 1; Stop is
        /// still called first.
        /// </summary>
        public static Int32 Main(String[] args)
        {
            ManagementServer aServer = new ManagementServer();
            try
            {
                aServer.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                aServer.Stop();
                return 1;
            }

            // Blocks until SIGINT or SIGTERM arrives. Without this wait Main would return at once.
            UnixSignal.WaitAny(new UnixSignal[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });

            aServer.Stop();
            return 0;
        }
    }
}
