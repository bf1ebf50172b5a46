using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Settings;
namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure helpers over a saved ticker-settings list.
/// </summary>
public static class TickerSettingsHelpers
{
    /// <summary>The settings entry whose contract has <paramref name="instrumentId"/>, or null.</summary>
    public static TickerSettingsDto? Find(IEnumerable<TickerSettingsDto> settings, string instrumentId)
    {
        // An empty id never matches, even if some contract's id is also empty.
        if (string.IsNullOrEmpty(instrumentId))
        {
            return null;
        }

        return settings.FirstOrDefault(x => x.Contract is { } contract
            && ContractHelpers.GetInstrumentId(contract) == instrumentId);
    }

    /// <summary>The first entry repeating another one's contract, or null.</summary>
    public static TickerSettingsDto? FindDuplicate(IEnumerable<TickerSettingsDto> settings)
    {
        // Ordinal, so ids differing only in case count as different contracts.
        HashSet<string> seen = new(StringComparer.Ordinal);
        // Add fails on the second sighting, so the entry returned is the repeat, never the first
        // holder; entries without a contract are skipped.
        return settings.FirstOrDefault(x => x.Contract is { } contract
            && !seen.Add(ContractHelpers.GetInstrumentId(contract)));
    }
}
