/*
 * Holds the gateway state, an optional trading mode, API port and error, and whether the gateway
 * is external.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Gateway;

public class GatewayStatusDto
{
    public GatewayState State { get; set; }
    public TradingMode? TradingMode { get; set; }
    public int? ApiPort { get; set; }
    public string? Error { get; set; }
    public bool IsExternal { get; set; }
}
