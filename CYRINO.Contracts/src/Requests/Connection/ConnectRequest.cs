using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Connection;

/// <summary>
/// Port and ClientId default to zero. A null MarketDataType keeps the current setting.
/// </summary>
public class ConnectRequest
{
    public string Host { get; set; } = string.Empty;

    public int Port { get; set; }

    public int ClientId { get; set; }

    /// <summary>How live/prerecorded data requests are supplied. Omit to leave it unchanged.</summary>
    public MarketDataType? MarketDataType { get; set; }
}
