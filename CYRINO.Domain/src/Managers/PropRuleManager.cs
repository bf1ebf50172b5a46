/*
 * Decides whether trading actions on accounts with configured prop-firm rules may go ahead, and
 * reports each account's rule status. Configuration and persisted state (day-start balances,
 * deals, daily request counts, exposure) live in one file entity, loaded lazily from the
 * repository and saved after each change. Live balances, positions, open orders, quotes, contract
 * details and restricted events are held in memory and fed by WatchAsync and the subscriptions it
 * starts. The Check methods snapshot this data into a PropOrderCheckDto under _lock and hand it to
 * PropGuardHelpers for a verdict. Wake cuts the watcher's poll wait short, and Changed is raised
 * once the lock is released.
 */
using DrabeTia.Mapper.Domain;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Calendar;
using CYRINO.Contracts.Requests.Orders;
using CYRINO.Contracts.Requests.PropRules;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class PropRuleManager : IPropRuleManager
{
    private readonly IPropRuleRepository propRuleRepository;
    private readonly IBrokerClient brokerClient;
    private readonly IAccountManager accountManager;
    private readonly IPositionManager positionManager;
    private readonly IMarketDataManager marketDataManager;
    private readonly IContractManager contractManager;
    private readonly IEconomicEventManager economicEventManager;
    private readonly ITradeJournalManager tradeJournalManager;
    private readonly TimeProvider timeProvider;
    private readonly ILogger<PropRuleManager> logger;

    /// <summary>
    /// Guards the file entity and the in-memory collections below. Network calls are made outside
    /// it, and their results are applied back inside it, so no await ever happens while it is held.
    /// </summary>
    private readonly Lock _lock = new();
    /// <summary>
    /// Null until File first reads it from the repository; after that, every save writes this same
    /// instance back.
    /// </summary>
    private PropRulesFileEntity? _file;
    /// <summary>
    /// Latest summary per account id. An entry is created on the first summary even for an account
    /// with no configuration; it lives in memory only and is never persisted.
    /// </summary>
    private readonly Dictionary<string, LiveAccount> _live = new();
    /// <summary>
    /// Open positions keyed by PositionHelpers.GetKey. A zero-quantity update removes the entry
    /// instead of storing it.
    /// </summary>
    private readonly Dictionary<string, PositionDto> _positions = new();
    /// <summary>
    /// Replaced as a whole on every order read, with finished orders already filtered out.
    /// </summary>
    private IReadOnlyList<OpenOrderDto> _orders = [];
    /// <summary>
    /// Latest quote per instrument id from this manager's own subscriptions. GetQuote prefers it
    /// over the market data manager's cache.
    /// </summary>
    private readonly Dictionary<string, QuoteDto> _quotes = new();
    /// <summary>
    /// Mid price per normalized symbol, matched case-insensitively. It serves only as the lookup
    /// GetRate hands to the currency conversion helper.
    /// </summary>
    private readonly Dictionary<string, decimal> _mids = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A null value means the instrument is queued for loading but its details have not arrived
    /// yet. The placeholder stops the same instrument being queued twice.
    /// </summary>
    private readonly Dictionary<string, ContractDetailsDto?> _details = new();
    /// <summary>
    /// Currency pairs written as "pnl|account" for which no rate could be computed.
    /// GetWatchedContractsAsync searches for an instrument that can quote each one.
    /// </summary>
    private readonly HashSet<string> _neededRates = new(StringComparer.OrdinalIgnoreCase);
    private IReadOnlyList<PropRestrictedEventDto> _events = [];
    /// <summary>
    /// Moment, per account, at which today's start was derived from the current balance. Fills
    /// timed before it can later be taken out of that start.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _fromCurrentAt = new();
    /// <summary>
    /// Set only while WatchAsync runs. Wake releases it to end the poll wait early; while it is
    /// null, Wake does nothing.
    /// </summary>
    private volatile SemaphoreSlim? _wake;
    /// <summary>
    /// Contracts waiting for a details load. LoadDetailsAsync drains the list on each poll.
    /// </summary>
    private readonly List<ContractDto> _detailsWanted = new();
    /// <summary>
    /// Conversion instruments found by search, keyed by the searched symbol. They are re-added to
    /// the quote subscriptions on every later poll.
    /// </summary>
    private readonly Dictionary<string, ContractDto> _rateContracts = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Pairs already searched, touched only by GetWatchedContractsAsync. A pair is added before its
    /// search runs, so it is searched once whether or not anything is found.
    /// </summary>
    private readonly HashSet<string> _rateSearched = new(StringComparer.OrdinalIgnoreCase);

    public PropRuleManager(
        IPropRuleRepository repository,
        IBrokerClient brokerClient,
        IAccountManager accountManager,
        IPositionManager positionManager,
        IMarketDataManager marketDataManager,
        IContractManager contractManager,
        IEconomicEventManager economicEventManager,
        ITradeJournalManager tradeJournalManager,
        TimeProvider timeProvider,
        ILogger<PropRuleManager> logger)
    {
        this.propRuleRepository = repository;
        this.brokerClient = brokerClient;
        this.accountManager = accountManager;
        this.positionManager = positionManager;
        this.marketDataManager = marketDataManager;
        this.contractManager = contractManager;
        this.economicEventManager = economicEventManager;
        this.tradeJournalManager = tradeJournalManager;
        this.timeProvider = timeProvider;
        this.logger = logger;
    }

    /// <summary>
    /// Every day boundary here (day starts, request counts, trading days, day rolls) is taken in
    /// this zone. GetBudget is static and reads the same zone directly.
    /// </summary>
    private TimeZoneInfo Zone => PropRuleTimeHelpers.PragueZone;

    /// <summary>
    /// Every caller holds _lock, so the repository is read once. From then on the same entity is
    /// mutated and saved.
    /// </summary>
    private PropRulesFileEntity File => this._file ??= this.propRuleRepository.Get();

    /// <summary>
    /// Every raise happens after _lock has been released. Quote and details updates do not raise
    /// it; they are picked up by the next check or status read.
    /// </summary>
    public event Action? Changed;

    public IReadOnlyList<PropAccountConfigDto> GetConfigs()
    {
        using (this._lock.EnterScope())
        {
            return this.File.Accounts.ToMappedList<PropAccountEntity, PropAccountConfigDto>();
        }
    }

    public PropAccountConfigDto? GetConfig(string account)
    {
        using (this._lock.EnterScope())
        {
            var entity = this.Find(account);
            return entity?.ToMapped<PropAccountEntity, PropAccountConfigDto>();
        }
    }

    public PropAccountConfigDto SaveConfig(SavePropAccountConfigRequest request)
    {
        // Validation runs before the lock is taken, ahead of any change to the file.
        request.Validate();

        PropAccountConfigDto config;
        using (this._lock.EnterScope())
        {
            var entity = this.Find(request.Account);

            // With no entity yet, a new one is added to the file, so saving works as an insert as
            // well as an update.
            if (entity is null)
            {
                entity = new PropAccountEntity { Account = request.Account.Trim() };
                this.File.Accounts.Add(entity);
            }

            // Every configuration field is overwritten from the request. Persisted state such as
            // day starts, deals, request counts and exposure is left as it was.
            entity.Enabled = request.Enabled;
            entity.Firm = request.Firm;
            entity.Programme = request.Programme;
            entity.AccountType = request.AccountType;
            entity.InitialCapital = request.InitialCapital;
            entity.Currency = request.Currency.ToUpperInvariant();
            entity.SafetyMarginFraction = request.SafetyMarginFraction;
            // Copied into a new list, so later changes to the request's collection cannot reach
            // the stored entity.
            entity.WarnLevels = [.. request.WarnLevels];
            entity.StaleSeconds = request.StaleSeconds;
            entity.AssumedLossWithoutStop = request.AssumedLossWithoutStop;
            entity.HighestKnownBalance = request.HighestKnownBalance;
            entity.CommissionPerLot = request.CommissionPerLot;
            entity.SlippageFraction = request.SlippageFraction;
            entity.PurchaseDate = request.PurchaseDate;
            entity.PhaseStart = request.PhaseStart;

            // The whole file is written, not just this account.
            this.propRuleRepository.Save(this.File);

            // Mapped while still inside the lock, so the returned copy matches exactly what was
            // saved.
            config = entity.ToMapped<PropAccountEntity, PropAccountConfigDto>();
        }

        this.logger.LogInformation("Prop rules saved for account {Account}: {Firm} {Programme} {Type}, guard {Enabled}",
            LogRedactionHelpers.MaskAccount(config.Account), config.Firm, config.Programme, config.AccountType, config.Enabled ? "on" : "off");

        // Wake lets the watcher pick up a newly added or re-enabled account on the current pass
        // rather than after the poll interval.
        this.Wake();
        this.Changed?.Invoke();

        return config;
    }

    public void DeleteConfig(string account)
    {
        using (this._lock.EnterScope())
        {
            // When nothing matched, the method returns without a save and without a Changed event.
            if (this.File.Accounts.RemoveAll(x => x.Account == account) == 0)
            {
                return;
            }

            this.propRuleRepository.Save(this.File);
        }

        this.Wake();
        this.Changed?.Invoke();
    }

    public IReadOnlyList<PropAccountStatusDto> GetStatuses()
    {
        using (this._lock.EnterScope())
        {
            // One timestamp is shared by all accounts, so their statuses, floors and budgets
            // describe the same moment.
            var now = this.timeProvider.GetUtcNow();

            return [.. this.File.Accounts.Select(x => this.BuildStatus(x, now))];
        }
    }

    public PropGuardVerdictDto CheckOrder(PlaceOrderRequest request)
    {
        using (this._lock.EnterScope())
        {
            // Null when the account has no configuration, is disabled, or its firm, programme,
            // type and purchase date map to no known rules.
            var guarded = this.GetGuarded(request.Account);

            // With no contract there is nothing to price or schedule, so the order goes through
            // unguarded.
            if (!guarded.HasValue || request.Contract is null)
            {
                return PropGuardVerdictDto.NotGuarded;
            }

            var (entity, rules) = guarded.Value;
            var contract = request.Contract;
            var positions = this.GetPositions(entity.Account);
            var canSell = this.brokerClient.Capabilities.HasFlag(BrokerCapabilities.CanSellShortOpen);
            // GetOpeningUnits weighs the order against the current positions and the broker's
            // short-selling capability, and returns only the units that would open exposure.
            var units = PropRiskHelpers.GetOpeningUnits(request, positions, canSell);
            // The check carries the account's other positions and open orders as legs before the
            // new leg is attached.
            var check = this.BuildCheck(entity, rules, contract, request.Action == OrderAction.Buy);

            check.IsMarket = request.OrderType == OrderType.Market;
            check.HasProtection = request.StopLoss.HasValue || request.TakeProfit.HasValue;

            if (units <= 0)
            {
                // nothing is opened: the order can only reduce
                return PropGuardHelpers.CheckReducing(check);
            }

            var quote = this.GetQuote(contract);

            check.IsNewPosition = true;
            // The new leg is charged commission for 2 sides, as open orders are in BuildCheck;
            // held positions are charged for 1.
            check.NewLeg = this.BuildLeg(entity, check, contract, $"{contract.Symbol} {(check.IsBuy ? "buy" : "sell")}",
                                         check.IsBuy, units, PropRiskHelpers.GetEntryPrice(request, quote), request.StopLoss, 2);

            // Log passes the verdict through unchanged and writes to the log only when it blocks.
            return this.Log(PropGuardHelpers.CheckOpening(check), "Order", contract.Symbol);
        }
    }

    public PropGuardVerdictDto CheckClose(ClosePositionRequest request)
    {
        using (this._lock.EnterScope())
        {
            var position = request.Position;

            if (position is null)
            {
                return PropGuardVerdictDto.NotGuarded;
            }

            var guarded = this.GetGuarded(position.Account);

            if (!guarded.HasValue)
            {
                return PropGuardVerdictDto.NotGuarded;
            }

            var (entity, rules) = guarded.Value;
            // Closing a short is a buy and closing a long is a sell, so isBuy is the opposite of
            // the position's sign.
            var check = this.BuildCheck(entity, rules, position.Contract, position.Quantity < 0);

            // A close is checked as a market action; no protection or new leg is considered.
            check.IsMarket = true;

            return PropGuardHelpers.CheckReducing(check);
        }
    }

    public PropGuardVerdictDto CheckModifyOrder(ModifyOrderRequest request)
    {
        using (this._lock.EnterScope())
        {
            var order = request.Order;

            // An order change for which GetModifiedOrderPrice yields no price is not guarded.
            if (order is null || PropRiskHelpers.GetModifiedOrderPrice(request) is not { } price)
            {
                return PropGuardVerdictDto.NotGuarded;
            }

            var guarded = this.GetGuarded(order.Account);

            if (!guarded.HasValue)
            {
                return PropGuardVerdictDto.NotGuarded;
            }

            var (entity, rules) = guarded.Value;
            // The order's own id is excluded, so its old version is not counted next to the
            // replacement leg built below.
            var check = this.BuildCheck(entity, rules, order.Contract, order.IsBuy, order.OrderId);

            check.HasProtection = order.StopLoss.HasValue || order.TakeProfit.HasValue;

            // Remaining units are the requested quantity, or the current one if none is given,
            // less what is already filled, and never below zero. For example, quantity 10 with 4
            // filled and a request for 8 gives a 4-unit leg.
            check.NewLeg = this.BuildLeg(entity, check, order.Contract, $"{order.Symbol} order {order.OrderId}",
                                         order.IsBuy, Math.Max(0, (request.Quantity ?? order.Quantity) - order.Filled), price, PropRiskHelpers.ToDecimal(order.StopLoss), 2);

            return this.Log(PropGuardHelpers.CheckOpening(check), "Order change", order.Symbol);
        }
    }

    public PropGuardVerdictDto CheckProtection(ModifyPositionProtectionRequest request)
    {
        using (this._lock.EnterScope())
        {
            var position = request.Position;

            if (position is null || this.GetGuarded(position.Account) is not { } guarded)
            {
                return PropGuardVerdictDto.NotGuarded;
            }

            var (entity, rules) = guarded;
            var isBuy = position.Quantity > 0;
            var key = PositionHelpers.GetKey(position);
            // The position is left out of the legs and re-added below as NewLeg with the requested
            // stop, so it is counted only once.
            var check = this.BuildCheck(entity, rules, position.Contract, isBuy, excludePosition: key);
            var current = PropRiskHelpers.ToDecimal(position.StopLoss);
            // True when the change loosens or removes an existing stop. A long with stop 100 asked
            // for 98 gives true, asked for 102 gives false. Clearing an existing stop gives true;
            // setting one where none existed gives false.
            var wanted = request.StopLoss is { } stop
                ? current is { } cur && (isBuy ? stop < cur : stop > cur)
                : current.HasValue;

            // Priced at the side it would close on, with one side of commission because the
            // position is already open.
            check.NewLeg = this.BuildLeg(entity, check, position.Contract, position.Symbol, isBuy, Math.Abs(position.Quantity),
                                         PropRiskHelpers.GetClosingPrice(isBuy, this.GetQuote(position.Contract)), request.StopLoss, 1);

            return this.Log(PropGuardHelpers.CheckProtection(check, wanted), "Protection change", position.Symbol);
        }
    }

    public PropGuardVerdictDto CheckCancel(string account)
    {
        using (this._lock.EnterScope())
        {
            if (this.GetGuarded(account) is not { } guarded)
            {
                return PropGuardVerdictDto.NotGuarded;
            }

            // cancelling removes risk, whatever the order; no contract to price
            var check = this.BuildCheck(guarded.Entity, guarded.Rules, new ContractDto(), true);

            // The empty contract has no symbol, so BuildCheck treated the schedule as known and
            // queued no details load.
            return PropGuardHelpers.CheckReducing(check);
        }
    }

    public void RecordRequest(string account, PropRequestKind kind)
    {
        // An empty account cannot match a configuration, so it is dropped before the lock is
        // taken.
        if (string.IsNullOrEmpty(account))
        {
            return;
        }

        using (this._lock.EnterScope())
        {
            var entity = this.Find(account);

            // Requests are counted for any configured account, enabled or not.
            if (entity is null)
            {
                return;
            }

            var today = PropRuleTimeHelpers.GetDay(this.timeProvider.GetUtcNow(), this.Zone);
            var state = entity.State;

            // Every request adds to today's total, and only sent orders also add to today's opened
            // count. GetBudget reads both counts for the current day.
            state.Requests[today] = state.Requests.GetValueOrDefault(today) + 1;

            if (kind == PropRequestKind.OrderSent)
            {
                state.Opened[today] = state.Opened.GetValueOrDefault(today) + 1;
            }

            // State is pruned against today before the save, as on every other write of per-day
            // data.
            state.Prune(today);
            this.propRuleRepository.Save(this.File);
        }

        this.Wake();
        this.Changed?.Invoke();
    }

    public async Task WatchAsync(CancellationToken cancellationToken)
    {
        // The semaphore holds at most one pending signal, so any number of Wake calls during a
        // pass shorten only the next wait.
        using var wake = new SemaphoreSlim(0, 1);

        this._wake = wake;

        var summaries = new Dictionary<string, CancellationTokenSource>();
        var quotes = new Dictionary<string, CancellationTokenSource>();
        var eventsAt = DateTimeOffset.MinValue;

        // The handler is removed in finally, so fills stop reaching this manager once watching
        // ends.
        this.tradeJournalManager.ExecutionsReceived += this.ApplyExecutions;

        // A single positions stream serves all accounts and runs for the whole watch. Task.Run
        // gets CancellationToken.None so the task starts regardless and ends through its own
        // token.
        _ = Task.Run(() => this.WatchPositionsAsync(cancellationToken), CancellationToken.None);

        try
        {
            while (true)
            {
                // Configured accounts, enabled or not, that the broker reports as connected. Each
                // one gets a summary watch.
                var connected = this.GetWatchedAccounts();

                // Summary watches start for newly connected accounts and are cancelled for
                // accounts that dropped; existing watches continue untouched.
                Reconcile(summaries, connected.ToDictionary(x => x, x => x), this.WatchSummaryAsync, cancellationToken);

                if (connected.Count > 0)
                {
                    // Orders are read before contracts are gathered, because open orders add
                    // contracts to watch.
                    await this.ReadOrdersAsync(cancellationToken).ConfigureAwait(false);

                    Reconcile(quotes, await this.GetWatchedContractsAsync(cancellationToken).ConfigureAwait(false), this.WatchQuotesAsync, cancellationToken);
                    // Details load after contracts are gathered, since gathering queues details
                    // for newly seen instruments.
                    await this.LoadDetailsAsync(cancellationToken).ConfigureAwait(false);

                    var now = this.timeProvider.GetUtcNow();

                    // eventsAt starts at MinValue, so events load on the first pass with a
                    // connected account, then once per EventsRefreshInterval.
                    if (now - eventsAt >= PropRuleConstants.EventsRefreshInterval)
                    {
                        eventsAt = now;
                        await this.LoadEventsAsync(now, cancellationToken).ConfigureAwait(false);
                    }
                }

                // Runs on every pass, connected or not, so a day roll is noticed within one poll
                // interval.
                this.CheckDayBoundary();

                // The poll timer runs on timeProvider, like every delay in this class.
                using var timeout = new CancellationTokenSource(PropRuleConstants.PollInterval, this.timeProvider);

                using var wait = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);

                // Exhaustion (the timer) is the normal path; a signal just ends it sooner.
                try
                {
                    await wake.WaitAsync(wait.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested)
                {
                    this.logger.LogCancelled(exception, nameof(this.WatchAsync));
                }
            }
        }
        catch (OperationCanceledException exception)
        {
            this.logger.LogCancelled(exception, nameof(this.WatchAsync));
        }
        finally
        {
            // On exit every watch is cancelled and the live picture is dropped, so statuses and
            // checks stop using live equity, positions and orders.
            this.tradeJournalManager.ExecutionsReceived -= this.ApplyExecutions;

            foreach (var cts in summaries.Values.Concat(quotes.Values))
            {
                cts.Cancel();
            }

            // Cleared before the using disposes the semaphore. A Wake that read the field just
            // before still ends in Wake's catch.
            this._wake = null;

            using (this._lock.EnterScope())
            {
                // Live entries keep their last balances and are only flagged as not live.
                foreach (var live in this._live.Values)
                {
                    live.IsLive = false;
                }

                this._positions.Clear();
                this._orders = [];
            }

            this.Changed?.Invoke();
        }
    }

    internal void ApplySummary(AccountSummaryDto summary)
    {
        // A summary without a cash value or an account is ignored entirely, including for the live
        // view.
        if (summary.TotalCashValue is not decimal balance || string.IsNullOrEmpty(summary.Account))
        {
            return;
        }

        using (this._lock.EnterScope())
        {
            var now = this.timeProvider.GetUtcNow();
            var today = PropRuleTimeHelpers.GetDay(now, this.Zone);
            // Created on first sight even when the account has no configuration, so every watched
            // account has a live entry.
            var live = this.GetLive(summary.Account);
            var entity = this.Find(summary.Account);
            var changed = false;

            if (entity is not null)
            {
                var state = entity.State;

                // A long-running connection may survive a day: if we watched into yesterday, that day's
                // last value is today's opening balance unless a fill already beat us to it.
                if (live.IsLive && live.Day is { } lastDay && lastDay < today && live.Balance is { } cashAtMidnight && !state.DayStarts.ContainsKey(today))
                {
                    changed |= this.SetDayStart(entity, today, cashAtMidnight, PropDayStartSource.CashAtDayStart);
                }

                // If there is still no start for today, it is derived from the current cash less
                // today's stored deals and marked BalanceFallback. The read time is kept so that
                // ApplyExecutions can take out fills that arrive later.
                if (!state.DayStarts.ContainsKey(today))
                {
                    var deals = state.Deals.ToMappedList<PropDealEntity, PropDealDto>();

                    var start = PropRuleHelpers.GetDayStartFromCurrent(balance, deals, PropRuleTimeHelpers.GetDayStart(today, this.Zone));

                    changed |= this.SetDayStart(entity, today, start, PropDayStartSource.BalanceFallback);

                    this._fromCurrentAt[entity.Account] = now;
                }

                // High-water mark of the cash balance, fed to GetMaxLossBase through GetFloors.
                if (state.MaxBalance is null || balance > state.MaxBalance.Value)
                {
                    state.MaxBalance = balance;
                    changed = true;
                }

                // Stamped when the balance moves or on the first summary of a new day, so a day
                // with an unchanged balance still gets its own stamp.
                if (state.LastBalance != balance || state.LastBalanceAt is not { } last || PropRuleTimeHelpers.GetDay(last, this.Zone) != today)
                {
                    state.LastBalance = balance;
                    state.LastBalanceAt = now;
                    changed = true;
                }

                if (summary.NetLiquidation is { } netLiquidation)
                {
                    // LowSince comes from GetLowSince using initial capital and net liquidation,
                    // and is written only when the helper returns a different value.
                    var lowSince = PropStatusHelpers.GetLowSince(state.LowSince, entity.InitialCapital, netLiquidation, now);

                    if (lowSince != state.LowSince)
                    {
                        state.LowSince = lowSince;
                        changed = true;
                    }
                }

                // Saved only when the entity changed. An unchanged summary updates just the
                // in-memory live entry.
                if (changed)
                {
                    this.propRuleRepository.Save(this.File);
                }
            }

            // The live fields are written last because the day-start step above relies on the
            // previous summary's day and balance. Updating them earlier would make the midnight
            // handover never fire.
            live.Balance = balance;
            live.Equity = summary.NetLiquidation;
            live.Currency = summary.Currency;
            live.UpdatedAt = now;
            live.IsLive = true;
            live.Day = today;
        }

        this.Changed?.Invoke();
    }

    /// <summary>
    /// Only the flag drops. Balance, equity and day are kept, so statuses fall back to the stored
    /// balance and checks stop using equity.
    /// </summary>
    internal void SetNotLive(string account)
    {
        using (this._lock.EnterScope())
        {
            if (this._live.TryGetValue(account, out var live))
            {
                live.IsLive = false;
            }
        }

        this.Changed?.Invoke();
    }

    internal void CheckDayBoundary()
    {
        var rolled = false;

        using (this._lock.EnterScope())
        {
            var today = PropRuleTimeHelpers.GetDay(this.timeProvider.GetUtcNow(), this.Zone);
            var changed = false;

            foreach (var (account, live) in this._live)
            {
                // Skips accounts that are not live, have no day yet, or are already on today.
                // ApplySummary may have rolled the day first, and then nothing happens here.
                if (!live.IsLive || live.Day is not { } previous || previous >= today)
                {
                    continue;
                }

                // The day advances even for accounts without configuration or balance, so each
                // roll is handled once.
                live.Day = today;
                rolled = true;

                if (this.Find(account) is not { } entity || live.Balance is not { } cashAtMidnight)
                {
                    continue;
                }

                // the last value seen before midnight is the day's opening balance
                if (!entity.State.DayStarts.ContainsKey(today))
                {
                    changed |= this.SetDayStart(entity, today, cashAtMidnight, PropDayStartSource.CashAtDayStart);
                }

                entity.State.Prune(today);
            }

            if (changed)
            {
                this.propRuleRepository.Save(this.File);
            }
        }

        // Changed fires on any roll, even with nothing saved, so the displayed day moves on.
        if (rolled)
        {
            this.Changed?.Invoke();
        }
    }

    internal void ApplyPosition(PositionDto position)
    {
        using (this._lock.EnterScope())
        {
            var key = PositionHelpers.GetKey(position);

            // A zero quantity means the position closed, so its entry is removed rather than
            // stored.
            if (position.Quantity == 0)
            {
                this._positions.Remove(key);
            }
            else
            {
                this._positions[key] = position;
            }

            // Exposure is recomputed for this account after every update, but UpdateExposure saves
            // only when the set actually differs.
            this.UpdateExposure(position.Account);
        }

        this.Changed?.Invoke();
    }

    internal void ClearPositions()
    {
        // Called before each positions subscription. It neither recomputes exposure nor raises
        // Changed; the new stream's updates do both.
        using (this._lock.EnterScope())
        {
            this._positions.Clear();
        }
    }

    internal void ApplyOrders(IReadOnlyList<OpenOrderDto> orders)
    {
        using (this._lock.EnterScope())
        {
            // orders vanish when they fill or are cancelled: recompute every account involved
            var accounts = this._orders.Select(x => x.Account).Concat(orders.Select(x => x.Account));
            // The Select above already holds the old list, so accounts whose orders all vanished
            // are still recomputed, to an empty order set.
            this._orders = [.. orders.Where(x => !x.StatusKind.IsDone())];

            foreach (var account in accounts.Distinct().ToList())
            {
                this.UpdateExposure(account);
            }
        }

        this.Changed?.Invoke();
    }

    internal void ApplyQuote(ContractDto contract, QuoteDto quote)
    {
        using (this._lock.EnterScope())
        {
            // Stored without raising Changed; new prices are read by the next check or status.
            this._quotes[contract.GetInstrumentId()] = quote;

            if (PropRiskHelpers.GetMid(quote) is { } mid)
            {
                // The mid is also keyed by normalized symbol, so GetRate can use any watched
                // instrument as a conversion source.
                this._mids[PropRiskHelpers.NormalizeSymbol(contract.Symbol)] = mid;
            }
        }
    }

    internal void ApplyDetails(ContractDto contract, ContractDetailsDto details)
    {
        using (this._lock.EnterScope())
        {
            // Replaces the null placeholder that WantDetails put in.
            this._details[contract.GetInstrumentId()] = details;
        }
    }

    internal void ApplyEvents(IReadOnlyList<PropRestrictedEventDto> events)
    {
        using (this._lock.EnterScope())
        {
            this._events = events;
        }

        this.Changed?.Invoke();
    }

    // Fills are money: a guarded account's day starts and total are rebuilt from them, so a missed one
    // is a wrong floor.
    internal void ApplyExecutions(IReadOnlyList<ExecutionDto> executions)
    {
        var changed = false;

        using (this._lock.EnterScope())
        {
            // today is fixed once, so every account in the batch is corrected and pruned against
            // the same day.
            var today = PropRuleTimeHelpers.GetDay(this.timeProvider.GetUtcNow(), this.Zone);

            foreach (var group in executions.GroupBy(x => x.Account))
            {
                // Fills for accounts without configuration are not stored.
                if (this.Find(group.Key) is not { } entity)
                {
                    continue;
                }

                var state = entity.State;
                // Ids already stored. New ids are added as they are processed, so duplicates
                // within one batch are caught as well.
                var known = state.Deals.Select(x => x.Id).ToHashSet(StringComparer.Ordinal);

                foreach (var execution in group)
                {
                    if (string.IsNullOrEmpty(execution.ExecId) || known.Contains(execution.ExecId))
                    {
                        continue;
                    }

                    if (execution.ToDeal() is not { } deal)
                    {
                        continue;
                    }

                    known.Add(deal.Id);
                    state.Deals.Add(deal.ToMapped<PropDealDto, PropDealEntity>());
                    changed = true;

                    var dealDay = PropRuleTimeHelpers.GetDay(deal.Time, this.Zone);

                    // Only opening deals mark a day as traded, and each day is listed once.
                    if (deal.IsOpening && !state.TradingDays.Contains(dealDay))
                    {
                        state.TradingDays.Add(dealDay);
                    }

                    // The day start may have been read just now, possibly before this fill: if it came
                    // from the current balance, this fill is already inside it and is taken back out.
                    if (dealDay == today &&
                        this._fromCurrentAt.TryGetValue(entity.Account, out var readAt) && deal.Time < readAt &&
                        state.DayStarts.TryGetValue(today, out var start) &&
                        state.DayStartSources.GetValueOrDefault(today) == PropDayStartSource.BalanceFallback)
                    {
                        // For example, cash of 10,050 read at 10:00 with a 9:30 fill of +50 not
                        // yet known gives a start of 10,050; when the fill arrives, the start
                        // becomes 10,000.
                        state.DayStarts[today] = start - deal.NetAmount;
                    }
                }

                state.Prune(today);
            }

            if (changed)
            {
                this.propRuleRepository.Save(this.File);
            }
        }

        if (changed)
        {
            this.Changed?.Invoke();
        }
    }

    /// <summary>
    /// Exact ordinal match on the account string.
    /// </summary>
    private PropAccountEntity? Find(string account) => this.File.Accounts.FirstOrDefault(x => x.Account == account);

    // An enabled guard with rules, or nothing: combinations without known rules are not guarded
    private (PropAccountEntity Entity, PropRulesDto Rules)? GetGuarded(string account)
    {
        var entity = this.Find(account);

        if (entity is not { Enabled: true })
        {
            return null;
        }

        // Rules are looked up by firm, programme, account type and purchase date. With no match
        // the account stays unguarded even when enabled.
        return PropRuleSetHelpers.GetRules(entity.Firm, entity.Programme, entity.AccountType, entity.PurchaseDate) is { } rules ? (entity, rules) : null;
    }

    private LiveAccount GetLive(string account)
    {
        if (!this._live.TryGetValue(account, out var live))
        {
            this._live[account] = live = new LiveAccount();
        }

        return live;
    }

    /// <summary>
    /// Returns true in every case, so callers can fold it into their changed flag with |=. It
    /// overwrites any start and source already stored for that day.
    /// </summary>
    private bool SetDayStart(PropAccountEntity entity, DateOnly day, decimal balance, PropDayStartSource source)
    {
        entity.State.DayStarts[day] = balance;
        entity.State.DayStartSources[day] = source;
        entity.State.Prune(day);

        this.logger.LogInformation("Prop rules: day {Day} starts for account {Account} ({Source})", day, LogRedactionHelpers.MaskAccount(entity.Account), source);

        return true;
    }

    /// <summary>
    /// Zero quantities are filtered again here, although ApplyPosition never stores them.
    /// </summary>
    private List<PositionDto> GetPositions(string account) =>
        this._positions.Values.Where(x => x.Account == account && x.Quantity != 0).ToList();

    private List<OpenOrderDto> GetOrders(string account) => this._orders.Where(x => x.Account == account).ToList();

    /// <summary>
    /// This manager's own subscription comes first; the market data manager's latest quote covers
    /// instruments not subscribed here.
    /// </summary>
    private QuoteDto? GetQuote(ContractDto contract) =>
        this._quotes.GetValueOrDefault(contract.GetInstrumentId()) ?? this.marketDataManager.GetLatestQuote(contract);

    private decimal? GetRate(string pnlCurrency, string accountCurrency)
    {
        var rate = PropRiskHelpers.GetConversionRate(pnlCurrency, accountCurrency,
                                                     symbol => this._mids.TryGetValue(symbol, out var mid) ? mid : null);

        // The first miss for a pair records it and wakes the watcher to search for a conversion
        // instrument. Later misses return null without waking it again.
        if (rate is null && this._neededRates.Add(pnlCurrency + "|" + accountCurrency))
        {
            this.Wake();
        }

        return rate;
    }

    /// <summary>
    /// Uses the currency from the live summary when it is non-empty, otherwise the configured one.
    /// </summary>
    private string GetCurrency(PropAccountEntity entity) => this._live.GetValueOrDefault(entity.Account)?.Currency is { Length: > 0 } seen ? seen : entity.Currency;

    private PropOrderCheckDto BuildCheck(PropAccountEntity entity,
                                         PropRulesDto rules,
                                         ContractDto contract,
                                         bool isBuy,
                                         long? excludeOrder = null,
                                         string? excludePosition = null)
    {
        var now = this.timeProvider.GetUtcNow();
        var config = entity.ToMapped<PropAccountEntity, PropAccountConfigDto>();
        var live = this._live.GetValueOrDefault(entity.Account);
        var positions = this.GetPositions(entity.Account);
        var orders = this.GetOrders(entity.Account);
        var schedule = this._details.GetValueOrDefault(contract.GetInstrumentId())?.TradingSchedule;

        var check = new PropOrderCheckDto
        {
            Config = config,
            Rules = rules,
            Zone = this.Zone,
            Now = now,
            Currency = this.GetCurrency(entity),
            Equity = live is { IsLive: true } ? live.Equity : null,
            EquityAt = live?.UpdatedAt,
            IsLive = live?.IsLive == true,
            HasOpenPositions = positions.Count > 0
        };

        // Only the floors are used for a check; the day-start source matters only to statuses.
        check.Floors = this.GetFloors(entity, rules, now).Floors;

        // The open count includes every position and open order of the account, even the order or
        // position excluded from the legs below.
        check.Budget = GetBudget(entity, rules, now, positions.Count + orders.Count);

        check.IsBuy = isBuy;
        check.Symbol = contract.Symbol;
        check.Currencies = contract.GetSymbolCurrencies();
        check.Events = this._events;
        // An empty symbol, as from CheckCancel, counts as a known schedule, so no details are
        // demanded for it.
        check.IsScheduleKnown = schedule is not null || string.IsNullOrEmpty(contract.Symbol);
        check.NextBreak = schedule is not null
            ? schedule.GetNextLongBreak(now, PropRuleConstants.LongBreak, 8)
            : null;
        check.OtherExposure = this.GetOtherExposure(entity);
        // Aggregate capital is worked out by GetAggregateCapital from every configured account for
        // this firm.
        check.AggregateCapital = this.File.Accounts.ToMappedList<PropAccountEntity, PropAccountConfigDto>().GetAggregateCapital(entity.Firm);

        // A missing schedule queues a details load; until it arrives, checks on this contract run
        // with IsScheduleKnown false.
        if (schedule is null && !string.IsNullOrEmpty(contract.Symbol))
        {
            this.WantDetails(contract);
        }

        var legs = new List<PropRiskLegDto>();

        // Held positions are priced at the side they would close on and charged one side of
        // commission.
        foreach (var position in positions)
        {
            if (PositionHelpers.GetKey(position) == excludePosition)
            {
                continue;
            }

            var positionIsBuy = position.Quantity > 0;

            legs.Add(this.BuildLeg(entity, check, position.Contract, position.Symbol, positionIsBuy, Math.Abs(position.Quantity),
                                   PropRiskHelpers.GetClosingPrice(positionIsBuy, this.GetQuote(position.Contract)), PropRiskHelpers.ToDecimal(position.StopLoss), 1));
        }

        foreach (var order in orders)
        {
            if (order.OrderId == excludeOrder)
            {
                continue;                                                                        // what is being changed
            }

            // Orders count their unfilled remainder at the order's price with two sides of
            // commission. An order of 10 with all 10 filled gives a zero-unit leg.
            legs.Add(this.BuildLeg(entity, check, order.Contract, $"{order.Symbol} order {order.OrderId}", order.IsBuy,
                                   Math.Max(0, order.Quantity - order.Filled), PropRiskHelpers.GetOrderPrice(order), PropRiskHelpers.ToDecimal(order.StopLoss), 2));
        }

        check.Legs = legs;

        return check;
    }

    private PropRiskLegDto BuildLeg(PropAccountEntity entity,
                                    PropOrderCheckDto check,
                                    ContractDto contract,
                                    string label,
                                    bool isBuy,
                                    decimal units,
                                    decimal? fromPrice,
                                    decimal? stopLoss,
                                    int sides)
    {
        // A contract without a currency is taken to earn in the account's currency, which also
        // makes its conversion rate trivial.
        var pnlCurrency = string.IsNullOrEmpty(contract.Currency) ? check.Currency : contract.Currency;
        var details = this._details.GetValueOrDefault(contract.GetInstrumentId());

        var leg = new PropRiskLegDto
        {
            Label = label,
            IsBuy = isBuy,
            Units = units,
            Multiplier = contract.GetValueMultiplier(),
            FromPrice = fromPrice,
            StopLoss = stopLoss,
            PnlCurrency = pnlCurrency,
            ConversionRate = this.GetRate(pnlCurrency, check.Currency),
            IsForeignCurrency = !PropRiskHelpers.IsSameCurrency(pnlCurrency, check.Currency),
            Commission = PropRiskHelpers.GetCommission(units, details?.LotSize, entity.CommissionPerLot, sides)
        };

        // The slippage multiplier depends on restricted events touching the contract's currencies
        // and on its next long trading break, when its schedule is loaded.
        leg.SlippageMultiplier = check.Events.GetSlippageMultiplier(contract.GetSymbolCurrencies(),
                                                                    details?.TradingSchedule?.GetNextLongBreak(check.Now, PropRuleConstants.LongBreak, 8),
                                                                    check.Now);

        return leg;
    }

    // Where the day's opening balance is known it is the base; otherwise the base is reconstructed
    // from the history we hold.
    private (PropFloorsDto? Floors, PropDayStartSource? Source) GetFloors(PropAccountEntity entity, PropRulesDto rules, DateTimeOffset now)
    {
        var state = entity.State;
        var today = PropRuleTimeHelpers.GetDay(now, this.Zone);
        var live = this._live.GetValueOrDefault(entity.Account);
        decimal baseline;
        PropDayStartSource source;

        if (state.DayStarts.TryGetValue(today, out var started))
        {
            // the recorded balance at the day's first moment
            baseline = started;
            source = state.DayStartSources.GetValueOrDefault(today);
        }
        else if (state.Deals.Count > 0)
        {
            // working it out from the history of deals
            var start = entity.InitialCapital;
            var deals = state.Deals.ToMappedList<PropDealEntity, PropDealDto>();

            // Built from initial capital, all stored deals, the start of today and, when set, the
            // start of the phase.
            baseline = PropRuleHelpers.GetDayStartFromHistory(start, deals,
                                                              PropRuleTimeHelpers.GetDayStart(today, this.Zone),
                                                              entity.PhaseStart is { } phaseStart ? PropRuleTimeHelpers.GetDayStart(phaseStart, this.Zone) : null);
            // Both reconstructed bases, from deals or from the last balance, are reported as
            // DailyGain.
            source = PropDayStartSource.DailyGain;
        }
        else if (state.LastBalance is { } last)
        {
            // no history: the last balance seen stands until the day's own first moment is known
            baseline = last;
            source = PropDayStartSource.DailyGain;
        }
        else
        {
            // With no day start, no deals and no balance ever seen there is nothing to measure
            // against. Checks and statuses then get null floors.
            return (null, null);
        }

        // The max-loss base draws on initial capital, the highest recorded day start, the highest
        // balance seen and the configured highest known balance.
        var maxLossBase = PropRuleHelpers.GetMaxLossBase(entity.InitialCapital, rules, PropRuleHelpers.GetHighestDayStart(state.DayStarts, today), state.MaxBalance, entity.HighestKnownBalance);
        // Live equity feeds the floors only while the account is live.
        var floors = PropRuleHelpers.GetFloors(entity.InitialCapital, rules, baseline, maxLossBase, live?.IsLive == true ? live.Equity : null, entity.WarnLevels);

        return (floors, source);
    }

    private static PropBudgetDto GetBudget(PropAccountEntity entity, PropRulesDto rules, DateTimeOffset now, int openCount)
    {
        var day = PropRuleTimeHelpers.GetDay(now, PropRuleTimeHelpers.PragueZone);
        var state = entity.State;

        return new PropBudgetDto
        {
            Requests = state.Requests.GetValueOrDefault(day),
            Opened = state.Opened.GetValueOrDefault(day),
            OpenCount = openCount,
            RequestLimit = rules.RequestLimit,
            RequestWarnAt = rules.RequestWarnAt,
            RequestBlockAt = rules.RequestBlockAt,
            MaxOpen = rules.MaxOpen,
            MaxPositionsPerDay = rules.MaxPositionsPerDay
        };
    }

    // Our own other guarded accounts of the same firm share its limits.
    private List<PropExposureDto> GetOtherExposure(PropAccountEntity entity) =>
        this.File.Accounts
            .Where(x => x.Enabled && x.Firm == entity.Firm && x.Account != entity.Account)
            .SelectMany(x => x.State.Exposure.Select(y => new PropExposureDto { Account = x.Account, Symbol = y.Symbol, IsBuy = y.IsBuy }))
            .ToList();

    // Positions and orders move in many notifications a second; the entity is written only when the set changes.
    private void UpdateExposure(string account)
    {
        var entity = this.Find(account);

        if (entity is null)
        {
            return;
        }

        // Sorted, de-duplicated (symbol, side) pairs, so the comparison below does not depend on
        // order or on how many positions and orders share a side. Sides sort sell before buy.
        var exposure = this.GetPositions(account).Select(x => (Symbol: PropRiskHelpers.NormalizeSymbol(x.Symbol), IsBuy: x.Quantity > 0))
                           .Concat(this.GetOrders(account).Select(x => (Symbol: PropRiskHelpers.NormalizeSymbol(x.Symbol), IsBuy: x.IsBuy)))
                           .Distinct()
                           .OrderBy(x => x.Symbol, StringComparer.Ordinal)
                           .ThenBy(x => x.IsBuy)
                           .ToList();

        // The stored list compares item by item because it was written from this same sorted form.
        if (entity.State.Exposure.Select(x => (x.Symbol, x.IsBuy)).ToList().SequenceEqual(exposure))
        {
            return;
        }

        // Persisted, so other accounts of the same firm see this exposure through GetOtherExposure
        // even when this account is not connected.
        entity.State.Exposure = exposure.Select(x => new PropExposureEntity { Symbol = x.Symbol, IsBuy = x.IsBuy }).ToList();
        this.propRuleRepository.Save(this.File);
    }

    private PropAccountStatusDto BuildStatus(PropAccountEntity entity, DateTimeOffset now)
    {
        var config = entity.ToMapped<PropAccountEntity, PropAccountConfigDto>();
        // Accounts without known rules still get a status, measured against an empty rule set.
        var rules = PropRuleSetHelpers.GetRules(config) ?? new PropRulesDto();
        var live = this._live.GetValueOrDefault(entity.Account);
        var isLive = live?.IsLive == true;
        var positions = this.GetPositions(entity.Account);
        var orders = this.GetOrders(entity.Account);
        var (floors, source) = this.GetFloors(entity, rules, now);
        var budget = GetBudget(entity, rules, now, positions.Count + orders.Count);
        var state = entity.State;
        var deals = state.Deals.ToMappedList<PropDealEntity, PropDealDto>();
        // Live balance while the account is live, otherwise the last stored one. Equity exists
        // only while live.
        var balance = isLive ? live!.Balance : state.LastBalance;
        var equity = isLive ? live!.Equity : null as decimal?;
        var currency = this.GetCurrency(entity);

        // Progress uses the daily profit of stored deals in this zone, measured from the phase
        // start, together with the recorded trading days.
        var progress = PropRuleHelpers.GetProgress(entity.InitialCapital, rules, balance, positions.Count > 0, state.TradingDays, deals.GetDailyPnl(this.Zone, entity.PhaseStart), entity.PhaseStart);

        // Currencies of everything held or ordered. Upcoming events are filtered by this set, or
        // the set is passed as null when nothing is open.
        var exposure = positions.Select(x => x.Contract).Concat(orders.Select(x => x.Contract))
                                .SelectMany(PropRiskHelpers.GetSymbolCurrencies)
                                .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Positions and orders without a stop, labelled the same way as their legs.
        var noStop = positions.Where(x => !x.StopLoss.HasValue).Select(x => x.Symbol)
                              .Concat(orders.Where(x => !x.StopLoss.HasValue).Select(x => $"{x.Symbol} order {x.OrderId}"));

        // Next long break for each held instrument whose schedule has loaded; instruments without
        // details are left out.
        var breaks = positions.GroupBy(x => x.Contract.GetInstrumentId())
                              .Select(x => (Symbol: x.First().Symbol, Schedule: this._details.GetValueOrDefault(x.Key)?.TradingSchedule))
                              .Where(x => x.Schedule is not null)
                              .Select(x => (x.Symbol, Break: x.Schedule!.GetNextLongBreak(now, PropRuleConstants.LongBreak, 8)))
                              .Where(x => x.Break is not null)
                              .Select(x => (x.Symbol, x.Break!));

        // IsStale needs a live account with positions and a last summary older than StaleSeconds.
        // For example, with 30 seconds and a summary 45 seconds old, it is true.
        return new PropAccountStatusDto
        {
            Config = config,
            Rules = rules,
            Today = PropRuleTimeHelpers.GetDay(now, this.Zone),
            Currency = currency,
            Balance = balance,
            Equity = equity,
            UpdatedAt = live?.UpdatedAt,
            IsLive = isLive,
            IsStale = isLive && positions.Count > 0 && now - live!.UpdatedAt > TimeSpan.FromSeconds(entity.StaleSeconds),
            Floors = floors,
            DayStartSource = source,
            Budget = budget,
            Progress = progress,
            UpcomingEvents = this._events.GetUpcoming(exposure.Count > 0 ? exposure : null, now, PropRuleConstants.EventLookahead),
            Warnings = PropStatusHelpers.GetWarnings(config,
                                                     rules,
                                                     floors,
                                                     now,
                                                     this.Zone,
                                                     balance,
                                                     equity,
                                                     isLive ? live!.UpdatedAt : null,
                                                     positions.Count > 0,
                                                     source,
                                                     budget,
                                                     noStop,
                                                     breaks,
                                                     progress.LastTradeDay,
                                                     state.LowSince,
                                                     this.File.Accounts.ToMappedList<PropAccountEntity, PropAccountConfigDto>().GetAggregateCapital(entity.Firm))
        };
    }

    private void WantDetails(ContractDto contract)
    {
        // TryAdd of a null placeholder means each instrument is queued at most once, whichever
        // path asks for it.
        if (this._details.TryAdd(contract.GetInstrumentId(), null))
        {
            this._detailsWanted.Add(contract);
            this.Wake();
        }
    }

    private PropGuardVerdictDto Log(PropGuardVerdictDto verdict, string what, string symbol)
    {
        if (verdict.IsBlocked)
        {
            // Reasons are joined and have their amounts masked before logging.
            this.logger.LogInformation("Prop rules refused: {What} {Symbol}: {Reasons}", what, symbol, LogRedactionHelpers.MaskAmounts(string.Join(" | ", verdict.Reasons)));
        }

        return verdict;
    }

    private void Wake()
    {
        // Read once because WatchAsync can clear the field between a check and the call.
        var wake = this._wake;

        try
        {
            _ = wake?.Release();
        }
        catch (Exception exception) when (exception is SemaphoreFullException or ObjectDisposedException)
        {
            // signalling is an optimisation: the poll covers a value changing while the watcher is busy
            this.logger.LogCaught(exception, LogLevel.Debug, nameof(this.Wake));
        }
    }

    private List<string> GetWatchedAccounts()
    {
        // Broker accounts are read outside the lock; only the intersection with configured
        // accounts is taken inside it.
        var connected = this.brokerClient.Accounts.ToHashSet(StringComparer.Ordinal);

        using (this._lock.EnterScope())
        {
            return this.File.Accounts.Where(x => connected.Contains(x.Account)).Select(x => x.Account).ToList();
        }
    }

    private static void Reconcile<T>(Dictionary<string, CancellationTokenSource> watches,
                                     Dictionary<string, T> wanted,
                                     Func<T, CancellationToken, Task> watch,
                                     CancellationToken cancellationToken)
    {
        // Keys are copied to a list first because the dictionary is modified inside the loop.
        foreach (var key in watches.Keys.Where(x => !wanted.ContainsKey(x)).ToList())
        {
            watches[key].Cancel();
            watches.Remove(key);
        }

        foreach (var (key, item) in wanted)
        {
            if (watches.ContainsKey(key))
            {
                continue;
            }

            // Each watch has its own source linked to the outer token, so it can be cancelled
            // alone or together with everything else.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            watches[key] = cts;

            var token = cts.Token;

            // Fire and forget: the watch loops until its token is cancelled.
            _ = Task.Run(() => watch(item, token), CancellationToken.None);
        }
    }

    private async Task ReadOrdersAsync(CancellationToken cancellationToken)
    {
        try
        {
            // If the read fails, the previous order list stays in place until the next poll.
            this.ApplyOrders(await this.brokerClient.GetOpenOrdersAsync(cancellationToken).ConfigureAwait(false));
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            this.logger.LogCaught(exception, LogLevel.Debug, nameof(this.ReadOrdersAsync));
        }
    }

    private async Task<Dictionary<string, ContractDto>> GetWatchedContractsAsync(CancellationToken cancellationToken)
    {
        var wanted = new Dictionary<string, ContractDto>();
        var rates = new List<string>();

        using (this._lock.EnterScope())
        {
            // only enabled accounts are watched: a disabled one's stale legs would hold the subscription
            var guarded = this.File.Accounts.Where(x => x.Enabled).Select(x => x.Account).ToHashSet();

            foreach (var contract in this._positions.Values.Where(x => guarded.Contains(x.Account))
                                        .Select(x => x.Contract)
                                        .Concat(this._orders.Where(x => guarded.Contains(x.Account)).Select(x => x.Contract)))
            {
                var key = contract.GetInstrumentId();

                // Unresolved contracts are skipped. Subscriptions are capped at 20 instruments,
                // filled first from positions and orders, then from known rate contracts, then
                // from new search results.
                if (contract.IsResolved() && wanted.Count < 20)
                {
                    _ = wanted.TryAdd(key, contract);

                    if (!this._details.ContainsKey(key))
                    {
                        this.WantDetails(contract);
                    }
                }
            }

            // Copied under the lock; the searches below run outside it.
            rates = this._neededRates.ToList();

            foreach (var contract in this._rateContracts.Values)
            {
                if (wanted.Count < 20)
                {
                    _ = wanted.TryAdd(contract.GetInstrumentId(), contract);
                }
            }
        }

        // One search per needed rate, once.
        foreach (var needed in rates)
        {
            if (this._rateSearched.Contains(needed))
            {
                continue;
            }

            // Marked before searching, so a pair that finds nothing is not searched again while
            // this manager lives.
            this._rateSearched.Add(needed);

            var parts = needed.Split('|');

            // Candidate symbols are tried in order until one gives an exact match. An error on one
            // symbol moves on to the next.
            foreach (var symbol in PropRiskHelpers.GetConversionSymbols(parts[0], parts[1]))
            {
                try
                {
                    var found = (await this.brokerClient.SearchInstrumentsAsync(new InstrumentSearchDto { Text = symbol }, cancellationToken).ConfigureAwait(false))
                                // only an exact symbol match counts
                                .FirstOrDefault(x => string.Equals(x.Contract.Symbol, symbol, StringComparison.OrdinalIgnoreCase));

                    if (found is null)
                    {
                        continue;
                    }

                    using (this._lock.EnterScope())
                    {
                        // Kept so that later polls subscribe to it again from _rateContracts.
                        this._rateContracts[symbol] = found.Contract;
                    }

                    if (wanted.Count < 20)
                    {
                        _ = wanted.TryAdd(found.Contract.GetInstrumentId(), found.Contract);
                    }

                    break;
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    this.logger.LogCaught(exception, LogLevel.Debug, nameof(this.GetWatchedContractsAsync));
                }
            }
        }

        return wanted;
    }

    private async Task LoadDetailsAsync(CancellationToken cancellationToken)
    {
        List<ContractDto> wanted;

        using (this._lock.EnterScope())
        {
            // The queue is taken and emptied under the lock; loading runs outside it.
            wanted = [.. this._detailsWanted];
            this._detailsWanted.Clear();
        }

        foreach (var contract in wanted)
        {
            try
            {
                var details = await this.contractManager.GetDetailsAsync(contract, cancellationToken).ConfigureAwait(false);

                this.ApplyDetails(contract, details);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // The failure is logged and the loop goes on to the next contract.
                this.logger.LogCaught(exception, LogLevel.Debug, nameof(this.LoadDetailsAsync));
            }
        }
    }

    // The economic releases from the day before today to the day after.
    private async Task LoadEventsAsync(DateTimeOffset now, CancellationToken cancellationToken)
    {
        var today = CalendarHelpers.GetToday(now);
        var releases = new List<EconomicReleaseDto>();

        try
        {
            await foreach (var progress in this.economicEventManager.GetReleasesAsync(new GetEconomicReleasesRequest { From = today.AddDays(-1), To = today.AddDays(1) }, cancellationToken).ConfigureAwait(false))
            {
                releases.AddRange(progress.Releases);
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            this.logger.LogCaught(exception, LogLevel.Debug, nameof(this.LoadEventsAsync));
        }

        // An empty or failed load keeps the previous event list rather than clearing it.
        if (releases.Count > 0)
        {
            this.ApplyEvents(releases.GetRestrictedEvents());
        }
    }

    // One account's summary, for as long as the watch lives.
    private async Task WatchSummaryAsync(string account, CancellationToken cancellationToken)
    {
        // Loops until its own watch is cancelled. When the stream ends or fails, the account is
        // marked not live and the watch resubscribes after RetryDelay.
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await foreach (var summary in this.accountManager.SubscribeSummaryAsync(account, cancellationToken).ConfigureAwait(false))
                {
                    this.ApplySummary(summary);
                }
            }
            catch (OperationCanceledException exception) when (cancellationToken.IsCancellationRequested)
            {
                this.logger.LogCancelled(exception, nameof(this.WatchSummaryAsync));
            }
            catch (Exception exception)
            {
                this.logger.LogWarning(exception, "Prop rules: account {Account}'s summary ended", LogRedactionHelpers.MaskAccount(account));
            }

            // Also reached on cancellation, so a dropped watch leaves the account not live.
            this.SetNotLive(account);

            try
            {
                await Task.Delay(PropRuleConstants.RetryDelay, this.timeProvider, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException exception)
            {
                this.logger.LogCancelled(exception, nameof(this.WatchSummaryAsync));

                break;
            }
        }
    }

    private async Task WatchPositionsAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // Cleared before each subscription, so positions from an ended stream do not linger
            // next to the new stream's.
            this.ClearPositions();

            try
            {
                await foreach (var position in this.positionManager.SubscribePositionsAsync(cancellationToken).ConfigureAwait(false))
                {
                    this.ApplyPosition(position);
                }
            }
            catch (OperationCanceledException exception) when (cancellationToken.IsCancellationRequested)
            {
                this.logger.LogCancelled(exception, nameof(this.WatchPositionsAsync));

                break;
            }
            catch (Exception exception)
            {
                this.logger.LogWarning(exception, "Prop rules: the positions stream ended");
            }

            try
            {
                await Task.Delay(PropRuleConstants.RetryDelay, this.timeProvider, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException exception)
            {
                this.logger.LogCancelled(exception, nameof(this.WatchPositionsAsync));

                break;
            }
        }
    }

    private async Task WatchQuotesAsync(ContractDto contract, CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // no extras: a plain quote is enough here
                await foreach (var quote in this.marketDataManager.SubscribeQuotesAsync(contract, cancellationToken, QuoteExtras.None, "Prop rules").ConfigureAwait(false))
                {
                    this.ApplyQuote(contract, quote);
                }
            }
            catch (OperationCanceledException exception) when (cancellationToken.IsCancellationRequested)
            {
                this.logger.LogCancelled(exception, nameof(this.WatchQuotesAsync));

                break;
            }
            catch (Exception exception)
            {
                // Quote failures log at Debug, whereas ended summary and position streams log as
                // warnings.
                this.logger.LogCaught(exception, LogLevel.Debug, nameof(this.WatchQuotesAsync));
            }

            try
            {
                await Task.Delay(PropRuleConstants.RetryDelay, this.timeProvider, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException exception)
            {
                this.logger.LogCancelled(exception, nameof(this.WatchQuotesAsync));

                break;
            }
        }
    }

    /// <summary>
    /// In-memory view of one account's latest summary. Day is the zone day of the last summary or
    /// day roll; it drives the midnight handover in ApplySummary and CheckDayBoundary.
    /// </summary>
    private sealed class LiveAccount
    {
        public decimal? Balance { get; set; }

        public decimal? Equity { get; set; }

        public DateTimeOffset? UpdatedAt { get; set; }

        public bool IsLive { get; set; }

        public DateOnly? Day { get; set; }

        public string Currency { get; set; } = string.Empty;
    }
}
