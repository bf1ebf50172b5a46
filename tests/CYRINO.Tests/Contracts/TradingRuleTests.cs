/*
 * Works through trading rules with hand-computed numbers. These are FIFO fill matching and the
 * statistics built on it, prop-firm loss floors, the news guard on stop changes, listing identity
 * of contracts and lot-size conversion of quantities.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Tests.Contracts;

public class TradingRuleTests
{
    /// <summary>
    /// Builds an AAPL stock fill on one fixed account and contract, timed at 15:minute UTC on the
    /// same day, so that fill order follows the minute argument.
    /// </summary>
    private static ExecutionDto Fill(string id, OrderAction action, decimal shares, double price, int minute, double commission) => new()
    {
        ExecId = id, Account = "DU1", ConId = 265598, Symbol = "AAPL", SecurityType = "STK", Action = action,
        Shares = shares, Price = price, Commission = commission, Time = new DateTimeOffset(2026, 3, 2, 15, minute, 0, TimeSpan.Zero),
    };

    [Fact]
    public void Match_closes_fifo_on_a_reversal_and_stats_sum_the_closed_trades()
    {
        // Long 2 at 100 (commission 1), sell 5 at 105 (commission 2.5): 2 close the long, 3 open a short.
        var trades = TradeMatchingHelpers.Match([Fill("a", OrderAction.Buy, 2, 100, 0, 1), Fill("b", OrderAction.Sell, 5, 105, 1, 2.5)]);

        // The reversal yields one closed long for the 2 shares and one still-open short for the
        // remaining 3.
        Assert.Equal(2, trades.Count);
        var closed = trades[0];
        Assert.True(closed.IsClosed);
        Assert.Equal(TradeSide.Long, closed.Side);
        Assert.Equal(10, closed.GrossPnl, 6);      // (105 - 100) * 2
        Assert.Equal(2, closed.Commission, 6);     // 1 + 2 * 0.5
        Assert.Equal(8, closed.NetPnl, 6);
        var open = trades[1];
        Assert.False(open.IsClosed);
        Assert.Equal(TradeSide.Short, open.Side);
        Assert.Equal(3, open.Quantity);

        var stats = TradeStatsHelpers.Compute(trades);
        // Only the closed trade counts, so the open short adds nothing. With one winning trade and
        // no loss, the win rate is 1.0 and no profit factor is given.
        Assert.Equal(1, stats.TradeCount);
        Assert.Equal(8, stats.NetPnl, 6);
        Assert.Equal(1.0, stats.WinRate);
        Assert.Null(stats.ProfitFactor);
    }

    [Fact]
    public void Equity_at_the_daily_floor_is_a_breach()
    {
        var rules = new PropRulesDto { DailyLossFraction = 0.05m, MaxLossFraction = 0.10m, MaxLossMode = PropMaxLossMode.Static };

        // Day start 102,000 on 100,000 capital: daily floor 97,000, max floor 90,000.
        var floors = PropRuleHelpers.GetFloors(100_000m, rules, 102_000m, 100_000m, 97_000m, [50, 75, 90]);

        Assert.Equal(97_000m, floors.Floor);
        // The day floor of 97,000 sits above the static max floor of 90,000, so it is the one that
        // binds.
        Assert.Equal(PropFloorKind.Day, floors.Binding);
        // Equity of exactly 97,000 equals the floor, and the test expects that to count as a
        // breach with zero headroom, not as a warning.
        Assert.True(floors.IsBreach);
        Assert.Equal(PropWarnLevel.Breach, floors.WarnLevel);
        Assert.Equal(0m, floors.Headroom);
    }

    [Fact]
    public void Widening_a_stop_warns_about_a_restricted_event_ahead()
    {
        var now = new DateTimeOffset(2026, 3, 2, 13, 0, 0, TimeSpan.Zero);
        // The pair's currencies are given directly in Currencies, and the USD CPI event lies 30
        // minutes after Now.
        var check = new PropOrderCheckDto
        {
            Symbol = "EURUSD", Now = now, Rules = new PropRulesDto { IsNewsRestricted = true },
            Currencies = new HashSet<string> { "USD" },
            Events = [new PropRestrictedEventDto { Time = now.AddMinutes(30), Currency = "USD", Name = "CPI" }],
        };

        // With news restriction on and the stop being widened, the event ahead must show up by
        // name in the warnings.
        var verdict = PropGuardHelpers.CheckProtection(check, isWidening: true);

        Assert.Contains(verdict.Warnings, x => x.Contains("CPI"));
    }

    [Fact]
    public void Unresolved_contracts_with_different_symbols_are_not_the_same_listing()
    {
        var aapl = new ContractDto { Symbol = "AAPL", SecurityType = "STK", Exchange = "SMART", Currency = "USD" };
        var msft = new ContractDto { Symbol = "MSFT", SecurityType = "STK", Exchange = "SMART", Currency = "USD" };
        var resolved = new ContractDto { ConId = 265598, Symbol = "AAPL", SecurityType = "STK", Exchange = "SMART", Currency = "USD" };

        // Without a ConId the contracts compare by their fields, so a different symbol alone makes
        // them different listings.
        Assert.False(ContractHelpers.IsSameListing(aapl, msft));
        Assert.True(ContractHelpers.IsSameListing(aapl, new ContractDto { Symbol = "AAPL", SecurityType = "STK", Exchange = "SMART", Currency = "USD" }));
        // Identical fields are not enough when only one side carries a ConId.
        Assert.False(ContractHelpers.IsSameListing(aapl, resolved));
    }

    [Fact]
    public void Lot_quantities_convert_to_units_and_must_sit_on_the_step()
    {
        var details = new ContractDetailsDto { LotSize = 100_000m };

        // With a lot size of 100,000, 2 lots become 2 × 100,000 = 200,000 units, and the formatter
        // shows both figures.
        Assert.Equal(200_000m, QuantityHelpers.ToOrderUnits(2m, details));
        Assert.Equal("2 lots (200,000)", QuantityHelpers.Format(200_000m, details));
        // 0.3 is 3 steps of 0.1, while 0.25 falls between steps. Decimal keeps both values exact.
        Assert.True(0.3m.IsOnStep(0.1m));
        Assert.False(0.25m.IsOnStep(0.1m));
    }
}
