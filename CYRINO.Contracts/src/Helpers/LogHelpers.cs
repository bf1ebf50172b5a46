using CYRINO.Contracts.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace CYRINO.Contracts.Helpers;

public static class LogHelpers
{
    /// <summary>
    /// Codes listed here are routine connection status and log at Information; any other broker
    /// code logs as Warning.
    /// </summary>
    private static readonly HashSet<int> InformationalIbCodes =
    [
        202,
        1102,
        2100,
        2104,   // market data farm connection is OK
        2106,   // historical data farm connection is OK
        2107,   // historical data farm connection is inactive but will be reestablished on demand
        2108,   // market data farm connection is inactive but will be reestablished on demand
        2119,   // market data farm is connecting
        2150,
        2158,   // sec-def data farm connection is OK
        10167,
    ];

    public static LogLevel ToLogLevel(this MessageSeverity severity) => severity switch
    {
        MessageSeverity.Warning => LogLevel.Warning,
        MessageSeverity.Error => LogLevel.Error,
        _ => LogLevel.Information
    };

    public static LogLevel GetIbMessageLevel(int code) =>
        InformationalIbCodes.Contains(code) ? LogLevel.Information : LogLevel.Warning;

    /// <summary>
    /// The level a caught exception deserves. Cancellation is the normal way to stop; a call over a connection already closed is
    /// the broken connection reported elsewhere once; a dropped socket is part of the log's story, not a failure. <paramref name="otherwise"/> for the rest.
    /// </summary>
    public static LogLevel GetCaughtLevel(this Exception exception, LogLevel otherwise = LogLevel.Warning)
    {
        // Order matters: cancellation is checked first, then a call on an already-closed
        // connection, then the dropped socket.
        if (exception is OperationCanceledException)
        {
            return LogLevel.Debug;
        }

        if (BrokerErrorHelpers.IsNotConnected(exception))
        {
            return LogLevel.Debug;
        }

        if (IsConnectionClosed(exception))
        {
            return LogLevel.Information;
        }

        return otherwise;
    }

    /// <summary>
    /// IBKR.Net's report of a closed connection to TWS or IB Gateway.
    /// </summary>
    public static bool IsConnectionClosed(this Exception exception) =>
        exception is IOException && exception.Message.Contains("connection to TWS / IB Gateway closed", StringComparison.OrdinalIgnoreCase);

    public static void LogCaught(this ILogger logger, Exception exception,
        LogLevel level = LogLevel.Warning, [CallerMemberName] string member = "")
    {
        // For the closed-connection and not-connected cases the exception object is left out, so
        // no stack trace repeats a known disconnect.
        logger.Log(GetCaughtLevel(exception, level),
            IsConnectionClosed(exception) || BrokerErrorHelpers.IsNotConnected(exception) ? null : exception,
            "{Member}: {ExceptionType}: {ExceptionMessage}",
            member, exception.GetType().Name, exception.Message);
    }

    public static void LogCancelled(this ILogger logger, Exception exception, [CallerMemberName] string member = "") =>
        logger.LogDebug("{Member} cancelled ({ExceptionType})", member, exception.GetType().Name);
}
