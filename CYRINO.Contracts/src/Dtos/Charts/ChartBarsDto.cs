/*
 * Returns a batch of chart bars with when they were fetched, a staleness flag, an optional error,
 * an optional start and an optional period limit.
 */
using System;
using System.Collections.Generic;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Charts;

public class ChartBarsDto
{
    public IReadOnlyList<BarDto> Bars { get; set; } = Array.Empty<BarDto>();

    public DateTimeOffset FetchedAt { get; set; }

    public bool IsStale { get; set; }

    public string? Error { get; set; }

    public DateTimeOffset? From { get; set; }

    public ChartPeriod? LimitedTo { get; set; }
}
