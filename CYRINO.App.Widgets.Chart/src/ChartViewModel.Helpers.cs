/*
 * Small helpers for the chart view model. Change events are forwarded to indicator computation and
 * to saving the followed template, and simple accessors expose the contract and connection state.
 * Loading is gated on the chart not being disposed. Nested types hold drawing-toolbar items, an
 * order line being moved, and a quick-quote feed's cancellation and latest quote.
 */
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using System;
using System.ComponentModel;
using System.Threading;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ILinkable, ITickerTitled, INotifyPropertyChanged, ITickerDropTarget, IWidgetSources
{
    /// <summary>
    /// Sets the window status text: the last user-facing status line for this chart.
    /// </summary>
    /// <param name="text">The status line to show.</param>
    private void SetStatus(string text)
    {
        StatusText = text;
    }

    /// <summary>
    /// Sender and event arguments are ignored, so every change recomputes the indicators.
    /// </summary>
    private void OnIndicatorsChanged(object? sender, EventArgs e)
    {
        ComputeIndicators();
    }

    /// <summary>
    /// Saves the followed template on each change, with no check of what changed.
    /// </summary>
    private void OnFollowedTemplateChanged(object? sender, EventArgs e)
    {
        SaveFollowedTemplate();
    }

    private ContractDto? GetContract()
    {
        return _contract;
    }

    private bool GetIsConnected()
    {
        return base.IsConnected;
    }

    /// <summary>
    /// Marks the chart as started and loads whatever is pending, unless the chart is already disposed.
    /// </summary>
    private void StartLoading()
    {
        // Returning here leaves _started unchanged, so a disposed chart is never marked started
        // and nothing pending is loaded.
        if (_disposed)
        {
            return;
        }

        _started = true;
        LoadIfPending();
    }

    private sealed class LiveNote
    {
        public string Text { get; set; } = string.Empty;
    }

    /// <summary>
    /// Groups the eight drawing-toolbar items, one per record member.
    /// </summary>
    private sealed record DrawingActions(
        ChartDrawingToolItem Magnet,
        ChartDrawingToolItem Keep,
        ChartDrawingToolItem Undo,
        ChartDrawingToolItem Redo,
        ChartDrawingToolItem Delete,
        ChartDrawingToolItem RemoveAll,
        ChartDrawingToolItem Lock,
        ChartDrawingToolItem Hide);

    /// <summary>
    /// The defaults describe a move not yet sent, with no position, stop-loss or take-profit
    /// attached.
    /// </summary>
    private sealed record PendingOrderMove(
        OpenOrderDto Order,
        string LineId,
        double Price,
        bool IsSent = false,
        int ReadingsSinceSent = 0,
        PositionDto? Position = null,
        decimal? StopLoss = null,
        decimal? TakeProfit = null,
        bool MovesStopLoss = false);

    private sealed class QuickQuoteFeed
    {
        public int Posted;

        /// <summary>
        /// The caller supplies the cancellation source, and each feed gets its own new LatestValue
        /// holder.
        /// </summary>
        public QuickQuoteFeed(CancellationTokenSource cancellation)
        {
            Cancellation = cancellation;
            Latest = new LatestValue<QuoteDto>();
        }

        public CancellationTokenSource Cancellation { get; }

        public LatestValue<QuoteDto> Latest { get; }
    }
}
