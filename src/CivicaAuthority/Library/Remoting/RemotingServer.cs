using System;
using System.ServiceModel;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.CivicaAuthority.Library.Remoting
{
    /// <summary>
    /// Authority remoting server class implementation
    /// </summary>
    public class RemotingServer
    {
        private ServiceHost _serverHost;

        /// <summary>
        /// Log message event delegates
        /// </summary>
        /// <param name="severity"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public delegate void LogMessageEvent(LogLevel severity, string message, params object[] args);

        /// <summary>
        /// Log message event
        /// </summary>
        public LogMessageEvent LogMessage { get; set; }

        /// <summary>
        /// Start the remoting server listening for connections
        /// </summary>
        /// <param name="client_process_id"></param>
        public void Start(int client_process_id)
        {
            // This must use the same pid as the client's endpoint, so the host is started with the
            // client's process id, not its own.
            Uri service_uri = new Uri(RemotingConstants.GetServiceAddress(client_process_id));

            LogMessage(LogLevel.InfoNormal, $"Creating ServiceHost: {service_uri}");
            // A single service instance is passed in, which requires the
            // InstanceContextMode.Single behaviour on WcfAuthorityClient.
            _serverHost = new ServiceHost(new WcfAuthorityClient(), new Uri[] { service_uri });
            LogMessage(LogLevel.InfoNormal, $"Creating ServiceEndpoint: {RemotingConstants.OBJECT_URI}");
            // The relative endpoint "Client" is resolved against the base address and must equal
            // RemotingConstants.GetEndpointAddress.
            _serverHost.AddServiceEndpoint(typeof(IRemoteAuthorityClient), new NetNamedPipeBinding(), RemotingConstants.OBJECT_URI);
            
            LogMessage(LogLevel.InfoNormal, "Opening service");
            // LogMessage must be assigned before Start, because it is invoked without a null
            // check.
            _serverHost.Open();
        }

        /// <summary>
        /// Stop the remoting server
        /// </summary>
        public void Stop()
        {
            LogMessage(LogLevel.InfoNormal, "Closing service");
            // Calling Stop before Start throws, because _serverHost is null then.
            _serverHost.Close();
        }
    }
}
