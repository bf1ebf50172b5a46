/*
 * Carries a fear-greed reading: score and band at a time, earlier comparison scores, the source,
 * the per-component breakdown and a history of scored points.
 */
using System;
using System.Collections.Generic;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.FearGreed;

public class FearGreedDto
{
    public double? Score { get; set; }
    public FearGreedBand? Band { get; set; }
    public DateTimeOffset At { get; set; }
    public double? PreviousClose { get; set; }
    public double? PreviousWeek { get; set; }
    public double? PreviousMonth { get; set; }
    public double? PreviousYear { get; set; }
    public FearGreedSource Source { get; set; }

    /// <summary>
    /// Both lists start as empty arrays rather than null.
    /// </summary>
    public IReadOnlyList<FearGreedComponentDto> Components { get; set; } = Array.Empty<FearGreedComponentDto>();
    public IReadOnlyList<FearGreedPointDto> History { get; set; } = Array.Empty<FearGreedPointDto>();
}
