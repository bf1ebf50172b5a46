/*
 * Turns market-data stream records into short display text: the stream kind with its extras, the
 * contract, the owner, an owner tally across streams and an elapsed age.
 */
using System.Collections.Generic;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class MarketDataStreamHelpers
{
    public static string GetKindText(MarketDataStreamDto stream)
    {
        if (stream.Kind == MarketDataStreamKind.News)
        {
            return "News";
        }

        // None is skipped because HasFlag with a zero value is always true; every other set flag
        // is named in enum order.
        var extras = Enum.GetValues<QuoteExtras>()
            .Where(x => x != QuoteExtras.None && stream.Extras.HasFlag(x))
            .Select(GetExtraName)
            .ToList();

        return extras.Count > 0
            ? "Quote + " + string.Join(" + ", extras)
            : "Quote";
    }

    private static string GetExtraName(QuoteExtras extra) => extra switch
    {
        QuoteExtras.AverageVolume => "avg volume",
        QuoteExtras.VolumeRate => "volume rate",
        QuoteExtras.OptionImpliedVolatility => "option IV",
        QuoteExtras.OpenInterest => "open interest",
        _ => extra.ToString()
    };

    public static string GetContractText(MarketDataStreamDto stream)
    {
        var contractName = ContractHelpers.GetDisplayName(stream.Contract);
        if (string.IsNullOrEmpty(contractName))
        {
            // Without a display name, the contract id is shown as "#id" when positive, otherwise
            // "?".
            contractName = stream.Contract.ConId > 0 ? $"#{stream.Contract.ConId}" : "?";
        }

        return string.IsNullOrEmpty(stream.Contract.SecurityType)
            ? contractName
            : contractName + " · " + stream.Contract.SecurityType;
    }

    public static string GetOwnerSummary(IEnumerable<MarketDataStreamDto> streams)
    {
        // Counts how many streams each owner appears on, most frequent first and ties by name;
        // e.g. "alice 3, bob 1".
        var owners = streams
            .SelectMany(GetOwners)
            .GroupBy(x => x, StringComparer.Ordinal)
            .OrderByDescending(x => x.Count())
            .ThenBy(x => x.Key, StringComparer.Ordinal)
            .Select(x => $"{x.Key} {x.Count()}");

        return string.Join(", ", owners);
    }

    /// <summary>
    /// Falls back to the single Owner, and to "Other" when that is empty too, so every stream is
    /// counted once or more.
    /// </summary>
    private static IEnumerable<string> GetOwners(MarketDataStreamDto stream)
    {
        if (stream.Owners.Count > 0)
        {
            return stream.Owners;
        }

        return string.IsNullOrEmpty(stream.Owner)
            ? ["Other"]
            : [stream.Owner];
    }

    public static string GetOwnerText(MarketDataStreamDto stream)
    {
        if (string.IsNullOrEmpty(stream.Owner))
        {
            return "—";
        }

        // The subscriber count is only shown when more than one subscriber shares the stream.
        return stream.Subscribers <= 1
            ? stream.Owner
            : $"{stream.Owner} ({stream.Subscribers})";
    }

    public static string FormatAge(TimeSpan age)
    {
        // Negative ages, such as from clock skew, are shown as zero.
        if (age < TimeSpan.Zero)
        {
            age = TimeSpan.Zero;
        }

        // Example: 3,725 seconds gives "1h 02m"; 95 seconds gives "1m 35s"; 42.7 seconds gives
        // "42s".
        if (age.TotalHours >= 1)
        {
            return $"{(int)age.TotalHours}h {age.Minutes:00}m";
        }

        if (age.TotalMinutes >= 1)
        {
            return $"{(int)age.TotalMinutes}m {age.Seconds:00}s";
        }

        return $"{(int)age.TotalSeconds}s";
    }
}
