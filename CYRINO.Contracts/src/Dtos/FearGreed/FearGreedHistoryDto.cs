/*
 * Returns bar series keyed by string, each with its contract, bars and freshness, plus error
 * messages by key, and defines the point and price records.
 */
using System;
using System.Collections.Generic;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Dtos.FearGreed;

public class FearGreedHistoryDto
{
    /// <summary>
    /// Series and Errors both start as empty dictionaries, so readers get no entries rather than
    /// null.
    /// </summary>
    public IReadOnlyDictionary<string, FearGreedSeriesDto> Series { get; set; } =
        new Dictionary<string, FearGreedSeriesDto>();

    public IReadOnlyDictionary<string, string> Errors { get; set; } =
        new Dictionary<string, string>();
}

/// <summary>
/// Positional records compare by value, so two points with the same At and Score are equal.
/// </summary>
public record FearGreedPointDto(DateTimeOffset At, double Score);

public record FearGreedPriceDto(string Symbol, double Last);

public class FearGreedSeriesDto
{
    public ContractDto Contract { get; set; } = new();
    public IReadOnlyList<BarDto> Bars { get; set; } = Array.Empty<BarDto>();
    public DateTimeOffset FetchedAt { get; set; }
    public bool IsStale { get; set; }
}
