using System.Globalization;
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Helpers;

/// <summary>Position size in two presentations: raw units, or lots of the contract's fixed LotSize. Unit is what is stored and sent.</summary>
public static class QuantityHelpers
{
    /// <summary>Whether lots are the native presentation: the contract publishes a positive LotSize.</summary>
    public static bool UsesLots(this ContractDetailsDto? details) => details?.LotSize is > 0;
    /// <summary>
    /// A lot size of zero or less leaves the value unchanged instead of dividing by zero.
    /// </summary>
    public static decimal ToLots(decimal units, decimal lotSize) => lotSize > 0 ? units / lotSize : units;
    public static decimal ToUnits(decimal lots, decimal lotSize) => lotSize > 0 ? lots * lotSize : lots;

    /// <summary>A quantity as typed, converted to the units the form stores. Identity for unit markets and for null.</summary>
    public static decimal? ToOrderUnits(decimal? typed, ContractDetailsDto? details)
        => typed is decimal lots && UsesLots(details) ? ToUnits(lots, details!.LotSize!.Value) : typed;

    /// <summary>A quantity for display: "2 lots (200)" on lot markets, plain units elsewhere. Invariant format.</summary>
    public static string Format(decimal units, ContractDetailsDto? details)
    {
        // The grouping format shows up to eight decimals with trailing zeros dropped, so 1234.5
        // becomes "1,234.5".
        string raw = units.ToString("#,0.########", CultureInfo.InvariantCulture);
        if (!UsesLots(details))
            return raw;
        decimal lots = ToLots(units, details!.LotSize!.Value);
        // Only exactly one lot is singular, so 0.5 reads "0.5 lots". The lot figure is not
        // grouped, while the raw unit figure is.
        return $"{lots.ToString("0.########", CultureInfo.InvariantCulture)} {(lots == 1m ? "lot" : "lots")} ({raw})";
    }

    /// <summary>Whether a unit quantity is a multiple of the market's quantity step. Markets without a positive step are always on the step.</summary>
    public static bool IsOnStep(this decimal units, decimal? step) => step is null or <= 0 || units % step.Value == 0;
}
