/*
 * Turns loosely shaped calendar JSON into event records and arranges them for display.
 * ParseEventTypes walks a JSON document to a fixed depth and collects tags that start with
 * "wshe_", each with a name and a kind. ParseEvents locates the list of event objects and flattens
 * each one into a case-insensitive field map. It then reads symbol, company, tag, date and time
 * through the ordered key arrays declared with this class. GroupByDay sends the events through
 * Merge, which collapses duplicates by key and fills blank fields from later copies, and then
 * sorts each day. The other helpers classify kinds and sessions, work out when an event counts as
 * passed, and format figures and labels.
 */
using System.Globalization;
using System.Text.Json;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static partial class CalendarHelpers
{
    /// <summary>
    /// The two exact tags are checked first. After that, tag and name are joined and searched by
    /// substring in a fixed priority, so the first match wins: "Annual dividend meeting" hits
    /// "dividend" before "annual meeting" and becomes Dividend.
    /// </summary>
    public static CalendarEventKind GetKind(string tag, string name)
    {
        if (string.Equals(tag, "wshe_ed", StringComparison.OrdinalIgnoreCase)) return CalendarEventKind.Earnings;
        if (string.Equals(tag, "wshe_bod", StringComparison.OrdinalIgnoreCase)) return CalendarEventKind.BoardMeeting;
        var text = (tag + " " + name).ToLowerInvariant();
        if (text.Contains("earning")) return CalendarEventKind.Earnings;
        if (text.Contains("dividend") || text.Contains("_div")) return CalendarEventKind.Dividend;
        if (text.Contains("split")) return CalendarEventKind.Split;
        if (text.Contains("conference") || text.Contains("presentation")) return CalendarEventKind.Conference;
        if (text.Contains("shareholder") || text.Contains("stockholder") || text.Contains("annual meeting") || text.Contains("agm")) return CalendarEventKind.ShareholderMeeting;
        if (text.Contains("board")) return CalendarEventKind.BoardMeeting;
        return CalendarEventKind.Other;
    }

    /// <summary>
    /// Strips the prefix, turns underscores into spaces and capitalises the first letter, so
    /// "wshe_stock_split" becomes "Stock split". A tag that is only the prefix falls back to
    /// "Corporate event".
    /// </summary>
    public static string GetNameFromTag(string tag)
    {
        var value = tag.StartsWith("wshe_", StringComparison.OrdinalIgnoreCase) ? tag[5..] : tag;
        value = value.Replace('_', ' ').Trim();
        return value.Length == 0 ? "Corporate event" : char.ToUpperInvariant(value[0]) + value[1..];
    }

    /// <summary>
    /// Matching runs on the trimmed, upper-cased text in priority order, so text that contains both
    /// "before" and "after" yields BeforeOpen. Null or blank text gives Unknown.
    /// </summary>
    public static CalendarEventTime ParseTime(string text)
    {
        var value = text?.Trim().ToUpperInvariant() ?? string.Empty;
        if (value.Length == 0) return CalendarEventTime.Unknown;
        if (value.StartsWith("BMO") || value.Contains("BEFORE") || value.StartsWith("PRE"))
            return CalendarEventTime.BeforeOpen;
        if (value.StartsWith("AMC") || value.Contains("AFTER") || value.StartsWith("POST"))
            return CalendarEventTime.AfterClose;
        if (value.StartsWith("DMH") || value.Contains("DURING") || value.Contains("INTRADAY"))
            return CalendarEventTime.DuringMarket;
        return CalendarEventTime.Unknown;
    }

    /// <summary>
    /// Known sessions map to the fixed cut-off times in CalendarConstants. Otherwise an "HH:mm" or
    /// "H:mm" TimeText is used. If neither applies (for example "All day"), the event passes only
    /// at the start of the following day in the zone.
    /// </summary>
    public static DateTimeOffset GetPassedAt(CalendarEventDto item, TimeZoneInfo zone)
    {
        var time = item.Time switch
        {
            CalendarEventTime.BeforeOpen => CalendarConstants.BeforeOpenPassedAt,
            CalendarEventTime.DuringMarket => CalendarConstants.DuringMarketPassedAt,
            CalendarEventTime.AfterClose => CalendarConstants.AfterClosePassedAt,
            _ => TimeOnly.TryParseExact(item.TimeText.Trim(), ["HH:mm", "H:mm"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedTime)
                ? parsedTime
                : (TimeOnly?)null
        };
        return time is { } value ? AtZoneTime(item.Date, value, zone) : GetDayStart(item.Date.AddDays(1), zone);
    }

    public static bool IsPast(CalendarEventDto item, DateTimeOffset now, TimeZoneInfo zone)
    {
        // The comparison is inclusive, so an event counts as past at the exact instant it passes.
        return now >= GetPassedAt(item, zone);
    }

    /// <summary>
    /// Midnight of the given day, with the zone's offset at that moment.
    /// </summary>
    public static DateTimeOffset GetDayStart(DateOnly day, TimeZoneInfo zone)
    {
        return AtZoneTime(day, TimeOnly.MinValue, zone);
    }

    /// <summary>
    /// Starts from midnight after the current trade day and lowers it to any pass time strictly
    /// after now. The result is the next moment at which some event's past state can flip, and
    /// never later than the next trade day's start.
    /// </summary>
    public static DateTimeOffset GetNextChange(IEnumerable<DateTimeOffset> passedAt, DateTimeOffset now, TimeZoneInfo zone)
    {
        var end = GetDayStart(TradeJournalHelpers.GetTradeDay(now, zone).AddDays(1), zone);
        foreach (var value in passedAt)
            if (value > now && value < end) end = value;
        return end;
    }

    /// <summary>
    /// Unknown and any other value show the raw text, which may be empty.
    /// </summary>
    public static string FormatTime(this CalendarEventTime time, string timeText)
    {
        return time switch
        {
            CalendarEventTime.BeforeOpen => "Before open",
            CalendarEventTime.DuringMarket => "During market",
            CalendarEventTime.AfterClose => "After close",
            _ => timeText
        };
    }

    /// <summary>
    /// Accepts accounting parentheses, a leading minus, a "$" prefix, a "%" suffix and thousands
    /// separators. For example, "($1,234.50)" sets negative, strips to "$1,234.50", then to
    /// "1,234.50", and returns -1234.50. A minus inside parentheses flips the sign back, so "(-3)"
    /// gives 3.
    /// </summary>
    public static decimal? ParseFigure(string text)
    {
        var value = text?.Trim() ?? string.Empty;
        var negative = false;
        if (value.Length > 1 && value[0] == '(' && value[^1] == ')')
        {
            negative = true;
            value = value[1..^1].Trim();
        }
        if (value.StartsWith('-'))
        {
            negative = !negative;
            value = value[1..].Trim();
        }
        // The dollar sign is removed only after the sign handling, so "-$5" parses to -5. "$-5"
        // leaves "-5", which fails the first-character test and returns null.
        value = value.TrimStart('$').TrimEnd('%').Trim();
        // The first-character test rejects text such as "N/A" or "+5" before parsing. The number
        // styles allow no sign, because the sign has already been taken off.
        if (value.Length == 0 || (!char.IsDigit(value[0]) && value[0] != '.') ||
            !decimal.TryParse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture, out var parsed)) return null;
        return negative ? -parsed : parsed;
    }

    /// <summary>
    /// Zero, negative and unparseable values all become null, so a missing cap and a zero cap look
    /// the same.
    /// </summary>
    public static double? ParseMarketCap(string text)
    {
        var value = ParseFigure(text);
        return value is > 0 ? (double)value.Value : null;
    }

    /// <summary>
    /// Same labels as FormatTime, except that anything unconfirmed gets a fixed title instead of
    /// raw text.
    /// </summary>
    public static string GetSessionTitle(CalendarEventTime time)
    {
        return time switch
        {
            CalendarEventTime.BeforeOpen => "Before open",
            CalendarEventTime.DuringMarket => "During market",
            CalendarEventTime.AfterClose => "After close",
            _ => "Time not confirmed"
        };
    }

    /// <summary>
    /// Folds every value outside the three sessions into Unknown, so each event lands in one of the
    /// EarningsSessions buckets.
    /// </summary>
    public static CalendarEventTime GetEarningsSession(CalendarEventTime time)
    {
        return time is CalendarEventTime.BeforeOpen or CalendarEventTime.DuringMarket or CalendarEventTime.AfterClose ? time : CalendarEventTime.Unknown;
    }

    /// <summary>
    /// Display order of the session buckets, with Unknown last.
    /// </summary>
    public static IReadOnlyList<CalendarEventTime> EarningsSessions { get; } =
        [CalendarEventTime.BeforeOpen, CalendarEventTime.DuringMarket, CalendarEventTime.AfterClose, CalendarEventTime.Unknown];

    /// <summary>
    /// False sorts before true, so events that have a market cap come first, largest first. Ties
    /// and events without a cap are ordered by symbol, ignoring case.
    /// </summary>
    public static IReadOnlyList<T> OrderByMarketCap<T>(IEnumerable<T> items, Func<T, CalendarEventDto> getEvent)
    {
        var result = new List<T>();
        result.AddRange(items.OrderBy(x => !getEvent(x).MarketCap.HasValue)
            .ThenByDescending(x => getEvent(x).MarketCap.GetValueOrDefault())
            .ThenBy(x => getEvent(x).Symbol, StringComparer.OrdinalIgnoreCase));
        return result;
    }

    /// <summary>
    /// Builds Monday-started rows that cover the range. Rows have five weekdays unless any event
    /// day in the range falls on a weekend; then every row has seven. A single-day range returns
    /// one row that holds only that day.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<DateOnly>> GetBoardWeeks(
        DateOnly start,
        DateOnly end,
        IEnumerable<DateOnly> eventDays)
    {
        if (end < start) return [];
        if (start == end) return [[start]];

        var includeWeekend = eventDays.Any(x => x >= start && x <= end && x.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday);
        var result = new List<IReadOnlyList<DateOnly>>();
        // The offset moves back to Monday: a Wednesday (3) gives (3+6)%7 = 2 days back, and a
        // Sunday (0) gives 6.
        for (var week = start.AddDays(-(((int)start.DayOfWeek + 6) % 7)); week <= end; week = week.AddDays(7))
        {
            var days = new List<DateOnly>();
            days.AddRange(Enumerable.Range(0, includeWeekend ? 7 : 5).Select(week.AddDays));
            IReadOnlyList<DateOnly> cells = days;
            // Cells outside the range stay in a row, but a row with no cell in range is dropped.
            // For example, a range starting on Saturday with five-day rows skips its first week.
            if (cells.Any(x => x >= start && x <= end)) result.Add(cells);
        }
        return result;
    }

    /// <summary>
    /// The minus goes before the dollar sign, with two to four decimals: -0.5 gives "-$0.50" and
    /// 1.23456 gives "$1.2346". Null shows an em dash.
    /// </summary>
    public static string FormatEps(this decimal? eps)
    {
        return eps is { } value
            ? (value < 0 ? "-$" + (-value).ToString("0.00##", CultureInfo.InvariantCulture) : "$" + value.ToString("0.00##", CultureInfo.InvariantCulture))
            : "—";
    }

    /// <summary>
    /// Only positive values get a "+", with one decimal: 12.34 gives "+12.3%".
    /// </summary>
    public static string FormatSurprise(this decimal? percent)
    {
        return percent is { } value
            ? (value > 0 ? "+" : string.Empty) + value.ToString("0.0", CultureInfo.InvariantCulture) + "%"
            : "—";
    }

    /// <summary>
    /// Without an actual, only the estimate is shown and the surprise is ignored. For example,
    /// actual 1.1, estimate 1 and surprise 10 give "EPS $1.10 · est. $1.00 · +10.0%".
    /// </summary>
    public static string FormatEarningsDetail(decimal? estimate, decimal? actual, decimal? surprise)
    {
        if (actual is null) return estimate is null ? string.Empty : "EPS est. " + FormatEps(estimate);
        var parts = new List<string> { "EPS " + FormatEps(actual) };
        if (estimate is not null) parts.Add("est. " + FormatEps(estimate));
        if (surprise is not null) parts.Add(FormatSurprise(surprise));
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Malformed JSON yields an empty list. Tags are de-duplicated ignoring case, and the first
    /// name found for a tag is kept.
    /// </summary>
    public static IReadOnlyList<CalendarEventTypeDto> ParseEventTypes(string json)
    {
        var types = new Dictionary<string, CalendarEventTypeDto>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var document = JsonDocument.Parse(json);
            CollectEventTypes(document.RootElement, types, 0);
        }
        catch (JsonException)
        {
            return [];
        }
        return types.Values.ToArray();
    }

    /// <summary>
    /// Blank input returns an empty list. Unparseable JSON, no recognisable event list, or records
    /// none of which can be read return null. This keeps "no events" apart from "shape not
    /// understood".
    /// </summary>
    public static IReadOnlyList<CalendarEventDto>? ParseEvents(string json, IReadOnlyList<CalendarEventTypeDto> types, DateOnly day)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        JsonDocument document;
        try { document = JsonDocument.Parse(json); }
        catch (JsonException) { return null; }

        using (document)
        {
            var records = FindEventObjects(document.RootElement, 0);
            if (records is null) return null;

            var byTag = new Dictionary<string, CalendarEventTypeDto>(StringComparer.OrdinalIgnoreCase);
            // Given types are added before the fallbacks, so TryAdd lets a supplied definition
            // override a fallback with the same tag.
            foreach (var type in types.Concat(FallbackEventTypes)) byTag.TryAdd(type.Tag, type);

            // ToList runs inside the using block because the JsonElements become invalid once the
            // document is disposed.
            var result = records.Select(x => ReadEvent(x, byTag, day)).OfType<CalendarEventDto>().ToList();
            return records.Count > 0 && result.Count == 0 ? null : result;
        }
    }

    /// <summary>
    /// Within a day, economic events come first, then session order, then time text, kind, symbol
    /// and company. A day is flagged truncated only if it is in truncatedDays.
    /// </summary>
    public static IReadOnlyList<CalendarDayDto> GroupByDay(IEnumerable<CalendarEventDto> events, IReadOnlySet<DateOnly>? truncatedDays = null)
    {
        var result = new List<CalendarDayDto>();
        result.AddRange(Merge(events).GroupBy(x => x.Date).OrderBy(x => x.Key).Select(x => new CalendarDayDto
        {
            Date = x.Key,
            Events = new List<CalendarEventDto>(x.OrderBy(e => e.Kind == CalendarEventKind.Economic ? 0 : 1)
                .ThenBy(e => GetTimeOrder(e.Time))
                .ThenBy(e => GetTimeTextOrder(e.TimeText), StringComparer.Ordinal)
                .ThenBy(e => e.Kind)
                .ThenBy(e => e.Symbol, StringComparer.OrdinalIgnoreCase)
                .ThenBy(e => e.Company, StringComparer.OrdinalIgnoreCase)),
            IsTruncated = truncatedDays?.Contains(x.Key) == true
        }));
        return result;
    }

    /// <summary>
    /// The first record for a key keeps its position. Later duplicates only fill fields that are
    /// still empty, and they work on a copy so the caller's objects are not changed. For example,
    /// if the first record lacks a company and the second has one, the result is the first record
    /// with the second record's company.
    /// </summary>
    public static IReadOnlyList<CalendarEventDto> Merge(IEnumerable<CalendarEventDto> events)
    {
        var result = new List<CalendarEventDto>();
        var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in events)
        {
            var key = GetMergeKey(item);
            if (!index.TryGetValue(key, out var position)) { index[key] = result.Count; result.Add(item); continue; }
            var current = result[position];
            if (!NeedsFill(current, item)) continue;
            var fill = Copy(current);
            if (fill.Company.Length == 0) fill.Company = item.Company;
            if (fill.ConId == 0) fill.ConId = item.ConId;
            // Time and TimeText are taken together, so a filled session never pairs with leftover
            // text from another record.
            if (fill.Time == CalendarEventTime.Unknown && fill.TimeText.Length == 0) { fill.Time = item.Time; fill.TimeText = item.TimeText; }
            if (fill.Detail.Length == 0) fill.Detail = item.Detail;
            fill.EpsEstimate ??= item.EpsEstimate;
            fill.EpsActual ??= item.EpsActual;
            fill.EpsSurprisePercent ??= item.EpsSurprisePercent;
            fill.MarketCap ??= item.MarketCap;
            result[position] = fill;
        }
        return result;
    }

    /// <summary>
    /// Mirrors the fill rules in Merge one for one; change both together, or duplicates will be
    /// copied without gaining anything or will skip a needed fill.
    /// </summary>
    private static bool NeedsFill(CalendarEventDto current, CalendarEventDto item) =>
        (current.Company.Length == 0 && item.Company.Length > 0)
        || (current.ConId == 0 && item.ConId != 0)
        || (current.Time == CalendarEventTime.Unknown && current.TimeText.Length == 0 && (item.Time != CalendarEventTime.Unknown || item.TimeText.Length > 0))
        || (current.Detail.Length == 0 && item.Detail.Length > 0)
        || (current.EpsEstimate is null && item.EpsEstimate is not null)
        || (current.EpsActual is null && item.EpsActual is not null)
        || (current.EpsSurprisePercent is null && item.EpsSurprisePercent is not null)
        || (current.MarketCap is null && item.MarketCap is not null);

    /// <summary>
    /// With a symbol, the key is the day, kind and symbol, plus the type name only for Other, so
    /// different Other events of one company stay separate. Without a symbol, company, time text
    /// and detail are added. The unit-separator character keeps adjacent fields from running
    /// together.
    /// </summary>
    private static string GetMergeKey(CalendarEventDto item)
    {
        return item.Symbol.Length > 0
            ? string.Join('\u001f', item.Date.DayNumber, (int)item.Kind, item.Symbol, item.Kind == CalendarEventKind.Other ? item.TypeName : string.Empty)
            : string.Join('\u001f', item.Date.DayNumber, (int)item.Kind, string.Empty, item.TypeName, item.Company, item.TimeText, item.Detail);
    }

    /// <summary>
    /// Any DTO property not listed here comes back at its default in merged results.
    /// </summary>
    private static CalendarEventDto Copy(CalendarEventDto item)
    {
        return new CalendarEventDto
        {
            Date = item.Date, Kind = item.Kind, TypeTag = item.TypeTag, TypeName = item.TypeName, Symbol = item.Symbol, Company = item.Company, ConId = item.ConId,
            Time = item.Time, TimeText = item.TimeText, Detail = item.Detail, EpsEstimate = item.EpsEstimate, EpsActual = item.EpsActual,
            EpsSurprisePercent = item.EpsSurprisePercent, MarketCap = item.MarketCap,
            Actual = item.Actual, Consensus = item.Consensus, Previous = item.Previous, Source = item.Source, Impact = item.Impact
        };
    }

    /// <summary>
    /// The day and time are read as wall-clock time in the zone, and the offset is taken for that
    /// moment, so daylight saving is respected.
    /// </summary>
    private static DateTimeOffset AtZoneTime(DateOnly day, TimeOnly time, TimeZoneInfo zone)
    {
        var value = day.ToDateTime(time);
        return new DateTimeOffset(value, zone.GetUtcOffset(value));
    }

    /// <summary>
    /// Empty text sorts last, because "~" follows every prefix ordinally. "All day" comes first,
    /// then text starting with a digit, then other text.
    /// </summary>
    private static string GetTimeTextOrder(string text) => text.Length == 0 ? "~" : text.Equals("All day", StringComparison.OrdinalIgnoreCase) ? "0" : (char.IsDigit(text[0]) ? "1" : "2") + text;

    /// <summary>
    /// Collapses every run of whitespace to one space and cuts the result to 200 characters plus an
    /// ellipsis.
    /// </summary>
    public static string GetSnippet(string text)
    {
        var value = string.Join(' ', text.Split(['\r', '\n', '\t', ' '], StringSplitOptions.RemoveEmptyEntries));
        return value.Length <= 200 ? value : value[..200] + "…";
    }

    private static int GetTimeOrder(CalendarEventTime time)
    {
        return time switch { CalendarEventTime.BeforeOpen => 0, CalendarEventTime.DuringMarket => 1, CalendarEventTime.AfterClose => 2, _ => 3 };
    }

    /// <summary>
    /// Finds tags three ways: an object whose type key holds a tag, a property named after a tag
    /// whose value is an object with a name, or a string that is not "true" or "false". It recurses
    /// into every value, up to depth 8.
    /// </summary>
    private static void CollectEventTypes(JsonElement element, IDictionary<string, CalendarEventTypeDto> types, int depth)
    {
        if (depth > 8) return;
        if (element.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in element.EnumerateArray()) CollectEventTypes(item, types, depth + 1);
            return;
        }
        if (element.ValueKind != JsonValueKind.Object) return;
        var tag = FirstString(element, TypeKeys, IsTag);
        if (tag is not null) AddType(types, tag, FirstString(element, NameKeys, x => !IsTag(x)));
        foreach (var item in element.EnumerateObject())
        {
            if (IsTag(item.Name))
                AddType(types, item.Name, item.Value.ValueKind switch
                {
                    JsonValueKind.Object => FirstString(item.Value, NameKeys, x => !IsTag(x)),
                    JsonValueKind.String when !IsFlag(item.Value.GetString()) => item.Value.GetString(),
                    _ => null
                });
            CollectEventTypes(item.Value, types, depth + 1);
        }
    }

    /// <summary>
    /// The first registration wins. A blank name is derived from the tag, and the kind comes from
    /// the tag and the final name.
    /// </summary>
    private static void AddType(IDictionary<string, CalendarEventTypeDto> types, string tag, string? name)
    {
        if (types.ContainsKey(tag)) return;
        var safeName = string.IsNullOrWhiteSpace(name) ? GetNameFromTag(tag) : name.Trim();
        types[tag] = new CalendarEventTypeDto { Tag = tag, Name = safeName, Kind = GetKind(tag, safeName) };
    }

    /// <summary>
    /// An array returns its object elements. An object that looks like an event returns itself, and
    /// an empty object returns an empty list. Otherwise the search follows one array property,
    /// preferring a ListKeys name and else the first in document order, or failing that the first
    /// nested object that yields events. Searching stops below depth 4.
    /// </summary>
    private static List<JsonElement>? FindEventObjects(JsonElement element, int depth)
    {
        if (depth > 4) return null;
        if (element.ValueKind == JsonValueKind.Array)
            return element.EnumerateArray().Where(x => x.ValueKind == JsonValueKind.Object).ToList();
        if (element.ValueKind != JsonValueKind.Object) return null;
        if (IsEventLike(element)) return [element];
        var properties = element.EnumerateObject().ToList();
        if (properties.Count == 0) return [];
        var knownLists = properties
            .Where(x => x.Value.ValueKind == JsonValueKind.Array)
            .OrderBy(x => !ListKeys.Contains(x.Name, StringComparer.OrdinalIgnoreCase))
            .ToList();
        if (knownLists.Count > 0) return FindEventObjects(knownLists[0].Value, depth + 1);
        foreach (var item in properties.Where(x => x.Value.ValueKind == JsonValueKind.Object))
        {
            var nested = FindEventObjects(item.Value, depth + 1);
            if (nested is { Count: > 0 }) return nested;
        }
        return null;
    }

    /// <summary>
    /// True if the object has a non-empty string under a symbol key or a company key, or a tag
    /// under a type key.
    /// </summary>
    private static bool IsEventLike(JsonElement element)
    {
        return FirstString(element, SymbolKeys, _ => true) is not null ||
            FirstString(element, CompanyKeys, _ => true) is not null ||
            FirstString(element, TypeKeys, IsTag) is not null;
    }

    /// <summary>
    /// A record with neither symbol nor company is skipped. The tag comes from the type keys, or
    /// else from any flattened value that is a tag. The name falls back from the known type to the
    /// tag, then the description, then "Corporate event". If no date field parses, the requested
    /// day is used.
    /// </summary>
    private static CalendarEventDto? ReadEvent(JsonElement element, IReadOnlyDictionary<string, CalendarEventTypeDto> types, DateOnly day)
    {
        var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Flatten(element, fields, 0);
        var symbol = First(fields, SymbolKeys) ?? string.Empty;
        var company = First(fields, CompanyKeys) ?? string.Empty;
        if (symbol.Length == 0 && company.Length == 0) return null;
        var tag = TypeKeys.Select(x => fields.GetValueOrDefault(x)).FirstOrDefault(IsTag) ?? fields.Values.FirstOrDefault(IsTag) ?? string.Empty;
        var description = First(fields, EventNameKeys) ?? string.Empty;
        var type = types.GetValueOrDefault(tag);
        var name = type?.Name ?? (tag.Length > 0 ? GetNameFromTag(tag) : description.Length > 0 ? description : "Corporate event");
        var timeText = First(fields, TimeKeys) ?? string.Empty;
        var time = ParseTime(timeText);
        return new CalendarEventDto
        {
            Date = GetDate(fields) ?? day,
            Kind = type?.Kind ?? GetKind(tag, description),
            TypeTag = tag,
            TypeName = name,
            Symbol = symbol.Trim().ToUpperInvariant(),
            Company = company.Trim(),
            ConId = int.TryParse(First(fields, ConIdKeys), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0,
            Time = time,
            TimeText = time == CalendarEventTime.Unknown ? timeText.Trim() : string.Empty,
            Source = CalendarSource.WallStreetHorizon
        };
    }

    /// <summary>
    /// Each object's own strings, numbers and the first string of each array are added before its
    /// nested objects, so outer keys win through TryAdd. Levels 0 to 2 are read, and booleans and
    /// nulls are ignored.
    /// </summary>
    private static void Flatten(JsonElement element, IDictionary<string, string> fields, int depth)
    {
        var nested = new List<JsonElement>();
        foreach (var item in element.EnumerateObject())
        {
            var value = item.Value;
            if (value.ValueKind == JsonValueKind.String) fields.TryAdd(item.Name, value.GetString() ?? string.Empty);
            else if (value.ValueKind == JsonValueKind.Number) fields.TryAdd(item.Name, value.GetRawText());
            else if (value.ValueKind == JsonValueKind.Array)
            {
                var text = value.EnumerateArray().FirstOrDefault(x => x.ValueKind == JsonValueKind.String);
                if (text.ValueKind == JsonValueKind.String) fields.TryAdd(item.Name, text.GetString() ?? string.Empty);
            }
            else if (value.ValueKind == JsonValueKind.Object) nested.Add(value);
        }
        if (depth >= 2) return;
        foreach (var item in nested) Flatten(item, fields, depth + 1);
    }

    /// <summary>
    /// Known date keys are tried in priority order first, then any key that contains "date", in
    /// dictionary order.
    /// </summary>
    private static DateOnly? GetDate(IDictionary<string, string> fields)
    {
        foreach (var key in DateKeys)
            if (fields.TryGetValue(key, out var value) && ParseDate(value) is { } date) return date;
        foreach (var item in fields)
            if (item.Key.Contains("date", StringComparison.OrdinalIgnoreCase) && ParseDate(item.Value) is { } date) return date;
        return null;
    }

    public static DateOnly? ParseDate(string text)
    {
        var value = text?.Trim() ?? string.Empty;
        // An ISO timestamp such as "yyyy-MM-ddTHH:mm:ss" is cut to its first ten characters. Slash
        // dates with a time part are not cut and fail to parse.
        if (value.Length > 10 && value[4] == '-' && (value[10] == 'T' || value[10] == ' ')) value = value[..10];
        return DateOnly.TryParseExact(value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? parsed : null;
    }

    /// <summary>
    /// Key order sets the priority. Blank values are passed over in favour of the next key.
    /// </summary>
    private static string? First(Dictionary<string, string> fields, string[] keys)
    {
        return keys.Select(x => fields.GetValueOrDefault(x)).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
    }

    /// <summary>
    /// Keys form the outer loop, so key priority beats property order. Names match ignoring case,
    /// and only non-empty strings that pass accept are returned.
    /// </summary>
    private static string? FirstString(JsonElement element, string[] keys, Func<string, bool> accept)
    {
        foreach (var key in keys)
            foreach (var item in element.EnumerateObject())
                if (string.Equals(item.Name, key, StringComparison.OrdinalIgnoreCase) &&
                    item.Value.ValueKind == JsonValueKind.String)
                {
                    var value = item.Value.GetString();
                    if (value is { Length: > 0 } && accept(value)) return value;
                }
        return null;
    }
}
