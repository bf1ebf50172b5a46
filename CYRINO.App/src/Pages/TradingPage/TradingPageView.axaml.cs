/*
 * Code-behind for the trading page that forwards layout storing to its Workspace control and
 * focuses the watchlist's search box.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CYRINO.App.Widgets.Watchlist;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Pages.TradingPage;

public partial class TradingPageView : UserControl
{
    public TradingPageView()
    {
        InitializeComponent();
    }

    public void FocusSearch()
    {
        (DataContext as TradingPageViewModel)?.ShowTool(WorkspaceTool.Watchlist);
        // Posting at Loaded priority lets the watchlist shown above be created before it is looked
        // up; if it is still missing, nothing happens.
        Dispatcher.UIThread.Post(() =>
        {
            if (Workspace.GetWidgetView(WorkspaceTool.Watchlist) is WatchlistView watchlist) watchlist.FocusSearch();
        }, DispatcherPriority.Loaded);
    }

    public void StoreLayout() => Workspace.StoreLayout();
}
