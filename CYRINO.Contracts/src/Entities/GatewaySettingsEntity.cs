/*
 * Gateway settings: the version starts as the string "1037", the path as GatewayHelpers' default,
 * and the trading mode as the enum's zero value.
 */
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Contracts.Entities;

public class GatewaySettingsEntity
{
    public string GatewayVersion { get; set; } = "1037";

    public string GatewayPath { get; set; } = GatewayHelpers.GetDefaultGatewayPath();

    public TradingMode TradingMode { get; set; }
}
