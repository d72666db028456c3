using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PriraTor.Connectors.CivicaAuthority.Library.Remoting;

namespace Civica.Authority.ClientHost
{
    /// <summary>
    /// The 64-bit host process that RemotingClient.StartServer launches: it serves the Authority
    /// client over WCF named pipes to the connector's process until that process ends.
    /// </summary>
    internal static class Program
    {
        private const string CLIENT_PROCESS_ID_ARGUMENT = "--ClientProcessId=";
        private const int CLIENT_PROCESS_POLL_MILLISECONDS = 250;

        [STAThread]
        private static int Main(string[] args)
        {
            var argument = args.LastOrDefault(arg => arg.StartsWith(CLIENT_PROCESS_ID_ARGUMENT, StringComparison.OrdinalIgnoreCase));
            if (argument == null || !int.TryParse(argument.Substring(CLIENT_PROCESS_ID_ARGUMENT.Length), out var client_process_id))
            {
                Console.Error.WriteLine("Usage: Civica.Authority.ClientHost " + CLIENT_PROCESS_ID_ARGUMENT + "N");
                return 2;
            }

            var server = new RemotingServer
            {
                LogMessage = (severity, message, message_args) =>
                    Console.WriteLine($"[{severity}] " + (message_args != null && message_args.Length > 0 ? string.Format(message, message_args) : message))
            };

            try
            {
                var client_process = Process.GetProcessById(client_process_id);
                server.Start(client_process_id);
                // Under Mono, WaitForExit returns at once for a process that is not our child (the client is our parent).
                while (!client_process.HasExited)
                {
                    Thread.Sleep(CLIENT_PROCESS_POLL_MILLISECONDS);
                }
                server.Stop();
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
        }
    }
}
