/*
 * Reports a broker connection's state, endpoint, server time and last error, plus reconnect
 * progress and the accounts it exposes, which default to an empty array.
 */
using System;
using System.Collections.Generic;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Connection;

public class ConnectionStatusDto
{
    public ConnectionState State { get; set; }
    public BrokerKind Broker { get; set; }
    public string? Endpoint { get; set; }
    public DateTimeOffset? ServerTime { get; set; }
    public string? Error { get; set; }
    public int ReconnectAttempt { get; set; }
    public DateTimeOffset? NextAttemptAt { get; set; }
    public IReadOnlyList<string> Accounts { get; set; } = Array.Empty<string>();
}
