using System;
using System.Collections.Generic;
using System.Globalization;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Connection;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Shared connection helpers.
/// </summary>
public static class ConnectionHelpers
{
  /// <summary>
  /// The port of IBKR's paper trading gateway.
  /// </summary>
  private const int PaperPort = 4002;

  /// <summary>
  /// The port of IBKR's live gateway.
  /// </summary>
  private const int LivePort = 4001;

  /// <summary>
  /// Plain words for a port, short enough to sit next to it.
  /// </summary>
  public static string DescribePort(int port)
  {
    // Any port other than the two gateway ports, including client ports, reads as custom.
    return port switch
    {
      LivePort => "Gateway live",
      PaperPort => "Gateway paper",
      _ => "custom port"
    };
  }

  /// <summary>
  /// Whether a port is the one that reaches live gateway money.
  /// </summary>
  public static bool IsLivePort(int port)
  {
    return port == LivePort;
  }

  /// <summary>
  /// The endpoint for a live connection, so the app reports the truth about what it reached
  /// instead of the setting it was asked for.
  /// </summary>
  public static string FormatEndpoint(string host, int port, int clientId)
  {
    return $"{host}:{port} ({DescribePort(port)}, client {clientId})";
  }

  /// <summary>
  /// The endpoint for a connection request.
  /// </summary>
  public static string GetEndpoint(BrokerConnectRequest request)
  {
    // A request whose broker details are absent falls through to the broker name alone.
    if (request?.Broker == BrokerKind.InteractiveBrokers && request.Ibkr is { } ibkr)
      return FormatEndpoint(ibkr.Host, ibkr.Port, ibkr.ClientId);
    if (request?.Broker == BrokerKind.CTrader && request.CTrader is { } ct)
      return $"cTrader {(ct.IsLive ? "live" : "demo")} account {LogRedactionHelpers.MaskAccount(ct.AccountId.ToString(CultureInfo.InvariantCulture))}";
    return request.Broker.ToString();
  }

  /// <summary>
  /// The request that reconnects to IBKR with the saved settings.
  /// </summary>
  public static ConnectRequest GetIbkrConnectRequest(SettingsEntity settings)
  {
    return new ConnectRequest
    {
      Host = settings.Connection.Host,
      Port = settings.Connection.Port,
      ClientId = settings.Connection.ClientId,
      MarketDataType = settings.General.MarketDataType
    };
  }

  public static BrokerConnectRequest? GetReconnectRequest(SettingsEntity settings)
  {
    // A cTrader setting with no account id yields no request, so there is nothing to reconnect to.
    return settings.ActiveBroker switch
    {
      BrokerKind.InteractiveBrokers => BrokerConnectRequest.ForIbkr(GetIbkrConnectRequest(settings)!),
      BrokerKind.CTrader when settings.CTrader.AccountId > 0 => BrokerConnectRequest.ForCtrader(
        settings.CTrader.AccountId, settings.CTrader.IsLive),
      _ => null
    };
  }

  /// <summary>
  /// The managed accounts of a live connection.
  /// </summary>
  public static IReadOnlyList<string> ParseAccounts(string? managedAccounts)
  {
    // Empty pieces and spaces are dropped, so "U1, ,U2," gives two accounts.
    return string.IsNullOrWhiteSpace(managedAccounts)
      ? Array.Empty<string>()
      : managedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
  }

  /// <summary>
  /// The wait before a reconnect attempt, backing off and then settling.
  /// </summary>
  public static TimeSpan GetReconnectDelay(int attempt)
  {
    // Attempts below zero use the first delay and those past the end repeat the last, so the wait
    // settles.
    return Constants.ConnectionConstants.ReconnectDelays[Math.Clamp(attempt, 0, Constants.ConnectionConstants.ReconnectDelays.Count - 1)];
  }
}
