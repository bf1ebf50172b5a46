/*
 * Sends position and pending-order requests to cTrader over the current session's connection and
 * turns the broker's answers into results or rejection errors. Each public method first takes the
 * session from GetSession. A position close goes through SendOrderRequestAsync, which subscribes
 * to the session's execution feed before sending and then hands that subscription to
 * FollowOrderAsync, which streams the order's statuses. Amends and cancels go through
 * SendAmendAsync, which only checks the answer for a rejection.
 */
using System.Threading.Channels;
using Google.Protobuf;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Ctrader.DtoMappings;

namespace CYRINO.Ctrader;

/// The trading part of CtraderApiClient.
public sealed partial class CtraderApiClient
{
    // ---------- Positions ----------

    /// Closes a position, fully or by a part from the given quantity.
    public async Task<PlacedOrderDto> ClosePositionAsync(
        PositionDto position, decimal? quantity = null, CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        // A null from ParseId throws here, before anything is logged or sent.
        var positionId = CtraderTrading.ParseId(position.PositionId)
                         ?? throw new BrokerRequestException(
                             BrokerErrorKind.Rejected, "A cTrader position is closed by its id; this one has none.");

        _logger.LogInformation("cTrader close: position {PositionId} {Symbol}, account {Account}",
            positionId, position.Symbol, LogRedactionHelpers.MaskAccount(session.Account));

        // A null quantity closes the position's full quantity. A given quantity closes only that
        // part, converted with CtraderUnits.ToCents.
        var request = new ProtoOAClosePositionReq
        {
            CtidTraderAccountId = session.AccountId,
            PositionId = positionId,
            Volume = CtraderUnits.ToCents(quantity ?? position.Quantity),
        };

        // The returned order carries a lazy status stream that still holds the execution
        // subscription.
        return await SendOrderRequestAsync(session, request, cancellationToken);
    }

    /// Changes the stop-loss and take-profit levels of a position; a missed value is not sent.
    public async Task ModifyPositionProtectionAsync(
        PositionDto position, decimal? stopLoss, decimal? takeProfit, CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        var request = new ProtoOAAmendPositionSLTPReq
        {
            CtidTraderAccountId = session.AccountId,
            PositionId = CtraderTrading.ParseId(position.PositionId)
                         ?? throw new BrokerRequestException(
                             BrokerErrorKind.Rejected, "A cTrader position is changed by its id; this one has none."),
        };

        // A null leaves the field unset, so that level is not part of the amend. A given decimal
        // is cast to double, the protobuf field type.
        if (stopLoss is { } sl)
        {
            request.StopLoss = (double)sl;
        }

        if (takeProfit is { } tp)
        {
            request.TakeProfit = (double)tp;
        }

        _logger.LogInformation("cTrader SL/TP change: position {PositionId} {Symbol}", request.PositionId, position.Symbol);
        await SendAmendAsync(session, request, cancellationToken);
    }

    // ---------- Pending orders ----------

