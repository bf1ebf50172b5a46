// Stand-in for the cTrader Open API server's state: apps, accounts, positions, orders and deals, and its answers (part of stubs/Ctrader).
using System.Text.Json;
using CYRINO.Ctrader;
using Google.Protobuf;

namespace CtraderStub;

public sealed record AccountInfo(long CtidTraderAccountId, bool IsLive, long TraderLogin, string BrokerName, string DepositAsset,
    decimal Balance, string AccountType = "HEDGED", int Leverage = 30);
public sealed record AppInfo(string ClientId, string ClientSecret, string AccessToken, string RefreshToken, List<AccountInfo> Accounts);

public sealed class Account(AccountInfo info, long depositAssetId)
{
    public AccountInfo Info { get; } = info;
    public long DepositAssetId { get; } = depositAssetId;
    public long Balance { get; set; }
    public Dictionary<long, ProtoOAPosition> Positions { get; } = [];
    public Dictionary<long, ProtoOAOrder> Orders { get; } = [];
    public List<ProtoOADeal> Deals { get; } = [];
    public List<ProtoOADepositWithdraw> Cash { get; } = [];
    public bool Netted => Info.AccountType.Equals("NETTED", StringComparison.OrdinalIgnoreCase);
}

/// <summary>A refusal: an error answer (or an order error event) instead of the normal one.</summary>
public sealed class Refusal(string code, string description, bool order = false) : Exception(description)
{
    public string Code { get; } = code;
    public bool Order { get; } = order;
}

/// <summary>The server's state (apps from the shared file, accounts, positions, orders, deals) and its answers.</summary>
public sealed class Broker(Market market, string appsFile)
{
    private readonly object _gate = new();
    private readonly List<Session> _sessions = [];
    private readonly Dictionary<long, Account> _accounts = [];
    private long _nextId = 1000;
    private ulong _nextQuote = 1;
    private int _ticks;

    private static long NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public void Attach(Session s) { lock (_gate) _sessions.Add(s); }
    public void Detach(Session s) { lock (_gate) _sessions.Remove(s); }

