using System;
using System.Collections.Generic;
using System.ServiceModel;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.CivicaAuthority.Library.Remoting
{
    /// <summary>
    /// WCF Authority remoting service object implementation
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single),]
    internal class WcfAuthorityClient : AuthorityDotNetClient, IRemoteAuthorityClient
    {
        /// <summary>
        /// The logger that caches messages for the remote caller
        /// </summary>
        private readonly CacheLogger _logger;

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="logger"></param>
        private WcfAuthorityClient(CacheLogger logger) : base(logger)
        {
            // The same CacheLogger instance is given to the base client and kept here, so
            // GetQueuedLogMessages returns everything the base logged.
            _logger = logger;
        }

        /// <summary>
        /// Public constructor
        /// </summary>
        public WcfAuthorityClient() : this(new CacheLogger())
        {
        }

        /// <summary>
        /// Returns all queued log messages and clears the queue
        /// </summary>
        /// <returns></returns>
        public List<MessageInfo> GetQueuedLogMessages()
        {
            // The remote caller is expected to poll this so it can forward host-side log lines
            // into its own log.
            return _logger.GetAndClearMessages();
        }

        /// <summary>
        /// Encapsulates a logger instance that caches messages
        /// </summary>
        private class CacheLogger : ILogger
        {
            /// <summary>
            /// The list is unbounded; 1000 is only the initial capacity. Messages build up until
            /// they are drained.
            /// </summary>
            public readonly List<MessageInfo> _messages = new List<MessageInfo>(1000);

            /// <summary>
            /// Returns a snapshot of all messages then clears the logger
            /// </summary>
            /// <returns></returns>
            public List<MessageInfo> GetAndClearMessages()
            {
                // The snapshot copy lets the caller's list survive the Clear that follows.
                var snapshot = new List<MessageInfo>(_messages);
                _messages.Clear();
                return snapshot;
            }

            public void LogDebugMessage(PriraTor.Connectors.Sdk.Core.LogLevel log_level, string log_message, params object[] args)
            {
                MessageInfo mi = new MessageInfo();

                mi.LogLevel = TranslateLogLevel(log_level);
                // The text is formatted only when arguments are supplied, so braces in a plain
                // message do not cause a FormatException.
                mi.LogMessage = args != null && args.Length > 0 ? string.Format(log_message, args) : log_message;

                _messages.Add(mi);
            }

            public void LogException(PriraTor.Connectors.Sdk.Core.LogLevel log_level, Exception exception, bool log_inner_exceptions = false)
            {
                LogDebugMessage(log_level, $"{exception.TargetSite} Exception: {exception.Message}");
                LogDebugMessage(log_level, $"StackTrace: {exception.StackTrace}");

                // Now iterative over all inner exception if we are asked for this behaviour
                int inner_count = 1;
                // The dash prefix grows with depth, e.g. "--> InnerException" for the second
                // level.
                while(log_inner_exceptions && exception.InnerException != null)
                {
                    LogDebugMessage(log_level, new string('-', inner_count)+"> InnerException: " + exception.InnerException.Message);
                    exception = exception.InnerException;
                    inner_count++;
                }
            }

            private static LogLevels TranslateLogLevel(LogLevel log_level)
            {
                switch (log_level)
                {
                    case LogLevel.TodoItem:
                        return LogLevels.TodoItem;

                    case LogLevel.ErrorSevere:
                        return LogLevels.ErrorSevere;

                    // AuthorityClientProxy replays WarnSevere as Error, so errors keep their level.
                    case LogLevel.Error:
                    case LogLevel.ErrorNormal:
                    case LogLevel.WarnSevere:
                        return LogLevels.WarnSevere;

                    case LogLevel.WarnNormal:
                        return LogLevels.WarnNormal;

                    case LogLevel.InfoDetail:
                        return LogLevels.InfoDetail;

                    // All other cases
                    default:
                        // Unmapped levels are reported as InfoNormal.
                        return LogLevels.InfoNormal;
                }
            }
        }
    }
}
