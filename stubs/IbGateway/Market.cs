// Stand-in for the IB Gateway: the simulated market. Symbols come from symbols.json, prices are a
// seeded function of symbol and time (past bars the same on every request), options are made around the underlying's price (Black-Scholes).
using System.Globalization;
using System.Text.Json;

namespace IbGateway;

/// <summary>
/// Builds a market from the instrument list, where nothing comes from exchange data. The
/// constructor gives each instrument a seed made from its symbol, security type and currency. From
/// that seed it sets the day's close, open, high, low and volume. Step then moves every price to
/// the current time under the lock and widens high and low. Look turns an instrument into last,
/// bid, ask and day values; for an option these come from Black-Scholes on the underlying. Find
/// matches a query by id or by its fields. Options are made on request and cached under an id
/// hashed from underlying, expiry, strike and right. Bars and Ticks build their history from the
/// same price function.
/// </summary>
internal sealed class Instrument
{
    public int ConId;
    public string Symbol = "", SecType = "", Exchange = "SMART", PrimaryExchange = "", Currency = "USD", LocalSymbol = "",
        TradingClass = "", LongName = "", Industry = "", Category = "", Subcategory = "", LastTradeDate = "", Multiplier = "",
        TimeZoneId = "US/Eastern";
    public double MinTick = 0.01, Vol = 0.25, Price;
    public double Strike;
    public string Right = "";
    public Instrument? Underlying;
    public double Open, High, Low, Close, Base;
    public decimal Volume;
    public int Seed;
    public Random Rng = new(0);

    public double Mult => double.TryParse(Multiplier, CultureInfo.InvariantCulture, out var m) && m > 0 ? m : 1;
    public bool IsDaily24h => SecType is "CASH" or "FUT";
}

/// <summary>The 12 contract fields a request carries.</summary>
internal sealed record Query(int ConId, string Symbol, string SecType, string LastTradeDate, double Strike, string Right,
    string Multiplier, string Exchange, string PrimaryExchange, string Currency, string LocalSymbol, string TradingClass)
{
    public static Query Read(string[] f, int at) => new(Wire.Int(f, at), Wire.Str(f, at + 1), Wire.Str(f, at + 2), Wire.Str(f, at + 3),
        Wire.Dbl(f, at + 4), Wire.Str(f, at + 5), Wire.Str(f, at + 6), Wire.Str(f, at + 7), Wire.Str(f, at + 8), Wire.Str(f, at + 9),
        Wire.Str(f, at + 10), Wire.Str(f, at + 11));
}

internal sealed class Market
{
    private const double Year = 365 * 86400.0;
    private static readonly double[] Scales = [1, 10, 60, 600, 3600, 6 * 3600, 86400, 7 * 86400, 30 * 86400, 120 * 86400, Year];
    private readonly object _lock = new();
    private readonly Dictionary<int, Instrument> _byConId = [];
    public IReadOnlyList<Instrument> Listed { get; }

    public Market(string file, int seed)
    {
        var options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
        Listed = JsonSerializer.Deserialize<List<Instrument>>(File.ReadAllText(file), options) ?? [];
        foreach (var i in Listed)
        {
            i.Rng = new Random(i.Seed = seed ^ Hash(i.Symbol + i.SecType + i.Currency));
            i.Base = i.Price;
            i.Close = PriceAt(i, DateTime.UtcNow.Date);
            i.Price = PriceAt(i, DateTime.UtcNow);
            i.Open = Round(i, i.Price * (1 + 0.004 * Gauss(i.Rng)));
            i.High = Math.Max(i.Open, i.Price);
            i.Low = Math.Min(i.Open, i.Price);
            i.Volume = i.SecType == "IND" ? 0 : i.Rng.Next(100_000, 2_000_000);
            _byConId[i.ConId] = i;
        }
    }

    public static int Hash(string s)
    {
        unchecked
        {
            var h = 17;
            foreach (var c in s) h = h * 31 + c;
            return h & 0x7fffffff;
        }
    }

