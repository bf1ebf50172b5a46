using System.Runtime.CompilerServices;
using IBKR.Net.Client;
using IBKR.Net.Protocol;

namespace IBKR.Net;

public sealed partial class IbkrClient
{
    /// <summary>
    /// The account's positions, as TWS lists them until it ends its answer. For changes
    /// after that, use <see cref="SubscribePositionsAsync"/>.
    /// </summary>
    public async Task<IReadOnlyList<Position>> GetPositionsAsync(
        CancellationToken cancellationToken = default)
    {
        var handler = new CollectHandler<Position>(
            fields => fields[0] == "61"
                ? [Decoders.Position(fields)]
                : null,
            "62");
        // Listeners are added before the request is sent, so no position message is missed.
        AddPositionListener(handler);
        try
        {
            await RequestPositionsAsync(cancellationToken).ConfigureAwait(false);
            return await handler.Result.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // The last listener to leave cancels the shared subscription, even when the request
            // failed.
            await RemovePositionListenerAsync(handler).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Streams the account's positions: one per position held, then one for every change.
    /// </summary>
    public async IAsyncEnumerable<Position> SubscribePositionsAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var handler = new StreamHandler<Position>(
            fields => fields[0] == "61"
                ? [Decoders.Position(fields)]
                : null);
        // Added before sending, like GetPositionsAsync.
        AddPositionListener(handler);
        try
        {
            await RequestPositionsAsync(cancellationToken).ConfigureAwait(false);
            await foreach (var position in handler.Reader.ReadAllAsync(cancellationToken)
                               .ConfigureAwait(false))
            {
                yield return position;
            }
        }
        finally
        {
            // Runs when the consumer stops enumerating, so breaking out early also ends the shared
            // subscription if this was the last listener.
            await RemovePositionListenerAsync(handler).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Streams the account summary values for <paramref name="tags"/> in
    /// <paramref name="group"/>, one <see cref="AccountValue"/> per tag and account.
    /// </summary>
    public IAsyncEnumerable<AccountValue> SubscribeAccountSummaryAsync(
        IEnumerable<string> tags,
        string group = "All",
        CancellationToken cancellationToken = default) =>
        StreamAsync<AccountValue>(
            id => new RequestBuilder("62").Add(1).Add(id)
                .Add(group)
                .Add(string.Join(",", tags)),
            id => new RequestBuilder("63").Add(1).Add(id),
            fields => fields[0] == "63"
                ? Decoders.AccountSummary(fields)
                : null,
            cancellationToken);

    /// <summary>
    /// Streams one account's profit and loss.
    /// </summary>
    public IAsyncEnumerable<AccountPnl> SubscribeAccountPnlAsync(
        string account,
        CancellationToken cancellationToken = default) =>
        StreamAsync<AccountPnl>(
            id => new RequestBuilder("92").Add(id)
                .Add(account)
                .Add(string.Empty), // model code
            id => new RequestBuilder("93").Add(id),
            fields => fields[0] == "94" ? Decoders.Pnl(fields) : null,
            cancellationToken);

    /// <summary>
    /// Streams one contract's profit and loss within an account.
    /// </summary>
    public IAsyncEnumerable<PositionPnl> SubscribePositionPnlAsync(
        string account,
        int conId,
        CancellationToken cancellationToken = default) =>
        StreamAsync<PositionPnl>(
            id => new RequestBuilder("94").Add(id)
                .Add(account)
                .Add(string.Empty) // model code
                .Add(conId),
            id => new RequestBuilder("95").Add(id),
            fields => fields[0] == "95"
                ? Decoders.PnlSingle(fields)
                : null,
            cancellationToken);
}
