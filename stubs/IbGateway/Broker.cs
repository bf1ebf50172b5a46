// Stand-in for the IB Gateway: the simulated paper account. Orders fill against the simulated price;
// fills make executions with commission reports and move positions, cash, account values and P&L.
using System.Globalization;

namespace IbGateway;

internal sealed class SimOrder
{
    public int Id, ClientId;
    public long PermId;
    public required Session Owner;
    public required Instrument Inst;
    public string Action = "", Type = "", Tif = "DAY", Account = "", OrderRef = "", Exchange = "", Status = "Submitted";
    public decimal Qty, Filled;
    public double? Lmt, Aux, CashQty;
    public double AvgFill, LastFill;
    public bool OutsideRth, Triggered;
    public bool Done => Status is "Filled" or "Cancelled" or "ApiCancelled" or "Inactive";
}

internal sealed record Fill(string ExecId, SimOrder Order, DateTime Time, decimal Shares, double Price, double Commission, double? Realized);

internal sealed class Position
{
    public required Instrument Inst;
    public decimal Qty;
    public double AvgPrice, Realized;
}

internal sealed class Broker(Server server)
{
    /// <summary>
    /// Every order, execution and position uses this one fixed paper account; IB Gateway reports
    /// the accounts of whoever is logged in.
    /// </summary>
    public const string AccountId = "DU1234567";
    private const double StartCash = 1_000_000;
    private readonly object _lock = new();
    private readonly Dictionary<int, SimOrder> _orders = [];
    private readonly List<Fill> _fills = [];
    private readonly Dictionary<int, Position> _positions = [];
    private double _cash = StartCash;
    private int _lastId, _execSeq;
    private long _permId = 1_700_000_000;

    private Market Market => server.Market;

    public int NextValidId()
    {
        lock (_lock) return _lastId + 1;
    }

