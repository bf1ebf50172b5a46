/*
 * Checks how ContractLink instances share a contract through a LinkGroupStore: publishing reaches
 * the other links of the same group but not the publisher or another group, repeating the same
 * instrument reaches nobody, and a link joining a group adopts the group's contract instead of
 * publishing its own.
 */
using CYRINO.App.Stores;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.AppCore;

public class LinkGroupTests
{
    private static ContractDto Stock(string symbol, int conId) => new() { Symbol = symbol, ConId = conId, SecurityType = "STK" };

    [Fact]
    public void A_symbol_published_in_a_group_reaches_its_other_members_only()
    {
        var store = new LinkGroupStore(NullLogger<LinkGroupStore>.Instance);
        // chart and depth have no Group set and end up in the Red group, as the store lookup below
        // shows; other is in Blue and hears nothing.
        var chart = new ContractLink(store, () => null);
        var depth = new ContractLink(store, () => null);
        var other = new ContractLink(store, () => null) { Group = LinkGroup.Blue };
        var received = new List<string>();
        chart.ContractReceived += c => received.Add("chart " + c.Symbol);
        depth.ContractReceived += c => received.Add("depth " + c.Symbol);
        other.ContractReceived += c => received.Add("other " + c.Symbol);

        chart.Publish(Stock("AAPL", 265598));
        // The same instrument again is no change and reaches nobody.
        depth.Publish(Stock("AAPL", 265598));

        Assert.Equal(["depth AAPL"], received);
        Assert.Equal("AAPL", store.Get(LinkGroup.Red)?.Symbol);
    }

    [Fact]
    public void Joining_a_group_adopts_its_symbol_instead_of_publishing_the_own_one()
    {
        var store = new LinkGroupStore(NullLogger<LinkGroupStore>.Instance);
        new ContractLink(store, () => null) { Group = LinkGroup.Blue }.Publish(Stock("SPY", 756733));
        // The joiner's own contract comes from this callback and differs from the group's, so the
        // test can tell adopting from publishing.
        var joiner = new ContractLink(store, () => Stock("QQQ", 320227571));
        ContractDto? adopted = null;
        joiner.ContractReceived += c => adopted = c;

        joiner.Group = LinkGroup.Blue;

        Assert.Equal("SPY", adopted?.Symbol);
        Assert.Equal("SPY", store.Get(LinkGroup.Blue)?.Symbol);
    }
}
