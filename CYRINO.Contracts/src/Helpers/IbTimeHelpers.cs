/*
 * Parses broker time strings in several shapes. Numbers longer than eight digits are read as Unix
 * seconds. Exactly eight characters are read as a date at UTC midnight. Date-and-time strings take
 * an optional zone id as the third token. A hyphenated single token is read as UTC. Anything else
 * gives null.
 */
using System.Globalization;

namespace CYRINO.Contracts.Helpers;

public static class IbTimeHelpers
{
    public static DateTimeOffset? Parse(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }
        value = value.Trim();
        if (value.Length > 8 && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long epochSeconds))
        {
            return DateTimeOffset.FromUnixTimeSeconds(epochSeconds);
        }
        // An eight-digit value never reaches the epoch branch, because that branch requires more
        // than eight characters.
        if (value.Length == 8 && DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day))
        {
            return new DateTimeOffset(day, TimeSpan.Zero);
        }
        string[] parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2 && DateTime.TryParseExact(parts[0] + " " + parts[1], ["yyyyMMdd HH:mm:ss", "yyyyMMdd-HH:mm:ss"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime timed))
        {
            // Without a zone token, the machine's local zone supplies the offset. The offset is
            // the zone's offset at that moment, so daylight saving is applied.
            TimeZoneInfo timeZone = parts.Length > 2 ? FindTimeZone(parts[2]) : TimeZoneInfo.Local;
            return new DateTimeOffset(timed, timeZone.GetUtcOffset(timed));
        }
        // This handles the single-token "yyyyMMdd-HH:mm:ss" form, which the split above leaves as
        // one part.
        return DateTime.TryParseExact(value, "yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTime universal)
            ? new DateTimeOffset(universal.ToUniversalTime(), TimeSpan.Zero)
            : null;
    }

    public static TimeZoneInfo FindTimeZone(string id)
    {
        try
        {
            // An unknown or invalid zone id falls back to the local zone instead of throwing.
            return TimeZoneInfo.FindSystemTimeZoneById(id);
        }
        catch (TimeZoneNotFoundException)
        {
            return TimeZoneInfo.Local;
        }
        catch (InvalidTimeZoneException)
        {
            return TimeZoneInfo.Local;
        }
    }
}
