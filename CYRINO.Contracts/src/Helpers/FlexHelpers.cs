/*
 * Turns pasted user input and IB Flex statement text into typed values and decisions, with no
 * shared state. Tokens lose all whitespace, and query ids are lifted from URLs or prose. Dates,
 * times and numbers are parsed with invariant-culture formats. Cash rows are classified from their
 * description and sign, and IB error codes are mapped to retry or user-action decisions and
 * messages. ParseDateTime splits text with the date-time regex, hands the date part to ParseDate
 * and the time part to TimeFormats, then takes the offset from an explicit numeric zone or from
 * the supplied TimeZoneInfo.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Enums.ValidationCodes;

namespace CYRINO.Contracts.Helpers;

public static partial class FlexHelpers
{
    /// <summary>
    /// The date group is lazy, so a run of ';', ',', space or 'T' ends it. With the '$' anchor,
    /// "20240105;093000" splits into date "20240105" and time "093000", and a trailing zone is
    /// either letters or a signed offset.
    /// </summary>
    [GeneratedRegex(@"^(?<date>[0-9A-Za-z/\-]+?)(?:[;, T]+(?<time>\d{1,2}:?\d{2}(?::?\d{2})?))?\s*(?<zone>[A-Za-z]{1,5}|[+-]\d{2}:?\d{2})?$")]
    private static partial Regex DateTimePattern();

    /// <summary>
    /// For "...?t=abc&amp;q=123456" this captures "123456", and the parameter name is matched
    /// case-insensitively.
    /// </summary>
    [GeneratedRegex(@"[?&](?:q|queryId|query_id|id)=(?<id>\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex QueryIdParameter();

    [GeneratedRegex(@"\d+")]
    private static partial Regex Digits();

    /// <summary>
    /// TryParseExact tries each format in turn, and "MMM" matches invariant abbreviations such as
    /// "Jan".
    /// </summary>
    private static readonly string[] DateFormats = ["yyyyMMdd", "yyyy-MM-dd", "MM/dd/yyyy", "MM/dd/yy", "dd-MMM-yy", "dd-MMM-yyyy", "yyyy/MM/dd"];
    private static readonly string[] TimeFormats = ["HHmmss", "HH:mm:ss", "HHmm", "HH:mm"];

    /// <summary>
    /// IB tokens are case-sensitive; whitespace is invisible and only ever a paste artifact.
    /// </summary>
    public static string NormalizeToken(string? value) =>
        new string((value ?? string.Empty).Where(x => !char.IsWhiteSpace(x)).ToArray());

    /// <summary>
    /// QueryIds are numeric. Users may paste a full Flex URL instead: the query parameter is lifted out
    /// first rather than picking the longest digit run anywhere in the string, which could grab a number
    /// from the host. Otherwise the longest digit run is used, so digits embedded in prose still come through.
    /// </summary>
    public static string ExtractQueryId(string? value)
    {
        var text = (value ?? string.Empty).Trim();
        // Empty input returns empty, and an all-digit id comes back unchanged.
        if (text.Length == 0 || text.All(char.IsAsciiDigit))
            return text;
        var match = QueryIdParameter().Match(text);
        if (match.Success)
            return match.Groups["id"].Value;
        // The ordering is stable, so the first of several equally long runs wins: "ids 12 and
        // 3456" gives "3456". Text with no digits at all is returned trimmed.
        return Digits().Matches(text).Select(x => x.Value).OrderByDescending(x => x.Length).FirstOrDefault() ?? text;
    }

    /// <summary>
    /// Covers 1010 through 1016 inclusive, plus 1020.
    /// </summary>
    public static bool NeedsUserAction(int? code) => code is (>= 1010 and <= 1016) or 1020;

    public static bool IsRetryable(int code) => code is 1001 or 1004 or 1005 or 1006 or 1007 or 1008 or 1009 or 1018 or 1019 or 1021;

    /// <summary>
    /// Codes without their own message fall back to FVC_014, filled with the code and the IB text,
    /// where null becomes empty.
    /// </summary>
    public static string GetErrorMessage(int code, string ibMessage) => code switch
    {
        1003 => FlexValidationCodes.FVC_012.GetValidationMessage(),
        1010 => FlexValidationCodes.FVC_013.GetValidationMessage(),
        1011 => FlexValidationCodes.FVC_010.GetValidationMessage(),
        1012 => FlexValidationCodes.FVC_005.GetValidationMessage(),
        1013 => FlexValidationCodes.FVC_007.GetValidationMessage(),
        1014 => FlexValidationCodes.FVC_008.GetValidationMessage(),
        1015 => FlexValidationCodes.FVC_006.GetValidationMessage(),
        1018 => FlexValidationCodes.FVC_009.GetValidationMessage(),
        1020 => FlexValidationCodes.FVC_011.GetValidationMessage(),
        _ => FlexValidationCodes.FVC_014.GetValidationMessage(code, ibMessage ?? string.Empty),
    };

    public static string FormatRequestDate(DateOnly date) => date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

    public static DateOnly? ParseDate(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        // Returns null for blank input or for text matching none of DateFormats.
        return DateOnly.TryParseExact(value.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? parsed
            : null;
    }

    public static (DateOnly?, DateTimeOffset?) ParseDateTime(string? value, TimeZoneInfo zone)
    {
        if (string.IsNullOrWhiteSpace(value))
            return (null, null);
        var text = value.Trim();
        // A bare "yyyyMMddHHmmss" has no separator for the regex, so "20240105093000" becomes
        // "20240105;093000".
        if (text.Length == 14 && text.All(char.IsAsciiDigit))
            text = text[..8] + ";" + text[8..];
        var parsed = DateTimePattern().Match(text);
        if (!parsed.Success)
            return (null, null);
        var date = ParseDate(parsed.Groups["date"].Value);
        // Date-only input, or a date the formats reject, yields (date, null).
        if (date == null || !parsed.Groups["time"].Success)
            return (date, null);
        if (!TimeOnly.TryParseExact(parsed.Groups["time"].Value, TimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
            return (date, null);
        var localTime = date.Value.ToDateTime(time);
        var zoneText = parsed.Groups["zone"].Value;
        // A numeric zone loses its colon, so "-05:00" becomes "-0500" and parses to minus five
        // hours through AssumeNegative. An out-of-range value such as "+2500" throws
        // FormatException. Letter abbreviations are captured but ignored, and the given zone's
        // offset at that local time is used instead.
        var offset = zoneText.Length > 0 && (zoneText[0] == '+' || zoneText[0] == '-')
            ? TimeSpan.ParseExact(zoneText.Replace(":", string.Empty), ["\\+hhmm", "\\-hhmm"], CultureInfo.InvariantCulture,
                zoneText[0] == '-' ? TimeSpanStyles.AssumeNegative : TimeSpanStyles.None)
            : zone.GetUtcOffset(localTime);
        return (date, new DateTimeOffset(localTime, offset));
    }

    /// <summary>
    /// Commas are stripped first, so "1,234.5" gives 1234.5. Null or unparseable text gives null.
    /// </summary>
    public static double? ParseDouble(string? value) => double.TryParse(value?.Replace(",", string.Empty), NumberStyles.Float,
        CultureInfo.InvariantCulture, out var result) ? result : null;

    public static decimal? ParseDecimal(string? value) => decimal.TryParse(value?.Replace(",", string.Empty), NumberStyles.Float,
        CultureInfo.InvariantCulture, out var result) ? result : null;

    public static Enums.CashMovementKind GetCashTransactionKind(double amount, string description)
    {
        var text = description ?? string.Empty;
        // "internal", "ACATS" or the words "transfer to/from" mark a transfer. Otherwise the row
        // is a deposit or withdrawal, and a zero amount counts as inbound.
        var isTransfer = text.Contains("internal", StringComparison.OrdinalIgnoreCase)
            || text.Contains("ACATS", StringComparison.OrdinalIgnoreCase)
            || TransferToFromRegex().IsMatch(text);
        if (isTransfer)
            return amount >= 0 ? Enums.CashMovementKind.TransferIn : Enums.CashMovementKind.TransferOut;
        return amount >= 0 ? Enums.CashMovementKind.Deposit : Enums.CashMovementKind.Withdrawal;
    }

    [GeneratedRegex(@"\btransfer\s+(?:to|from)\b", RegexOptions.IgnoreCase)]
    private static partial Regex TransferToFromRegex();

    /// <summary>
    /// Statements are dated in US Eastern time (America/New_York).
    /// </summary>
    public static TimeZoneInfo GetStatementTimeZone() => IbTimeHelpers.FindTimeZone("America/New_York");
}
