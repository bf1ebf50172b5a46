/*
 * Holds the details of one tradable contract: the core contract, its names, tick size, trading
 * hours and schedules, volume and precision limits, classification strings and security
 * identifiers.
 */
using System.Collections.Generic;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Dtos.Contracts;

public class ContractDetailsDto
{
    public ContractDto Contract { get; set; } = new();

    public string LongName { get; set; } = string.Empty;
    public double MinTick { get; set; }
    /// <summary>
    /// The hours stay as plain strings, while the two TradingScheduleDto values are optional and
    /// may be null alongside them.
    /// </summary>
    public string TimeZoneId { get; set; } = string.Empty;
    public string TradingHours { get; set; } = string.Empty;
    public string LiquidHours { get; set; } = string.Empty;
    public TradingScheduleDto? TradingSchedule { get; set; }
    public TradingScheduleDto? RegularSchedule { get; set; }

    /// <summary>
    /// These volume and precision fields are nullable, so a source that does not supply them can
    /// leave them unset rather than zero.
    /// </summary>
    public decimal? LotSize { get; set; }
    public decimal? MinVolume { get; set; }
    public decimal? VolumeStep { get; set; }
    public decimal? MaxVolume { get; set; }
    public int? Digits { get; set; }
    public int? PipPosition { get; set; }

    public string Industry { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Subcategory { get; set; } = string.Empty;
    public string ContractMonth { get; set; } = string.Empty;
    public string MarketName { get; set; } = string.Empty;
    public string ValidExchanges { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty dictionary, so readers find no entries instead of null unless it is
    /// replaced.
    /// </summary>
    public Dictionary<string, string> SecurityIds { get; set; } = new();

    public int UnderlyingConId { get; set; }
}
