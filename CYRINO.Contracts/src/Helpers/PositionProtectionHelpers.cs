/*
 * Compares the stop-loss and take-profit a position carries (doubles) with the wanted values
 * (decimals), and builds a one-line description of a protection request. IsChanged reports a
 * change if either pair differs under IsSame.
 */
using System;
using System.Globalization;
using CYRINO.Contracts.Dtos.Positions;

namespace CYRINO.Contracts.Helpers;

public static class PositionProtectionHelpers
{
    /// <summary>
    /// True when the wanted protection differs from what the position carries — used to leave an already attached
    /// protection alone instead of re-sending it.
    /// </summary>
    public static bool IsChanged(double? currentStopLoss, double? currentTakeProfit, decimal? stopLoss, decimal? takeProfit)
    {
        return !IsSame(currentStopLoss, stopLoss) || !IsSame(currentTakeProfit, takeProfit);
    }
    
    private static bool IsSame(double? current, decimal? wanted)
    {
        // Two nulls count as the same; exactly one null counts as different.
        if (current is null || wanted is null)
            return current is null && wanted is null;
        
        // The decimal is converted to double, and the 1e-9 tolerance absorbs representation
        // differences, such as a current 1.1 against a wanted 1.1m.
        return Math.Abs(current.Value - (double)wanted.Value) < 1e-9;
    }
    
    public static string Describe(PositionDto position, decimal? stopLoss, decimal? takeProfit)
    {
        var id = string.IsNullOrEmpty(position.PositionId) ? string.Empty : " position " + position.PositionId;
        // A zero quantity is labelled short, because only a positive quantity counts as long.
        var side = position.Quantity > 0 ? "long" : "short";
        // The sign is dropped and thousands are grouped with up to eight decimals, so -1500.25
        // becomes "1,500.25".
        var quantity = Math.Abs(position.Quantity).ToString("#,0.########", CultureInfo.InvariantCulture);
        
        return $"{position.Symbol}{id} ({side} {quantity}): stop-loss {Format(stopLoss)}, take-profit {Format(takeProfit)}, account {position.Account}";
    }
    
    private static string Format(decimal? price)
    {
        // A missing price is shown as "none"; otherwise it goes through OrderHelpers.FormatPrice
        // as a double.
        return price is null ? "none" : OrderHelpers.FormatPrice((double)price.Value);
    }
}
