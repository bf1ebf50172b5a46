using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Helpers;
using CYRINO.App.Workspace;

namespace CYRINO.App.Helpers;

/// <summary>
/// Ticker drag-and-drop: drop a contract onto a chart. Both participants are attached properties.
///   Source: a press-and-drag (beyond the threshold) starts the drag.
///         - Contract set on the host: the host drags that contract, and only once it is resolved.
///         - IsSource=true without a Contract: the dragged contract comes from the row item under the
///           press, through the host's ITickerDragSource; presses on buttons, text boxes, scroll bars
///           and thumbs never start a drag.
///   Target: IsTarget=true on a control whose DataContext is an ITickerDropTarget. A resolved contract
///         is handed to the target's DropContract; HoverText is set while a contract hovers over it.
/// Drop effect is copy.
/// </summary>
public static class TickerDragDrop
{
    /// <summary>
    /// The format is in-process, so the contract object is passed by reference inside this
    /// application and is never serialized for other processes.
    /// </summary>
    public static readonly DataFormat<ContractDto> ContractFormat =
        DataFormat.CreateInProcessFormat<ContractDto>("IxveVo.Contract");

    public static readonly AttachedProperty<bool> IsSourceProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>("IsSource", typeof(TickerDragDrop));

    public static readonly AttachedProperty<bool> IsTargetProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>("IsTarget", typeof(TickerDragDrop));

    /// <summary>The contract a source drags — carried by the host element, never its DataContext.</summary>
    public static readonly AttachedProperty<ContractDto?> ContractProperty =
        AvaloniaProperty.RegisterAttached<Control, ContractDto?>("Contract", typeof(TickerDragDrop));

    /// <summary>The text shown while an accepted contract hovers over a target; null when none does.</summary>
    public static readonly AttachedProperty<string?> HoverTextProperty =
        AvaloniaProperty.RegisterAttached<Control, string?>("HoverText", typeof(TickerDragDrop));

    /// <summary>
    /// Weak keys let a host control be collected while it still has its gesture here; the table
    /// never keeps the control alive.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Control, SourceGesture> Sources = new();

    static TickerDragDrop()
    {
        IsSourceProperty.Changed.AddClassHandler<Control>(OnIsSourceChanged);
        IsTargetProperty.Changed.AddClassHandler<Control>(OnIsTargetChanged);
        ContractProperty.Changed.AddClassHandler<Control>(OnContractChanged);
    }

    public static bool GetIsSource(Control control) => control.GetValue(IsSourceProperty);
    public static void SetIsSource(Control control, bool value) => control.SetValue(IsSourceProperty, value);
    public static bool GetIsTarget(Control control) => control.GetValue(IsTargetProperty);
    public static void SetIsTarget(Control control, bool value) => control.SetValue(IsTargetProperty, value);
    public static ContractDto? GetContract(Control control) => control.GetValue(ContractProperty);
    public static void SetContract(Control control, ContractDto? value) => control.SetValue(ContractProperty, value);
    public static string? GetHoverText(Control control) => control.GetValue(HoverTextProperty);
    public static void SetHoverText(Control control, string? value) => control.SetValue(HoverTextProperty, value);

    /// <summary>
    /// Starts the contract drag from an already-captured press (the gesture owns the press threshold).
    /// </summary>
    public static async Task StartDragAsync(PointerPressedEventArgs press, ContractDto contract)
    {
        using var data = new DataTransfer();
        data.Add(DataTransferItem.Create(ContractFormat, contract));
        try
        {
            await DragDrop.DoDragDropAsync(press, data, DragDropEffects.Copy);
        }
        catch (Exception)
        {
        }
    }

    // ---------------------------------------------------------------- source side

    private static void OnIsSourceChanged(Control control, AvaloniaPropertyChangedEventArgs e)
    {
        // The TryGetValue check keeps a second gesture from being attached when IsSource is set to
        // true again.
        if (e.NewValue is true && !Sources.TryGetValue(control, out _))
            Sources.Add(control, new SourceGesture(control, ownContract: false));
        else if (e.NewValue is not true && Sources.TryGetValue(control, out var gesture))
        {
            gesture.Detach();
            Sources.Remove(control);
        }
    }

