using System.Globalization;
using System.Text.RegularExpressions;

namespace IBKR.Net.Protocol;

/// <summary>
/// Incoming messages at server version 178, read by field position. A field past the end reads as
/// empty; an unset double (empty or double.MaxValue) reads as null where the record allows it.
/// </summary>
public static partial class Decoders
{
    public static IbkrNotice Error(string[] f) => new(Int(F(f, 2)), Int(F(f, 3)), F(f, 4));

    public static IReadOnlyList<string> ManagedAccounts(string[] f) =>
        F(f, 2).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    public static MarketDataTick? TickPrice(string[] f) =>
        new(Int(F(f, 3)), Price: DblOpt(F(f, 4)), Size: DecOpt(F(f, 5)));

    public static MarketDataTick? TickSize(string[] f) => new(Int(F(f, 3)), Size: DecOpt(F(f, 4)));

    public static MarketDataTick? TickGeneric(string[] f) => new(Int(F(f, 3)), Value: DblOpt(F(f, 4)));

    public static MarketDataTick? TickString(string[] f) => new(Int(F(f, 3)), StringValue: F(f, 4));

    /// <summary>-1 (prices) and -2 (greeks) mean "not computed".</summary>
    public static MarketDataTick? TickOptionComputation(string[] f) =>
        new(Int(F(f, 2)), Option: new OptionComputation(
            Computed(F(f, 4), -1), Computed(F(f, 5), -2), Computed(F(f, 6), -1), Computed(F(f, 7), -1),
            Computed(F(f, 8), -2), Computed(F(f, 9), -2), Computed(F(f, 10), -2), Computed(F(f, 11), -1)));

    public static IEnumerable<Bar> HistoricalData(string[] f)
    {
        var count = Int(F(f, 4));
        for (var i = 0; i < count; i++)
        {
            var at = 5 + i * 8;
            yield return new Bar(BarTime(F(f, at)), Dbl(F(f, at + 1)), Dbl(F(f, at + 2)), Dbl(F(f, at + 3)),
                Dbl(F(f, at + 4)), Dec(F(f, at + 5)), Dec(F(f, at + 6)), Int(F(f, at + 7)));
        }
    }

    public static Bar? RealTimeBar(string[] f) =>
        new(DateTimeOffset.FromUnixTimeSeconds(Long(F(f, 3))), Dbl(F(f, 4)), Dbl(F(f, 5)), Dbl(F(f, 6)),
            Dbl(F(f, 7)), Dec(F(f, 8)), Dec(F(f, 9)), Int(F(f, 10)));

    public static MarketDepthUpdate? MarketDepth(string[] f) =>
        new(Int(F(f, 3)), (MarketDepthOperation)Int(F(f, 4)), (MarketDepthSide)Int(F(f, 5)), Dbl(F(f, 6)), Dec(F(f, 7)));

    public static MarketDepthUpdate? MarketDepthL2(string[] f) =>
        new(Int(F(f, 3)), (MarketDepthOperation)Int(F(f, 5)), (MarketDepthSide)Int(F(f, 6)), Dbl(F(f, 7)),
            Dec(F(f, 8)), F(f, 4), F(f, 9) == "1");

    public static IReadOnlyList<MarketDepthExchange> MarketDepthExchanges(string[] f) =>
        [.. Enumerable.Range(0, Int(F(f, 1))).Select(i => 2 + i * 5).Select(at => new MarketDepthExchange(
            F(f, at), F(f, at + 1), F(f, at + 2), F(f, at + 3),
            F(f, at + 4) is "" or "2147483647" ? null : Int(F(f, at + 4))))];

