using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Orders;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers
{
    /// <summary>
    /// Sends order actions to the broker only after the request, the broker's capabilities and the
    /// prop rules allow them. Every request that is sent is counted against its account, whether or
    /// not it succeeds.
    /// </summary>
    public class OrderManager : IOrderManager
    {
        // Account of every order read or placed, so that a cancel can be checked and counted against it.
        private readonly ConcurrentDictionary<long, string> _orderAccounts = new();

        // One close in flight per position.
        private readonly ConcurrentDictionary<string, byte> _closes = new();

        private IBrokerClient _brokerClient;
        private ICacheManager _cacheManager;
        private ILogger<OrderManager> _logger;
        private IPropRuleManager _propRuleManager;

        /// <summary>
        /// The prop rule manager may be null. Then no prop rule check runs and no request is
        /// counted, because every use of it is null-conditional.
        /// </summary>
        public OrderManager(IBrokerClient brokerClient,
                            ICacheManager cacheManager,
                            ILogger<OrderManager> logger,
                            IPropRuleManager propRuleManager = null)
        {
            _brokerClient = brokerClient;
            _cacheManager = cacheManager;
            _logger = logger;
            _propRuleManager = propRuleManager;
        }

        /// <inheritdoc />
        public event Action<OrderStatusDto> OrderFilled;

        /// <inheritdoc />
        public event Action OrdersChanged;

        /// <summary>
        /// Gets the open orders of an account.
        /// </summary>
        /// 
        /// <remarks>
        /// Empty unless connected. The orders read for a given account are stored in the cache.
        /// </remarks>
        /// 
        /// <param name="account">Account code; if null or empty, every.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// 
        /// <returns>List of open orders.</returns>
        /// 
        public async Task<IReadOnlyList<OpenOrderDto>> GetOpenOrdersAsync(string account, CancellationToken cancellationToken = default)
        {
            // When there is no connection, the cache and the order-account map are left as they
            // were, so an earlier snapshot stays readable.
            if (!_brokerClient.IsConnected)
            {
                return Array.Empty<OpenOrderDto>();
            }

            var orders = await _brokerClient.GetOpenOrdersAsync(cancellationToken);

            _logger.LogDebug("Open orders read: {Count}", orders.Count);

            foreach (var order in orders)
            {
                var own = _brokerClient.IsOwnOrder(order);

                // Both flags are worked out again on every read, because ownership and broker
                // capabilities can differ between reads.
                order.CanCancel = OrderHelpers.CanCancel(order, own);
                order.CanModify = !OrderHelpers.GetModifyBlock(order, own, _brokerClient.Capabilities).HasValue;
            }

            // Every order keeps the account it was read for, so that a later cancel can be attributed.
            foreach (var order in orders)
            {
                if (!string.IsNullOrEmpty(order.Account))
                {
                    _orderAccounts[order.OrderId] = order.Account;
                }
            }

            // Without an account every order is returned. The list is sorted by order id so
            // repeated reads come back in a stable order.
            var result = orders
                .Where(x => string.IsNullOrEmpty(account) || x.Account == account)
                .OrderBy(x => x.OrderId)
                .ToList();

            // Only a per-account result is cached. The unfiltered list is never saved, since it
            // has no account key.
            if (!string.IsNullOrEmpty(account))
            {
                _cacheManager.Save(CacheType.Snapshots, CacheHelpers.GetAccountKey("orders", account), (IReadOnlyList<OpenOrderDto>)result);
            }

            return result;
        }

        /// <summary>
        /// Returns the open orders the cache remembers for an account, without asking the broker.
        /// </summary>
        /// 
        /// <remarks>
        /// There is no connection under a cached reading, so its actions stay disabled.
        /// </remarks>
        /// 
        public CachedDto<IReadOnlyList<OpenOrderDto>> GetOpenOrdersSnapshot(string account)
        {
            // This may return null when nothing was ever cached for the account, and the null is
            // returned unchanged.
            var snapshot = _cacheManager.GetStale<IReadOnlyList<OpenOrderDto>>(CacheType.Snapshots, CacheHelpers.GetAccountKey("orders", account));

            // A null snapshot or a null value makes this loop run over an empty array instead of
            // throwing.
            foreach (var order in snapshot?.Value ?? Array.Empty<OpenOrderDto>())
            {
                order.CanCancel = false;
                order.CanModify = false;
            }

            return snapshot;
        }

        /// <summary>
        /// Checks placing an order — the request itself, what the broker supports, then the prop rules.
        /// </summary>
        /// 
        public void ValidateOrder(PlaceOrderRequest request)
        {
            // The checks run in order: the request, then broker capability, then time in force,
            // then the prop rules. The first one that fails decides the message.
            request.Validate();

            var block = OrderHelpers.GetCapabilityBlock(request, _brokerClient.Capabilities);

            if (block.HasValue)
            {
                throw new DrabeTiaBadRequestException(block.Value.GetValidationMessage());
            }

            var timeInForceBlock = OrderHelpers.GetTimeInForceBlock(request, _brokerClient.Capabilities);

            if (timeInForceBlock != null)
            {
                throw new DrabeTiaBadRequestException(timeInForceBlock);
            }

            ThrowIfBlocked(_propRuleManager?.CheckOrder(request));
        }

        private static void ThrowIfBlocked(PropGuardVerdictDto verdict)
        {
            // A null verdict means no prop rules are configured, and the request passes.
            if (verdict != null && verdict.IsBlocked)
            {
                // All blocking reasons are joined into one message, one reason per line.
                throw new DrabeTiaBadRequestException(string.Join("\n", verdict.Reasons));
            }
        }

        /// <summary>
        /// Counts an outgoing request against the broker — whether it succeeded or not.
        /// </summary>
        /// 
        private void Count(string account, PropRequestKind kind)
        {
            // A request with no account is not counted. This covers a cancel whose order was never
            // seen.
            if (!string.IsNullOrEmpty(account))
            {
                _propRuleManager?.RecordRequest(account, kind);
            }
        }

        /// <summary>
        /// Places an order and tracks its fills to the end.
        /// </summary>
        /// 
        /// <remarks>
        /// The request is checked with <see cref="ValidateOrder"/> before anything is sent; a refused request is logged and rethrown.
        /// Every status of the placed order raises <see cref="OrdersChanged"/>, and every fill <see cref="OrderFilled"/>.
        /// </remarks>
        /// 
        public async Task<PlacedOrderDto> PlaceOrderAsync(PlaceOrderRequest request, CancellationToken cancellationToken = default)
        {
            // A refusal is logged with its amounts masked and then rethrown unchanged. Nothing is
            // sent and nothing is counted.
            try
            {
                ValidateOrder(request);
            }
            catch (Exception ex)
            {
                _logger.LogInformation("Order refused before sending: {Action} {OrderType} {Symbol}: {Reason}",
                    request.Action, request.OrderType, request.Contract?.Symbol, LogRedactionHelpers.MaskAmounts(ex.Message));

                throw;
            }

            PlacedOrderDto placed;

            try
            {
                // The count sits in finally, so a broker failure or a cancellation still counts as
                // a sent request.
                placed = await _brokerClient.PlaceOrderAsync(request.Contract, request.ToOrder(), cancellationToken);
            }
            finally
            {
                Count(request.Account, PropRequestKind.Place);
            }

            // The account is recorded only after the broker accepts the order, so a later cancel
            // can be checked and counted.
            _orderAccounts[placed.OrderId] = request.Account;

            // The events are raised as the caller consumes the status stream, not when this method
            // returns.
            return new PlacedOrderDto
            {
                OrderId = placed.OrderId,
                Statuses = placed.Statuses
                    .OnEachAsync(_ => OrdersChanged?.Invoke(), _logger)
                    .OnFillsAsync(x => OrderFilled?.Invoke(x), _logger),
            };
        }

        /// <summary>
        /// Closes a whole open position — with a market order in the opposite direction.
        /// </summary>
        /// 
        public Task<PlacedOrderDto> ExitPositionAsync(PositionDto position, CancellationToken cancellationToken = default)
        {
            return ClosePositionAsync(new ClosePositionRequest { Position = position }, cancellationToken);
        }

        /// <summary>
        /// Closes part or all of an open position — with a market order in the opposite direction.
        /// </summary>
        /// 
        public async Task<PlacedOrderDto> ClosePositionAsync(ClosePositionRequest request, CancellationToken cancellationToken = default)
        {
            var position = request.Position;

            // The position may still be null at this point, so every part of the log line guards
            // against null.
            _logger.LogInformation("Close requested: {Symbol} ({InstrumentId}{PositionId}) account {Account}{Part}",
                position?.Symbol, position == null ? null : PositionHelpers.GetInstrumentId(position), string.IsNullOrEmpty(position?.PositionId) ? "" : $", position {position.PositionId}", LogRedactionHelpers.MaskAccount(position?.Account ?? string.Empty), !request.Quantity.HasValue ? "" : ", part of it");

            try
            {
                // Validation runs inside the try, so each refusal before sending is logged in one
                // place.
                request.Validate();

                var block = OrderHelpers.GetCloseBlock(position, _brokerClient.Capabilities);

                if (block.HasValue)
                {
                    throw new DrabeTiaBadRequestException(block.Value.GetValidationMessage());
                }

                // The prop rules only warn on a close; the warnings are logged.
                var verdict = _propRuleManager?.CheckClose(request);

                // Warnings never block a close. Only a capability block or a failed validation
                // stops it.
                if (verdict != null && verdict.Warnings != null && verdict.Warnings.Count > 0)
                {
                    _logger.LogInformation("Prop rules warn on closing {Symbol}: {Warnings}", position.Symbol, LogRedactionHelpers.MaskAmounts(string.Join(" | ", verdict.Warnings)));
                }
            }
            catch (Exception ex)
            {
                _logger.LogInformation("Close refused before sending: {Symbol}: {Reason}", position?.Symbol, LogRedactionHelpers.MaskAmounts(ex.Message));

                throw;
            }

            // One close at a time for each position, released when its statuses end or when sending fails.
            var key = PositionHelpers.GetKey(position);

            // TryAdd fails while an earlier close of the same position is still working. In that
            // case nothing is sent and nothing is counted.
            if (!_closes.TryAdd(key, 0))
            {
                _logger.LogInformation("Close refused: one for {Symbol} is still working", position.Symbol);

                throw new DrabeTiaBadRequestException(OrderValidationCodes.InvalidOrderQuantity.GetValidationMessage());
            }

            try
            {
                PlacedOrderDto placed;

                try
                {
                    placed = await _brokerClient.ClosePositionAsync(position, request.Quantity, cancellationToken);
                }
                finally
                {
                    // A close is counted against the position's account even when sending fails.
                    Count(position.Account, PropRequestKind.Close);
                }

                // The position is released for a new close only when its status stream ends.
                return new PlacedOrderDto
                {
                    OrderId = placed.OrderId,
                    Statuses = placed.Statuses
                        .OnEachAsync(_ => OrdersChanged?.Invoke(), _logger)
                        .OnFillsAsync(x => OrderFilled?.Invoke(x), _logger)
                        .OnEndAsync(() => _closes.TryRemove(key, out _)),
                };
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Close of {Symbol} not sent", position.Symbol);

                // The key is released here so that a close that failed to send can be tried again.
                _closes.TryRemove(key, out _);

                throw;
            }
        }

        /// <summary>
        /// Changes both the stop and the profit target protecting a position, retargeting them in one step.
        /// </summary>
        /// 
        public async Task ModifyPositionProtectionAsync(ModifyPositionProtectionRequest request, CancellationToken cancellationToken = default)
        {
            request.Validate();

            // Checked before the position itself.
            if (!_brokerClient.Capabilities.HasFlag(BrokerCapabilities.StopLossTakeProfit))
            {
                throw new DrabeTiaBadRequestException(OrderValidationCodes.OrderProtectionUnavailable.GetValidationMessage());
            }

            var position = request.Position;
            // A position that cannot be closed cannot have its protection changed either. The same
            // block rule is used for both.
            var block = OrderHelpers.GetCloseBlock(position, _brokerClient.Capabilities);

            if (block.HasValue)
            {
                throw new DrabeTiaBadRequestException(block.Value.GetValidationMessage());
            }

            // Unlike a close, the prop rules can refuse a protection change.
            ThrowIfBlocked(_propRuleManager?.CheckProtection(request));

            // Only whether each price is set is logged, never the price.
            _logger.LogInformation("Position protection change: {Symbol} ({InstrumentId}{PositionId}) stop-loss={StopLoss} take-profit={TakeProfit}", position.Symbol, PositionHelpers.GetInstrumentId(position), string.IsNullOrEmpty(position.PositionId) ? "" : $", position {position.PositionId}", request.StopLoss.HasValue ? "***" : "none", request.TakeProfit.HasValue ? "***" : "none");

            try
            {
                // The stop and the target go to the broker in one call. The modify is counted even
                // when that call fails.
                await _brokerClient.ModifyPositionProtectionAsync(position, request.StopLoss, request.TakeProfit, cancellationToken);
            }
            finally
            {
                Count(position.Account, PropRequestKind.Modify);
            }
        }

        /// <summary>
        /// Why the order cannot be changed, or null.
        /// </summary>
        /// 
        public string GetModifyBlockReason(OpenOrderDto order)
        {
            // The check is the same one used to set CanModify when orders are read, so the reason
            // given matches the flag.
            var block = OrderHelpers.GetModifyBlock(order, _brokerClient.IsOwnOrder(order), _brokerClient.Capabilities);

            return block.HasValue ? block.Value.GetValidationMessage() : null;
        }

        /// <summary>
        /// Checks the change — what it is allowed to touch first, then the prop rules.
        /// </summary>
        /// 
        public void ValidateModifyOrder(ModifyOrderRequest request)
        {
            request.Validate();

            var order = request.Order;
            // Ownership is asked of the broker each time rather than taken from the CanModify
            // flag, which may be stale.
            var block = OrderHelpers.GetModifyBlock(order, _brokerClient.IsOwnOrder(order), _brokerClient.Capabilities);

            if (block.HasValue)
            {
                // The refusal is logged here because the caller may call validation alone, without
                // a send.
                _logger.LogInformation("Order {OrderId} change refused: {Reason}", order.OrderId, block.Value.GetValidationMessage());

                throw new DrabeTiaBadRequestException(block.Value.GetValidationMessage());
            }

            ThrowIfBlocked(_propRuleManager?.CheckModifyOrder(request));
        }

        /// <summary>
        /// Changes a working order.
        /// </summary>
        /// 
        /// <remarks>
        /// Only what changed is sent.
        /// </remarks>
        /// 
        public async Task ModifyOrderAsync(ModifyOrderRequest request, CancellationToken cancellationToken = default)
        {
            ValidateModifyOrder(request);

            var order = request.Order;
            // Parts of the order that did not change are left null in the change, which is what
            // the log below reports as false.
            var change = OrderHelpers.GetOrderChange(request);

            // Only which parts of the order change is logged, not the prices.
            _logger.LogInformation("Changing order {OrderId}: size {SizeChanged}, limit {LimitChanged}, stop {StopChanged}", order.OrderId, change.Quantity.HasValue, change.LimitPrice.HasValue, change.StopPrice.HasValue);

            try
            {
                await _brokerClient.ModifyOrderAsync(order, change, cancellationToken);
            }
            finally
            {
                // This runs in finally, so even a failed change is counted and listeners re-read
                // the orders.
                Count(order.Account, PropRequestKind.Modify);

                OrdersChanged?.Invoke();
            }
        }

        /// <summary>
        /// Cancels an existing order.
        /// </summary>
        /// 
        /// <remarks>
        /// The account is taken from the orders read or placed before. A cancel whose account is unknown still goes through, unchecked
        /// by the prop rules and not counted.
        /// </remarks>
        /// 
        public async Task CancelOrderAsync(long orderId, CancellationToken cancellationToken = default)
        {
            // An order that was never read or placed leaves the account null.
            _orderAccounts.TryGetValue(orderId, out var account);

            if (account != null)
            {
                // The prop rules only warn on a cancel and never block it.
                var verdict = _propRuleManager?.CheckCancel(account);

                if (verdict != null && verdict.Warnings != null && verdict.Warnings.Count > 0)
                {
                    _logger.LogInformation("Prop rules warn on cancelling order {OrderId}: {Warnings}", orderId, LogRedactionHelpers.MaskAmounts(string.Join(" | ", verdict.Warnings)));
                }
            }

            try
            {
                await _brokerClient.CancelOrderAsync(orderId, cancellationToken);
            }
            finally
            {
                Count(account, PropRequestKind.Cancel);
            }

            // Unlike a change, this event is raised only after the broker accepts the cancel.
            OrdersChanged?.Invoke();
        }
    }
}
