/*
 * Converts cTrader symbol data into the shared contract DTOs and back. It builds server and
 * instrument keys, parses a symbol id out of an instrument key, classifies asset-class names by
 * substring, and builds contract and details records from light and full symbol messages. An
 * instrument key is made by joining a GetServerKey result and a symbol id with GetInstrumentKey;
 * ToContract stores it, and GetSymbolId parses it back using the same server key. GetSchedule
 * groups weekly second offsets into weekday sessions and per-date holiday overrides, with CutOut
 * removing holiday windows from those sessions.
 */
using System.Globalization;
using System.Text;

using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Ctrader.DtoMappings;
public static class CtraderSymbols {

    public const string Forex = "CASH";
    public const string Crypto = "CRYPTO";
    public const string Cfd = "CFD";

    /// <summary>
    /// Keeps ASCII letters and digits, turns each run of other characters into one hyphen, then
    /// trims hyphens at both ends. For example, "Alpha Beta (UK)" with isLive true gives
    /// "alpha-beta-uk-live". A null or empty name gives "ctrader-demo" or "ctrader-live".
    /// </summary>
    public static string GetServerKey(string brokerName, bool isLive) {
        StringBuilder sb = new StringBuilder();
        foreach (char c in (brokerName ?? string.Empty).Trim().ToLowerInvariant()) {
            if (char.IsAsciiLetterOrDigit(c)) sb.Append(c);
            else if (sb.Length > 0 && sb[^1] != '-') sb.Append('-');
        }
        string text = sb.ToString().Trim('-');
        return (text.Length > 0 ? text : "ctrader") + (isLive ? "-live" : "-demo");
    }

    /// <summary>
    /// Produces "serverKey:symbolId", for example "alpha-beta-uk-live:1234", with the id in
    /// invariant-culture digits.
    /// </summary>
    public static string GetInstrumentKey(string serverKey, long symbolId)
        => string.Create(CultureInfo.InvariantCulture, $"{serverKey}:{symbolId}");