    public static double Gauss(Random r) =>
        Math.Sqrt(-2 * Math.Log(1 - r.NextDouble())) * Math.Cos(2 * Math.PI * r.NextDouble());

    public static double Round(Instrument i, double price) => Math.Round(Math.Round(price / i.MinTick) * i.MinTick, 8);

    /// <summary>The price at a time, the same on every call: the listed price moved by seeded swings from a second to a
    /// year long (those under an hour three times a real market's); an option's is its value on its underlying's price then.</summary>
    public static double PriceAt(Instrument i, DateTime time) => i.Underlying is { } u ? Greeks(i, PriceAt(u, time), time).Price
        : Math.Max(i.MinTick, Round(i, i.Base * Math.Exp(Scales.Sum(s => i.Vol * Math.Sqrt(s / Year / 2) * (s < 3600 ? 3 : 1) * Swing(i.Seed, s, (time - DateTime.UnixEpoch).TotalSeconds / s)))));

    /// <summary>Seeded noise at each whole step of <paramref name="x"/>, joined by straight lines.</summary>
    private static double Swing(int seed, double scale, double x) =>
        double.Lerp(Gauss(new Random(Hash($"{seed}|{scale}|{Math.Floor(x)}"))), Gauss(new Random(Hash($"{seed}|{scale}|{Math.Floor(x) + 1}"))), x - Math.Floor(x));

    public void Step()
    {
        lock (_lock)
        {
            foreach (var i in Listed)
            {
                i.Price = PriceAt(i, DateTime.UtcNow);
                i.High = Math.Max(i.High, i.Price);
                i.Low = Math.Min(i.Low, i.Price);
                if (i.SecType != "IND" && i.Rng.NextDouble() < 0.3) i.Volume += i.Rng.Next(1, 20) * 100;
            }
        }
    }

    /// <summary>A consistent view of one instrument: last, bid, ask and the day's values.</summary>
    public Snapshot Look(Instrument i)
    {
        lock (_lock)
        {
            var last = i.Underlying is null ? i.Price : Greeks(i).Price;
            var half = i.Underlying is null ? Math.Max(i.MinTick, last * 0.0001) : Math.Max(0.01, last * 0.02);
            var bid = Math.Max(i.MinTick, Round(i, last - half));
            var ask = Round(i, Math.Max(last + half, bid + i.MinTick));
            var u = i.Underlying ?? i;
            var scale = i.Underlying is null ? 1 : last / Math.Max(i.MinTick, Greeks(i, u.Close).Price);
            return new Snapshot(last, bid, ask, 100 * (1 + (int)(i.Rng.NextDouble() * 9)), 100 * (1 + (int)(i.Rng.NextDouble() * 9)),
                i.Underlying is null ? i.Open : last, i.Underlying is null ? i.High : Round(i, last * 1.05),
                i.Underlying is null ? i.Low : Round(i, last * 0.95), i.Underlying is null ? i.Close : Round(i, last / scale),
                i.Underlying is null ? i.Volume : (decimal)(Hash(i.LocalSymbol) % 5000), u.Volume);
        }
    }

    public Instrument? ByConId(int conId)
    {
        lock (_lock) return _byConId.GetValueOrDefault(conId);
    }

    public List<Instrument> Find(Query q)
    {
        if (q.ConId > 0) return ByConId(q.ConId) is { } byId ? [byId] : [];
        if (q.SecType is "OPT" or "FOP") return FindOptions(q);
        return Listed.Where(i =>
                (q.Symbol != "" ? Eq(i.Symbol, q.Symbol) || Eq(i.LocalSymbol, q.Symbol) : q.LocalSymbol != "" && Eq(i.LocalSymbol, q.LocalSymbol))
                && (q.SecType == "" || Eq(i.SecType, q.SecType))
                && (q.Currency == "" || Eq(i.Currency, q.Currency))
                && (q.Exchange is "" or "SMART" || Eq(i.Exchange, q.Exchange) || Eq(i.PrimaryExchange, q.Exchange))
                && (q.LastTradeDate == "" || i.LastTradeDate.StartsWith(q.LastTradeDate, StringComparison.Ordinal)))
            .ToList();
    }

