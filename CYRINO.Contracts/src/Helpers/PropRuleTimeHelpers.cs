namespace CYRINO.Contracts.Helpers;

/// Timezone helpers for the prop rules day, Europe/Prague with a fixed fallback.
public static class PropRuleTimeHelpers
{
    private static readonly Lazy<TimeZoneInfo> Prague = new(() => FindZone("Europe/Prague"));

    /// The Prague timezone, with a fixed fallback when the IANA id is unavailable.
    public static TimeZoneInfo PragueZone => Prague.Value;

    /// The timezone for a zone id, the platform id, or a fixed Prague fallback; UTC when unknown.
    public static TimeZoneInfo FindZone(string zoneId)
    {
        // Tries the id as given first, then the platform id for Prague only; any other unknown id
        // falls back to UTC.
        var result = TradingHoursHelpers.FindZone(zoneId);
        if (result == null && zoneId == "Europe/Prague")
        {
            result = TradingHoursHelpers.FindZone("Central Europe Standard Time") ?? CreateCentralEurope();
        }

        return result ?? TimeZoneInfo.Utc;
    }

    /// The prop day containing a moment in the given zone.
    public static DateOnly GetDay(DateTimeOffset moment, TimeZoneInfo zone)
    {
        var local = TimeZoneInfo.ConvertTime(moment, zone);
        // The local wall date is taken after conversion, so a late UTC evening can fall on the
        // next prop day.
        return DateOnly.FromDateTime(local.DateTime);
    }

    /// The start of the day for a local date, rolling forward across an invalid midnight.
    public static DateTimeOffset GetDayStart(DateOnly day, TimeZoneInfo zone)
    {
        var local = day.ToDateTime(TimeOnly.MinValue);
        // Where a transition skips midnight, the day starts at the first valid local minute.
        while (zone.IsInvalidTime(local))
        {
            local = local.AddMinutes(1);
        }

        // The offset is taken for the local time, so a day start in summer carries +2 hours and in
        // winter +1.
        return new DateTimeOffset(local, zone.GetUtcOffset(local));
    }

    /// The start of the day following the moment's prop day.
    public static DateTimeOffset GetNextDayStart(DateTimeOffset moment, TimeZoneInfo zone)
    {
        var day = GetDay(moment, zone);
        return GetDayStart(day.AddDays(1), zone);
    }

    private static TimeZoneInfo CreateCentralEurope()
    {
        // Summer time starts the last Sunday of March at 02:00 and ends the last Sunday of October
        // at 03:00, shifting by one hour.
        var summer = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
            DateTime.MinValue.Date,
            DateTime.MaxValue.Date,
            TimeSpan.FromHours(1),
            TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
            TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday));
        return TimeZoneInfo.CreateCustomTimeZone(
            "Europe/Prague",
            TimeSpan.FromHours(1),
            "Central European Time",
            "Central European Standard Time",
            "Central European Summer Time",
            [summer]);
    }
}
