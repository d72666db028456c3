// Stand-in for the host program's connector SDK: the logging types that the connector calls.
using System;

namespace PriraTor.Connectors.Sdk.Core
{
    public enum LogLevel
    {
        Unknown,
        Trace,
        Verbose,
        Debug,
        Debug1,
        Debug3,
        DebugDetail,
        Info,
        InfoNormal,
        InfoDetail,
        Warn,
        Warning,
        WarnNormal,
        WarnSevere,
        Error,
        ErrorNormal,
        ErrorSevere,
        Fatal,
        TodoItem
    }

    public interface ILogger
    {
        void LogDebugMessage(LogLevel log_level, string log_message, params object[] args);
        void LogException(LogLevel log_level, Exception exception, bool log_inner_exceptions = false);
    }
}
