/*
 * Tests the domain managers one behaviour at a time. Real managers are wired to Memory
 * repositories, Fake proxies for their other collaborators, and a FixedTime clock set to a
 * Wednesday afternoon in UTC. Fakes are configured through Answers before the manager runs.
 * Results are checked both on returned values and on the names logged in Calls, for example to
 * prove the broker was never asked to place an order. The constructor runs the convention scan
 * first, so request validation inside the managers can find its validators.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Dtos.Heatmap;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Calendar;
using CYRINO.Contracts.Requests.Contracts;
using CYRINO.Contracts.Requests.Flex;
using CYRINO.Contracts.Requests.News;
using CYRINO.Contracts.Requests.Orders;
using CYRINO.Contracts.Requests.PriceAlerts;
using CYRINO.Contracts.Requests.PropRules;
using CYRINO.Domain.EarningsResultSources;
using CYRINO.Domain.Managers;
using CYRINO.Domain.NewsSources;
using CYRINO.Repository.Repositories;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Domain;

public class ManagerTests
{
    /// <summary>
    /// The shared contract for every test. Its instrument id also keys the price alert test.
    /// </summary>
    private static readonly ContractDto Aapl = new()
    {
        Broker = BrokerKind.InteractiveBrokers, ConId = 265598, Symbol = "AAPL", SecurityType = "STK", Exchange = "SMART", Currency = "USD",
    };

    // A Wednesday: 08:30 New York is 12:30 UTC.
    private static readonly DateTimeOffset Wednesday = new(2026, 3, 18, 16, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// xUnit builds a new instance per test, but the scan itself runs only once.
    /// </summary>
    public ManagerTests() => DomainHost.UseValidators();

    /// <summary>
    /// Only the broker and the clock vary between callers. Every other collaborator is a bare fake,
    /// and the rule repository starts empty.
    /// </summary>
    private static PropRuleManager CreatePropRules(IBrokerClient broker, TimeProvider time) => new(
        new MemoryPropRuleRepository(), broker, Fake<IAccountManager>.Create().Object, Fake<IPositionManager>.Create().Object,
        Fake<IMarketDataManager>.Create().Object, Fake<IContractManager>.Create().Object, Fake<IEconomicEventManager>.Create().Object,
        Fake<ITradeJournalManager>.Create().Object, time, NullLogger<PropRuleManager>.Instance);

    [Fact]
    public async Task An_order_with_neither_quantity_nor_cash_is_refused_before_the_broker_sees_it()
    {
        var (broker, brokerCalls) = Fake<IBrokerClient>.Create();
        // Built without a prop rule manager, so only request validation stands before the broker.
        var orders = new OrderManager(broker, Fake<ICacheManager>.Create().Object, NullLogger<OrderManager>.Instance);

        // The request sets neither Quantity nor a cash amount.
        var refusal = await Assert.ThrowsAsync<DrabeTiaBadRequestException>(() => orders.PlaceOrderAsync(
            new PlaceOrderRequest { Contract = Aapl, Account = "DU1", Action = OrderAction.Buy, OrderType = OrderType.Market }));

        Assert.Contains(OrderValidationCodes.Missing_Both_Quantity_And_Cash_Amount.GetValidationMessage(), refusal.Message);
        // Calls proves the broker's PlaceOrderAsync was never invoked.
        Assert.DoesNotContain(nameof(IBrokerClient.PlaceOrderAsync), brokerCalls.Calls);
    }

    [Fact]
    public async Task A_guarded_prop_account_refuses_an_order_with_no_stop_and_no_assumed_loss()
    {
        var (broker, brokerCalls) = Fake<IBrokerClient>.Create();
        var propRules = CreatePropRules(broker, new FixedTime(Wednesday));
        // The config is saved before OrderManager receives propRules, so the guard for FT1 is
        // already active when the order arrives.
        propRules.SaveConfig(new SavePropAccountConfigRequest
        {
            Enabled = true, Account = "FT1", Firm = PropFirm.Ftmo, Programme = PropProgramme.TwoStepChallenge,
            AccountType = PropAccountType.Standard, InitialCapital = 100_000m,
        });
        var orders = new OrderManager(broker, Fake<ICacheManager>.Create().Object, NullLogger<OrderManager>.Instance, propRules);
        // A quantity is given but no stop price and no assumed loss; those are the missing pieces
        // the test name says must block it.
        var order = new PlaceOrderRequest { Contract = Aapl, Account = "FT1", Action = OrderAction.Buy, OrderType = OrderType.Market, Quantity = 10, TimeInForce = TimeInForce.Ioc };

        var refusal = await Assert.ThrowsAsync<DrabeTiaBadRequestException>(() => orders.PlaceOrderAsync(order));

        Assert.Contains(PropRuleValidationCodes.PRVC_022.GetValidationMessage(), refusal.Message);
        Assert.DoesNotContain(nameof(IBrokerClient.PlaceOrderAsync), brokerCalls.Calls);
        // The same kind of order for DU1, which has no saved config, is not blocked.
        Assert.False(propRules.CheckOrder(new PlaceOrderRequest { Contract = Aapl, Account = "DU1", Action = OrderAction.Buy, Quantity = 10 }).IsBlocked);
    }

    [Fact]
    public void Account_performance_takes_deposits_out_of_the_daily_return()
    {
        var history = new MemoryAccountHistoryRepository();
        var performance = new AccountPerformanceManager(Fake<IConnectionManager>.Create().Object, Fake<IAccountManager>.Create().Object,
            history, Fake<IMessageLogManager>.Create().Object, new FixedTime(Wednesday), NullLogger<AccountPerformanceManager>.Instance);
        var monday = new DateOnly(2026, 3, 16);

        // Net asset value is 10,000 on Monday and 10,250 on Tuesday, with a 200 deposit on
        // Tuesday.
        performance.ImportFlexHistory(
            [new FlexNavDto { Account = "DU1", Date = monday, Total = 10_000m }, new FlexNavDto { Account = "DU1", Date = monday.AddDays(1), Total = 10_250m }],
            [new FlexCashFlowDto { Account = "DU1", Date = monday.AddDays(1), TransactionId = "t1", Kind = CashMovementKind.Deposit, Amount = 200 }],
            []);
        var days = performance.GetHistory("DU1");

        // The deposit is not profit: 10,250 − 10,000 − 200 = 50.
        Assert.Equal(50, days.Single(x => x.Date == monday.AddDays(1)).DailyPnl);
        // The expected return divides by the start value plus the deposit: 50 / 10,200 × 100 ≈
        // 0.490196%, compared to 6 decimal places.
        Assert.Equal(50.0 / 10_200 * 100, AccountPerformanceHelpers.GetPeriodReturn(days, monday, monday.AddDays(1)).Percent!.Value, 6);
        // Both imported days are expected in the stored history.
        Assert.Equal(2, history.Get("DU1").Days.Count);
    }

    [Fact]
    public async Task An_economic_release_stat_measures_the_move_in_the_fifteen_minutes_after_the_release()
    {
        var release = new DateTimeOffset(2026, 3, 18, 12, 30, 0, TimeSpan.Zero);
        var (broker, brokerFake) = Fake<IBrokerClient>.Create();
        // args[1] is the requested timeframe. Only one-minute requests get bars, so any other
        // timeframe the manager asks for comes back empty.
        brokerFake.Answers[nameof(IBrokerClient.GetBarsAsync)] = args => Task.FromResult<IReadOnlyList<BarDto>>(
            (ChartTimeframe)args[1]! == ChartTimeframe.OneMinute
                ? [.. Enumerable.Range(-10, 40).Select(i => Bar(release.AddMinutes(i), i < 0 ? 100 : 101))]
                : []);
        var time = new FixedTime(Wednesday);
        var chart = new ChartManager(broker, Fake<ICacheManager>.Create().Object, Fake<IMarketDataManager>.Create().Object, time, NullLogger<ChartManager>.Instance);
        var stats = new CalendarStatsManager(chart, time, NullLogger<CalendarStatsManager>.Instance);

        // The release is given as local text "08:30" with country US, and the manager must turn it
        // into the UTC moment asserted below.
        var result = await stats.GetReleaseStatsAsync(new GetEconomicReleaseStatsRequest
        {
            Contract = Aapl,
            Release = new EconomicReleaseDto { Date = DateOnly.FromDateTime(release.UtcDateTime), TimeText = "08:30", Country = "US", Name = "CPI" },
        });

        Assert.Equal(release, result.Moment);
        // The expected reference is the pre-release level of 100.
        Assert.Equal(100, result.ReferencePrice);
        // Fifteen minutes later the close is 101, so (101 − 100) / 100 × 100 = 1.0%.
        Assert.Equal(1.0, result.Change15Percent!.Value, 6);
        // An 08:30 release is expected not to count as outside hours.
        Assert.False(result.IsOutsideHours);
    }

    private static BarDto Bar(DateTimeOffset time, double close) => new() { Time = time, Open = close, High = close, Low = close, Close = close, Volume = 100 };

    [Fact]
    public async Task Nasdaq_earnings_results_keep_a_reported_eps_without_a_price_change_and_skip_rows_without_eps()
    {
        var (nasdaq, nasdaqFake) = Fake<INasdaqApiClient>.Create();
        // One row has an EPS but no price change; the other has a price change but no EPS.
        nasdaqFake.Answers[nameof(INasdaqApiClient.GetCalendarAsync)] = _ => Task.FromResult<IReadOnlyList<CalendarEventDto>>(
            [new() { Symbol = "AAPL", EpsActual = 1.5m }, new() { Symbol = "MSFT", PriceChangePercent = 2 }]);
        var source = new NasdaqEarningsResultSource(nasdaq, new FixedTime(Wednesday));

        // The query asks for Tuesday, the day before the fixed clock.
        var results = await source.GetResultsAsync(new EarningsResultQueryDto { Date = DateOnly.FromDateTime(Wednesday.UtcDateTime).AddDays(-1) });

        // Only the row with a reported EPS is expected to remain.
        Assert.Equal("AAPL", Assert.Single(results).Symbol);
    }

    [Fact]
    public void A_news_alert_keyword_matches_a_fresh_headline_and_plays_the_news_sound_once()
    {
        var settings = new MemorySettingsRepository();
        settings.Settings.General.NewsAlertKeywords = "merger";
        settings.Settings.General.NewsAlertSound = true;
        var settingsManager = new SettingsManager(settings, Fake<IIbkrApiClient>.Create().Object, NullLogger<SettingsManager>.Instance);
        var watchlists = new WatchlistManager(settings, Fake<IContractManager>.Create().Object, NullLogger<WatchlistManager>.Instance);
        var (sound, soundCalls) = Fake<ISoundPlayer>.Create();
        var alerts = new NewsAlertManager(settingsManager, watchlists, sound, new FixedTime(Wednesday), NullLogger<NewsAlertManager>.Instance);
        NewsHeadlineDto Headline(string text, int minutesAgo) => new() { Headline = text, Time = Wednesday.AddMinutes(-minutesAgo) };

        // Two headlines are a minute old and one is an hour old.
        int matches = alerts.OnHeadlines([Headline("Acme agrees merger with Initech", 1), Headline("Mergers slow down", 1), Headline("Old merger news", 60)]);

        // Only one of the three is expected to match: neither the plural form nor the hour-old
        // headline counts.
        Assert.Equal(1, matches);
        // The list of calls equals exactly one PlayNews, so the sound is played once and nothing
        // else is called on the player.
        Assert.Equal([nameof(ISoundPlayer.PlayNews)], soundCalls.Calls);
    }

    [Fact]
    public async Task An_IB_news_stream_dropped_by_the_connection_ends_with_the_error_not_cleanly()
    {
        var (ib, ibFake) = Fake<IIbkrApiClient>.Create();
        static async IAsyncEnumerable<NewsHeadlineDto> Dropped()
        {
            // Yielding first means the stream is already running asynchronously when the fault
            // arrives, as a dropped connection would be.
            await Task.Yield();
            // Awaiting the faulted task throws the IOException from inside the iterator.
            yield return await Task.FromException<NewsHeadlineDto>(new IOException("The connection to TWS / IB Gateway closed."));
        }
        ibFake.Answers[nameof(IIbkrApiClient.SubscribeNewsAsync)] = _ => Dropped();
        var source = new IbkrNewsSource(ib, Fake<IMarketDataManager>.Create().Object);
        var request = new SubscribeNewsRequest { Contract = Aapl, Providers = [new NewsProviderDto { SourceId = "ibkr", Code = "BRFG" }] };

        // ToListAsync drains the whole stream. The test requires the IOException to escape rather
        // than the list completing as if the stream had ended normally.
        await Assert.ThrowsAsync<IOException>(async () => await source.SubscribeHeadlinesAsync(request).ToListAsync());
    }

    [Fact]
    public void A_price_alert_fires_once_when_the_price_crosses_its_level()
    {
        var repository = new MemoryPriceAlertRepository();
        var (messages, _) = Fake<IMessageLogManager>.Create();
        var alerts = new PriceAlertManager(repository, Fake<IMarketDataManager>.Create().Object, messages, new FixedTime(Wednesday), NullLogger<PriceAlertManager>.Instance);
        // The alert sits at 105 while the current price is 100, so only a move up to 105 or beyond
        // should fire it.
        alerts.Create(new CreatePriceAlertRequest { Contract = Aapl, Price = 105, CurrentPrice = 100 });
        string id = Aapl.GetInstrumentId();

        // 104.9 is still below the level.
        Assert.Empty(alerts.OnPrice(id, 104.9));
        // 105.2 crosses it; exactly one alert fires.
        var fired = Assert.Single(alerts.OnPrice(id, 105.2));
        // A later, higher price does not fire the same alert again.
        Assert.Empty(alerts.OnPrice(id, 106));

        Assert.Equal(105.2, fired.TriggerPrice);
        // The fixed clock makes TriggeredAt exactly Wednesday. Single() requires the repository to
        // hold exactly one saved alert.
        Assert.Equal(Wednesday, repository.Saved.Single().TriggeredAt);
    }

    [Fact]
    public async Task A_heatmap_watch_left_early_gives_back_the_line_its_price_read_holds()
    {
        var (market, marketFake) = Fake<IMarketDataManager>.Create();
        // Answers the MaxLines property getter.
        marketFake.Answers["get_MaxLines"] = _ => 100;
        // RunContinuationsAsynchronously keeps TrySetResult inside Hold from running the test's
        // continuation inline on the iterator's thread.
        var reading = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var held = 0;
        async IAsyncEnumerable<QuoteDto> Hold(CancellationToken token)
        {
            // held counts quote streams that are open; the finally block gives the count back when
            // the stream is cancelled or disposed.
            Interlocked.Increment(ref held);
            try
            {
                reading.TrySetResult();
                // Waits until the manager's token is cancelled, which throws and runs the finally
                // block.
                await Task.Delay(Timeout.Infinite, token);
                // Needed only to make the method an iterator; the delay above ends only by
                // throwing.
                yield break;
            }
            finally
            {
                Interlocked.Decrement(ref held);
            }
        }
        // args[1] is the CancellationToken passed to SubscribeQuotesAsync.
        marketFake.Answers[nameof(IMarketDataManager.SubscribeQuotesAsync)] = args => Hold((CancellationToken)args[1]!);
        var heatmap = new HeatmapManager(Fake<IContractManager>.Create().Object, market, Fake<ISharesOutstandingManager>.Create().Object,
            TimeProvider.System, NullLogger<HeatmapManager>.Instance);

        // The loop is left after the first update, once Hold has started reading.
        await foreach (var update in heatmap.WatchAsync([new HeatmapStockDto { Contract = Aapl }], false))
        {
            await reading.Task.WaitAsync(TimeSpan.FromSeconds(5));
            break;
        }

        // Zero means leaving the loop early ended the quote stream as well.
        Assert.Equal(0, held);
    }

    [Fact]
    public async Task A_flex_import_also_brings_in_todays_trades_from_the_trade_confirmation_query()
    {
        var settings = new SettingsManager(new MemorySettingsRepository(), Fake<IIbkrApiClient>.Create().Object, NullLogger<SettingsManager>.Instance);
        // Two distinct query ids let the flex fake tell activity requests from trade confirmation
        // requests.
        settings.SaveFlexSettings(new SaveFlexSettingsRequest { Token = "123456789012345678901234", ActivityQueryId = "111111", TradeConfirmQueryId = "222222" });
        var (flex, flexFake) = Fake<IFlexApiClient>.Create();
        // args[0] is the statement request. The trade confirmation query returns one fill at 15:00
        // UTC on the fixed Wednesday, and any other query returns a bare NAV section.
        flexFake.Answers[nameof(IFlexApiClient.GetStatementAsync)] = args => Task.FromResult(((FlexStatementRequest)args[0]!).QueryId == "222222"
            ? new FlexStatementDto { HasTradesSection = true, Trades = [new FlexTradeDto { Account = "U1", TradeId = "t1", ExecId = "x1", ConId = Aapl.ConId,
                Symbol = "AAPL", AssetCategory = "STK", Side = "BUY", Quantity = 10, Price = 100, Time = Wednesday.AddHours(-1) }] }
            : new FlexStatementDto { HasNavSection = true });
        var (state, stateFake) = Fake<IFlexImportStateRepository>.Create();
        // Hands out a fresh empty import state; without this answer the proxy would return null.
        stateFake.Answers[nameof(IFlexImportStateRepository.Get)] = _ => new FlexImportStateEntity();
        var time = new FixedTime(Wednesday);
        var journal = new TradeJournalManager(Fake<IBrokerClient>.Create().Object, Fake<IAccountManager>.Create().Object,
            new MemoryTradeJournalRepository(), time, NullLogger<TradeJournalManager>.Instance);
        var imports = new FlexImportManager(flex, settings, state, Fake<IAccountPerformanceManager>.Create().Object, journal,
            new MessageLogManager(NullLogger<MessageLogManager>.Instance), time, NullLogger<FlexImportManager>.Instance);

        await imports.ImportNowAsync();

        // The fill from an hour earlier on the same day is expected to count toward today's
        // performance for U1.
        Assert.Equal(1, journal.GetDayPerformance(journal.Today, "U1").FillCount);
        // The trade confirmation import is stamped with the fixed clock's time.
        Assert.Equal(Wednesday, imports.GetStatus().LastTradeConfirmImport);
    }

    [Fact]
    public async Task The_trade_journal_records_the_pnl_of_every_account_even_beyond_ten()
    {
        // Eleven accounts, U1 to U11, one more than ten.
        var accounts = Enumerable.Range(1, 11).Select(i => $"U{i}").ToList();
        var (broker, brokerFake) = Fake<IBrokerClient>.Create();
        // Answers the broker's Accounts property getter.
        brokerFake.Answers["get_Accounts"] = _ => accounts;
        var (accountManager, accountFake) = Fake<IAccountManager>.Create();
        // Each stream yields one sample, then waits until its token is cancelled.
        static async IAsyncEnumerable<AccountPnlDto> OnePnl(CancellationToken token)
        {
            yield return new AccountPnlDto { DailyPnl = 5 };
            await Task.Delay(Timeout.Infinite, token);
        }
        accountFake.Answers[nameof(IAccountManager.SubscribePnlAsync)] = args => OnePnl((CancellationToken)args[1]!);
        var journal = new TradeJournalManager(broker, accountManager, new MemoryTradeJournalRepository(), new FixedTime(Wednesday),
            NullLogger<TradeJournalManager>.Instance);

        // Already stopped: each stream still hands over its first value before the recording ends.
        await journal.RecordAsync(new CancellationToken(true));

        // Each of the eleven accounts must have exactly one PnL sample for today.
        Assert.All(accounts, x => Assert.Single(journal.GetPnlCurve(journal.Today, x)));
    }

    [Fact]
    public async Task Fills_contract_lookups_option_chains_flex_and_break_warnings_keep_the_times_the_apps_texts_state()
    {
        var time = new FixedTime(Wednesday);
        var settings = new SettingsManager(new MemorySettingsRepository(), Fake<IIbkrApiClient>.Create().Object, NullLogger<SettingsManager>.Instance);
        // The file cache lives in a new temp directory, so no entries carry over from other runs.
        var cache = new CacheManager(new FileCacheRepository(Directory.CreateTempSubdirectory("cache").FullName), settings, time, NullLogger<CacheManager>.Instance);
        var (broker, brokerFake) = Fake<IBrokerClient>.Create();
        // The broker answers with a copy of this list, so adding to it later changes what the next
        // GetExecutionsAsync returns.
        List<ExecutionDto> fills = [new() { ExecId = "e1", Account = "DU1" }];
        // Without this answer the proxy would return false for IsConnected.
        brokerFake.Answers["get_IsConnected"] = _ => true;
        brokerFake.Answers[nameof(IBrokerClient.GetExecutionsAsync)] = _ => Task.FromResult<IReadOnlyList<ExecutionDto>>([.. fills]);
        brokerFake.Answers[nameof(IBrokerClient.SearchContractsAsync)] = _ => Task.FromResult<IReadOnlyList<ContractDetailsDto>>([new() { Contract = Aapl }]);
        var executions = new ExecutionManager(broker, cache, time);
        var contracts = new ContractManager(broker, new MemorySettingsRepository(), cache, NullLogger<ContractManager>.Instance);
        Task Search() => contracts.SearchAsync(new ContractSearchRequest { Symbol = "AAPL", SecurityType = "STK" });

        await executions.GetExecutionsAsync("DU1");
        await Search();
        fills.Add(new() { ExecId = "e2", Account = "DU1" });
        time.Now += TimeSpan.FromSeconds(10);
        // Ten seconds later the second read returns both fills, so the first result was not
        // reused.
        Assert.Equal(2, (await executions.GetExecutionsAsync("DU1")).Value.Count);
        time.Now += TimeSpan.FromDays(2);
        await Search();
        // The search two days later never reached the broker: SearchContractsAsync appears once in
        // Calls.
        Assert.Single(brokerFake.Calls, nameof(IBrokerClient.SearchContractsAsync));

        // Option chain structure for a day: at 00:30 in New York it keeps until midnight.
        Assert.Equal(TimeSpan.FromHours(23.5), OptionChainHelpers.GetCacheTtl(new DateTimeOffset(2026, 3, 18, 4, 30, 0, TimeSpan.Zero)));
        // A trade confirmation import last tried five minutes ago is expected to be due again.
        Assert.True(FlexImportHelpers.IsTradeConfirmDue(new FlexImportStateEntity { LastTradeConfirmAttempt = Wednesday.AddMinutes(-5) }, Wednesday));
        // An activity import last tried two hours ago is expected not to be due yet.
        Assert.False(FlexImportHelpers.IsActivityDue(new FlexImportStateEntity { LastActivityAttempt = Wednesday.AddHours(-2) }, Wednesday, FlexHelpers.GetStatementTimeZone()));
        // A break starting 90 minutes from now is expected to count as near under the
        // BreakWarnBefore constant.
        Assert.True(PropWindowHelpers.IsBreakNear(new PropBreakDto { Start = Wednesday.AddHours(1.5), End = Wednesday.AddHours(4) }, Wednesday, PropRuleConstants.BreakWarnBefore));
    }

    [Fact]
    public async Task A_community_opened_while_the_hub_is_down_is_joined_once_the_retry_connects()
    {
        var (client, fake) = Fake<ICommunityApiClient>.Create();
        var starts = 0;
        var joined = new TaskCompletionSource<long>();
        // ++starts > 1 makes the first hub start fail and the second succeed.
        fake.Answers[nameof(ICommunityApiClient.StartHubAsync)] = _ => Task.FromResult(++starts > 1);
        // Answers the IsHubConnected getter: the hub reports connected only after the second
        // start.
        fake.Answers["get_" + nameof(ICommunityApiClient.IsHubConnected)] = _ => starts > 1;
        fake.Answers[nameof(ICommunityApiClient.SubscribeAsync)] = args =>
        {
            ((CancellationToken)args[1]!).ThrowIfCancellationRequested();
            // Records the community id the manager joins with; a cancelled token throws before
            // this runs.
            joined.TrySetResult((long)args[0]!);
            return Task.FromResult(true);
        };
        // QuickTime shortens the manager's retry wait to 50 ms, so the second start follows at
        // once.
        using var community = new CommunityManager(client, Fake<IAppAccountManager>.Create().Object, new QuickTime(),
            NullLogger<CommunityManager>.Instance);

        // Subscribing while the first hub start has failed.
        await community.SubscribeAsync(7);

        Assert.Equal(7, await joined.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        // Exactly two starts: the failed one and the retry that connected.
        Assert.Equal(2, starts);
    }
}
