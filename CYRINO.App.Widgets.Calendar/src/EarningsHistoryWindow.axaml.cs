using Avalonia.Controls;
using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.Calendar;

public partial class EarningsHistoryWindow : AppWindow
{
    public EarningsHistoryWindow() => InitializeComponent();

    /// <summary>
    /// Open the window over the ladder, taking the view model over: disposed when the
    /// window closes, its load started once it's shown (Yahoo is asked then).
    /// </summary>
    public static EarningsHistoryWindow Open(EarningsHistoryViewModel viewModel, Window owner)
    {
        var window = new EarningsHistoryWindow { DataContext = viewModel };
        window.Closed += (_, _) => viewModel.Dispose();
        if (owner is not null)
            window.Show(owner);
        else
            window.Show();
        // Started only after Show, so the load never runs before the window exists; Closed
        // disposes the view model, so it must not be reused after closing.
        viewModel.Start();
        return window;
    }
}
