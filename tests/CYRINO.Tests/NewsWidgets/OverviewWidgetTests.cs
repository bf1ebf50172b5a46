/*
 * Checks two tabs of the overview widget, each fed from a different source. The first test builds
 * the view model on a NewsDesk with SEC-backed shares-outstanding and financials managers,
 * Fake.Create objects for the other managers, and a contract linked to the red group, then waits
 * for the financials tab to fill. The second connects a TradingDesk to the IB gateway fixture,
 * links the single contract a search returns, and waits for every quote statistic to get a value.
 * In the second test the SEC managers come from Fake.Create instead.
 */
using CYRINO.App.Widgets.Overview;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Domain.Managers;
using CYRINO.Sec;
using CYRINO.Tests.Domain;
using CYRINO.Tests.IbkrNet;
using CYRINO.Tests.TradingWidgets;
using CYRINO.Tests.WebClients;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.NewsWidgets;

[Collection(nameof(NewsWidgetsCollection))]
public class OverviewWidgetTests(WebServicesFixture services, IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task The_financials_tab_reads_the_linked_companys_statements_from_sec() => NewsDesk.OnUiThread(async () =>
    {
        // Fails early if the services fixture has no base URL, before any SEC client is built.
        Assert.NotNull(services.BaseUrl);
        var desk = new NewsDesk();
        var sec = new SecApiClient(SecApiClient.CreateHttpClient(), TimeProvider.System);
        // The link is set before the view model is constructed, so HasContract is already true
        // right after construction.
        desk.Links.Set(LinkGroup.Red, new ContractDto { Symbol = "AAPL", SecurityType = "STK", ConId = 265598, Exchange = "SMART", Currency = "USD" });
        var vm = new OverviewViewModel(Fake<IContractManager>.Create().Object, Fake<IMarketDataManager>.Create().Object,
            new SharesOutstandingManager(sec, Fake<ISharesOutstandingRepository>.Create().Object, desk.Messages, TimeProvider.System,
                NullLogger<SharesOutstandingManager>.Instance),
            new FinancialsManager(sec, desk.Messages, TimeProvider.System, NullLogger<FinancialsManager>.Instance),
            Fake<INewsManager>.Create().Object, desk.Settings,
            new XAccountManager(desk.Repository, Fake<IXApiClient>.Create().Object, TimeProvider.System, NullLogger<XAccountManager>.Instance),
            desk.Connection, desk.Links, desk.DisplayTime, TimeProvider.System, NullLogger<OverviewViewModel>.Instance);
        Assert.True(vm.HasContract);

        // Expects the financials tab at index 1, and IsType fails the test if the tab order
        // changes.
        var financials = Assert.IsType<FinancialsTabViewModel>(vm.Tabs[1]);
        vm.SelectedTab = financials;
        await NewsDesk.Until(() => financials.HasStatements);
        Assert.Contains(financials.Sections, x => x.Title == "Income statement");
        Assert.NotEmpty(financials.Columns);
        // Every row must have one cell per column, so a table whose periods don't line up fails
        // here.
        Assert.All(financials.Sections.SelectMany(x => x.Rows), x => Assert.Equal(financials.Columns.Count, x.Cells.Count));
        // The last four quarters need the fourth, worked out from the 10-K's year less the 10-Q's nine months.
        Assert.NotEqual("—", financials.Valuation.Single(x => x.Label == "Revenue (TTM)").Value);
        vm.Dispose();
    });

    [Fact]
    public Task The_quote_shows_the_52_week_range_and_average_volume_from_ib() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 75);
        // Assert.Single requires the search to return exactly one match, and that match's contract
        // is linked.
        desk.Links.Set(LinkGroup.Red, Assert.Single(await desk.Broker.SearchContractsAsync(new ContractDto { Symbol = "AAPL", SecurityType = "STK", Exchange = "SMART", Currency = "USD" })).Contract);
        using var vm = new OverviewViewModel(desk.Contracts, desk.MarketData, Fake<ISharesOutstandingManager>.Create().Object, Fake<IFinancialsManager>.Create().Object,
            Fake<INewsManager>.Create().Object, desk.SettingsManager, Fake<IXAccountManager>.Create().Object,
            desk.Connection, desk.Links, desk.DisplayTime, TimeProvider.System, NullLogger<OverviewViewModel>.Instance);

        // Passes once no quote statistic still shows the dash placeholder; the using declaration
        // disposes the view model at the end.
        await TradingDesk.Until(() => vm.QuoteStats.All(x => x.Value != "—"));
    });
}
