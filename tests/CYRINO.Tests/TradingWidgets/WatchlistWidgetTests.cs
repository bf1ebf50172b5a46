/*
 * Exercises the watchlist view model against the gateway fixture in three tests. A ticker added by
 * name must get streaming quotes, sort by last price and leave on remove. A settings save that
 * throws during remove must keep the row and set an error. A quote stream that throws must make
 * the model fall back to snapshot requests. Failures are injected with fakes of the settings
 * repository and market data manager, while contracts, connection and messages stay real.
 */
using CYRINO.App.Widgets.Watchlist;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Domain.Managers;
using CYRINO.Tests.Domain;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class WatchlistWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_symbol_added_by_ticker_streams_quotes_sorts_in_and_leaves_on_remove() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 71);
        using var vm = new WatchlistViewModel(new WatchlistManager(desk.Settings, desk.Contracts, NullLogger<WatchlistManager>.Instance),
            desk.Contracts, desk.MarketData, desk.Connection, desk.Messages, desk.SettingsManager,
            Fake<ISharesOutstandingManager>.Create().Object, desk.Charts, desk.Links, TimeProvider.System, NullLogger<WatchlistViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);

        await vm.AddTickerAsync("AAPL");
        var row = Assert.Single(vm.Rows, x => x.Symbol == "AAPL");
        // Every row must have a positive last before sorting, so the order check compares real
        // prices.
        await TradingDesk.Until(() => vm.Rows.All(x => x.LastValue > 0));

        vm.SortBy(WatchlistSortColumn.Last);
        // Order() sorts ascending, so a single SortBy on Last is expected to give rising last
        // values.
        Assert.Equal(vm.Rows.Select(x => x.LastValue).Order(), vm.Rows.Select(x => x.LastValue));

        vm.RemoveCommand.Execute(row);
        Assert.DoesNotContain(row, vm.Rows);
    });

    [Fact]
    public Task A_remove_the_store_fails_to_save_keeps_the_row_and_shows_the_error() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 79);
        var (store, fake) = Fake<ISettingsRepository>.Create();
        // Get and Save forward to the desk's in-memory repository, so adding AAPL persists
        // normally. Save returns null because it is answered as a member with no result.
        fake.Answers["Get"] = _ => desk.Settings.Get();
        fake.Answers["Save"] = args => { desk.Settings.Save((SettingsEntity)args[0]!); return null; };
        using var vm = new WatchlistViewModel(new WatchlistManager(store, desk.Contracts, NullLogger<WatchlistManager>.Instance),
            desk.Contracts, desk.MarketData, desk.Connection, desk.Messages, desk.SettingsManager,
            Fake<ISharesOutstandingManager>.Create().Object, desk.Charts, desk.Links, TimeProvider.System, NullLogger<WatchlistViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);
        await vm.AddTickerAsync("AAPL");
        var row = Assert.Single(vm.Rows, x => x.Symbol == "AAPL");

        // From here every save throws. The remove must then leave the row in place and set
        // ErrorMessage instead of dropping it.
        fake.Answers["Save"] = _ => throw new IOException("No space left on device");
        vm.RemoveCommand.Execute(row);

        Assert.Contains(row, vm.Rows);
        Assert.NotNull(vm.ErrorMessage);
    });

    [Fact]
    public Task A_quote_stream_that_fails_gives_way_to_snapshots() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 78);
        var (marketData, fake) = Fake<IMarketDataManager>.Create();
        var snapshotted = new List<string>();
        // Property getters are answered through their get_ names. These limits give the model room
        // for both streaming lines and snapshot requests.
        fake.Answers["get_MaxLines"] = _ => 100;
        fake.Answers["get_MaxConcurrentSnapshots"] = _ => 10;
        fake.Answers["SubscribeQuotesAsync"] = _ => FailingQuotes();
        fake.Answers["GetQuoteSnapshotAsync"] = args =>
        {
            snapshotted.Add(((ContractDto)args[0]!).Symbol);
            // The snapshot task never completes, so the test only observes that a snapshot was
            // requested for AAPL, not its result.
            return new TaskCompletionSource<QuoteDto?>().Task;
        };
        using var vm = new WatchlistViewModel(new WatchlistManager(desk.Settings, desk.Contracts, NullLogger<WatchlistManager>.Instance),
            desk.Contracts, marketData, desk.Connection, desk.Messages, desk.SettingsManager,
            Fake<ISharesOutstandingManager>.Create().Object, desk.Charts, desk.Links, TimeProvider.System, NullLogger<WatchlistViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);

        await vm.AddTickerAsync("AAPL");

        await TradingDesk.Until(() => snapshotted.Contains("AAPL"));
    });

    /// <summary>
    /// Throws on the first MoveNextAsync after yielding, so the failure surfaces asynchronously
    /// inside enumeration. The unreachable yield break makes the method an async iterator, and its
    /// warning is suppressed.
    /// </summary>
    private static async IAsyncEnumerable<QuoteDto> FailingQuotes()
    {
        await Task.Yield();
        throw new IOException("Connection reset by peer");
#pragma warning disable CS0162
        yield break;
#pragma warning restore CS0162
    }
}
