namespace IBKR.Net;

/// <summary>
/// Defaults give a local host, port 4002, client 1 and a ten-second connect timeout.
/// </summary>
public sealed class IbkrClientOptions
{
    public string Host { get; init; } = "127.0.0.1";

    public int Port { get; init; } = 4002;

    public int ClientId { get; init; } = 1;

    public System.TimeSpan ConnectTimeout { get; init; } = System.TimeSpan.FromSeconds(10);

    public int? MaxServerVersion { get; init; }
}
