using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceModel;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.CivicaAuthority.Library.Remoting
{
    /// <summary>
    /// Helper class for starting/checking/connecting to the Authority Client host process
    /// </summary>
    public class RemotingClient
    {
        /// <summary>
        /// These fields are replaced on each OpenChannel attempt; the factory itself is never
        /// closed here.
        /// </summary>
        private ChannelFactory<IRemoteAuthorityClient> _channelFactory;
        private ICommunicationObject _clientChannel;

        /// <summary>
        /// Launches the Authority Client host process if it is not already running
        /// </summary>
        /// <param name="logger"></param>
        public void StartServer(ILogger logger)
        {
            // The host is matched by this process's id, so every calling process gets its own host
            // instance.
            if (!ServerProcessIsRunning(logger))
            {
                // Determine the full path of Civica.Authority.ClientHost.exe. Assume that it is in the same directory
                // as this process image, e.g. PriraTor.GenericWizard.Runner.exe so lets get the directory of this
                // executing assembly

                string directory = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                // The host exe is expected beside this assembly's file, under the fixed
                // SERVER_PROCESS_NAME.
                string client_host_exe = System.IO.Path.Combine(directory, RemotingConstants.SERVER_PROCESS_NAME + ".exe");

                string process_args = GetServerCommandLineArguments();

                logger.LogDebugMessage(LogLevel.InfoNormal, "Launching server: \"" + client_host_exe + "\" " + process_args);

                var psi = new ProcessStartInfo(client_host_exe, process_args);
                // Shell execute is used, so the host starts as a separate process with its own
                // window and is not tied to this process's standard streams.
                psi.UseShellExecute = true;

                // This waits at most 2 seconds for the host to go idle, which does not mean its
                // pipe is listening; OpenChannel's retries cover that gap. WaitForInputIdle throws
                // if the process has no message loop.
                Process.Start(psi).WaitForInputIdle(2000);
            }
        }

        private static string GetServerCommandLineArguments()
        {
            return RemotingConstants.GetCommandLineArguments(Process.GetCurrentProcess().Id);
        }

        private static string GetEndpointAddressUri()
        {
            return RemotingConstants.GetEndpointAddress(Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Does a query to determine whether the Client Host's process is already running or not.
        /// </summary>
        /// <param name="logger"></param>
        /// <returns>true if the process is running</returns>
        public bool ServerProcessIsRunning(ILogger logger)
        {
            var processes = Process.GetProcesses();

            foreach (var p in processes)
            {
                // StartsWith also matches names that extend this prefix. The command-line check
                // below narrows the match to the host that serves this process.
                if (p.ProcessName.StartsWith(RemotingConstants.SERVER_PROCESS_NAME))
                {
                    string query = string.Format("select CommandLine from Win32_Process where ProcessId={0}", p.Id);
                    using (var searcher = new ManagementObjectSearcher(query))
                    {
                        using(var results = searcher.Get())
                        {
                            foreach (var mo in results)
                            {
                                // WMI can return a null CommandLine, for example for processes it
                                // cannot read, so null is treated as no match.
                                string commandLine = (string)mo["CommandLine"] ?? "";

                                // The comparison uses EndsWith, so "--ClientProcessId=12" would
                                // also match a command line ending in "...=112". The arguments
                                // must remain the last token on the host's command line.
                                if (commandLine.EndsWith(GetServerCommandLineArguments(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    logger.LogDebugMessage(LogLevel.InfoNormal, "Service is already running");
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Create a channel that is used to communicate with the Authority Client host process
        /// </summary>
        /// <param name="max_retries"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        public bool OpenChannel(int max_retries, ILogger logger)
        {
            bool result = false;

            // A max_retries of 0 or less makes no attempt and returns false. Each failed attempt
            // waits 500 ms, so for example 10 retries wait about 5 seconds in total, plus the time
            // spent on each open.
            for(int retry=0; retry<max_retries && result == false; retry++)
            {
                // Any channel from an earlier attempt or call is closed first, so only one channel
                // is ever held.
                DisposeChannel();
                try
                {
                    var namedPipeBinding = new NetNamedPipeBinding();
                    var endpointAddress = new EndpointAddress(GetEndpointAddressUri());

                    logger.LogDebugMessage(LogLevel.InfoDetail, "Setting OpenTimeout = 10:00");
                    // The 10-minute timeouts allow for long user interactions in the remote
                    // client, such as a modal selection dialog, without a send or receive timeout.
                    namedPipeBinding.OpenTimeout = TimeSpan.FromMinutes(10);

                    logger.LogDebugMessage(LogLevel.InfoDetail, "Setting SendTimeout = 10:00");
                    namedPipeBinding.SendTimeout = TimeSpan.FromMinutes(10);

                    logger.LogDebugMessage(LogLevel.InfoDetail, "Setting ReceiveTimeout = 10:00");
                    namedPipeBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);

                    logger.LogDebugMessage(LogLevel.InfoDetail, "Setting CloseTimeout = 10:00");
                    namedPipeBinding.CloseTimeout = TimeSpan.FromMinutes(10);

                    logger.LogDebugMessage(LogLevel.InfoDetail, "Creating channel using net named pipe binding");

                    _channelFactory = new ChannelFactory<IRemoteAuthorityClient>(namedPipeBinding);
                    // The proxy is kept as ICommunicationObject for lifecycle control and cast
                    // back through ClientChannel.
                    _clientChannel = _channelFactory.CreateChannel(endpointAddress) as ICommunicationObject;

                    logger.LogDebugMessage(LogLevel.InfoDetail, "Opening client channel: Endpoint=" + GetEndpointAddressUri());
                    _clientChannel.Open();

                    result = true;
                }
                catch (Exception ex)
                {
                    logger.LogDebugMessage(LogLevel.InfoNormal, $"Create channel failed, attempt #{retry + 1}");
                    logger.LogDebugMessage(LogLevel.InfoDetail, string.Format("{0}.{1} Ex: {2}", ex.Source, ex.TargetSite, ex.Message));
                    System.Threading.Thread.Sleep(500);
                }
            }

            if (!result)
            {
                // After the last failed attempt the half-built channel is cleared, so
                // ClientChannel returns null.
                DisposeChannel();
            }

            return result;
        }

        /// <summary>
        /// Get the member variable _clientChannel reference
        /// </summary>
        public IRemoteAuthorityClient ClientChannel
        {
            get
            {
                // This is null until OpenChannel succeeds, and again after DisposeChannel.
                return _clientChannel as IRemoteAuthorityClient;
            }
        }

        /// <summary>
        /// Dispose the channel reference, shutting it down cleanly
        /// </summary>
        public void DisposeChannel()
        {
            try
            {
                // I was getting a channel is closed exception during unit test
                // but since I don't know why it throws in the first place
                // I am wrapping it in a try catch for now
                if (_clientChannel != null)
                {
                    // Close throws on a faulted channel. That exception is swallowed, which leaves
                    // _clientChannel non-null.
                    _clientChannel.Close();
                    _clientChannel = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns whether the Authority Channel is open
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        public bool IsChannelOpen(ILogger logger)
        {
            bool is_open = false;

            if (_clientChannel != null)
            {
                // Only the Opened state counts as open; Created, Opening and the logged failure
                // states all return false.
                is_open = _clientChannel.State == CommunicationState.Opened;

                switch (_clientChannel.State)
                {
                    case CommunicationState.Closed:
                        logger.LogDebugMessage(LogLevel.ErrorNormal, "Channel is closed");
                        break;

                    case CommunicationState.Closing:
                        logger.LogDebugMessage(LogLevel.ErrorNormal, "Channel is closing");
                        break;

                    case CommunicationState.Faulted:
                        logger.LogDebugMessage(LogLevel.ErrorNormal, "Channel is faulted");
                        break;
                }
            }
            return is_open;
        }
    }
}