    private static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public Instrument? Underlying(string symbol, int conId) =>
        (conId > 0 ? ByConId(conId) : null)
        ?? Listed.FirstOrDefault(i => i.SecType is "STK" or "IND" && Eq(i.Symbol, symbol));

    private List<Instrument> FindOptions(Query q)
    {
        var u = Underlying(q.Symbol, 0) ?? Underlying(q.TradingClass, 0);
        if (u is null) return [];
        var rights = q.Right.ToUpperInvariant() switch { "C" or "CALL" => new[] { "C" }, "P" or "PUT" => ["P"], _ => ["C", "P"] };
        var strikes = q.Strike > 0 ? [q.Strike] : Strikes(u);
        return [.. from e in Expirations(u).Where(e => e.ToString("yyyyMMdd", CultureInfo.InvariantCulture).StartsWith(q.LastTradeDate, StringComparison.Ordinal))
                   from k in strikes
                   from r in rights
                   select Option(u, e, k, r)];
    }

    /// <summary>
    /// Expiries here follow one fixed pattern: the next eight Fridays and the third Friday of each
    /// of the next six months, with no holiday shift. The real gateway instead reports the expiries
    /// the exchange lists.
    /// </summary>
    public List<DateOnly> Expirations(Instrument u)
    {
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var friday = today.AddDays(((int)DayOfWeek.Friday - (int)today.DayOfWeek + 7) % 7);
        var list = Enumerable.Range(0, 8).Select(w => friday.AddDays(7 * w)).ToList();
        for (var m = 1; m <= 6; m++)
        {
            var first = new DateOnly(today.Year, today.Month, 1).AddMonths(m);
            list.Add(first.AddDays(((int)DayOfWeek.Friday - (int)first.DayOfWeek + 7) % 7 + 14));
        }
        return [.. list.Distinct().Order()];
    }

    public static double StrikeStep(double price) => price switch { < 25 => 0.5, < 100 => 1, < 250 => 2.5, < 1000 => 5, _ => 25 };

    /// <summary>
    /// The chain is always up to 41 strikes centred on the close, at a step chosen by price band.
    /// It is not an exchange-listed chain as the real gateway returns.
    /// </summary>
    public List<double> Strikes(Instrument u)
    {
        var step = StrikeStep(u.Close);
        var center = Math.Round(u.Close / step) * step;
        return [.. Enumerable.Range(-20, 41).Select(n => Math.Round(center + n * step, 4)).Where(k => k > 0)];
    }

    public Instrument Option(Instrument u, DateOnly expiry, double strike, string right)
    {
        var conId = 0x40000000 | Hash($"{u.ConId}|{expiry.DayNumber}|{strike.ToString(CultureInfo.InvariantCulture)}|{right}") & 0x3fffffff;
        lock (_lock)
        {
            if (_byConId.TryGetValue(conId, out var known)) return known;
            var o = new Instrument
            {
                ConId = conId, Symbol = u.Symbol, SecType = "OPT", Exchange = "SMART", Currency = u.Currency,
                LastTradeDate = expiry.ToString("yyyyMMdd", CultureInfo.InvariantCulture), Strike = strike, Right = right,
                Multiplier = "100", TradingClass = u.Symbol, LongName = u.LongName, MinTick = 0.01, Vol = u.Vol, Underlying = u,
                LocalSymbol = $"{u.Symbol,-6}{expiry:yyMMdd}{right}{(long)Math.Round(strike * 1000):D8}", Rng = new Random(conId),
            };
            _byConId[conId] = o;
            return o;
        }
    }