    public static ContractDetails ContractData(string[] f)
    {
        var secIds = new Dictionary<string, string>();
        for (var i = 0; i < Int(F(f, 30)); i++)
        {
            secIds[F(f, 31 + i * 2)] = F(f, 32 + i * 2);
        }
        return new ContractDetails
        {
            Contract = new Contract
            {
                Symbol = F(f, 2),
                SecurityType = F(f, 3),
                LastTradeDateOrContractMonth = F(f, 4).Split(' ')[0],
                Strike = DblOpt(F(f, 5)),
                Right = F(f, 6),
                Exchange = F(f, 7),
                Currency = F(f, 8),
                LocalSymbol = F(f, 9),
                TradingClass = F(f, 11),
                ConId = Int(F(f, 12)),
                Multiplier = F(f, 14),
                PrimaryExchange = F(f, 20),
            },
            MarketName = F(f, 10),
            MinTick = Dbl(F(f, 13)),
            ValidExchanges = F(f, 16),
            UnderlyingConId = Int(F(f, 18)),
            LongName = Unescape(F(f, 19)),
            ContractMonth = F(f, 21),
            Industry = Unescape(F(f, 22)),
            Category = Unescape(F(f, 23)),
            Subcategory = Unescape(F(f, 24)),
            TimeZoneId = F(f, 25),
            TradingHours = F(f, 26),
            LiquidHours = F(f, 27),
            SecurityIds = secIds,
        };
    }

    public static OptionChainParameters SecDefOptParams(string[] f)
    {
        var expirations = Int(F(f, 6));
        var strikesAt = 7 + expirations;
        return new OptionChainParameters(F(f, 2), Int(F(f, 3)), F(f, 4), F(f, 5),
            [.. Enumerable.Range(7, expirations).Select(i => F(f, i))],
            [.. Enumerable.Range(strikesAt + 1, Int(F(f, strikesAt))).Select(i => Dbl(F(f, i)))]);
    }

    /// <summary>The 11 contract fields (conId .. tradingClass, no primary exchange) from position <paramref name="at"/>.</summary>
    private static Contract ContractAt(string[] f, int at) => new()
    {
        ConId = Int(F(f, at)),
        Symbol = F(f, at + 1),
        SecurityType = F(f, at + 2),
        LastTradeDateOrContractMonth = F(f, at + 3),
        Strike = DblOpt(F(f, at + 4)),
        Right = F(f, at + 5),
        Multiplier = F(f, at + 6),
        Exchange = F(f, at + 7),
        Currency = F(f, at + 8),
        LocalSymbol = F(f, at + 9),
        TradingClass = F(f, at + 10),
    };

    public static Position Position(string[] f) =>
        new(F(f, 2), ContractAt(f, 3), Dec(F(f, 14)), Dbl(F(f, 15)));

    public static AccountValue? AccountSummary(string[] f) => new(F(f, 3), F(f, 4), F(f, 5), F(f, 6));

    public static AccountPnl? Pnl(string[] f) => new(DblOpt(F(f, 2)), DblOpt(F(f, 3)), DblOpt(F(f, 4)));

    public static PositionPnl? PnlSingle(string[] f) =>
        new(Dec(F(f, 2)), DblOpt(F(f, 3)), DblOpt(F(f, 4)), DblOpt(F(f, 5)), DblOpt(F(f, 6)));

    public static IReadOnlyList<NewsProvider> NewsProviders(string[] f) =>
        [.. Enumerable.Range(0, Int(F(f, 1))).Select(i => new NewsProvider(F(f, 2 + i * 2), F(f, 3 + i * 2)))];

    /// <summary>A leading "{...}" block of the headline is the provider's extra data.</summary>
    public static NewsHeadline HistoricalNews(string[] f)
    {
        var headline = F(f, 5);
        var extra = "";
        if (headline.StartsWith('{') && headline.IndexOf('}') is var end and > 0)
        {
            extra = headline[..(end + 1)];
            headline = headline[(end + 1)..];
        }
        var time = DateTime.TryParse(F(f, 2), CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed)
            ? new DateTimeOffset(parsed, TimeSpan.Zero)
            : DateTimeOffset.MinValue;
        return new NewsHeadline(time, F(f, 3), F(f, 4), headline, extra);
    }

    public static bool HistoricalNewsEnd(string[] f) => F(f, 2) == "1";

    public static NewsArticle NewsArticle(string[] f) => new((NewsArticleType)Int(F(f, 2)), F(f, 3));

    public static NewsHeadline? TickNews(string[] f) =>
        new(DateTimeOffset.FromUnixTimeMilliseconds(Long(F(f, 2))), F(f, 3), F(f, 4), F(f, 5), F(f, 6));

