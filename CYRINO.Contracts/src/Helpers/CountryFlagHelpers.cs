/*
 * Turns a country name, currency code or two-letter code into a two-letter flag code. A static
 * table maps each code to its aliases. When the type is initialized, BuildNames inverts that table
 * into one case-insensitive lookup, and GetCode queries it after trimming its input.
 */
namespace CYRINO.Contracts.Helpers;

/// <summary>Maps headline country/currency names to ISO-3166 / ISO-4217 flag codes.</summary>
public static class CountryFlagHelpers
{
    /// <summary>
    /// Each key is a flag code and each value lists its aliases. The case-insensitive comparer lets
    /// lookups by code alone, such as "us", match too.
    /// </summary>
    private static readonly Dictionary<string, string[]> ByCode = new(StringComparer.OrdinalIgnoreCase)
    {
        ["US"] = ["United States", "United States of America", "USA", "U.S.", "USD"],
        ["EU"] = ["Euro Zone", "Eurozone", "Euro Area", "European Union", "European Monetary Union", "EMU", "EUR"],
        ["GB"] = ["United Kingdom", "UK", "U.K.", "Great Britain", "Britain", "England", "GBP"],
        ["JP"] = ["Japan", "JPY"],
        ["CN"] = ["China", "People's Republic of China", "CNY", "CNH", "RMB"],
        ["DE"] = ["Germany"],
        ["FR"] = ["France"],
        ["IT"] = ["Italy"],
        ["ES"] = ["Spain"],
        ["CA"] = ["Canada", "CAD"],
        ["AU"] = ["Australia", "AUD"],
        ["NZ"] = ["New Zealand", "NZD"],
        ["CH"] = ["Switzerland", "CHF"],
        ["SE"] = ["Sweden", "SEK"],
        ["NO"] = ["Norway", "NOK"],
        ["DK"] = ["Denmark", "DKK"],
        ["FI"] = ["Finland"],
        ["IS"] = ["Iceland", "ISK"],
        ["IE"] = ["Ireland"],
        ["NL"] = ["Netherlands", "The Netherlands", "Holland"],
        ["BE"] = ["Belgium"],
        ["AT"] = ["Austria"],
        ["PT"] = ["Portugal"],
        ["GR"] = ["Greece"],
        ["PL"] = ["Poland", "PLN"],
        ["CZ"] = ["Czech Republic", "Czechia", "CZK"],
        ["HU"] = ["Hungary", "HUF"],
        ["RU"] = ["Russia", "Russian Federation", "RUB"],
        ["UA"] = ["Ukraine", "UAH"],
        ["TR"] = ["Turkey", "Türkiye", "Turkiye", "TRY"],
        ["IN"] = ["India", "INR"],
        ["KR"] = ["South Korea", "Korea", "Republic of Korea", "KRW"],
        ["HK"] = ["Hong Kong", "HKD"],
        ["SG"] = ["Singapore", "SGD"],
        ["TW"] = ["Taiwan", "TWD"],
        ["TH"] = ["Thailand", "THB"],
        ["ID"] = ["Indonesia", "IDR"],
        ["ZA"] = ["South Africa", "ZAR"],
        ["BR"] = ["Brazil", "BRL"],
        ["MX"] = ["Mexico", "MXN"],
        ["AR"] = ["Argentina", "ARS"],
        ["CL"] = ["Chile", "CLP"],
        ["CO"] = ["Colombia", "COP"],
        ["IL"] = ["Israel", "ILS"],
        ["SA"] = ["Saudi Arabia", "SAR"],
        ["AE"] = ["United Arab Emirates", "UAE", "AED"],
    };

    /// <summary>
    /// Static initializers run in textual order, so this must stay below ByCode. If it moved above,
    /// BuildNames would read a null table and type initialization would fail.
    /// </summary>
    private static readonly Dictionary<string, string> ByName = BuildNames();

    public static IReadOnlyCollection<string> Codes => ByCode.Keys;

    /// <summary>
    /// Returns null for null or unknown input. Matching ignores case and surrounding spaces, so "
    /// usa " gives "US" and "eur" gives "EU".
    /// </summary>
    public static string? GetCode(string? countryOrCurrency)
    {
        if (countryOrCurrency is not null
            && ByName.TryGetValue(countryOrCurrency.Trim(), out var code))
        {
            return code;
        }

        return null;
    }

    private static Dictionary<string, string> BuildNames()
    {
        var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (code, aliases) in ByCode)
        {
            // Maps each code to itself, so "gb" returns the stored "GB".
            names[code] = code;
            foreach (var alias in aliases)
            {
                // Uses indexer assignment rather than Add, so an alias listed under two codes
                // silently keeps one of them instead of throwing.
                names[alias] = code;
            }
        }

        return names;
    }
}
