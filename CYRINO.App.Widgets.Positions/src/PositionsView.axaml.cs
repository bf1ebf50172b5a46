using Avalonia.Controls;
using Avalonia.Interactivity;
using CYRINO.App.Helpers;

namespace CYRINO.App.Widgets.Positions;

/// <summary>
/// The Positions frame: every open position across the broker accounts, each with a
/// live unrealized profit/loss. A toolbar sits above the grid — manual refresh plus a
/// broker-connected indicator — and the columns cover what an equity position adds
/// over FX: the instrument exchange and currency, the market value, and the average
/// entry price.
///
/// The per-row close is here rather than in a context menu: a context menu is a popup
/// window, and the accept-then-revert click bug means a popup closes on the release
/// that follows a press-select. A toolbar button or a grid action column is part of
/// the parent window, so the click lands.
/// </summary>
public partial class PositionsView : UserControl
{
    public PositionsView()
    {
        // The columns are built here, so they must exist before the visibility rules below look
        // them up by header.
        InitializeComponent();

        // The paired Id column sits beside a server-defined column, so the ID Position
        // control cannot yet treat it like the other optional columns - here it shows
        // or hides by itself.
        DataGridColumnVisibility.Follow<PositionsViewModel>(
            PositionsGrid,
            nameof(PositionsViewModel.ShowsPositionIds),
            x => x.ShowsPositionIds,
            "Position");

        // SL/TP rides the same control as every optional column — the provider declares
        // what it edits — and the grid's own Edit button is the escape hatch for a
        // provider that cannot.
        DataGridColumnVisibility.Follow<PositionsViewModel>(
            PositionsGrid,
            nameof(PositionsViewModel.SupportsProtection),
            x => x.SupportsProtection,
            "Stop-loss", "Take-profit", "SL / TP");
    }

    /// <summary>
    /// The Edit button's Click is routed here because the cell template's DataContext is the row,
    /// so the panel command is reached through the view's own DataContext.
    /// </summary>
    private void OnEditProtectionClick(object? sender, RoutedEventArgs e)
    {
        // The sender's DataContext is the row the button sits in; the view's DataContext is the
        // panel view model. A click with either missing is ignored rather than run against the
        // wrong target.
        if (sender is Control { DataContext: PositionRowViewModel row } &&
            DataContext is PositionsViewModel positions)
        {
            positions.EditProtectionCommand.Execute(row);
        }
    }
}