    private static void OnContractChanged(Control control, AvaloniaPropertyChangedEventArgs e)
    {
        // Setting Contract on its own makes the host a source that drags its own contract;
        // clearing it to null removes the gesture, even if IsSource is still true.
        if (e.NewValue is not null && !Sources.TryGetValue(control, out _))
            Sources.Add(control, new SourceGesture(control, ownContract: true));
        else if (e.NewValue is null && Sources.TryGetValue(control, out var gesture))
        {
            gesture.Detach();
            Sources.Remove(control);
        }
    }

    /// <summary>
    /// The drag gesture for one source control; its handlers also see pointer events that are
    /// already marked handled.
    /// </summary>
    private sealed class SourceGesture
    {
        private readonly Control _host;
        private readonly bool _ownContract;
        private PointerPressedEventArgs? _press;
        private Point _pressPoint;
        private object? _item;

        public SourceGesture(Control host, bool ownContract)
        {
            _host = host;
            _ownContract = ownContract;
            // handledEventsToo lets the gesture see presses and moves that row or cell controls
            // have already marked handled; without it, drags from inside grids would never begin.
            host.AddHandler(InputElement.PointerPressedEvent, OnPressed, RoutingStrategies.Bubble, handledEventsToo: true);
            host.AddHandler(InputElement.PointerMovedEvent, OnMoved, RoutingStrategies.Bubble, handledEventsToo: true);
            host.AddHandler(InputElement.PointerReleasedEvent, OnReleased, RoutingStrategies.Bubble, handledEventsToo: true);
            host.PointerCaptureLost += OnCaptureLost;
        }

        public void Detach()
        {
            _host.RemoveHandler(InputElement.PointerPressedEvent, OnPressed);
            _host.RemoveHandler(InputElement.PointerMovedEvent, OnMoved);
            _host.RemoveHandler(InputElement.PointerReleasedEvent, OnReleased);
            _host.PointerCaptureLost -= OnCaptureLost;
            Reset();
        }

        private void OnPressed(object? sender, PointerPressedEventArgs e)
        {
            // Every press starts from a clean state, so a stale press from an earlier gesture
            // never leads to a drag.
            Reset();
            var point = e.GetCurrentPoint(_host);
            if (point.Properties.PointerUpdateKind != PointerUpdateKind.LeftButtonPressed)
                return;
            // The row item is only a marker that a draggable row was hit; when the host owns the
            // contract, the host itself is stored so the null check passes.
            var item = _ownContract ? _host : GetRowItem(e.Source as Visual);
            if (item is null)
                return;
            // The press args are kept because DoDragDropAsync needs the original press event to
            // start the drag.
            _press = e;
            _pressPoint = point.Position;
            _item = item;
        }

        private void OnMoved(object? sender, PointerEventArgs e)
        {
            var press = _press;
            if (press is null)
                return;
            var point = e.GetCurrentPoint(_host);
            if (!point.Properties.IsLeftButtonPressed)
            {
                // Without this, a later move with the button held could start a drag from a press
                // that has already ended.
                Reset(); // released or capture lost somewhere we didn't see
                return;
            }
            var delta = point.Position - _pressPoint;
            if (!WorkspaceHelpers.IsBeyondDragThreshold(delta.X, delta.Y))
                return;
            var item = _item;
            // State is cleared before the drag starts, so later moves during the drag never start
            // a second one.
            Reset();

            if (!_ownContract)
            {
                // Grid row source: the host's ITickerDragSource decides which contract the row item drags.
                if ((_host.DataContext as ITickerDragSource)?.GetDragContract(item!) is { } tickerContract)
                    _ = TickerDragDrop.StartDragAsync(press, tickerContract);
                return;
            }

            // Only resolved contracts start a drag.
            var contract = TickerDragDrop.GetContract(_host);
            if (contract is null || !ContractHelpers.IsResolved(contract))
                return;
            // release the pointer capture before the drag starts.
            e.Pointer.Capture(null);
            // The task is discarded on purpose, because StartDragAsync already swallows any
            // failure from the drag.
            _ = TickerDragDrop.StartDragAsync(press, contract);
        }

