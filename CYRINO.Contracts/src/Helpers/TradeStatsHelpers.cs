/*
 * Summarizes round-trips into one performance record from closed trades only, so open positions
 * never affect any count, sum or ratio; each average or ratio is null when its group is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Dtos.Performance;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure, CPU-only aggregation of round-trips into the performance summary.
/// </summary>
public static class TradeStatsHelpers
{
    public static TradeStatsDto Compute(IEnumerable<RoundTripDto> trades)
    {
        var closed = trades.Where(x => x.IsClosed).ToList();
        var wins = closed.Where(x => x.NetPnl > 0).Select(x => x.NetPnl).ToList();
        // A trade with a NetPnl of exactly zero counts in TradeCount but in neither Wins nor
        // Losses.
        var losses = closed.Where(x => x.NetPnl < 0).Select(x => x.NetPnl).ToList();
        var net = closed.Sum(x => x.NetPnl);

        var stats = new TradeStatsDto
        {
            TradeCount = closed.Count,
            Wins = wins.Count,
            Losses = losses.Count,
            GrossPnl = closed.Sum(x => x.GrossPnl),
            Commissions = closed.Sum(x => x.Commission),
            NetPnl = net
        };
        stats.WinRate = closed.Count > 0 ? (double)wins.Count / closed.Count : null;
        stats.AverageWin = wins.Count > 0 ? wins.Average() : null;
        stats.AverageLoss = losses.Count > 0 ? losses.Average() : null;
        // The loss sum is negative, so negating it gives the gross loss: wins 300 and losses -150
        // give 2.
        stats.ProfitFactor = losses.Count > 0 ? wins.Sum() / -losses.Sum() : null;
        stats.LargestWin = wins.Count > 0 ? wins.Max() : null;
        // Min over negative values picks the loss with the largest magnitude.
        stats.LargestLoss = losses.Count > 0 ? losses.Min() : null;
        stats.Expectancy = closed.Count > 0 ? net / closed.Count : null;
        return stats;
    }
}