    public static TickByTick TickByTick(string[] f)
    {
        var type = (TickByTickType)Int(F(f, 2));
        var tick = new TickByTick(type, DateTimeOffset.FromUnixTimeSeconds(Long(F(f, 3))));
        return type switch
        {
            TickByTickType.Last or TickByTickType.AllLast => tick with
            {
                Price = Dbl(F(f, 4)), Size = Dec(F(f, 5)), PastLimit = Bit(F(f, 6), 0), Unreported = Bit(F(f, 6), 1),
                Exchange = F(f, 7), SpecialConditions = F(f, 8),
            },
            TickByTickType.BidAsk => tick with
            {
                BidPrice = Dbl(F(f, 4)), AskPrice = Dbl(F(f, 5)), BidSize = Dec(F(f, 6)), AskSize = Dec(F(f, 7)),
                BidPastLow = Bit(F(f, 8), 0), AskPastHigh = Bit(F(f, 8), 1),
            },
            _ => tick with { Price = Dbl(F(f, 4)) },
        };
    }

    public static IEnumerable<TickByTick> HistoricalTicksLast(string[] f, TickByTickType type) =>
        Enumerable.Range(0, Int(F(f, 2))).Select(i => 3 + i * 6).Select(at =>
            new TickByTick(type, DateTimeOffset.FromUnixTimeSeconds(Long(F(f, at))))
            {
                PastLimit = Bit(F(f, at + 1), 0), Unreported = Bit(F(f, at + 1), 1), Price = Dbl(F(f, at + 2)),
                Size = Dec(F(f, at + 3)), Exchange = F(f, at + 4), SpecialConditions = F(f, at + 5), IsHistorical = true,
            }).ToList();

    public static IEnumerable<TickByTick> HistoricalTicksBidAsk(string[] f) =>
        Enumerable.Range(0, Int(F(f, 2))).Select(i => 3 + i * 6).Select(at =>
            new TickByTick(TickByTickType.BidAsk, DateTimeOffset.FromUnixTimeSeconds(Long(F(f, at))))
            {
                AskPastHigh = Bit(F(f, at + 1), 0), BidPastLow = Bit(F(f, at + 1), 1), BidPrice = Dbl(F(f, at + 2)),
                AskPrice = Dbl(F(f, at + 3)), BidSize = Dec(F(f, at + 4)), AskSize = Dec(F(f, at + 5)), IsHistorical = true,
            }).ToList();

    public static IEnumerable<TickByTick> HistoricalTicksMidPoint(string[] f) =>
        Enumerable.Range(0, Int(F(f, 2))).Select(i => 3 + i * 4).Select(at =>
            new TickByTick(TickByTickType.MidPoint, DateTimeOffset.FromUnixTimeSeconds(Long(F(f, at))))
            {
                Price = Dbl(F(f, at + 2)), Size = Dec(F(f, at + 3)), IsHistorical = true,
            }).ToList();

    public static string WshData(string[] f) => F(f, 2);

    public static OrderStatus OrderStatus(string[] f) =>
        new(Int(F(f, 1)), F(f, 2), Dec(F(f, 3)), Dec(F(f, 4)), Dbl(F(f, 5)), Long(F(f, 6)), Int(F(f, 7)),
            Dbl(F(f, 8)), Int(F(f, 9)), F(f, 10), DblOpt(F(f, 11)));

    public static Execution ExecutionDetails(string[] f) =>
        new(F(f, 14), Int(F(f, 2)), Int(F(f, 22)), Long(F(f, 21)), ContractAt(f, 3), F(f, 16), F(f, 17), F(f, 18), Dec(F(f, 19)), Dbl(F(f, 20)), Dec(F(f, 24)), Dbl(F(f, 25)), F(f, 26))
        {
            TimeText = F(f, 15),
            Time = ExecutionTime(F(f, 15)),
        };

    public static CommissionReport CommissionReport(string[] f) =>
        new(F(f, 2), Dbl(F(f, 3)), F(f, 4), DblOpt(F(f, 5)));

