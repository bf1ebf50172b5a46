using System.Text.Json.Serialization;

using CYRINO.Contracts.Helpers;

namespace CYRINO.Contracts.Dtos.Charts;

public class TradingScheduleDto
{
    /// <summary>
    /// The zone in wire form. Round-trips through the TradingHoursHelpers lookup, and falls back
    /// to UTC if the id does not resolve.
    /// </summary>
    public string ZoneId
    {
        // Only the id travels on the wire; Zone is rebuilt from it on read.
        get => this.Zone.Id;
        // An unknown id silently becomes UTC, so sessions then read in UTC.
        set => this.Zone = TradingHoursHelpers.FindZone(value) ?? TimeZoneInfo.Utc;
    }

    /// <summary>
    /// Excluded from JSON because TimeZoneInfo does not serialize; ZoneId carries it.
    /// </summary>
    [JsonIgnore]
    public TimeZoneInfo Zone { get; set; } = TimeZoneInfo.Utc;

    /// <summary>
    /// Dated entries, presumably overrides for specific calendar days.
    /// </summary>
    public IReadOnlyDictionary<DateOnly, IReadOnlyList<TradingSessionDto>> Days { get; set; } =
        new Dictionary<DateOnly, IReadOnlyList<TradingSessionDto>>();

    /// <summary>
    /// Repeating weekly sessions by day of week.
    /// </summary>
    public IReadOnlyDictionary<DayOfWeek, IReadOnlyList<TradingSessionDto>> Week { get; set; } =
        new Dictionary<DayOfWeek, IReadOnlyList<TradingSessionDto>>();
}

public class TradingSessionDto
{
    /// <summary>
    /// Local time in the schedule's Zone; Length may carry the session past midnight.
    /// </summary>
    public TimeOnly Start { get; set; }
    public TimeSpan Length { get; set; }
}