    public readonly record struct Greek(double ImpliedVol, double Delta, double Price, double Gamma, double Vega, double Theta, double UnderPrice);

    /// <summary>Black-Scholes values, with a small volatility smile.</summary>
    public static Greek Greeks(Instrument o, double? under = null, DateTime? at = null)
    {
        var u = o.Underlying!;
        var s = under ?? u.Price;
        var expiry = DateTime.ParseExact(o.LastTradeDate, "yyyyMMdd", CultureInfo.InvariantCulture).AddHours(21);
        var t = Math.Max((expiry - (at ?? DateTime.UtcNow)).TotalSeconds / Year, 1 / 365.0 / 24);
        var vol = u.Vol * (1 + 0.8 * Math.Abs(Math.Log(o.Strike / s)));
        const double r = 0.04;
        var d1 = (Math.Log(s / o.Strike) + (r + vol * vol / 2) * t) / (vol * Math.Sqrt(t));
        var d2 = d1 - vol * Math.Sqrt(t);
        var pdf = Math.Exp(-d1 * d1 / 2) / Math.Sqrt(2 * Math.PI);
        var call = o.Right == "C";
        var price = call
            ? s * Cdf(d1) - o.Strike * Math.Exp(-r * t) * Cdf(d2)
            : o.Strike * Math.Exp(-r * t) * Cdf(-d2) - s * Cdf(-d1);
        var theta = (-s * pdf * vol / (2 * Math.Sqrt(t)) - (call ? 1 : -1) * r * o.Strike * Math.Exp(-r * t) * Cdf(call ? d2 : -d2)) / 365;
        return new Greek(vol, call ? Cdf(d1) : Cdf(d1) - 1, Math.Max(0.01, Math.Round(price, 2)), pdf / (s * vol * Math.Sqrt(t)),
            s * pdf * Math.Sqrt(t) / 100, theta, s);
    }

    private static double Cdf(double x)
    {
        var t = 1 / (1 + 0.2316419 * Math.Abs(x));
        var d = 0.3989423 * Math.Exp(-x * x / 2);
        var p = d * t * (0.3193815 + t * (-0.3565638 + t * (1.781478 + t * (-1.821256 + t * 1.330274))));
        return x > 0 ? 1 - p : p;
    }

