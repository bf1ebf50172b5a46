using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Charts;

/// <summary>
/// One print of the footprint tape within a requested range - a plain projection for the batch endpoint, not
/// <see cref="FootprintTradeDto"/> and not the framed wire struct.
/// </summary>
public readonly record struct FootprintTapeTradeDto(long UnixSeconds, double Price, double Size, FootprintSide QuoteSide)
{
    /// <summary>
    /// Whole seconds only; any sub-second time is lost.
    /// </summary>
    public DateTimeOffset Time => DateTimeOffset.FromUnixTimeSeconds(UnixSeconds);
}
