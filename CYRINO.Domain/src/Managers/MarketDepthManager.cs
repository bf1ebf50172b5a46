/*
 * Streams order-book snapshots for one contract while capping how many depth streams run at once
 * across all callers. A shared counter is raised before the broker stream opens and lowered in a
 * finally block, so a slot is released however the stream ends: completion, broker error or
 * cancellation. Broker updates are folded into bid and ask lists that live for the whole stream,
 * and a snapshot is yielded only when an update changes them. Broker refusals that a helper can
 * explain become bad-request errors; other failures pass through unchanged.
 */
namespace CYRINO.Domain.Managers;

using System.Runtime.CompilerServices;
using Contracts.Dtos.Contracts;
using Contracts.Dtos.MarketDepth;
using Contracts.Enums;
using Contracts.Exceptions;
using Contracts.Helpers;
using Contracts.Interfaces.IApiClients;
using Contracts.Interfaces.IManagers;
using Contracts.Requests.MarketDepth;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;

public class MarketDepthManager : IMarketDepthManager
{
    private readonly IBrokerClient _brokerClient;
    private readonly ILogger<MarketDepthManager> _logger;
    /// <summary>
    /// Count of open depth streams, shared by every caller of this instance; only changed through
    /// Interlocked and read with Volatile.
    /// </summary>
    private int _active;

    public MarketDepthManager(IBrokerClient brokerClient, ILogger<MarketDepthManager> logger)
    {
        _brokerClient = brokerClient;
        _logger = logger;
    }

    public int ActiveSubscriptions => Volatile.Read(ref _active);

    public int MaxSubscriptions => _brokerClient.Limits.MaxDepthSubscriptions;

    /// <summary>
    /// As an async iterator, nothing here runs, not even validation or slot taking, until the
    /// caller first calls MoveNextAsync on the result.
    /// </summary>
    public async IAsyncEnumerable<OrderBookDto> SubscribeOrderBookAsync(
        SubscribeOrderBookRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        request.Validate();

        if (!_brokerClient.IsConnected)
            throw new DrabeTiaBadRequestException(ValidationCodes.MarketDataValidationCodes.NotConnected.GetValidationMessage());

        (ContractDto contract, bool smart) = request.Contract.GetDepthContract(request.PreferSmartDepth, _brokerClient.Capabilities);
        // Read once so the check and every log line of this stream use the same limit, even if the
        // broker limits change meanwhile.
        int max = MaxSubscriptions;
        // Taking the slot first and checking afterwards keeps two callers from racing past the
        // limit: with max 3 and two streams open, the next caller gets 3 and proceeds, a further
        // one gets 4, so it gives the slot back and is refused.
        int count = Interlocked.Increment(ref _active);

        if (count > max)
        {
            Interlocked.Decrement(ref _active);

            _logger.LogInformation(
                "Depth of {Symbol} refused: all {Max} depth subscriptions in use",
                contract.GetDisplayName(),
                max);

            throw new DrabeTiaBadRequestException(
                ValidationCodes.MarketDepthValidationCodes.NoSubscriptionSlot.GetValidationMessage(max));
        }

        _logger.LogInformation(
            "Depth opened: {Symbol} on {Exchange}{Smart}, {Rows} rows, depth subscriptions {Active}/{Max}",
            contract.GetDisplayName(),
            contract.Exchange,
            smart ? " (SMART depth)" : "",
            request.Rows,
            count,
            max);

        // The refusal path throws before this try, so the finally below never frees a slot that
        // was already returned.
        try
        {
            List<OrderBookLevelDto> bids = [];
            List<OrderBookLevelDto> asks = [];

            await using var updates =
                _brokerClient.SubscribeMarketDepthAsync(contract, request.Rows, smart, cancellationToken).GetAsyncEnumerator(cancellationToken);

            while (true)
            {
                try
                {
                    // The filter lets only errors that GetErrorMessage turns into a message be
                    // rewritten; for any other error it yields null and the original exception
                    // propagates.
                    if (!await updates.MoveNextAsync())
                        break;
                }
                catch (BrokerRequestException ex) when (OrderBookHelpers.GetErrorMessage(ex, contract, max) is { } message)
                {
                    _logger.LogInformation(
                        "Depth of {Symbol} refused by the broker ({Kind}, {Code}): {Message}",
                        contract.GetDisplayName(),
                        ex.Kind,
                        ex.ErrorCode,
                        message);

                    throw new DrabeTiaBadRequestException(message);
                }

                // Apply mutates the running bids and asks; when it returns false no snapshot is
                // sent for this update.
                if (!OrderBookHelpers.Apply(bids, asks, updates.Current, request.Rows))
                    continue;

                yield return OrderBookHelpers.Snapshot(bids, asks, smart);
            }
        }
        finally
        {
            int left = Interlocked.Decrement(ref _active);

            _logger.LogInformation(
                "Depth closed: {Symbol}, depth subscriptions {Active}/{Max}",
                contract.GetDisplayName(),
                left,
                max);
        }
    }
}