    /// Changes a pending order, waiting a limited time for the answer.
    public async Task ModifyOrderAsync(
        OpenOrderDto order, OrderChangeDto change, CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        var request = CtraderTrading.ToAmendOrder(session.AccountId, order, change);

        _logger.LogInformation(
            "cTrader order change: order {OrderId} {Symbol}, new size {SizeChanged}, limit {LimitChanged}, stop {StopChanged}",
            order.OrderId, order.Symbol, change.Quantity.HasValue, change.LimitPrice.HasValue, change.StopPrice.HasValue);

        // The timer runs on the client's time provider, _time. The linked token fires on either
        // the caller's cancellation or the timeout.
        using var timeout = new CancellationTokenSource(OrderConstants.ModifyAnswerTimeout, _time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);
        try
        {
            // The filter converts only a timeout-caused cancellation. A caller cancellation still
            // surfaces as OperationCanceledException, and if both have fired, the TimeoutException
            // wins.
            await SendAmendAsync(session, request, linked.Token);
        }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested)
        {
            throw new TimeoutException("cTrader didn't answer the order change in time.");
        }
    }

    /// Cancels a pending order.
    public async Task CancelOrderAsync(long orderId, CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        _logger.LogInformation("cTrader cancel: order {OrderId}", orderId);

        await SendAmendAsync(session, new ProtoOACancelOrderReq
        {
            CtidTraderAccountId = session.AccountId,
            OrderId = orderId,
        }, cancellationToken);
    }

    /// Sends an amend request and reads the answer: a rejection only.
    private static async Task SendAmendAsync(CtraderSession session, IMessage request, CancellationToken cancellationToken)
    {
        IMessage answer;
        try
        {
            // A request failure is re-wrapped as Rejected. It keeps the code, RetryAfter and the
            // inner exception, but passes a null message.
            answer = await session.Connection.RequestAsync(request, false, cancellationToken);
        }
        catch (CtraderRequestException ex)
        {
            // Re-typed as an invalid request.
            throw new CtraderRequestException(
                ex.Code, null, BrokerErrorKind.Rejected, ex.RetryAfter, ex);
        }

        // Any other answer counts as success. When the event has no error code, the code falls
        // back to the execution type name, such as "OrderRejected".
        if (answer is ProtoOAExecutionEvent { ExecutionType: ProtoOAExecutionType.OrderRejected or ProtoOAExecutionType.OrderCancelRejected } rejection)
        {
            throw new CtraderRequestException(
                rejection.HasErrorCode ? rejection.ErrorCode : rejection.ExecutionType.ToString(),
                null, BrokerErrorKind.Rejected);
        }
    }

    /// The order request sent, for the answer and its execution events.
    private static async Task<PlacedOrderDto> SendOrderRequestAsync(
        CtraderSession session, IMessage request, CancellationToken cancellationToken)
    {
        // Subscribed before the send, so no execution event is missed.
        var events = session.Executions.Subscribe();
        // The channel subscribed above belongs to this method until it is handed to
        // FollowOrderAsync or unsubscribed.
        ProtoOAExecutionEvent answer;
        try
        {
            try
            {
                answer = await session.Connection.RequestAsync<ProtoOAExecutionEvent>(request, false, cancellationToken);
            }
            catch (CtraderRequestException ex)
            {
                throw new CtraderRequestException(
                    ex.Code, null, BrokerErrorKind.Rejected, ex.RetryAfter, ex);
            }

            // An answer that is not a rejection but has no order is also treated as rejected,
            // because the status stream needs the order id.
            if (answer.ExecutionType == ProtoOAExecutionType.OrderRejected || answer.Order is null)
            {
                // A rejected request: reported in the error code, with no order.
                throw new CtraderRequestException(
                    answer.HasErrorCode ? answer.ErrorCode : answer.ExecutionType.ToString(),
                    null, BrokerErrorKind.Rejected);
            }
        }
        catch
        {
            // This catch also covers the exceptions thrown just above and any cancellation.
            // Without it, the subscription would stay open with no reader.
            session.Executions.Unsubscribe(events);
            throw;
        }

        // Ownership of events passes to the stream, whose finally unsubscribes. Passing default
        // here means the caller's WithCancellation token is the only one that can cancel the
        // stream.
        return new PlacedOrderDto { OrderId = answer.Order.OrderId, Statuses = FollowOrderAsync(session, events, answer, default) };
    }

    /// Reports an order's statuses: the first one straight from the answer, then from its execution events.
    private static async IAsyncEnumerable<OrderStatusDto> FollowOrderAsync(
        CtraderSession session, Channel<IMessage> events, ProtoOAExecutionEvent answer,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var orderId = answer.Order!.OrderId;
        try
        {
            // A null status yields nothing from the answer, and the loop then waits for events.
            var first = CtraderTrading.ToStatus(answer);
            if (first is not null)
            {
                yield return first;
                if (first.IsDone)
                {
                    yield break;
                }
            }

            // If the channel completes before a final status arrives, the stream simply ends
            // without an error.
            await foreach (var message in events.Reader.ReadAllAsync(cancellationToken))
            {
                // The answer itself is also queued by the dispatcher: it is read above.
                if (ReferenceEquals(message, answer))
                {
                    continue;
                }

                // An order error for this order ends the stream with an exception that includes
                // the broker's description when one is present.
                if (message is ProtoOAOrderErrorEvent orderError && orderError.OrderId == orderId)
                {
                    throw new CtraderRequestException(
                        orderError.ErrorCode,
                        orderError.HasDescription ? orderError.Description : null,
                        BrokerErrorKind.Rejected);
                }

                // The channel carries the session's whole execution feed. Messages that are not
                // execution events, and events for other orders, are skipped.
                if (message is not ProtoOAExecutionEvent execution || execution.Order?.OrderId != orderId)
                {
                    continue;
                }

                var status = CtraderTrading.ToStatus(execution);
                if (status is null)
                {
                    continue;
                }

                // A rejection seen in a later event has the fallback code "ORDER_REJECTED", unlike
                // the answer path, which falls back to the execution type name.
                if (status.Kind == OrderStatusKind.Rejected)
                {
                    throw new CtraderRequestException(
                        execution.HasErrorCode ? execution.ErrorCode : "ORDER_REJECTED",
                        null, BrokerErrorKind.Rejected);
                }

                yield return status;
                // For example, a status that is not done is reported and the loop keeps waiting,
                // while a done status ends the stream after it is reported.
                if (status.IsDone)
                {
                    yield break;
                }
            }
        }
        finally
        {
            // This runs when the consumer finishes, breaks out or disposes the enumerator, and
            // also when any exception ends the stream.
            session.Executions.Unsubscribe(events);
        }
    }
}