    private List<AppInfo> Apps() =>
        JsonSerializer.Deserialize<List<AppInfo>>(File.ReadAllText(appsFile), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;

    private AppInfo Token(Session s, string token) =>
        Apps().FirstOrDefault(a => a.ClientId == s.ClientId && a.AccessToken == token)
        ?? throw new Refusal("CH_ACCESS_TOKEN_INVALID", "The access token is not valid for this application.");

    public void Handle(Session s, IMessage message, string? id)
    {
        lock (_gate)
        {
            long account = message.Descriptor.FindFieldByName("ctidTraderAccountId") is { } f && f.FieldNumber != 1
                ? Convert.ToInt64(f.Accessor.GetValue(message)) : 0;
            try
            {
                if (Answer(s, message, id) is { } answer) s.Send(answer, id);
            }
            catch (Refusal r) when (r.Order)
            {
                s.Send(new ProtoOAOrderErrorEvent { CtidTraderAccountId = account, ErrorCode = r.Code, Description = r.Message }, id);
            }
            catch (Refusal r)
            {
                s.Send(new ProtoOAErrorRes { CtidTraderAccountId = account, ErrorCode = r.Code, Description = r.Message }, id);
            }
        }
    }

    private IMessage? Answer(Session s, IMessage message, string? id)
    {
        switch (message)
        {
            case ProtoHeartbeatEvent:
                return null;
            case ProtoOAVersionReq:
                return new ProtoOAVersionRes { Version = "stand-in" };
            case ProtoOAApplicationAuthReq r:
                if (!Apps().Any(a => a.ClientId == r.ClientId && a.ClientSecret == r.ClientSecret))
                    throw new Refusal("CH_CLIENT_AUTH_FAILURE", "Unknown client id or wrong secret.");
                s.ClientId = r.ClientId;
                return new ProtoOAApplicationAuthRes();
        }
        if (s.ClientId is null) throw new Refusal("CH_CLIENT_NOT_AUTHENTICATED", "Authorize the application first.");
        switch (message)
        {
            case ProtoOAGetAccountListByAccessTokenReq r:
                var res = new ProtoOAGetAccountListByAccessTokenRes { AccessToken = r.AccessToken };
                res.CtidTraderAccount.AddRange(Token(s, r.AccessToken).Accounts.Select(a => new ProtoOACtidTraderAccount
                {
                    CtidTraderAccountId = (ulong)a.CtidTraderAccountId, IsLive = a.IsLive, TraderLogin = a.TraderLogin, BrokerTitleShort = a.BrokerName
                }));
                return res;
            case ProtoOAAccountAuthReq r:
                var info = Token(s, r.AccessToken).Accounts.FirstOrDefault(a => a.CtidTraderAccountId == r.CtidTraderAccountId)
                    ?? throw new Refusal("CH_CTID_TRADER_ACCOUNT_NOT_FOUND", "The token does not grant this account.");
                if (!_accounts.ContainsKey(info.CtidTraderAccountId)) Open(info);
                s.Accounts.Add(info.CtidTraderAccountId);
                return new ProtoOAAccountAuthRes { CtidTraderAccountId = r.CtidTraderAccountId };
        }
        long ctid = Convert.ToInt64(message.Descriptor.FindFieldByName("ctidTraderAccountId")?.Accessor.GetValue(message) ?? 0L);
        if (!s.Accounts.Contains(ctid)) throw new Refusal("ACCOUNT_NOT_AUTHORIZED", "Authorize the account first.");
        var acc = _accounts[ctid];
        return Trading.Answer(this, s, acc, message, id, out var reply) ? reply : MarketData(s, acc, message, id);
    }

    private void Open(AccountInfo info)
    {
        var asset = market.Assets.First(a => a.Name == info.DepositAsset);
        var acc = new Account(info, asset.Id) { Balance = (long)(info.Balance * 100) };
        acc.Cash.Add(new ProtoOADepositWithdraw
        {
            OperationType = ProtoOAChangeBalanceType.BalanceDeposit, BalanceHistoryId = NextId(), Balance = acc.Balance, Delta = acc.Balance,
            ChangeBalanceTimestamp = NowMs, ExternalNote = "Opening deposit", MoneyDigits = 2
        });
        _accounts[info.CtidTraderAccountId] = acc;
    }

    public long NextId() => _nextId++;
    public Market Market => market;

    public SymbolInfo Symbol(long id, bool order = false) =>
        market.Find(id) ?? throw new Refusal("SYMBOL_NOT_FOUND", $"No symbol {id}.", order);

    public void Publish(Account acc, IMessage message, Session? requester = null, string? id = null)
    {
        foreach (var s in _sessions.Where(x => x.Accounts.Contains(acc.Info.CtidTraderAccountId)))
            s.Send(message, s == requester ? id : null);
    }

    /// <summary>What one unit of the asset is worth in the account's deposit currency, from current mid prices, directly or through one other asset.</summary>
    public double Rate(long asset, long deposit) =>
        Direct(asset, deposit) ?? market.Assets.Select(m => Direct(asset, m.Id) * Direct(m.Id, deposit)).FirstOrDefault(r => r is not null) ?? 1;

    private double? Direct(long from, long to)
    {
        if (from == to) return 1;
        foreach (var x in market.Symbols.Where(x => (x.Base, x.Quote) == (from, to) || (x.Base, x.Quote) == (to, from)))
        {
            var (bid, ask) = Market.Now(x);
            double mid = (bid + ask) / 200000.0;
            return x.Base == from ? mid : 1 / mid;
        }
        return null;
    }

    private IMessage? MarketData(Session s, Account acc, IMessage message, string? id)
    {
        long ctid = acc.Info.CtidTraderAccountId;
        switch (message)
        {
            case ProtoOATraderReq:
                return new ProtoOATraderRes { CtidTraderAccountId = ctid, Trader = Trader(acc) };
            case ProtoOAAssetListReq:
                var assets = new ProtoOAAssetListRes { CtidTraderAccountId = ctid };
                assets.Asset.AddRange(market.Assets.Select(a =>
                {
                    var asset = new ProtoOAAsset { AssetId = a.Id, Name = a.Name, Digits = a.Digits };
                    if (a.DisplayName is not null) asset.DisplayName = a.DisplayName;
                    return asset;
                }));
                return assets;
            case ProtoOASymbolsListReq:
                var light = new ProtoOASymbolsListRes { CtidTraderAccountId = ctid };
                light.Symbol.AddRange(market.Symbols.Select((x, i) => new ProtoOALightSymbol
                {
                    SymbolId = x.Id, SymbolName = x.Name, Enabled = x.Enabled, BaseAssetId = x.Base, QuoteAssetId = x.Quote,
                    SymbolCategoryId = x.Category, Description = x.Description, SortingNumber = i + 1
                }));
                return light;
            case ProtoOASymbolByIdReq r:
                var full = new ProtoOASymbolByIdRes { CtidTraderAccountId = ctid };
                full.Symbol.AddRange(r.SymbolId.Select(x => FullSymbol(Symbol(x))));
                return full;
            case ProtoOASymbolCategoryListReq:
                var categories = new ProtoOASymbolCategoryListRes { CtidTraderAccountId = ctid };
                categories.SymbolCategory.AddRange(market.Categories.Select(c => new ProtoOASymbolCategory { Id = c.Id, AssetClassId = c.AssetClassId, Name = c.Name }));
                return categories;
            case ProtoOAAssetClassListReq:
                var classes = new ProtoOAAssetClassListRes { CtidTraderAccountId = ctid };
                classes.AssetClass.AddRange(market.AssetClasses.Select(c => new ProtoOAAssetClass { Id = c.Id, Name = c.Name }));
                return classes;
            case ProtoOASubscribeSpotsReq r:
                foreach (long x in r.SymbolId)
                {
                    Symbol(x);
                    if (s.Spots.Contains((ctid, x))) throw new Refusal("ALREADY_SUBSCRIBED", $"Already subscribed to {x}.");
                }
                s.Send(new ProtoOASubscribeSpotsRes { CtidTraderAccountId = ctid }, id);
                foreach (long x in r.SymbolId)
                {
                    s.Spots.Add((ctid, x));
                    var spot = Spot(s, ctid, Symbol(x));
                    spot.SessionClose = (ulong)Market.Quote(Symbol(x), DateTimeOffset.UtcNow.Date.ToUnixSeconds() - 1).Bid;
                    s.Send(spot);
                }
                return null;
            case ProtoOAUnsubscribeSpotsReq r:
                foreach (long x in r.SymbolId)
                {
                    s.Spots.Remove((ctid, x));
                    s.LiveBars.RemoveWhere(b => b.Account == ctid && b.Symbol == x);
                }
                return new ProtoOAUnsubscribeSpotsRes { CtidTraderAccountId = ctid };
            case ProtoOASubscribeLiveTrendbarReq r:
                Symbol(r.SymbolId);
                s.LiveBars.Add((ctid, r.SymbolId, r.Period));
                return new ProtoOASubscribeLiveTrendbarRes { CtidTraderAccountId = ctid };
            case ProtoOAUnsubscribeLiveTrendbarReq r:
                s.LiveBars.Remove((ctid, r.SymbolId, r.Period));
                return new ProtoOAUnsubscribeLiveTrendbarRes { CtidTraderAccountId = ctid };
            case ProtoOAGetTrendbarsReq r:
                var (bars, moreBars) = Market.Bars(Symbol(r.SymbolId), r.Period, r.FromTimestamp, r.HasToTimestamp ? r.ToTimestamp : NowMs, 5000);
                var barsRes = new ProtoOAGetTrendbarsRes { CtidTraderAccountId = ctid, Period = r.Period, SymbolId = r.SymbolId, Timestamp = NowMs, HasMore = moreBars };
                barsRes.Trendbar.AddRange(bars);
                return barsRes;
            case ProtoOAGetTickDataReq r:
                var (ticks, moreTicks) = Market.Ticks(Symbol(r.SymbolId), r.Type == ProtoOAQuoteType.Bid, r.FromTimestamp, r.ToTimestamp, 5000);
                var ticksRes = new ProtoOAGetTickDataRes { CtidTraderAccountId = ctid, HasMore = moreTicks };
                ticksRes.TickData.AddRange(ticks);
                return ticksRes;
            case ProtoOASubscribeDepthQuotesReq r:
                foreach (long x in r.SymbolId) Symbol(x);
                foreach (long x in r.SymbolId) s.Depth.TryAdd((ctid, x), []);
                return new ProtoOASubscribeDepthQuotesRes { CtidTraderAccountId = ctid };
            case ProtoOAUnsubscribeDepthQuotesReq r:
                foreach (long x in r.SymbolId) s.Depth.Remove((ctid, x));
                return new ProtoOAUnsubscribeDepthQuotesRes { CtidTraderAccountId = ctid };
            case ProtoOAv1PnLChangeSubscribeReq:
                s.Pnl.Add(ctid);
                return new ProtoOAv1PnLChangeSubscribeRes { CtidTraderAccountId = ctid };
            default:
                throw new Refusal("INVALID_REQUEST", $"{message.Descriptor.Name} is not served here.");
        }
    }

    public ProtoOATrader Trader(Account acc) => new()
    {
        CtidTraderAccountId = acc.Info.CtidTraderAccountId, Balance = acc.Balance, DepositAssetId = acc.DepositAssetId,
        TraderLogin = acc.Info.TraderLogin, BrokerName = acc.Info.BrokerName, MoneyDigits = 2,
        AccountType = acc.Netted ? ProtoOAAccountType.Netted : ProtoOAAccountType.Hedged
    };

    private static ProtoOASymbol FullSymbol(SymbolInfo x)
    {
        var symbol = new ProtoOASymbol
        {
            SymbolId = x.Id, Digits = x.Digits, PipPosition = x.PipPosition, EnableShortSelling = true, LotSize = x.LotSize,
            MinVolume = x.MinVolume, StepVolume = x.StepVolume, MaxVolume = x.MaxVolume, ScheduleTimeZone = "UTC", SwapRollover3Days = ProtoOADayOfWeek.Wednesday
        };
        // Seconds from Sunday 00:00: Sunday 22:00 to Friday 21:00, or the whole week.
        symbol.Schedule.Add(x.Week ? new ProtoOAInterval { StartSecond = 79200, EndSecond = 594000 } : new ProtoOAInterval { StartSecond = 0, EndSecond = 604800 });
        return symbol;
    }

    private ProtoOASpotEvent Spot(Session s, long ctid, SymbolInfo x)
    {
        var (bid, ask) = Market.Now(x);
        var spot = new ProtoOASpotEvent { CtidTraderAccountId = ctid, SymbolId = x.Id, Bid = (ulong)bid, Ask = (ulong)ask, Timestamp = NowMs };
        long now = NowMs / 1000;
        foreach (var b in s.LiveBars.Where(b => b.Account == ctid && b.Symbol == x.Id))
            spot.Trendbar.Add(Market.Bar(x, b.Period, Market.BarStart(b.Period, now)));
        return spot;
    }

    /// <summary>Once a second: spots, depth, fills of pending orders and protections, P&amp;L; a heartbeat every 10 s.</summary>
    public async Task RunAsync()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        while (await timer.WaitForNextTickAsync())
        {
            lock (_gate)
            {
                foreach (var acc in _accounts.Values) Trading.Check(this, acc);
                foreach (var s in _sessions)
                {
                    foreach (var (ctid, id) in s.Spots) s.Send(Spot(s, ctid, market.Find(id)!));
                    foreach (var (key, ids) in s.Depth)
                    {
                        var depth = new ProtoOADepthEvent { CtidTraderAccountId = key.Account, SymbolId = (ulong)key.Symbol };
                        depth.DeletedQuotes.AddRange(ids);
                        depth.NewQuotes.AddRange(Market.Depth(market.Find(key.Symbol)!, ref _nextQuote));
                        ids.Clear();
                        ids.AddRange(depth.NewQuotes.Select(q => q.Id));
                        s.Send(depth);
                    }
                    foreach (long ctid in s.Pnl)
                    {
                        long pnl = _accounts[ctid].Positions.Values.Sum(p => Trading.Pnl(this, _accounts[ctid], p));
                        s.Send(new ProtoOAv1PnLChangeEvent { CtidTraderAccountId = ctid, GrossUnrealizedPnL = pnl, NetUnrealizedPnL = pnl, MoneyDigits = 2 });
                    }
                    if (_ticks % 10 == 0) s.Send(new ProtoHeartbeatEvent());
                }
                _ticks++;
            }
        }
    }
}
