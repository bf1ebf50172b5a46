using System;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using CYRINO.App.Messages;
using CYRINO.App.Services;
using CYRINO.App.Widgets.Core;
using CYRINO.Contracts.Dtos;
using CYRINO.Contracts.Dtos.Accounts;
using CYRINO.Contracts.Dtos.Contracts;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.OptionChain;

/// <summary>Option chain widget. Displays strikes with call and put columns. Strikes at the
/// money or within sigma ranges are highlighted. The call and put columns are drag sources
/// for adding option contracts to a panel, and a quick trade button sells one put at market.</summary>
public partial class OptionChainView : UserControl
{
    private static readonly ILogger NoopLogger = new NullLogger();

    public OptionChainView()
    {
        InitializeComponent();
    }

    /// <summary>Fires an account-level order request for a contract.</summary>
    public static async Task QuickTradeAsync(AccountDto account, SubscriptionService? subService, DtoWebSocket? ws,
        CYRINO.Widgets.Core.OrderSet.OrderSetBus? bus, AccountLogView? log, int contractId, string side)
    {
        // Without an account or a subscription service no order is sent and nothing is logged; a
        // null socket, bus or log does not stop the call.
        if (account == null || subService == null) return;
        try
        {
            // A contract missing from the catalog is labelled by its id, so the log line still
            // names what was traded.
            var sym = subService.ContractsCatalog.TryGetValue(contractId, out var ctr) ? ctr.Symbol : $"#{contractId}";
            // Quantity is fixed at one contract and the type at market; no price is set.
            var body = OrderRequestFactory.NewOrder(contractId, side, OrderTypes.Market, 1, account.MasterId);
            var requestJson = JsonSerializer.Serialize(body, DtoWebSocket.SerializerOptions);
            var reply = await OrderRequestAdapter.SendOrderRequestAsync(
                body.Symbol,
                account.AccountCode,
                (GatewayConnectionDto)body.GatewayConnection!,
                () => ws);
            // The log line always carries the serialized request and the raw reply, whether or not
            // the order was accepted, so a rejected order can be traced from the account log
            // alone.
            log?.AddOrderResponse(
                $"quick {sym} {side} send; accepted={reply.Accepted}; error={reply.ErrorCode}; message={reply.Message}",
                requestJson: requestJson,
                responseJson: reply.ResponseJson);
        }
        catch (Exception ex)
        {
            log?.AddAccountWarn($"quick {side} | failed {ex.Message}");
        }
    }

    /// <summary>
    /// A logger that drops everything, for use where no real logger is supplied.
    /// </summary>
    private sealed class NullLogger : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => false;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) { }
    }
}
