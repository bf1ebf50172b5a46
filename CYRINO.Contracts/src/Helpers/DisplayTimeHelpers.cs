using System;

namespace CYRINO.Contracts.Helpers;

public static class DisplayTimeHelpers
{
	/// <summary>
	/// Blank or unknown ids fall back to the machine's local zone.
	/// </summary>
	public static TimeZoneInfo ResolveZone(string? zoneId)
		=> string.IsNullOrWhiteSpace(zoneId) || !TimeZoneInfo.TryFindSystemTimeZoneById(zoneId, out var zone)
			? TimeZoneInfo.Local
			: zone;

	/// <summary>
	/// Blank counts as valid because ResolveZone maps it to the local zone.
	/// </summary>
	public static bool IsValidZoneId(string? zoneId)
		=> string.IsNullOrWhiteSpace(zoneId) || TimeZoneInfo.TryFindSystemTimeZoneById(zoneId, out _);

	public static DateTimeOffset ToZone(this DateTimeOffset time, TimeZoneInfo zone) => TimeZoneInfo.ConvertTime(time, zone);
}
