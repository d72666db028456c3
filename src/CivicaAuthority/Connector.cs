/*
 * Connects the host to the Authority client: it declares the connection settings, registers three
 * browse actions, and builds the session those settings describe. GetOrCreateSession converts the
 * connection-type and bitness strings to enums. It reuses the cached session only while every
 * setting still matches and the AuthDRIX process is running; otherwise it asks
 * CreateAuthDrixClient for a new client. CreateAuthDrixClient chooses a 32-bit ActiveX client, a
 * 32-bit .NET client or a 64-bit remoting proxy, then requires both Initialise and Connected to
 * succeed. Every failure along this path is logged to the context and reported as false rather
 * than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PriraTor.Connectors.CivicaAuthority.Client;
using PriraTor.Connectors.CivicaAuthority.Client.Actions;
using PriraTor.Connectors.CivicaAuthority.Library;
using PriraTor.Connectors.CivicaAuthority.Library.Remoting;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.CivicaAuthority
{
    // ReSharper disable once UnusedMember.Global
    public class Connector : IConnector
    {
        /// <summary>
        /// Process name looked up in GetOrCreateSession. If no process with this name is running,
        /// the cached session is not reused, even when all settings match.
        /// </summary>
        private const string AUTHORITY_PROCESS_NAME = "AuthDRIX";

        // Connection settings

        private const string CONNECTION_TYPE    = "ConnectionType";
        private const string SDK_BITNESS        = "SdkBitness";
        private const string SITE_URL           = "SiteUrl";
        private const string API_BASE_URL       = "ApiBaseUrl";
        private const string USERNAME           = "Username";
        private const string PASSWORD           = "Password";
        private const string RABBITMQ_URI       = "RabbitMqUri";
        private const string RABBITMQ_USERNAME  = "RabbitMqUsername";
        private const string RABBITMQ_PASSWORD  = "RabbitMqPassword";
        private const string RABBITMQ_EXCHANGE  = "RabbitMqExchange";

        // List setting constants

        private static readonly string[] CONNECTION_TYPES = {ACTIVEX_CONNECTION_TYPE, DOTNET_CONNECTION_TYPE};
        /// <summary>
        /// These arrays are built from const fields declared further down. Const values are fixed
        /// at compile time, so declaration order does not leave the arrays holding nulls.
        /// </summary>
        private static readonly string[] SDK_BITNESSES = {FORCE_32BIT, FORCE_64BIT};

        // Connection type constants

        private const string ACTIVEX_CONNECTION_TYPE = "6.5 and above";
        /// <summary>
        /// These display strings are also the stored setting values that ConnectionTypeFromName
        /// matches exactly. Changing the text would make previously saved settings throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private const string DOTNET_CONNECTION_TYPE = "6.10 and above";

        // SDK bitness constants

        private const string FORCE_32BIT = "32-bit";
        private const string FORCE_64BIT = "64-bit";



        /// <summary>
        /// The last session built by GetOrCreateSession. It is replaced only after a new client has
        /// been created and connected, so a failed attempt leaves the previous session cached.
        /// </summary>
        private ClientSession _currentSession;


        // Connector methods
        public string Id => "Civica.Authority";

        public string DisplayName => "Civica Authority";

        public string Description => "Provides connectivity for Civica Authority 6.5 and higher";

        public string DocumentationPath => @"PriraTor Civica Authority User Guide.pdf";

        public void RegisterActions(IContext context, IConnectorActions actions)
        {
            // Each factory hands this connector instance to the action it creates, so every action
            // shares the one Connector and its cached session.
            actions.RegsiterType<IKfiBrowse, BrowseModuleEntityLinks>(() => new BrowseModuleEntityLinks(this));
            actions.RegsiterType<IKfiBrowse, BrowseNameRegisterLinks>(() => new BrowseNameRegisterLinks(this));
            actions.RegsiterType<IKfiBrowse, LookupModuleEntityData>(() => new LookupModuleEntityData(this));
        }
        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            // The key constants used here are the same keys GetOrCreateSession indexes. A new
            // setting must be added both here and to that method's reuse check and copy, or
            // changing it will not trigger a new client. The two list settings default to the
            // ActiveX type and to 32-bit.
            setting_definitions.AddListSetting(CONNECTION_TYPE, "Connection Type", "The API type used to connect to the Civica Authority system.", ConnectorEditModes.Required, ACTIVEX_CONNECTION_TYPE, CONNECTION_TYPES);
            
            setting_definitions.AddListSetting(SDK_BITNESS, "SDK Bitness", "Select the bitness of the Civica Client that is installed.", ConnectorEditModes.Required, FORCE_32BIT, SDK_BITNESSES);

            setting_definitions.AddTextSetting(SITE_URL, "Site URL", "The website URL for web form navigation.");

            setting_definitions.AddTextSetting(API_BASE_URL, "API Base URL", "The API base URL for Civica Authority 6.11 or higher.");

            // USERNAME and PASSWORD serve as both the setting key and its display label.
            setting_definitions.AddTextSetting(USERNAME, USERNAME, "The login username for authenticating API requests.");
            setting_definitions.AddPasswordSetting(PASSWORD, PASSWORD, "The login password for authenticating API requests.");

            setting_definitions.AddTextSetting(RABBITMQ_URI, "RabbitMQ URI", "The URI of the RabbitMQ server to subscribe to for web form callbacks.");

            setting_definitions.AddTextSetting(RABBITMQ_USERNAME, "RabbitMQ Username", "The login username for RabbitMQ authentication.");
            setting_definitions.AddPasswordSetting(RABBITMQ_PASSWORD, "RabbitMQ Password", "The login password for RabbitMQ authentication.");

            setting_definitions.AddTextSetting(RABBITMQ_EXCHANGE, "RabbitMQ Exchange", "The RabbitMQ excahnge that web form callback messages will be published to.");

            return true;
        }

        // Client methods
        public ActionResult Load(IContext context)
        {
            // No work is done at load time. The client is created lazily by the first
            // GetOrCreateSession call, and Heartbeat and Unload likewise only report success.
            return ActionResult.Success;
        }
        public ActionResult Heartbeat(IContext context)
        {
            return ActionResult.Success;
        }
        public ActionResult Unload(IContext context)
        {
            return ActionResult.Success;
        }

        // Conversion methods
        private static ConnectionType ConnectionTypeFromName(string input_value)
        {
            // Exact, case-sensitive match. For example, "6.10 and above" gives DotNet_610, while
            // "6.10" or null falls to the default and throws; GetOrCreateSession catches that and
            // returns false.
            switch (input_value)
            {
                case ACTIVEX_CONNECTION_TYPE:
                    return ConnectionType.ActiveX_605;
                case DOTNET_CONNECTION_TYPE:
                    return ConnectionType.DotNet_610;
                default:
                    throw new ArgumentOutOfRangeException(nameof(input_value));
            }
        }
        private static SdkBitness SdkBitnessFromName(string input_value)
        {
            switch (input_value)
            {
                case FORCE_32BIT:
                    return SdkBitness.Force32Bit;
                case FORCE_64BIT:
                    return SdkBitness.Force64Bit;
                default:
                    throw new ArgumentOutOfRangeException(nameof(input_value));
            }
        }







        // Client management (helper methods)
        internal bool GetOrCreateSession(IContext context, ISettings connection_settings, out ClientSession session)
        {
            // Set first so that every false return, including those from the catch block, hands
            // back a null session.
            session = null;
            try
            {
                // Both conversions run before the cache check. An unrecognised stored value
                // therefore fails the call even when a session is already cached.
                ConnectionType connection_type = ConnectionTypeFromName(connection_settings[CONNECTION_TYPE].Value);
                SdkBitness sdk_bitness = SdkBitnessFromName(connection_settings[SDK_BITNESS].Value);

                // Stays null unless a matching cached session is found whose AuthDRIX process has
                // gone. In that case the old token is copied onto the replacement session.
                AuthorisationToken existing_auth_token = null;
                // A cached session is reused only when every connection setting still matches
                // the current settings; any change builds a new client.
                if (_currentSession != null && _currentSession.AuthDrixConfig.ConnectionType == connection_type && _currentSession.AuthDrixConfig.SdkBitness == sdk_bitness
                    && _currentSession.WebApiConfig.SiteUrl == GetUriOrNullIfEmpty(connection_settings[SITE_URL].Value)
                    && _currentSession.WebApiConfig.ApiBaseUrl == GetUriOrNullIfEmpty(connection_settings[API_BASE_URL].Value)
                    && _currentSession.WebApiConfig.Username == connection_settings[USERNAME].Value
                    && _currentSession.WebApiConfig.Password == connection_settings[PASSWORD].Value
                    && _currentSession.RabbitMqConfig.Uri == GetUriOrNullIfEmpty(connection_settings[RABBITMQ_URI].Value)
                    && _currentSession.RabbitMqConfig.Username == connection_settings[RABBITMQ_USERNAME].Value
                    && _currentSession.RabbitMqConfig.Password == connection_settings[RABBITMQ_PASSWORD].Value
                    && _currentSession.RabbitMqConfig.Exchange == connection_settings[RABBITMQ_EXCHANGE].Value)
                {
                    // Checking for an active Authority process might be a bit paranoid and potentially flakey
                    if (Process.GetProcessesByName(AUTHORITY_PROCESS_NAME).FirstOrDefault() != null)
                    {
                        context.LogDebugMessage(LogLevel.Info, "Using existing connection");
                        session = _currentSession;
                        // The cached session keeps the context from the call that created it, so
                        // it is pointed at the current caller's context before being returned.
                        session.Context = context;
                        return true;
                    }
                    else
                    {
                        // Process should not have been closed while session is in use!
                        // Set the original authorisation token to the new session
                        existing_auth_token = _currentSession.Token;
                    }
                }

                // On failure, session is still null and _currentSession is untouched.
                if (CreateAuthDrixClient(context, connection_type, sdk_bitness, out IAuthorityClient authority_client) == false) return false;

                // Every stored field uses the same conversions as the reuse check above. For
                // example, an empty Site URL is stored as null, so the next call with an empty
                // Site URL compares null to null and matches.
                session = new ClientSession();
                session.Client = authority_client;
                session.Context = context;
                session.Token = existing_auth_token;
                session.AuthDrixConfig.ConnectionType = connection_type;
                session.AuthDrixConfig.SdkBitness = sdk_bitness;
                session.WebApiConfig.SiteUrl = GetUriOrNullIfEmpty(connection_settings[SITE_URL].Value);
                session.WebApiConfig.ApiBaseUrl = GetUriOrNullIfEmpty(connection_settings[API_BASE_URL].Value);
                session.WebApiConfig.Username = connection_settings[USERNAME].Value;
                session.WebApiConfig.Password = connection_settings[PASSWORD].Value;
                session.RabbitMqConfig.Uri = GetUriOrNullIfEmpty(connection_settings[RABBITMQ_URI].Value);
                session.RabbitMqConfig.Username = connection_settings[RABBITMQ_USERNAME].Value;
                session.RabbitMqConfig.Password = connection_settings[RABBITMQ_PASSWORD].Value;
                session.RabbitMqConfig.Exchange = connection_settings[RABBITMQ_EXCHANGE].Value;

                // The new session replaces the cache only after the client has been initialised
                // and connected.
                _currentSession = session;

                return true;

                // Local function, also used by the reuse check above. Empty or null input becomes
                // null, so an unset URL compares equal to a stored null. A relative string such as
                // "abc" makes new Uri throw UriFormatException, which the catch turns into a false
                // return.
                Uri GetUriOrNullIfEmpty(string url)
                {
                    return string.IsNullOrEmpty(url) ? null : new Uri(url);
                }
            }
            catch (Exception e)
            {
                // Catches conversion failures, bad URIs and the channel-open exception thrown from
                // CreateAuthDrixClient. Each is logged and also shown to the user through its
                // message.
                context.LogException(LogLevel.Error, e);
                context.LogUserErrorMessage(e.Message);
                return false;
            }
        }
        private static bool CreateAuthDrixClient(IContext context, ConnectionType connection_type, SdkBitness sdk_bitness, out IAuthorityClient authority_client)
        {
            authority_client = null;
            // Any value other than Force32Bit takes the 64-bit branch.
            if (sdk_bitness == SdkBitness.Force32Bit)
            {
                switch (connection_type)
                {
                    case ConnectionType.ActiveX_605:
                        context.LogDebugMessage(LogLevel.Info, @"Loading ActiveX Authority Class (32-bit)");
                        authority_client = new AuthorityLegacyClient(context);
                        break;
                    case ConnectionType.DotNet_610:
                        context.LogDebugMessage(LogLevel.Info, @"Loading .Net Authority Class (32-bit)");
                        authority_client = new AuthorityDotNetClient(context);
                        break;
                }
            }
            else // sdk_bitness == SdkBitness.Force64Bit
            {
                switch (connection_type)
                {
                    case ConnectionType.ActiveX_605:
                        // No client is created for this combination, so the null check below
                        // returns false after the user has been told why.
                        context.LogDebugMessage(LogLevel.Warning, "Authority client does not support 64-bit");
                        context.LogUserErrorMessage("Authority client does not support 64-bit");
                        break;
                    case ConnectionType.DotNet_610:

                        context.LogDebugMessage(LogLevel.Info, @"Initialising remoting client manager");
                        RemotingClient client_manager = new RemotingClient();
                        // Check if server process is already running. If not then
                        // start new server process
                        if (client_manager.ServerProcessIsRunning(context) == false)
                        {
                            context.LogDebugMessage(LogLevel.Info , @"Starting 64-bit server process");
                            client_manager.StartServer(context);
                        }

                        context.LogDebugMessage(LogLevel.Info, @"Initialising remote client proxy (64-bit)");
                        // A failed channel open throws rather than returning false. The exception
                        // reaches the catch in GetOrCreateSession, which logs it.
                        if (client_manager.OpenChannel(60, context) == false)
                        {
                            throw new Exception("Failed to open client channel");
                        }
                        IRemoteAuthorityClient remote_authority = client_manager.ClientChannel;
                        authority_client = new AuthorityClientProxy(context, remote_authority);
                        break;
                }
            }

            // Reached when no branch created a client, such as ActiveX with 64-bit. Those paths
            // have already logged their own reason.
            if (authority_client == null)
            {
                return false;
            }

            // Try initialising the Authority.Net Object
            if (authority_client.Initialise(out string error_message) == false)
            {
                // An empty error message from a failed Initialise is reported as the client not
                // being installed. A non-empty message is passed through to the user.
                if (string.IsNullOrEmpty(error_message))
                {
                    context.LogDebugMessage(LogLevel.Warning, @"Authority client is not installed");
                    context.LogUserErrorMessage("Authority client is not installed.");
                }
                else
                {
                    context.LogDebugMessage(LogLevel.Warning, @"Load Authority client failed. Error=" + error_message);
                    context.LogUserErrorMessage(@"Load Authority client failed. Error=" + error_message);
                }

                return false;
            }
            // Checked only after Initialise succeeds. A client that initialises but reports
            // Connected as false is still rejected and never cached.
            if (authority_client.Connected == false)
            {
                context.LogDebugMessage(LogLevel.Warning, "Authority client is not connected");
                context.LogUserErrorMessage("Authority client is not connected.");
                return false;
            }

            return true;
        }
    }
}