        private void OnReleased(object? sender, PointerReleasedEventArgs e) => Reset();

        private void OnCaptureLost(object? sender, PointerCaptureLostEventArgs e) => Reset();

        private void Reset()
        {
            _press = null;
            _item = null;
        }

        /// <summary>DataContext of the innermost row-ish element between the press and the host.</summary>
        private object? GetRowItem(Visual? source)
        {
            var hostItem = _host.DataContext;
            object? item = null;
            // The walk stops at the host, so DataContexts above it are never taken as row items.
            for (var current = source; current is not null && !ReferenceEquals(current, _host); current = current.GetVisualParent())
            {
                // Presses on interactive controls stay with those controls, so buttons, edits and
                // scrolling keep working.
                if (current is Button or TextBox or ScrollBar or Thumb)
                    return null;
                // A DataContext equal to the host's own is inherited rather than a row item, so it
                // is skipped; later matches replace earlier ones, which leaves the outermost
                // differing context below the host.
                if (current is StyledElement styled && styled.DataContext is { } context && context != hostItem)
                    item = context;
            }
            return item;
        }
    }

    // ---------------------------------------------------------------- target side

    private static void OnIsTargetChanged(Control control, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.NewValue is true)
        {
            // Direct is included so the handlers also receive enter and leave events raised
            // directly on the control.
            const RoutingStrategies routes = RoutingStrategies.Bubble | RoutingStrategies.Direct;
            DragDrop.SetAllowDrop(control, true);
            control.AddHandler(DragDrop.DragEnterEvent, OnDragOver, routes);
            control.AddHandler(DragDrop.DragOverEvent, OnDragOver, routes);
            control.AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, routes);
            control.AddHandler(DragDrop.DropEvent, OnDrop, routes);
        }
        else
        {
            // Turning IsTarget off also clears any hover text, so no text stays behind from a drag
            // that was in progress.
            DragDrop.SetAllowDrop(control, false);
            control.RemoveHandler(DragDrop.DragEnterEvent, OnDragOver);
            control.RemoveHandler(DragDrop.DragOverEvent, OnDragOver);
            control.RemoveHandler(DragDrop.DragLeaveEvent, OnDragLeave);
            control.RemoveHandler(DragDrop.DropEvent, OnDrop);
            SetHoverText(control, null);
        }
    }

    private static void OnDragOver(object? sender, DragEventArgs e)
    {
        if (sender is not Control control)
            return;
        // A contract is read only when the DataContext can accept a drop, so other targets show no
        // effect and no hover text.
        var contract = control.DataContext is ITickerDropTarget ? e.DataTransfer.TryGetValue(ContractFormat) : null;
        // The result is masked with the effects the source allows; if the source does not offer
        // Copy, the effect becomes None.
        e.DragEffects = contract is not null ? e.DragEffects & DragDropEffects.Copy : DragDropEffects.None;
        // hover text is shown only when the drop would actually be accepted.
        SetHoverText(control, contract is not null && e.DragEffects != DragDropEffects.None
            ? "Show " + ContractHelpers.GetDisplayName(contract) : null);
        // Marking the event handled keeps outer drop targets from overriding the effect chosen
        // here.
        e.Handled = true;
    }

    private static void OnDragLeave(object? sender, DragEventArgs e)
    {
        if (sender is Control control)
            SetHoverText(control, null);
    }

    private static void OnDrop(object? sender, DragEventArgs e)
    {
        if (sender is not Control control)
            return;
        SetHoverText(control, null);
        e.Handled = true;
        // Contracts that are not resolved can hover and show text, but a drop is rejected only at
        // this point.
        if (control.DataContext is not ITickerDropTarget target ||
            e.DataTransfer.TryGetValue(ContractFormat) is not { } contract ||
            !ContractHelpers.IsResolved(contract))
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }
        e.DragEffects = DragDropEffects.Copy;
        target.DropContract(contract);
    }
}