    public static (double Seconds, bool Daily)? BarSize(string text)
    {
        var parts = text.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2 || !int.TryParse(parts[0], CultureInfo.InvariantCulture, out var n) || n <= 0) return null;
        double? unit = parts[1].TrimEnd('s') switch { "sec" => 1, "min" => 60, "hour" => 3600, "day" => 86400, "week" => 7 * 86400, "month" => 30 * 86400, _ => null };
        return unit is { } u ? (n * u, n * u >= 86400) : null;
    }

    public static double? Duration(string text)
    {
        var parts = text.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2 || !int.TryParse(parts[0], CultureInfo.InvariantCulture, out var n) || n <= 0) return null;
        double? unit = parts[1].ToUpperInvariant() switch { "S" => 1, "D" => 86400, "W" => 7 * 86400, "M" => 30 * 86400, "Y" => Year, _ => null };
        return unit * n;
    }

    /// <summary>"yyyyMMdd-HH:mm:ss", "yyyyMMdd HH:mm:ss [zone]" (taken as UTC) or "" (now).</summary>
    public static DateTime? ParseTime(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return DateTime.UtcNow;
        var core = text.Trim().Replace('-', ' ');
        core = string.Join(' ', core.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2));
        return DateTime.TryParseExact(core, ["yyyyMMdd HH:mm:ss", "yyyyMMdd"], CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t) ? t : null;
    }

    public readonly record struct Bar(DateTime Time, double Open, double High, double Low, double Close, decimal Volume, double Wap, int Count);

    /// <summary>Bars ending at <paramref name="end"/>, from the prices at their start and end (the bar still open closing at the
    /// current price); weekends skipped for daily bars.</summary>
    public List<Bar> Bars(Instrument i, DateTime end, double durationSeconds, double barSeconds, bool daily)
    {
        var snap = Look(i);
        var sigma = i.Vol * Math.Sqrt(barSeconds / Year) * (daily ? 1 : 3);
        var bucket = daily ? end.Date : DateTime.UnixEpoch.AddSeconds(Math.Floor((end - DateTime.UnixEpoch).TotalSeconds / barSeconds) * barSeconds);
        var start = end.AddSeconds(-durationSeconds);
        var bars = new List<Bar>();
        for (var t = bucket; t >= start && bars.Count < 20000; t = t.AddSeconds(-barSeconds))
        {
            if (daily && barSeconds < 7 * 86400 && t.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) continue;
            var rng = new Random(Hash($"{i.ConId}|{barSeconds}|{t.Ticks}"));
            var (open, close) = (PriceAt(i, t), t.AddSeconds(barSeconds) > DateTime.UtcNow ? snap.Last : PriceAt(i, t.AddSeconds(barSeconds)));
            var high = Round(i, Math.Max(open, close) * (1 + Math.Abs(Gauss(rng)) * sigma / 2));
            var low = Round(i, Math.Min(open, close) * (1 - Math.Abs(Gauss(rng)) * sigma / 2));
            var volume = i.SecType is "IND" or "CASH" ? 0 : (decimal)Math.Round((Hash(i.Symbol) % 1_900_000 + 100_000) * barSeconds / 23400 * (0.5 + rng.NextDouble()));
            bars.Add(new Bar(t, open, high, low, close, volume, Round(i, (open + high + low + close) / 4), (int)(volume / 100) + 1));
        }
        bars.Reverse();
        return bars;
    }

    public readonly record struct Tick(DateTime Time, double Price, double Bid, double Ask, int Size);

    /// <summary>Ticks one to four seconds apart, ending at <paramref name="end"/> or starting at <paramref name="start"/>.</summary>
    public List<Tick> Ticks(Instrument i, DateTime? start, DateTime end, int count)
    {
        var snap = Look(i);
        var rng = new Random(Hash($"{i.ConId}|{(start ?? end).Ticks}"));
        var spread = snap.Ask - snap.Bid;
        var price = snap.Last;
        var time = start ?? end;
        var ticks = new List<Tick>();
        for (var n = 0; n < count; n++)
        {
            price = Math.Max(i.MinTick, Round(i, price + i.MinTick * Math.Round(Gauss(rng))));
            ticks.Add(new Tick(time, price, Round(i, price - spread / 2), Round(i, price + spread / 2), 100 * rng.Next(1, 10)));
            time = time.AddSeconds((start is null ? -1 : 1) * rng.Next(1, 5));
        }
        if (start is null) ticks.Reverse();
        return ticks;
    }

    /// <summary>Seven days of sessions in the instrument's own zone, as IB writes them.</summary>
    public static string Hours(Instrument i, bool liquid)
    {
        var today = DateTime.UtcNow.Date;
        return string.Join(';', Enumerable.Range(0, 7).Select(n =>
        {
            var d = today.AddDays(n);
            var day = d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // Only weekends are closed here and every weekday gets the same session. Holidays and
            // early closes, which the real gateway shows in its hours, never appear.
            if (d.DayOfWeek is DayOfWeek.Saturday || d.DayOfWeek is DayOfWeek.Sunday && !i.IsDaily24h) return $"{day}:CLOSED";
            if (i.IsDaily24h) return $"{d.AddDays(-1):yyyyMMdd}:1700-{day}:1600";
            return liquid || i.SecType != "STK" ? $"{day}:0930-{day}:1600" : $"{day}:0400-{day}:2000";
        }));
    }
}

internal readonly record struct Snapshot(double Last, double Bid, double Ask, int BidSize, int AskSize, double Open, double High,
    double Low, double Close, decimal Volume, decimal DayVolume);
