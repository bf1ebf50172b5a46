namespace CYRINO.App.Widgets.Calendar;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

public partial class CalendarView : UserControl
{
    private CalendarViewModel? _viewModel;

    public CalendarView()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // Detach from the previous view model first, so a replaced DataContext stops driving this
        // view and a reused one is never subscribed twice.
        if (_viewModel is not null)
        {
            _viewModel.ScrollRequested -= OnScrollRequested;
        }

        _viewModel = DataContext as CalendarViewModel;

        if (_viewModel is not null)
        {
            _viewModel.ScrollRequested += OnScrollRequested;
        }
    }

    private void OnScrollRequested(CalendarItemViewModel target)
    {
        // Dispatched: handler can fire while a grouping collection is mid-update.
        Dispatcher.UIThread.Post(() =>
        {
            // The board scrolls by week, so the target row is ignored there.
            if (_viewModel?.IsBoard is true)
            {
                ScrollBoardToNow();
                return;
            }

            var index = this.EventList.Items.IndexOf(target);
            // The target may not be among the list's current items, for example after regrouping;
            // then there is nothing to scroll to.
            if (index < 0)
            {
                return;
            }

            // Avalonia ScrollIntoView is a near no-op when the item is already
            // realized: jump to the last item first, then "into view" pulls the
            // target up.
            this.EventList.ScrollIntoView(this.EventList.ItemCount - 1);
            this.EventList.UpdateLayout();
            this.EventList.ScrollIntoView(index);
        }, DispatcherPriority.Background);
    }

    private void ScrollBoardToNow()
    {
        var target = _viewModel?.GetScrollWeek();
        if (target is null)
        {
            return;
        }

        // Force layout so week containers exist and their Bounds are current; otherwise
        // ContainerFromItem can return null and nothing scrolls.
        this.BoardWeeks.UpdateLayout();

        // Put the target week at the top of the board.
        if (this.BoardWeeks.ContainerFromItem(target) is { } container)
        {
            this.Board.Offset = new Avalonia.Vector(0, container.Bounds.Top);
        }
    }

    private void OnCardPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Only a left-button release selects a card; other buttons, such as the right button that
        // opens the context menu, leave the selection alone.
        if (e.InitialPressMouseButton != MouseButton.Left
            || sender is not Control { DataContext: CalendarEventRowViewModel item }
            || _viewModel is null)
        {
            return;
        }

        _viewModel.SelectedItem = item;
    }

    // Set the menu's DataContext here and swallow the event for rows
    // with nothing to show, so no empty menu flashes open.
    private void OnRowContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        if (sender is not Control { ContextMenu: { } menu } control)
        {
            return;
        }

        if (control.DataContext is CalendarEventRowViewModel item
            && (item.HasHistory || item.HasEarningsHistory))
        {
            menu.DataContext = item;
        }
        else
        {
            e.Handled = true;
        }
    }

    private void OnHistoryClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control { DataContext: CalendarEventRowViewModel item })
        {
            return;
        }

        // Pass the owner so the history windows center over the calendar
        // window rather than the primary monitor.
        var owner = TopLevel.GetTopLevel(this) as Window;

        // Economic events and company earnings dates each have their own
        // history view; the row's backing type decides which one.
        if (_viewModel?.CreateHistory(item) is { } economicHistory)
        {
            EconomicHistoryWindow.Open(economicHistory, owner);
        }
        else if (_viewModel?.CreateEarningsHistory(item) is { } earningsHistory)
        {
            EarningsHistoryWindow.Open(earningsHistory, owner);
        }
    }

    private void OnChartToggleClick(object? sender, RoutedEventArgs e)
    {
        // Mark the click handled before anything else, so it stops bubbling to ancestors even when
        // the sender has no row.
        e.Handled = true;

        if (sender is not Control { DataContext: CalendarEventRowViewModel item })
        {
            return;
        }

        _viewModel?.ToggleOnChart(item);
    }
}
