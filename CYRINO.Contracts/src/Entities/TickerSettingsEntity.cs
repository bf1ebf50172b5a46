/*
 * Per-ticker settings: the contract, which defaults to a new one, and its chart live-update mode.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class TickerSettingsEntity
{
    public ContractEntity Contract { get; set; } = new();

    public ChartLiveUpdateMode ChartLiveUpdateMode { get; set; }
}
