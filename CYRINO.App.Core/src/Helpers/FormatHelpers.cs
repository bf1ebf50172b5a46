/*
 * Formats nullable numbers and times for display in the current culture, returning the Empty dash
 * for null. Size-based formats pick a scale suffix from the value's magnitude. DayTime converts
 * both the time and now into the given zone before choosing a pattern by whether the day and year
 * match.
 */
using System.Globalization;

namespace CYRINO.App.Helpers;

public static class FormatHelpers
{
    public const string Empty = "—";

    /// <summary>
    /// Magnitudes below 1 get four decimals, so 0.1234 stays 0.1234 while 12.3456 becomes 12.35.
    /// </summary>
    public static string Price(this double? value) => value is { } number ? number.ToString(Math.Abs(number) < 1 ? "#,0.0000" : "#,0.00", CultureInfo.CurrentCulture) : Empty;

    public static string ExactPrice(double? value) => value is { } number ? CYRINO.Contracts.Helpers.OrderHelpers.FormatPrice(number) : Empty;

    public static string FixedPrice(double? value) => value is { } number ? number.ToString("#,0.00", CultureInfo.CurrentCulture) : Empty;

    public static string WholeNumber(decimal? value) => value is { } number ? number.ToString("#,0", CultureInfo.CurrentCulture) : Empty;

    public static string Money(this double? value) => value is { } number ? number.ToString("#,0.00", CultureInfo.CurrentCulture) : Empty;

    public static string Money(this decimal? value) => value is { } number ? number.ToString("#,0.00", CultureInfo.CurrentCulture) : Empty;

    /// <summary>
    /// Three-section pattern: positive gets a plus, negative a minus, zero no sign, e.g. 3.5 gives
    /// +3.50.
    /// </summary>
    public static string SignedMoney(this double? value) => value is { } number ? number.ToString("+#,0.00;-#,0.00;0.00", CultureInfo.CurrentCulture) : Empty;

    public static string SignedPercent(this double? value) => value is { } number ? number.ToString("+0.00'%';-0.00'%';0.00'%'", CultureInfo.CurrentCulture) : Empty;

    /// <summary>
    /// Up to four decimals with trailing zeros dropped: 2.5000 shows as 2.5.
    /// </summary>
    public static string Quantity(decimal? value) => value is { } number ? number.ToString("#,0.####", CultureInfo.CurrentCulture) : Empty;

    /// <summary>
    /// Thresholds compare the signed value, so negatives fall to the grouped whole-number branch;
    /// below 10,000 stays whole too, while 12,345 gives 12.3K.
    /// </summary>
    public static string Volume(decimal? value) => value switch
    {
        null => Empty,
        >= 1_000_000_000 => $"{value / 1_000_000_000:0.##}B",
        >= 1_000_000 => $"{value / 1_000_000:0.##}M",
        >= 10_000 => $"{value / 1_000:0.#}K",
        var number => number.Value.ToString("#,0", CultureInfo.CurrentCulture)
    };

    public static string MarketCap(this double? value) => value switch
    {
        null => Empty,
        >= 1e12 => $"{value.Value / 1e12:0.00}T",
        >= 1e9 => $"{value.Value / 1e9:0.0}B",
        >= 1e6 => $"{value.Value / 1e6:0.0}M",
        _ => value.Value.ToString("#,0", CultureInfo.CurrentCulture)
    };

    public static string CompactAmount(decimal? value)
    {
        if (value is not { } number)
        {
            return Empty;
        }

        // Matches on the magnitude so negative amounts scale as well, e.g. -2,500,000 gives -2.5M.
        return Math.Abs(number) switch
        {
            >= 1_000_000_000_000 => $"{number / 1_000_000_000_000:0.00}T",
            >= 1_000_000_000 => $"{number / 1_000_000_000:0.00}B",
            >= 1_000_000 => $"{number / 1_000_000:0.0}M",
            >= 10_000 => $"{number / 1_000:0.0}K",
            _ => number.ToString("#,0", CultureInfo.CurrentCulture)
        };
    }

    /// <summary>
    /// Takes a fraction: 0.1234 shows as 12.3%.
    /// </summary>
    public static string Percent(double? fraction) => fraction is { } value ? (value * 100).ToString("0.0'%'", CultureInfo.CurrentCulture) : Empty;

    public static string Time(DateTimeOffset? value, TimeZoneInfo zone) => value is { } time ? CYRINO.Contracts.Helpers.DisplayTimeHelpers.ToZone(time, zone).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture) : Empty;

    public static string DayTime(DateTimeOffset time, DateTimeOffset now, TimeZoneInfo zone, string todayFormat = "HH:mm", string otherDayFormat = "d MMM HH:mm", string? otherYearFormat = null)
    {
        var value = CYRINO.Contracts.Helpers.DisplayTimeHelpers.ToZone(time, zone);
        var today = CYRINO.Contracts.Helpers.DisplayTimeHelpers.ToZone(now, zone).Date;
        // Today's date wins; otherwise otherYearFormat applies only when given and the year
        // differs from today's year in the zone.
        var format = value.Date == today ? todayFormat : otherYearFormat is not null && value.Year != today.Year ? otherYearFormat : otherDayFormat;
        return value.ToString(format, CultureInfo.CurrentCulture);
    }
}
