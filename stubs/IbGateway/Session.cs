// Stand-in for the IB Gateway: one client connection. Handshake, request dispatch, contract details,
// quotes, bars, ticks and market depth; orders and account requests go to Broker, news and WSH to News.
using System.Globalization;
using System.Net.Sockets;

namespace IbGateway;

internal sealed partial class Session
{
    private const int MaxDepth = 3;
    private readonly Server _server;
    private readonly TcpClient _tcp;
    private readonly NetworkStream _net;
    private readonly object _write = new();
    private readonly CancellationTokenSource _closed;
    private readonly Dictionary<int, CancellationTokenSource> _streams = [];
    private readonly HashSet<int> _depth = [];
    private int _marketDataType = 1;
    private bool _registered;

    public int ClientId { get; private set; } = -1;
    public bool WantsPositions { get; set; }
    public bool IsOpen => !_closed.IsCancellationRequested;

    public Session(Server server, TcpClient tcp, CancellationToken stop)
    {
        _server = server;
        _tcp = tcp;
        _tcp.NoDelay = true;
        _net = tcp.GetStream();
        _closed = CancellationTokenSource.CreateLinkedTokenSource(stop);
    }

    private Market Market => _server.Market;
    private Broker Broker => _server.Broker;

    public async Task RunAsync()
    {
        try
        {
            var api = await Wire.ReadExactAsync(_net, 4, _closed.Token);
            var hello = api is [(byte)'A', (byte)'P', (byte)'I', 0] ? await Wire.ReadFrameAsync(_net, _closed.Token) : null;
            if (hello is null) return;
            var range = hello.Trim('\0').TrimStart('v').Split("..");
            var max = range.Length == 2 && int.TryParse(range[1], CultureInfo.InvariantCulture, out var m) ? m : Server.Version;
            // The connection time is always sent in UTC, whereas the real gateway reports it in
            // its own local time zone.
            Send(Math.Min(max, Server.Version), DateTime.UtcNow.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC");
            while (await Wire.ReadFrameAsync(_net, _closed.Token) is { } frame)
            {
                var fields = frame.Split('\0');
                if (fields.Length > 1 && fields[^1] == "") fields = fields[..^1];
                try
                {
                    Handle(fields);
                }
                catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException or InvalidOperationException)
                {
                    Console.Error.WriteLine($"client {ClientId}: bad request {string.Join('|', fields)}: {e.Message}");
                    Error(-1, 320, "Error reading request: " + e.Message);
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or OperationCanceledException or ObjectDisposedException)
        {
        }
        finally
        {
            Close();
        }
    }

    private void Close()
    {
        _closed.Cancel();
        if (_registered)
        {
            _registered = false;
            _server.Unregister(this);
            Console.WriteLine($"client {ClientId} disconnected");
        }
        _tcp.Dispose();
    }

    public void Send(params object?[] fields)
    {
        if (!IsOpen) return;
        var frame = Wire.Frame(fields.Select(Wire.Format));
        try
        {
            lock (_write) _net.Write(frame);
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException)
        {
            _closed.Cancel();
        }
    }

    public void Error(int id, int code, string message) => Send(4, 2, id, code, message, "");

    private void Handle(string[] f)
    {
        if (ClientId < 0 && f[0] != "71") return;
        switch (f[0])
        {
            case "71": StartApi(Wire.Int(f, 2)); break;
            case "49": Send(49, 1, DateTimeOffset.UtcNow.ToUnixTimeSeconds()); break;
            case "59": _marketDataType = Math.Clamp(Wire.Int(f, 2), 1, 4); break;
            case "9": ContractDetails(Wire.Int(f, 2), Query.Read(f, 3)); break;
            case "1": MarketData(Wire.Int(f, 2), Query.Read(f, 3), Wire.Str(f, 16), Wire.Bool(f, 17)); break;
            case "2" or "51" or "93" or "95" or "101" or "103": Cancel(Wire.Int(f, f[0] is "2" or "51" ? 2 : 1)); break;
            case "98": Cancel(Wire.Int(f, 1)); break;
            case "20": HistoricalData(Wire.Int(f, 1), Query.Read(f, 2), Wire.Str(f, 15), Wire.Str(f, 16), Wire.Str(f, 17), Wire.Str(f, 19)); break;
            case "50": RealTimeBars(Wire.Int(f, 2), Query.Read(f, 3)); break;
            case "96": HistoricalTicks(Wire.Int(f, 1), Query.Read(f, 2), Wire.Str(f, 15), Wire.Str(f, 16), Wire.Int(f, 17), Wire.Str(f, 18)); break;
            case "97": TickByTick(Wire.Int(f, 1), Query.Read(f, 2), Wire.Str(f, 14), Wire.Int(f, 15)); break;
            case "10": MarketDepth(Wire.Int(f, 2), Query.Read(f, 3), Wire.Int(f, 15), Wire.Bool(f, 16)); break;
            case "11":
                lock (_depth) _depth.Remove(Wire.Int(f, 2));
                Cancel(Wire.Int(f, 2));
                break;
            case "82":
                Send(80, 4, "NASDAQ", "STK", "", "Deep2", Wire.UnsetInt, "ARCA", "STK", "", "Deep", Wire.UnsetInt,
                    "CME", "FUT", "", "Deep2", Wire.UnsetInt, "IDEALPRO", "CASH", "", "Deep", Wire.UnsetInt);
                break;
            case "78": OptionParams(Wire.Int(f, 1), Wire.Str(f, 2), Wire.Int(f, 5)); break;
            case "3": Broker.Place(this, f); break;
            case "4": Broker.Cancel(this, Wire.Int(f, 2)); break;
            case "16": Broker.SendOpenOrders(this); break;
            case "7": Broker.SendExecutions(this, Wire.Int(f, 2), Wire.Int(f, 3), Wire.Str(f, 4), Wire.Str(f, 6), Wire.Str(f, 7), Wire.Str(f, 9)); break;
            case "61":
                WantsPositions = true;
                Broker.SendPositions(this);
                break;
            case "64": WantsPositions = false; break;
            case "62": AccountSummary(Wire.Int(f, 2), Wire.Str(f, 4)); break;
            case "63": Cancel(Wire.Int(f, 2)); break;
            case "92": Stream(Wire.Int(f, 1), 1000, id => Broker.SendPnl(this, id)); break;
            case "94": Stream(Wire.Int(f, 1), 1000, id => Broker.SendPnlSingle(this, id, Wire.Int(f, 4))); break;
            case "85": _server.News.SendProviders(this); break;
            case "86": _server.News.SendHeadlines(this, Wire.Int(f, 1), Wire.Int(f, 2), Wire.Str(f, 3), Wire.Str(f, 4), Wire.Str(f, 5), Wire.Int(f, 6)); break;
            case "84": _server.News.SendArticle(this, Wire.Int(f, 1), Wire.Str(f, 2), Wire.Str(f, 3)); break;
            case "100": _server.News.SendWshMeta(this, Wire.Int(f, 1)); break;
            case "102":
                _server.News.SendWshEvents(this, Wire.Int(f, 1), Wire.Int(f, 2), Wire.Str(f, 3), Wire.Str(f, 7), Wire.Str(f, 8), Wire.Int(f, 9));
                break;
            default: Console.Error.WriteLine($"client {ClientId}: unhandled message {f[0]}"); break;
        }
    }

    private void StartApi(int clientId)
    {
        if (ClientId >= 0) return;
        ClientId = clientId;
        if (!_server.TryRegister(this))
        {
            Error(-1, 326, $"Unable to connect as the client id {clientId} is already in use. Retry with a unique client id.");
            Console.WriteLine($"client {clientId} refused: id in use");
            ClientId = -1;
            _closed.Cancel();
            _tcp.Dispose();
            return;
        }
        _registered = true;
        Console.WriteLine($"client {clientId} connected");
        Send(15, 1, Broker.AccountId);
        Send(9, 1, Broker.NextValidId());
        Error(-1, 2104, "Market data farm connection is OK:usfarm");
        Error(-1, 2106, "HMDS data farm connection is OK:ushmds");
        Error(-1, 2158, "Sec-def data farm connection is OK:secdefil");
    }

    /// <summary>Runs <paramref name="tick"/> now and every <paramref name="periodMs"/> until cancelled or closed.</summary>
    public void Stream(int reqId, int periodMs, Action<int> tick, bool now = true)
    {
        var cts = CancellationTokenSource.CreateLinkedTokenSource(_closed.Token);
        lock (_streams)
        {
            if (_streams.Remove(reqId, out var old)) old.Cancel();
            _streams[reqId] = cts;
        }
        _ = Task.Run(async () =>
        {
            try
            {
                if (now) tick(reqId);
                using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(periodMs));
                while (await timer.WaitForNextTickAsync(cts.Token)) tick(reqId);
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                Console.Error.WriteLine($"client {ClientId} request {reqId}: {e}");
            }
        });
    }

    private void Cancel(int reqId)
    {
        lock (_streams)
        {
            if (_streams.Remove(reqId, out var cts)) cts.Cancel();
        }
    }

    private Instrument? Resolve(int reqId, Query q)
    {
        var found = Market.Find(q);
        if (found.Count == 1 || found.Count > 1 && q.SecType != "") return found[0];
        Error(reqId, 200, found.Count == 0
            ? "No security definition has been found for the request"
            : "The contract description specified is ambiguous");
        return null;
    }

    private void ContractDetails(int reqId, Query q)
    {
        if (q.SecType == "NEWS")
        {
            _server.News.SendBroadTapeContracts(this, reqId, q.Exchange);
            return;
        }
        var found = Market.Find(q);
        if (found.Count == 0)
        {
            Error(reqId, 200, "No security definition has been found for the request");
            return;
        }
        foreach (var i in found)
        {
            var exchange = q.Exchange != "" ? q.Exchange : i.Exchange;
            var u = i.Underlying;
            Send(10, reqId, i.Symbol, i.SecType, i.LastTradeDate, i.Strike, i.Right, exchange, i.Currency, i.LocalSymbol,
                i.TradingClass, i.TradingClass, i.ConId, i.MinTick, i.Multiplier, "ACTIVETIM,ADJUST,ALERT,GTC,LMT,MKT,STP,STPLMT,TRAIL",
                i.Exchange == "SMART" ? $"SMART,{(i.PrimaryExchange == "" ? "CBOE" : i.PrimaryExchange)}" : i.Exchange, 1, u?.ConId ?? 0, i.LongName, i.PrimaryExchange,
                i.LastTradeDate.Length >= 6 ? i.LastTradeDate[..6] : "", i.Industry, i.Category, i.Subcategory, u?.TimeZoneId ?? i.TimeZoneId,
                Market.Hours(u ?? i, false), Market.Hours(u ?? i, true), "", "", 0, 1, u?.Symbol ?? "", u?.SecType ?? "", "26",
                i.LastTradeDate, i.SecType == "STK" ? "COMMON" : "", 1, 1, 1);
        }
        Send(52, 1, reqId);
    }

    private static readonly Dictionary<int, int> Delayed = new()
    {
        [1] = 66, [2] = 67, [4] = 68, [0] = 69, [3] = 70, [5] = 71, [6] = 72, [7] = 73, [8] = 74, [9] = 75, [14] = 76, [45] = 88,
    };

    private void MarketData(int reqId, Query q, string genericTicks, bool snapshot)
    {
        if (genericTicks.Contains("292", StringComparison.Ordinal) || q.SecType == "NEWS")
        {
            _server.News.StreamNews(this, reqId, q, genericTicks);
            return;
        }
        if (Resolve(reqId, q) is not { } i) return;
        var delayed = _marketDataType >= 3;
        var generic = genericTicks.Split(',', StringSplitOptions.TrimEntries);
        Send(58, 1, reqId, _marketDataType);
        if (delayed) Error(reqId, 10167, "Requested market data is not subscribed. Displaying delayed market data.");
        Snapshot? last = null;
        void Tick(int id)
        {
            var s = Market.Look(i);
            int T(int code) => delayed ? Delayed.GetValueOrDefault(code, code) : code;
            void Price(int code, double price, decimal size)
            {
                Send(1, 6, id, T(code), price, size, 0);
                if (code is 1 or 2 or 4) Send(2, 6, id, T(code switch { 1 => 0, 2 => 3, _ => 5 }), size);
            }
            if (last is null || last.Value.Bid != s.Bid || last.Value.BidSize != s.BidSize) Price(1, s.Bid, s.BidSize);
            if (last is null || last.Value.Ask != s.Ask || last.Value.AskSize != s.AskSize) Price(2, s.Ask, s.AskSize);
            if (last is null || last.Value.Last != s.Last || last.Value.Volume != s.Volume)
            {
                if (i.SecType != "CASH") Price(4, s.Last, 100);
                Send(2, 6, id, T(8), s.Volume);
                Send(46, 6, id, T(45), DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            }
            if (last is null)
            {
                Price(6, s.High, 0);
                Price(7, s.Low, 0);
                Price(9, s.Close, 0);
                Price(14, s.Open, 0);
                Send(45, 6, id, 49, 0);
                if (generic.Contains("165"))
                {
                    var year = Market.Bars(i, DateTime.UtcNow, 365 * 86400, 86400, true);
                    Price(19, Math.Min(s.Low, year.Min(b => b.Low)), 0);
                    Price(20, Math.Max(s.High, year.Max(b => b.High)), 0);
                    Send(2, 6, id, 21, Math.Round(s.DayVolume * 0.9m));
                }
                if (generic.Contains("101"))
                {
                    Send(2, 6, id, 27, Market.Hash(i.Symbol + "C") % 90000);
                    Send(2, 6, id, 28, Market.Hash(i.Symbol + "P") % 90000);
                }
            }
            if (generic.Contains("295")) Send(45, 6, id, 56, Math.Round((double)s.Volume / Math.Max(1, (DateTime.UtcNow - DateTime.UtcNow.Date).TotalMinutes), 2));
            if (i.Underlying is { } && (last is null || last.Value.Last != s.Last))
            {
                var g = Market.Greeks(i);
                Send(21, id, 13, 1, g.ImpliedVol, g.Delta, g.Price, 0, g.Gamma, g.Vega, g.Theta, g.UnderPrice);
                if (generic.Contains("106")) Send(45, 6, id, 24, g.ImpliedVol);
            }
            else if (last is null && generic.Contains("106")) Send(45, 6, id, 24, i.Vol);
            last = s;
        }
        if (snapshot)
        {
            Tick(reqId);
            Send(57, 1, reqId);
            return;
        }
        Stream(reqId, 250, Tick);
    }

    private void HistoricalData(int reqId, Query q, string end, string barSize, string duration, string whatToShow)
    {
        if (Resolve(reqId, q) is not { } i) return;
        var size = Market.BarSize(barSize);
        var seconds = Market.Duration(duration);
        var endTime = Market.ParseTime(end);
        if (size is null || seconds is null || endTime is null || seconds.Value / size.Value.Seconds > 20000)
        {
            Error(reqId, 162, $"Historical Market Data Service error message:invalid request ({duration}, {barSize}, '{end}')");
            return;
        }
        var bars = Market.Bars(i, endTime.Value, seconds.Value, size.Value.Seconds, size.Value.Daily);
        // whatToShow here only decides whether volume, WAP and count are filled or sent as -1; the
        // bar prices are the same for every value, while the real service returns bid, ask or
        // midpoint prices for those choices.
        var trades = whatToShow == "TRADES";
        var fields = new List<object?> { 17, reqId, Stamp(endTime.Value.AddSeconds(-seconds.Value)), Stamp(endTime.Value), bars.Count };
        foreach (var b in bars)
        {
            fields.AddRange([size.Value.Daily ? b.Time.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : new DateTimeOffset(b.Time).ToUnixTimeSeconds(),
                b.Open, b.High, b.Low, b.Close, trades ? b.Volume : -1, trades ? b.Wap : -1, trades ? b.Count : -1]);
        }
        Send([.. fields]);
    }

    private static string Stamp(DateTime t) => t.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);

    private void RealTimeBars(int reqId, Query q)
    {
        if (Resolve(reqId, q) is not { } i) return;
        double open = 0, high = 0, low = 0, close = 0;
        var volume = 0m;
        var start = DateTime.UtcNow;
        // Only the request id and the contract are read, so bar size and whatToShow are ignored
        // and every bar is built from last prices; the real API honours whatToShow (TRADES,
        // MIDPOINT, BID, ASK).
        Stream(reqId, 250, id =>
        {
            var s = Market.Look(i);
            var now = DateTime.UtcNow;
            if (open == 0) (open, high, low, volume, start) = (s.Last, s.Last, s.Last, s.Volume, now.AddTicks(-(now.Ticks % (5 * TimeSpan.TicksPerSecond))));
            (high, low, close) = (Math.Max(high, s.Last), Math.Min(low, s.Last), s.Last);
            if (now < start.AddSeconds(5)) return;
            var traded = Math.Max(0, s.Volume - volume);
            Send(50, 3, id, new DateTimeOffset(start).ToUnixTimeSeconds(), open, high, low, close, traded, Market.Round(i, (open + high + low + close) / 4), (int)(traded / 100));
            open = 0;
        });
    }

    private void HistoricalTicks(int reqId, Query q, string start, string end, int count, string whatToShow)
    {
        if (Resolve(reqId, q) is not { } i) return;
        var from = start == "" ? null : Market.ParseTime(start);
        var to = Market.ParseTime(end);
        if (to is null || start != "" && from is null || count is < 1 or > 1000)
        {
            Error(reqId, 162, "Historical Market Data Service error message:invalid tick request");
            return;
        }
        SendTicks(reqId, Market.Ticks(i, from, to.Value, count), whatToShow switch { "BID_ASK" => 97, "MIDPOINT" => 96, _ => 98 }, i);
    }

    private void SendTicks(int reqId, List<Market.Tick> ticks, int messageId, Instrument i)
    {
        var fields = new List<object?> { messageId, reqId, ticks.Count };
        foreach (var t in ticks)
        {
            var time = new DateTimeOffset(t.Time).ToUnixTimeSeconds();
            fields.AddRange(messageId switch
            {
                96 => [time, 0, Market.Round(i, (t.Bid + t.Ask) / 2), 0],
                97 => [time, 0, t.Bid, t.Ask, t.Size, t.Size + 100],
                _ => new object?[] { time, 0, t.Price, t.Size, i.PrimaryExchange == "" ? i.Exchange : i.PrimaryExchange, "" },
            });
        }
        fields.Add(true);
        Send([.. fields]);
    }

    private void TickByTick(int reqId, Query q, string type, int history)
    {
        if (Resolve(reqId, q) is not { } i) return;
        // "Last" and "AllLast" produce identical ticks here, whereas on the real gateway AllLast
        // also carries trades that Last leaves out.
        var kind = type switch { "Last" => 1, "AllLast" => 2, "BidAsk" => 3, "MidPoint" => 4, _ => 0 };
        if (kind == 0)
        {
            Error(reqId, 10189, $"Failed to request tick-by-tick data: unknown type {type}");
            return;
        }
        if (history > 0) SendTicks(reqId, Market.Ticks(i, null, DateTime.UtcNow, Math.Min(history, 1000)), kind switch { 3 => 97, 4 => 96, _ => 98 }, i);
        Snapshot? last = null;
        Stream(reqId, 250, id =>
        {
            var s = Market.Look(i);
            var time = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (kind <= 2 && (last is null || s.Last != last.Value.Last || i.Rng.NextDouble() < 0.2) && i.SecType != "CASH")
                Send(99, id, kind, time, s.Last, 100 * i.Rng.Next(1, 10), 0, i.PrimaryExchange == "" ? i.Exchange : i.PrimaryExchange, "");
            if (kind == 3 && (last is null || s.Bid != last.Value.Bid || s.Ask != last.Value.Ask))
                Send(99, id, 3, time, s.Bid, s.Ask, s.BidSize, s.AskSize, 0);
            if (kind == 4 && (last is null || s.Bid + s.Ask != last.Value.Bid + last.Value.Ask))
                Send(99, id, 4, time, Market.Round(i, (s.Bid + s.Ask) / 2));
            last = s;
        });
    }

    private void MarketDepth(int reqId, Query q, int rows, bool smart)
    {
        if (Resolve(reqId, q) is not { } i) return;
        if (i.SecType == "IND")
        {
            Error(reqId, 10092, "Deep market data is not supported for this combination of security type/exchange");
            return;
        }
        lock (_depth)
        {
            if (_depth.Count >= MaxDepth)
            {
                Error(reqId, 309, $"Max number ({MaxDepth}) of market depth requests has been reached");
                return;
            }
            _depth.Add(reqId);
        }
        rows = Math.Clamp(rows, 1, 20);
        string[] makers = ["NSDQ", "ARCA", "BATS", "EDGX", "IEX"];
        var first = true;
        Stream(reqId, 500, id =>
        {
            var s = Market.Look(i);
            for (var side = 0; side < 2; side++)
            {
                for (var row = 0; row < rows; row++)
                {
                    if (!first && i.Rng.NextDouble() < 0.5) continue;
                    var price = Market.Round(i, side == 0 ? s.Ask + row * i.MinTick : s.Bid - row * i.MinTick);
                    var size = 100 * i.Rng.Next(1, 30);
                    var op = first ? 0 : 1;
                    if (smart) Send(13, 1, id, row, makers[(row + side) % makers.Length], op, side, price, size, true);
                    else Send(12, 1, id, row, op, side, price, size);
                }
            }
            first = false;
        });
    }

    private void OptionParams(int reqId, string symbol, int conId)
    {
        var u = Market.Underlying(symbol, conId);
        if (u is null)
        {
            Error(reqId, 200, "No security definition has been found for the request");
            return;
        }
        var expirations = Market.Expirations(u).Select(e => e.ToString("yyyyMMdd", CultureInfo.InvariantCulture)).ToList();
        var strikes = Market.Strikes(u);
        // Every underlying gets the same two exchanges and a multiplier of "100", and the
        // request's exchange and security type fields are not read; the real gateway lists the
        // exchanges and multipliers that actually apply to the underlying.
        foreach (var exchange in new[] { "SMART", "CBOE" })
        {
            Send([75, reqId, exchange, u.ConId, u.Symbol, "100", expirations.Count, .. expirations, strikes.Count, .. strikes.Cast<object?>()]);
        }
        Send(76, reqId);
    }

    private void AccountSummary(int reqId, string tags) =>
        Stream(reqId, 5000, id =>
        {
            foreach (var (tag, value) in Broker.Summary(tags.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)))
                Send(63, 1, id, Broker.AccountId, tag, value, tag == "AccountType" ? "" : "USD");
            Send(64, 1, id);
        });
}