    /// <summary>
    /// openOrder in the v178 order: the fixed block up to the volatility fields, then the variable
    /// blocks walked by count until the order state and, later, cashQty.
    /// </summary>
    public static OpenOrder OpenOrder(string[] f)
    {
        var contract = ContractAt(f, 2);
        var orderType = F(f, 15);
        // [59] volatility, volatilityType, deltaNeutralOrderType, deltaNeutralAuxPrice
        var at = 63;
        if (F(f, 61).Length > 0)
        {
            at += 8;                                          // delta-neutral conId .. designatedLocation
        }
        at += 2 + 2 + 2 + 1;                                  // continuousUpdate, referencePriceType, trail, basis points, comboLegsDescrip
        at += 1 + Int(F(f, at)) * 8;                          // combo legs
        at += 1 + Int(F(f, at));                              // order combo leg prices
        at += 1 + Int(F(f, at)) * 2;                          // smart combo routing params
        var increment = DblOpt(F(f, at + 2));
        at += 3 + (increment > 0 ? 7 : 0);                    // scale order params
        at += F(f, at).Length > 0 ? 2 : 1;                    // hedgeType, hedgeParam
        at += 1 + 2 + 1;                                      // optOutSmartRouting, clearing account/intent, notHeld
        at += F(f, at) == "1" ? 4 : 1;                        // delta-neutral contract
        at += F(f, at).Length > 0 ? 2 + Int(F(f, at + 1)) * 2 : 1; // algo strategy and params
        at += 2;                                              // solicited, whatIf
        var status = F(f, at);
        at += 1 + 14 + 2;                                     // status, margins and commissions, randomize flags
        if (orderType == "PEG BENCH")
        {
            at += 5;
        }
        var conditions = Int(F(f, at++));
        for (var i = 0; i < conditions; i++)
        {
            at += 1 + Int(F(f, at)) switch { 1 => 6, 3 or 4 => 3, 5 => 4, _ => 5 };
        }
        at += (conditions > 0 ? 2 : 0) + 8 + 3;               // condition flags, adjusted order fields, soft dollar tier

        var order = new Order
        {
            Action = F(f, 13),
            Quantity = Dec(F(f, 14)),
            OrderType = orderType,
            LimitPrice = DblOpt(F(f, 16)),
            AuxPrice = DblOpt(F(f, 17)),
            TimeInForce = F(f, 18),
            Account = F(f, 20),
            OutsideRegularHours = F(f, 26) == "1",
            CashQuantity = DblOpt(F(f, at)),
        };
        return new OpenOrder(Int(F(f, 1)), Int(F(f, 24)), Long(F(f, 25)), contract, order, status, 0m, order.Quantity);
    }

    private static string F(string[] f, int index) => index < f.Length ? f[index] : "";

    private static int Int(string s) => s.Length == 0 ? 0 : int.Parse(s, CultureInfo.InvariantCulture);

    private static long Long(string s) => s.Length == 0 ? 0 : long.Parse(s, CultureInfo.InvariantCulture);

    private static double Dbl(string s) => DblOpt(s) ?? 0d;

    private static double? DblOpt(string s) =>
        double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && v != double.MaxValue ? v : null;

    private static decimal Dec(string s) => DecOpt(s) ?? 0m;

    private static decimal? DecOpt(string s) =>
        decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;

    private static double? Computed(string s, double notComputed) => DblOpt(s) is { } v && v != notComputed ? v : null;

    private static bool Bit(string mask, int bit) => (Int(mask) & (1 << bit)) != 0;

    /// <summary>"yyyyMMdd" for daily and longer bars, else epoch seconds.</summary>
    private static DateTimeOffset BarTime(string s) =>
        s.Length == 8
            ? new DateTimeOffset(DateTime.ParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture), TimeSpan.Zero)
            : DateTimeOffset.FromUnixTimeSeconds(Long(s));

    /// <summary>"yyyyMMdd HH:mm:ss zone"; null when the zone is unknown here.</summary>
    private static DateTimeOffset? ExecutionTime(string s)
    {
        var parts = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2 || !DateTime.TryParseExact(parts[0] + " " + parts[1], "yyyyMMdd HH:mm:ss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var local))
        {
            return null;
        }
        if (parts.Length == 2)
        {
            return new DateTimeOffset(local, TimeSpan.Zero);
        }
        return TimeZoneInfo.TryFindSystemTimeZoneById(parts[2], out var zone)
            ? new DateTimeOffset(local, zone.GetUtcOffset(local))
            : null;
    }

    private static string Unescape(string s) =>
        UnicodeEscape().Replace(s, m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());

    [GeneratedRegex(@"\\u([0-9a-fA-F]{4})")]
    private static partial Regex UnicodeEscape();
}