    /// <summary>
    /// Splits at the last colon, and the prefix must equal serverKey exactly. A key with no colon
    /// or with an empty prefix returns null. NumberStyles.None rejects signs and whitespace, so
    /// "alpha-beta-uk-live:1234" gives 1234 and "...:-5" gives null.
    /// </summary>
    public static long? GetSymbolId(ContractDto contract, string serverKey) {
        if (contract.Broker != BrokerKind.CTrader) return null;
        string key = contract.InstrumentKey;
        int colon = key.LastIndexOf(':');
        if (colon <= 0 || !key.AsSpan(0, colon).SequenceEqual(serverKey.AsSpan())) return null;
        return long.TryParse(key.AsSpan(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out long id) ? id : null;
    }

    /// <summary>
    /// Keeps Unicode letters, digits and dots, uppercased, so "eur/usd.x" becomes "EURUSD.X"; null
    /// becomes an empty string.
    /// </summary>
    public static string Normalize(string name) {
        StringBuilder sb = new StringBuilder();
        string text = name ?? string.Empty;
        foreach (char c in text) if (char.IsLetterOrDigit(c) || c is '.') sb.Append(char.ToUpperInvariant(c));
        return sb.ToString();
    }

    public static AssetClass GetAssetClass(string assetClassName) {
        string name = (assetClassName ?? string.Empty).ToLowerInvariant();
        // The first matching arm wins, so "Crypto Currencies" becomes Crypto rather than Forex.
        // Any name containing "fx" counts as Forex.
        return name switch {
            _ when name.Contains("crypto") => AssetClass.Crypto,
            _ when name.Contains("forex") || name.Contains("fx") || name.Contains("currenc") => AssetClass.Forex,
            _ when name.Contains("indic") || name.Contains("index") => AssetClass.Index,
            _ when name.Contains("metal") || name.Contains("commod") || name.Contains("energ") || name.Contains("oil") => AssetClass.Commodity,
            _ when name.Contains("stock") || name.Contains("share") || name.Contains("equit") => AssetClass.Stock,
            _ => AssetClass.Undetermined
        };
    }

    /// <summary>
    /// A null filter matches every class. Undetermined works as a "non-Forex" filter, and any other
    /// value needs an exact match.
    /// </summary>
    public static bool Matches(AssetClass symbolClass, AssetClass? wanted) => !wanted.HasValue
        || wanted.Value == symbolClass || (wanted.Value == AssetClass.Undetermined && symbolClass != AssetClass.Forex);

    public static string GetSecurityType(AssetClass assetClass) => assetClass switch {
        AssetClass.Forex => Forex,
        AssetClass.Crypto => Crypto,
        _ => Cfd
    };

    /// <summary>
    /// When the symbol has no name, Symbol falls back to the id as text and LocalSymbol is left
    /// empty.
    /// </summary>
    internal static ContractDto ToContract(ProtoOALightSymbol symbol, string serverKey, string brokerName, AssetClass assetClass, string quoteCurrency) => new() {
        Broker = BrokerKind.CTrader,
        InstrumentKey = GetInstrumentKey(serverKey, symbol.SymbolId),
        Symbol = symbol.HasSymbolName ? symbol.SymbolName : symbol.SymbolId.ToString(CultureInfo.InvariantCulture),
        LocalSymbol = symbol.HasSymbolName ? symbol.SymbolName : string.Empty,
        SecurityType = GetSecurityType(assetClass),
        Exchange = brokerName,
        Currency = quoteCurrency
    };

    internal static ContractDetailsDto ToDetails(ContractDto contract, ProtoOASymbol symbol, ProtoOALightSymbol? light, string assetClassName, string categoryName, DateOnly today) {
        // Returns null when a volume field is absent or not positive, so a zero value never
        // appears as a real limit.
        decimal? Units(bool has, long cents) => has && cents > 0 ? CtraderUnits.ToUnits(cents) : null;
        return new() {
            Contract = contract,
            LongName = light is not null && light.HasDescription ? light.Description : contract.Symbol,
            MinTick = (double)CtraderUnits.GetPoint(symbol.Digits),
            TimeZoneId = symbol.HasScheduleTimeZone ? symbol.ScheduleTimeZone : "UTC",
            TradingSchedule = GetSchedule(symbol, today),
            LotSize = Units(symbol.HasLotSize, symbol.LotSize),
            MinVolume = Units(symbol.HasMinVolume, symbol.MinVolume),
            VolumeStep = Units(symbol.HasStepVolume, symbol.StepVolume),
            MaxVolume = Units(symbol.HasMaxVolume, symbol.MaxVolume),
            Digits = symbol.Digits,
            PipPosition = symbol.PipPosition,
            Category = assetClassName,
            Subcategory = categoryName,
            MarketName = contract.Exchange
        };
    }

    internal static TradingScheduleDto? GetSchedule(ProtoOASymbol symbol, DateOnly today) {
        if (symbol.Schedule.Count == 0) return null;
        var week = new Dictionary<DayOfWeek, List<TradingSessionDto>>();
        // Sorting by start keeps each weekday's session list in chronological order.
        foreach (ProtoOAInterval interval in symbol.Schedule.OrderBy(x => x.StartSecond)) {
            // Intervals with zero or negative length are skipped.
            if (interval.EndSecond <= interval.StartSecond) continue;
            // Offsets count from the start of the week with day 0 as Sunday. For example, 90000 s
            // gives day 1 (Monday) and a start of 3600 s (01:00). A session that crosses midnight
            // stays under its start day with its full length.
            DayOfWeek day = (DayOfWeek)(int)((interval.StartSecond / 86_400u) % 7u);
            if (!week.TryGetValue(day, out List<TradingSessionDto>? sessions)) week[day] = sessions = new();
            sessions.Add(new() {
                Start = TimeOnly.FromTimeSpan(TimeSpan.FromSeconds(interval.StartSecond % 86_400u)),
                Length = TimeSpan.FromSeconds(interval.EndSecond - interval.StartSecond),
            });
        }
        var days = new Dictionary<DateOnly, IReadOnlyList<TradingSessionDto>>();
        foreach (ProtoOAHoliday holiday in symbol.Holiday) {
            // HolidayDate is a count of days since the Unix epoch.
            DateOnly date = DateOnly.FromDateTime(DateTime.UnixEpoch.AddDays(holiday.HolidayDate));
            // Recurring holidays are placed in the current and the next year. TryDate drops 29
            // February in non-leap years.
            IEnumerable<DateOnly> dates = holiday.IsRecurring
                ? new[] { today.Year, today.Year + 1 }.Select(year => TryDate(year, date.Month, date.Day)).OfType<DateOnly>()
                : [date];
            foreach (DateOnly item in dates) {
                List<TradingSessionDto> sessions = week.TryGetValue(item.DayOfWeek, out List<TradingSessionDto>? found) ? found : new();
                // A valid start/end window cuts only that span out of the weekday's sessions;
                // otherwise the whole date gets an empty list, meaning closed. A later holiday on
                // the same date overwrites an earlier one.
                days[item] = holiday.HasStartSecond && holiday.HasEndSecond && holiday.EndSecond > holiday.StartSecond
                    ? CutOut(sessions, TimeSpan.FromSeconds(holiday.StartSecond), TimeSpan.FromSeconds(holiday.EndSecond))
                    : new();
            }
        }
        return new() {
            Zone = TradingHoursHelpers.FindZone(symbol.HasScheduleTimeZone ? symbol.ScheduleTimeZone : null) ?? TimeZoneInfo.Utc,
            Week = week.ToDictionary(x => x.Key, x => (IReadOnlyList<TradingSessionDto>)x.Value),
            Days = days
        };
    }

    private static DateOnly? TryDate(int year, int month, int day)
        => day <= DateTime.DaysInMonth(year, month) ? new DateOnly(year, month, day) : null;

    private static List<TradingSessionDto> CutOut(IEnumerable<TradingSessionDto> sessions, TimeSpan from, TimeSpan to) {
        var result = new List<TradingSessionDto>();
        foreach (TradingSessionDto session in sessions) {
            TimeSpan start = session.Start.ToTimeSpan();
            TimeSpan end = start + session.Length;
            // Keeps the part before the holiday. Example: a 08:00 session of 10h with a
            // 12:00–14:00 cut yields 08:00 for 4h here, then 14:00 for 4h below.
            if (from > start) result.Add(new() { Start = session.Start, Length = (from < end ? from : end) - start });
            // An end at or past 24:00 means the holiday runs to the end of the day, so nothing
            // after it is kept.
            if (to < end && to < TimeSpan.FromDays(1)) {
                TimeSpan begin = to > start ? to : start;
                result.Add(new() { Start = TimeOnly.FromTimeSpan(begin), Length = end - begin });
            }
        }
        return result;
    }
}
