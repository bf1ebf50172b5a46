namespace CYRINO.Contracts.Helpers;

/// <summary>Settings search: a group shows when every search word is found in one of its texts.</summary>
public static class SettingsSearchHelpers
{
    /// <summary>
    /// A null or blank query has no words and matches every group; null texts never match a word.
    /// </summary>
    public static bool Matches(string query, params string[] texts)
        => (query ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .All(word => texts.Any(text => text?.Contains(word, StringComparison.OrdinalIgnoreCase) == true));
}