    private static double? Opt(string[] f, int i) =>
        double.TryParse(Wire.Str(f, i), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && v != double.MaxValue ? v : null;

    /// <summary>placeOrder at v178: [1] id, [2..13] contract, [16] action, [17] quantity, [18] type, [19] limit, [20] aux,
    /// [21] tif, [23] account, [26] orderRef, [33] outsideRth, [100] cashQty. A known id is a modification.</summary>
    public void Place(Session s, string[] f)
    {
        var id = Wire.Int(f, 1);
        var q = Query.Read(f, 2);
        var action = Wire.Str(f, 16).ToUpperInvariant();
        var type = Wire.Str(f, 18).ToUpperInvariant();
        var qty = decimal.TryParse(Wire.Str(f, 17), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        var (lmt, aux, cash) = (Opt(f, 19), Opt(f, 20), Opt(f, 100));
        var account = Wire.Str(f, 23);
        lock (_lock)
        {
            _lastId = Math.Max(_lastId, id);
            string? reject = action is not ("BUY" or "SELL") ? "Invalid action " + action
                : type is not ("MKT" or "LMT" or "STP" or "STP LMT") ? "Unsupported order type " + type
                : type is "LMT" or "STP LMT" && lmt is not > 0 ? "Limit price is missing"
                : type is "STP" or "STP LMT" && aux is not > 0 ? "Stop price is missing"
                : qty <= 0 && cash is not > 0 ? "Order size must be positive"
                : account != "" && account != AccountId ? "Unknown account " + account : null;
            if (_orders.TryGetValue(id, out var o))
            {
                if (o.Done)
                {
                    s.Error(id, 104, $"Can't modify a {o.Status.ToLowerInvariant()} order");
                    return;
                }
                if (reject is not null)
                {
                    s.Error(id, 201, "Order rejected - reason:" + reject);
                    return;
                }
                (o.Qty, o.Type, o.Lmt, o.Aux, o.Tif, o.OutsideRth) = (qty > 0 ? qty : o.Qty, type, lmt, aux, Wire.Str(f, 21), Wire.Bool(f, 33));
                Report(o, s);
                TryFill(o);
                return;
            }
            var inst = Market.Find(q);
            if (inst.Count == 0)
            {
                s.Error(id, 200, "No security definition has been found for the request");
                return;
            }
            if (reject is not null)
            {
                s.Error(id, 201, "Order rejected - reason:" + reject);
                return;
            }
            if (qty <= 0) qty = Math.Floor((decimal)(cash!.Value / (Market.Look(inst[0]).Last * inst[0].Mult)));
            o = new SimOrder
            {
                Id = id, ClientId = s.ClientId, PermId = ++_permId, Owner = s, Inst = inst[0], Action = action, Type = type, Qty = qty,
                Lmt = lmt, Aux = aux, CashQty = cash, Tif = Wire.Str(f, 21), Account = AccountId, OrderRef = Wire.Str(f, 26),
                OutsideRth = Wire.Bool(f, 33), Exchange = q.Exchange == "" ? inst[0].Exchange : q.Exchange,
                Status = type.StartsWith("STP", StringComparison.Ordinal) ? "PreSubmitted" : "Submitted",
            };
            _orders[id] = o;
            Report(o, s);
            TryFill(o);
        }
    }

    public void Cancel(Session s, int id)
    {
        lock (_lock)
        {
            if (!_orders.TryGetValue(id, out var o))
            {
                s.Error(id, 10147, $"OrderId {id} that needs to be cancelled is not found.");
                return;
            }
            if (o.Done)
            {
                s.Error(id, 10148, $"OrderId {id} that needs to be cancelled cannot be cancelled, state: {o.Status}.");
                return;
            }
            o.Status = "Cancelled";
            s.Error(id, 202, "Order Canceled - reason:");
            Report(o, s);
        }
    }

    /// <summary>openOrder then orderStatus, to the order's owner and to the asking session.</summary>
    private void Report(SimOrder o, Session? also = null)
    {
        var owner = Owner(o);
        foreach (var target in also is null || also == owner ? [owner] : new[] { owner, also })
        {
            target.Send(OpenOrder(o));
            target.Send(Status(o));
        }
    }

    /// <summary>The session now connected under the order's client id (a reconnect replaces the placing one).</summary>
    private Session Owner(SimOrder o) => server.Sessions.FirstOrDefault(x => x.ClientId == o.ClientId) ?? o.Owner;

    private static object?[] Status(SimOrder o) =>
        [3, o.Id, o.Status, o.Filled, o.Qty - o.Filled, o.AvgFill, o.PermId, 0, o.LastFill, o.ClientId, "", double.MaxValue];

    private const double U = double.MaxValue;
    private const string N = Wire.UnsetInt;

    /// <summary>openOrder in IB's v178 order: 127 fields, order state status at [85], cashQty at [114].</summary>
    private static object?[] OpenOrder(SimOrder o)
    {
        var c = o.Inst;
        return
        [
            5, o.Id, c.ConId, c.Symbol, c.SecType, c.LastTradeDate, c.Strike, c.Right, c.Multiplier, o.Exchange, c.Currency, c.LocalSymbol,
            c.TradingClass, o.Action, o.Qty, o.Type, o.Lmt ?? U, o.Aux ?? U, o.Tif, "", o.Account, "", 0, o.OrderRef, o.ClientId, o.PermId,
            o.OutsideRth, false, 0, "", "", "", "", "", "", "", "", U, "", 0, "", -1, 0, U, U, U, U, U, N, false, false, false, N, 0,
            false, false, U, 0, 0, U, 0, "", U, false, 0, U, U, U, N, "", 0, 0, 0, N, N, U, "", false, "", "", false, false, "", false,
            false, o.Status, "", "", "", "", "", "", "", "", "", U, U, U, "", "", false, false, 0, "", U, U, U, U, U, U, 0, "", "", "",
            o.CashQty ?? U, false, false, false, false, N, false, false, N, N, U, U, U,
        ];
    }

    public void SendOpenOrders(Session s)
    {
        lock (_lock)
        {
            foreach (var o in _orders.Values.Where(o => !o.Done))
            {
                s.Send(OpenOrder(o));
                s.Send(Status(o));
            }
        }
        s.Send(53, 1);
    }

    public void OnPrices()
    {
        lock (_lock)
        {
            foreach (var o in _orders.Values.Where(o => !o.Done)) TryFill(o);
        }
    }

    /// <summary>
    /// The time in force and outside-RTH flag are stored and echoed back but never checked here:
    /// DAY orders never expire and fills ignore trading hours, unlike IB.
    /// </summary>
    private void TryFill(SimOrder o)
    {
        var s = Market.Look(o.Inst);
        var buy = o.Action == "BUY";
        var touch = buy ? s.Ask : s.Bid;
        if (o.Type.StartsWith("STP", StringComparison.Ordinal) && !o.Triggered)
        {
            if (buy ? s.Last < o.Aux : s.Last > o.Aux) return;
            o.Triggered = true;
            if (o.Status == "PreSubmitted")
            {
                o.Status = "Submitted";
                Owner(o).Send(Status(o));
            }
        }
        double? price = o.Type is "MKT" or "STP" ? touch
            : buy ? touch <= o.Lmt ? Math.Min(touch, o.Lmt!.Value) : null
            : touch >= o.Lmt ? Math.Max(touch, o.Lmt!.Value) : null;
        if (price is { } p) Execute(o, p);
    }

    /// <summary>
    /// The whole remaining quantity is filled in one execution; IB can fill an order through
    /// several partial executions.
    /// </summary>
    private void Execute(SimOrder o, double price)
    {
        var i = o.Inst;
        var shares = o.Qty - o.Filled;
        var signed = o.Action == "BUY" ? shares : -shares;
        // Commission comes from flat per-security-type rates, such as 0.005 per share with a
        // minimum of 1 for stocks, not from IB's commission schedules.
        var commission = Math.Round(i.SecType switch
        {
            "OPT" => Math.Max(1, 0.65 * (double)shares),
            "FUT" => 2.25 * (double)shares,
            "CASH" => Math.Max(2, 0.00002 * ToUsd((double)shares * price, i.Currency)),
            _ => Math.Max(1, 0.005 * (double)shares),
        }, 2);
        if (!_positions.TryGetValue(i.ConId, out var pos)) _positions[i.ConId] = pos = new Position { Inst = i };
        double? realized = null;
        if (pos.Qty != 0 && Math.Sign(pos.Qty) != Math.Sign(signed))
        {
            var closing = Math.Min(Math.Abs(pos.Qty), shares);
            realized = Math.Round(ToUsd((double)closing * (price - pos.AvgPrice) * Math.Sign(pos.Qty) * i.Mult, i.Currency) - commission, 2);
            pos.Realized += realized.Value;
            var rest = pos.Qty + signed;
            if (Math.Sign(rest) == -Math.Sign(pos.Qty)) pos.AvgPrice = price;
            pos.Qty = rest;
        }
        else
        {
            pos.AvgPrice = (pos.AvgPrice * (double)Math.Abs(pos.Qty) + price * (double)shares) / (double)(Math.Abs(pos.Qty) + shares);
            pos.Qty += signed;
        }
        _cash -= ToUsd((double)signed * price * i.Mult, i.Currency) + commission;
        o.Filled += shares;
        (o.AvgFill, o.LastFill, o.Status) = (price, price, "Filled");
        var fill = new Fill($"0001f4e8.{++_execSeq:x8}.01.01", o, DateTime.UtcNow, shares, price, commission, realized);
        _fills.Add(fill);
        Console.WriteLine($"fill: order {o.Id} {o.Action} {shares} {i.LocalSymbol} @ {price}");
        var owner = Owner(o);
        owner.Send(Execution(fill, -1));
        owner.Send(Status(o));
        owner.Send(OpenOrder(o));
        owner.Send(Commission(fill));
        foreach (var session in server.Sessions.Where(x => x.WantsPositions)) session.Send(PositionMessage(pos));
    }

    private static object?[] Execution(Fill f, int reqId)
    {
        var (o, c) = (f.Order, f.Order.Inst);
        return
        [
            11, reqId, o.Id, c.ConId, c.Symbol, c.SecType, c.LastTradeDate, c.Strike, c.Right, c.Multiplier, o.Exchange, c.Currency,
            c.LocalSymbol, c.TradingClass, f.ExecId, f.Time.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC",
            o.Account, c.PrimaryExchange == "" ? c.Exchange : c.PrimaryExchange, o.Action == "BUY" ? "BOT" : "SLD", f.Shares, f.Price,
            o.PermId, o.ClientId, 0, f.Shares, f.Price, o.OrderRef, "", "", "", 2, false,
        ];
    }

    private static object?[] Commission(Fill f) => [59, 1, f.ExecId, f.Commission, "USD", f.Realized ?? U, U, 0];

    public void SendExecutions(Session s, int reqId, int clientId, string account, string symbol, string secType, string side)
    {
        lock (_lock)
        {
            foreach (var f in _fills.Where(f => (clientId == 0 || f.Order.ClientId == clientId) && (account == "" || account == f.Order.Account)
                         && (symbol == "" || symbol == f.Order.Inst.Symbol) && (secType == "" || secType == f.Order.Inst.SecType)
                         && (side == "" || side == f.Order.Action || side == (f.Order.Action == "BUY" ? "BOT" : "SLD"))))
            {
                s.Send(Execution(f, reqId));
                s.Send(Commission(f));
            }
        }
        s.Send(55, 1, reqId);
    }

    private static object?[] PositionMessage(Position p)
    {
        var c = p.Inst;
        return [61, 3, AccountId, c.ConId, c.Symbol, c.SecType, c.LastTradeDate, c.Strike, c.Right, c.Multiplier, c.PrimaryExchange,
            c.Currency, c.LocalSymbol, c.TradingClass, p.Qty, p.AvgPrice * c.Mult];
    }

    public void SendPositions(Session s)
    {
        lock (_lock)
        {
            foreach (var p in _positions.Values) s.Send(PositionMessage(p));
        }
        s.Send(62, 1);
    }

    private double ToUsd(double amount, string currency)
    {
        if (currency == "USD") return amount;
        var pair = Market.Listed.FirstOrDefault(i => i.SecType == "CASH" && (i.Symbol == currency && i.Currency == "USD" || i.Symbol == "USD" && i.Currency == currency));
        return pair is null ? amount : pair.Symbol == "USD" ? amount / pair.Price : amount * pair.Price;
    }

    private (double Value, double Unrealized) Mark(Position p)
    {
        var last = Market.Look(p.Inst).Last;
        return (ToUsd((double)p.Qty * last * p.Inst.Mult, p.Inst.Currency), ToUsd((double)p.Qty * (last - p.AvgPrice) * p.Inst.Mult, p.Inst.Currency));
    }

    public IEnumerable<(string Tag, string Value)> Summary(string[] tags)
    {
        double cash, value = 0, gross = 0, unrealized = 0, realized;
        lock (_lock)
        {
            cash = _cash;
            realized = _positions.Values.Sum(p => p.Realized);
            foreach (var p in _positions.Values.Where(p => p.Qty != 0))
            {
                var m = Mark(p);
                (value, gross, unrealized) = (value + m.Value, gross + Math.Abs(m.Value), unrealized + m.Unrealized);
            }
        }
        var equity = cash + value;
        // Margin is a flat 25% initial and 20% maintenance of gross position value, whatever the
        // products held; IB computes margin per product and account.
        var (init, maint) = (gross * 0.25, gross * 0.2);
        var all = new Dictionary<string, double>
        {
            ["NetLiquidation"] = equity, ["TotalCashValue"] = cash, ["SettledCash"] = cash, ["GrossPositionValue"] = gross,
            ["EquityWithLoanValue"] = equity, ["InitMarginReq"] = init, ["MaintMarginReq"] = maint, ["AvailableFunds"] = equity - init,
            ["ExcessLiquidity"] = equity - maint, ["BuyingPower"] = (equity - init) * 4, ["Cushion"] = equity == 0 ? 0 : (equity - maint) / equity,
            ["FullInitMarginReq"] = init, ["FullMaintMarginReq"] = maint, ["FullAvailableFunds"] = equity - init, ["FullExcessLiquidity"] = equity - maint,
            ["UnrealizedPnL"] = unrealized, ["RealizedPnL"] = realized,
        };
        foreach (var tag in tags.Length == 0 ? [.. all.Keys, "AccountType"] : tags)
        {
            // The account type is always reported as INDIVIDUAL, whatever the tags asked for.
            if (tag == "AccountType") yield return (tag, "INDIVIDUAL");
            else if (all.TryGetValue(tag, out var v)) yield return (tag, Wire.Format(Math.Round(v, 2)));
        }
    }

    public void SendPnl(Session s, int reqId)
    {
        double daily, unrealized, realized;
        lock (_lock)
        {
            realized = _positions.Values.Sum(p => p.Realized);
            var marks = _positions.Values.Where(p => p.Qty != 0).Select(Mark).ToList();
            unrealized = marks.Sum(m => m.Unrealized);
            // Daily P&L is the change in equity since the account started with StartCash and is
            // never reset at a day boundary, unlike IB's daily P&L.
            daily = _cash + marks.Sum(m => m.Value) - StartCash;
        }
        s.Send(94, reqId, Math.Round(daily, 2), Math.Round(unrealized, 2), Math.Round(realized, 2));
    }

    public void SendPnlSingle(Session s, int reqId, int conId)
    {
        lock (_lock)
        {
            if (!_positions.TryGetValue(conId, out var p))
            {
                s.Send(95, reqId, 0, U, U, U, U);
                return;
            }
            var m = Mark(p);
            s.Send(95, reqId, p.Qty, Math.Round(m.Unrealized + p.Realized, 2), Math.Round(m.Unrealized, 2), Math.Round(p.Realized, 2), Math.Round(m.Value, 2));
        }
    }
}
