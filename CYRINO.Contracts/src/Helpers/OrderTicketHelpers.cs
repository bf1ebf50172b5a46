using System.Globalization;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Normalization, validation and price-step math for the one-click order ticket's
/// settings, including the two–level limit-price ladder.
/// </summary>
public static class OrderTicketHelpers
{
    /// <summary>
    /// Returns a copy of <paramref name="settings"/> with every value coerced into range.
    /// </summary>
    public static OrderTicketSettingsDto Sanitize(OrderTicketSettingsDto settings)
    {
        // Each value falls back to a fixed default rather than being clamped, so an out-of-range
        // 60% step becomes 0.5%, not 50%.
        return new OrderTicketSettingsDto
        {
            DefaultSide = Enum.IsDefined(settings.DefaultSide) ? settings.DefaultSide : OrderAction.Buy,
            DefaultOrderType = IsDefaultOrderType(settings.DefaultOrderType) ? settings.DefaultOrderType : OrderType.Market,
            DefaultQuantity = IsDefaultQuantity(settings.DefaultQuantity) ? settings.DefaultQuantity : null,
            DefaultTimeInForce = settings.DefaultTimeInForce is { } tif && Enum.IsDefined(tif) ? tif : null,
            DefaultInAmount = settings.DefaultInAmount,
            InstantConfirm = settings.InstantConfirm,
            PercentStepSmall = IsPercentStep(settings.PercentStepSmall) ? settings.PercentStepSmall : 0.5m,
            PercentStepLarge = IsPercentStep(settings.PercentStepLarge) ? settings.PercentStepLarge : 1m,
            PointStepSmall = IsPointStep(settings.PointStepSmall) ? settings.PointStepSmall : 0.1m,
            PointStepLarge = IsPointStep(settings.PointStepLarge) ? settings.PointStepLarge : 1m
        };
    }

    /// <summary>Whether <paramref name="type"/> can be used as a session default — market or limit.</summary>
    public static bool IsDefaultOrderType(OrderType type)
    {
        return type is OrderType.Market or OrderType.Limit;
    }

    /// <summary>A positive, sane unit count, or null meaning "leave the field empty".</summary>
    public static bool IsDefaultQuantity(decimal? quantity)
    {
        return quantity is null or (> 0 and <= 1000000);
    }

    /// <summary>A positive percentage step, capped at 50%.</summary>
    public static bool IsPercentStep(decimal step)
    {
        return step > 0 && step <= 50;
    }

    /// <summary>A positive absolute step, capped at 100000.</summary>
    public static bool IsPointStep(decimal step)
    {
        return step > 0 && step <= 100000;
    }

    /// <summary>
    /// The ladder of signed steps the two–level buttongrid renders, coarsest first:
    /// big down, small down, small up, big up; percentages above points.
    /// </summary>
    public static IReadOnlyList<LimitPriceStepDto> GetLimitPriceSteps(OrderTicketSettingsDto settings)
    {
        return
        [
            Step(-settings.PercentStepLarge, true),
            Step(-settings.PercentStepSmall, true),
            Step(settings.PercentStepSmall, true),
            Step(settings.PercentStepLarge, true),
            Step(-settings.PointStepLarge, false),
            Step(-settings.PointStepSmall, false),
            Step(settings.PointStepSmall, false),
            Step(settings.PointStepLarge, false)
        ];
    }

    /// <summary>Builds one labeled step.</summary>
    private static LimitPriceStepDto Step(decimal step, bool isPercent)
    {
        return new LimitPriceStepDto(step, isPercent, FormatStep(step, isPercent));
    }

    /// <summary>Formats a signed step compactly for a field and a button label: <c>+0.5%</c>, <c>−0.1</c> (invariant culture).</summary>
    public static string FormatStep(decimal step, bool isPercent)
    {
        // The absolute value is formatted and the sign prefixed by hand so a positive step still
        // shows "+"; up to eight decimals survive, trailing zeros are dropped.
        string formatted = Math.Abs(step).ToString("0.########", CultureInfo.InvariantCulture);

        // The minus is the Unicode minus sign, not ASCII hyphen, so parsing a label back with
        // decimal.Parse would fail.
        return (step < decimal.Zero ? "−" : "+") + formatted + (isPercent ? "%" : string.Empty);
    }

    /// <summary>
    /// The contract's tick size, with fallbacks for sparsely populated contract
    /// metadata: its min tick, a tick implied by its digits, or a conservative
    /// tick derived from the price.
    /// </summary>
    public static decimal GetPriceIncrement(ContractDetailsDto? details, decimal price)
    {
        // The upper bound rejects placeholder or sentinel min-tick values; the double-to-decimal
        // cast would throw above decimal's range.
        if (details is not null && details.MinTick > 0 && details.MinTick < 1e6)
        {
            return (decimal)details.MinTick;
        }

        // Digits are capped at 10 so the power stays exact; e.g. digits 3 gives 1 / 1000 = 0.001.
        if (details?.Digits is { } digits and >= 0 and <= 10)
        {
            return decimal.One / (decimal)Math.Pow(10, digits);
        }

        // These constructors build 0.01 (scale 2) for prices of one or more and 0.0001 (scale 4)
        // below one.
        return price >= decimal.One
            ? new decimal(1, 0, 0, false, 2)
            : new decimal(1, 0, 0, false, 4);
    }

    /// <summary>Rounds <paramref name="price"/> to the nearest whole tick.</summary>
    public static decimal RoundToIncrement(decimal price, decimal increment)
    {
        // A zero or negative increment would divide by zero or flip signs, so the price passes
        // through unrounded.
        if (increment <= decimal.Zero)
        {
            return price;
        }

        // E.g. price 10.037, increment 0.01: 1003.7 rounds to 1004, giving 10.04; a half tick
        // rounds away from zero.
        return Math.Round(price / increment, MidpointRounding.AwayFromZero) * increment;
    }

    /// <summary>
    /// Applies one ladder step to a price: multiplicative for percentage steps
    /// (-5% means a five percent discount) and tick-rounded, floored at 0. If rounding
    /// collapses tiny steps onto the current price, use one signed
    /// tick instead.
    /// </summary>
    public static decimal StepPrice(decimal price, LimitPriceStepDto step, decimal increment)
    {
        decimal adjusted = RoundToIncrement(step.IsPercent
            ? price * (decimal.One + step.Step / 100m)
            : price + step.Step, increment);

        // Compared against the rounded price so an off-tick input still moves; e.g. 0.5% of 1.00
        // with tick 0.01 rounds back to 1.00, so it becomes 1.01 instead.
        if (adjusted == RoundToIncrement(price, increment) && step.Step != decimal.Zero)
        {
            adjusted = RoundToIncrement(price, increment) + Math.Sign(step.Step) * increment;
        }

        // A down step from a price below one tick could go negative; the result never drops below
        // zero.
        return Math.Max(decimal.Zero, adjusted);
    }

    /// <summary>The midpoint of a bid/ask, or null when either side is missing or non-positive.</summary>
    public static decimal? GetMid(double? bid, double? ask)
    {
        // "is not > 0" is true for null, zero and negative, so any missing or crossed-out side
        // yields null.
        if (bid is not > 0 || ask is not > 0)
        {
            return null;
        }

        return ((decimal)bid.Value + (decimal)ask.Value) / 2;
    }
}
