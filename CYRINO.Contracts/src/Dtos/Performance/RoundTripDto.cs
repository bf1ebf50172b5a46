using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Performance;

/// <summary>
/// One reconstructed open-to-(possible)-close trade for a Performance row.
/// <see cref="GrossPnl"/> is the raw price move times multiplier;
/// <see cref="NetPnl"/> is gross minus commission.
/// <see cref="IsClosed"/> is false when the position is still open.
/// </summary>
public class RoundTripDto
{
    /// <summary>
    /// Identity fields: account, symbol and security type.
    /// </summary>
    public string Account { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public string SecurityType { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 1 so GrossPnl stays a plain price move when no multiplier is known.
    /// </summary>
    public double Multiplier { get; set; } = 1;
    /// <summary>
    /// Direction of the opening side.
    /// </summary>
    public TradeSide Side { get; set; }

    /// <summary>Absolute size traded.</summary>
    public decimal Quantity { get; set; }
    /// <summary>
    /// ExitPrice is null while the trip is still open.
    /// </summary>
    public double EntryPrice { get; set; }
    public double? ExitPrice { get; set; }
    /// <summary>
    /// CloseTime is null while the trip is still open.
    /// </summary>
    public DateTimeOffset OpenTime { get; set; }
    public DateTimeOffset? CloseTime { get; set; }
    /// <summary>
    /// False while the position is still open.
    /// </summary>
    public bool IsClosed { get; set; }

    /// <summary>
    /// GrossPnl is stored; NetPnl is derived from it. Example: gross 150, commission 4.5 gives net
    /// 145.5.
    /// </summary>
    public double GrossPnl { get; set; }
    public double Commission { get; set; }
    public double NetPnl => GrossPnl - Commission;
    /// <summary>
    /// Null while open, because a null CloseTime makes the subtraction null too.
    /// </summary>
    public TimeSpan? HoldTime => CloseTime is null ? null : CloseTime - OpenTime;

    /// <summary>How many individual fills aggregated into this trip.</summary>
    public int FillCount { get; set; }
}
