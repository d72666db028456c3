using System.ServiceModel;

namespace PriraTor.Connectors.CivicaAuthority.Library.Remoting
{
    /// <summary>
    /// Some useful remoting constants to share between prirator and cwc authority client host service
    /// </summary>
    internal static class RemotingConstants
    {
        /// <summary>
        /// The object uri that the client host registers as a remote object
        /// </summary>
        public const string OBJECT_URI = "Client";

        /// <summary>
        /// The base process name for the client host executable
        /// </summary>
        public const string SERVER_PROCESS_NAME = "Civica.Authority.ClientHost";

        /// <summary>
        /// Return the uri for the specified client_process_id, e.g. net.pipe://localhost/PriraTor/ClientProcessId=123/Civica.Authority/
        /// </summary>
        /// <param name="client_process_id"></param>
        /// <returns></returns>
        public static string GetServiceAddress(int client_process_id)
        {
            return string.Format("net.pipe://localhost/PriraTor/ClientProcessId={0}/Civica.Authority/", 
                client_process_id);
        }

        /// <summary>
        /// Return the endpoint address uri for the specified client_process_id
        /// </summary>
        /// <param name="client_process_id"></param>
        /// <returns></returns>
        public static string GetEndpointAddress(int client_process_id)
        {
            // The service address already ends in "/", so appending OBJECT_URI gives a well-formed
            // endpoint path.
            return GetServiceAddress(client_process_id) + OBJECT_URI;
        }

        /// <summary>
        /// Return the command line arguments for launching the client host process
        /// </summary>
        /// <param name="client_process_id"></param>
        /// <returns></returns>
        public static string GetCommandLineArguments(int client_process_id)
        {
            // The host parses this to find the client's pid, and RemotingClient matches running
            // hosts by this exact suffix, so the format must stay the same on both sides.
            return string.Format("--ClientProcessId={0}", client_process_id);
        }

    }
}
