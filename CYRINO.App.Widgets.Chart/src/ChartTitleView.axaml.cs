using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartTitleView : UserControl
{
    public ChartTitleView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        KeyDown += OnKeyDown;
        TimeframeMenu.Opening += OnTimeframeMenuOpening;
        PeriodMenu.Opening += OnPeriodMenuOpening;
        BarStyleMenu.Opening += OnBarStyleMenuOpening;
    }

    /// <summary>
    /// Handles keyboard shortcuts for the toolbox toggle
    /// </summary>
    /// <param name="sender">The object that triggered the event</param>
    /// <param name="e">The key event arguments</param>
    private void OnKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        // Checked first and returns, so a shortcut it owns is not also handled by the generic
        // toolbox toggle below.
        if (ChartView.OnToolboxButtonShortcut(e, ViewModel))
        {
            e.Handled = true;

            return;
        }

        if (ChartShortcuts.IsToggleToolbox(e.Key, e.KeyModifiers) && ViewModel is { } toolbox)
        {
            // Only reached when the toolbox-button shortcut did not consume the key, so one key
            // press never toggles twice.
            toolbox.ToggleToolbox();
            e.Handled = true;
        }
    }
    /// <summary>
    /// Gets the chart's view model.
    /// </summary>
    private ChartViewModel? ViewModel => DataContext as ChartViewModel;

    #region Menus

    /// <summary>
    /// A menu for selecting the current timeframe
    /// </summary>
    private MenuFlyout TimeframeMenu => (MenuFlyout)TimeframeButton.Flyout!;

    /// <summary>
    /// A menu for selecting the current period
    /// </summary>
    private MenuFlyout PeriodMenu => (MenuFlyout)PeriodButton.Flyout!;

    /// <summary>
    /// A menu for selecting the current bar style
    /// </summary>
    private MenuFlyout BarStyleMenu => (MenuFlyout)BarStyleButton.Flyout!;

    /// <summary>
    /// Rebuilds the timeframe menu. Each option shows its whole name and pushes the selected timeframe.
    /// </summary>
    private void FillTimeframeMenu()
    {
        // Cleared before the view model check, so a null data context leaves an empty menu instead
        // of buttons bound to the previous model.
        TimeframeMenu.Items.Clear();

        if (ViewModel is not { } viewModel)
        {
            return;
        }

        foreach (var option in viewModel.Timeframes)
        {
            var item = new MenuItem
            {
                Header = option.ToString(),
                Tag = option,
                ToggleType = MenuItemToggleType.Radio
            };

            AutomationProperties.SetAutomationId(item, $"Chart.Timeframe.{option}");

            // Each handler captures the view model current at fill time; the menu must be refilled
            // when the data context changes or clicks go to the old model.
            item.Click += (_, _) => viewModel.SetTimeframe(option.Value);
            TimeframeMenu.Items.Add(item);
        }
    }

    /// <summary>
    /// Rebuilds the period menu, one group per period kind. Each option shows its whole name and pushes the selected
    /// period.
    /// </summary>
    private void FillPeriodMenu()
    {
        PeriodMenu.Items.Clear();

        if (ViewModel is not { } viewModel)
        {
            return;
        }

        // The group order sets the menu order: full history first, then rolling, then calendar
        // periods; periods in none of the groups are never listed.
        var groups = new[] { [ChartPeriod.Auto], ChartPeriodHelpers.RollingPeriods, ChartPeriodHelpers.CalendarPeriods };

        for (var index = 0; index < groups.Length; index++)
        {
            var group = groups[index];

            // A group with no periods in viewModel.Periods adds nothing, but the next group still
            // gets only one separator because the check is on the item count.
            if (PeriodMenu.Items.Count > 0)
            {
                PeriodMenu.Items.Add(new Separator());
            }

            foreach (var option in viewModel.Periods.Where(x => group.Contains(x.Value)))
            {
                var item = new MenuItem
                {
                    Header = option.ToString(),
                    Tag = option,
                    ToggleType = MenuItemToggleType.Radio
                };

                item.Click += (_, _) => viewModel.SetPeriod(option.Value);
                PeriodMenu.Items.Add(item);
            }
        }
    }

    /// <summary>
    /// Updates the radio check state of the timeframe menu items to match the current timeframe.
    /// </summary>
    private void CheckCurrentTimeframe()
    {
        foreach (var item in TimeframeMenu.Items.OfType<MenuItem>())
        {
            // Compares by reference, so a check mark appears only while Timeframes still holds the
            // same option instances as SelectedTimeframe; a rebuilt list with equal but new
            // objects would leave nothing checked.
            item.IsChecked = ReferenceEquals(item.Tag, ViewModel?.SelectedTimeframe);
        }
    }

    /// <summary>
    /// Updates the radio check state of the period menu items to match the current period, and locks the items if the
    /// chart does not support periods.
    /// </summary>
    private void CheckCurrentPeriod()
    {
        // With no view model the period items stay enabled, since there is nothing to say periods
        // are unsupported.
        var supportsPeriods = ViewModel?.SupportsPeriods ?? true;

        foreach (var item in PeriodMenu.Items.OfType<MenuItem>())
        {
            var isFullHistory = item.Tag is PeriodOption { Value: ChartPeriod.Auto };

            // The full-history entry stays selectable even when periods are locked: it is exactly what a lock implies.
            item.IsEnabled = supportsPeriods || isFullHistory;
            // A custom period matches no menu entry, so every item is unchecked rather than
            // marking a preset the chart is not using.
            item.IsChecked = ViewModel is { IsPeriodCustom: false } &&
                             (supportsPeriods ? Equals(item.Tag, ViewModel.SelectedPeriod) : isFullHistory);
        }
    }

    /// <summary>
    /// Rebuilds the bar style menu: every available style in groups, then the box size and reversal dialog.
    /// </summary>
    private void FillBarStyleMenu()
    {
        BarStyleMenu.Items.Clear();

        if (ViewModel is not { } viewModel)
        {
            return;
        }

        // Groups left empty after filtering are dropped so no two separators sit next to each
        // other.
        var groups = ChartViewModel.BarStyleGroups
            .Select(x => x.Where(viewModel.IsBarStyleAvailable).ToList())
            .Where(x => x.Count > 0);

        foreach (var group in groups)
        {
            // A separator is added only after something is already in the menu, so the menu never
            // starts with one.
            if (BarStyleMenu.Items.Count > 0)
            {
                BarStyleMenu.Items.Add(new Separator());
            }

            foreach (var style in group)
            {
                var item = new MenuItem
                {
                    Header = ChartViewModel.GetBarStyleName(style),
                    Tag = style,
                    ToggleType = MenuItemToggleType.Radio
                };

                item.Click += (_, _) => viewModel.SetBarStyle(style);
                BarStyleMenu.Items.Add(item);
            }
        }

        // Always added, so the settings entry stays apart from the styles; with no available
        // styles it is the first item.
        BarStyleMenu.Items.Add(new Separator());

        var settingsItem = new MenuItem
        {
            Header = "Box size & reversal…"
        };

        ToolTip.SetTip(settingsItem, "The box of Renko, Kagi, point & figure and range bars (ATR, fixed or a percentage), the point & figure reversal and the line break count");
        settingsItem.Click += async (_, _) => await OpenBarStyleSettingsAsync(viewModel);
        BarStyleMenu.Items.Add(settingsItem);
    }

    /// <summary>
    /// Opens the bar style settings dialog (box source, box size, reversal size and breaks); the dialog pushes its
    /// result to the view model.
    /// </summary>
    private async Task OpenBarStyleSettingsAsync(ChartViewModel viewModel)
    {
        var dialog = new ChartBarStyleSettingsWindow(viewModel.BarStyleSettings, viewModel.SetBarStyleSettings);

        // Modal only when hosted in a Window; other top levels get a non-modal dialog that this
        // method does not wait for.
        if (TopLevel.GetTopLevel(this) is Window owner)
        {
            await dialog.ShowDialog(owner);
        }
        else
        {
            dialog.Show();
        }
    }

    /// <summary>
    /// Updates the radio check state of the bar style menu items to match the current bar style settings.
    /// </summary>

    private void CheckCurrentBarStyle()
    {
        foreach (var item in BarStyleMenu.Items.OfType<MenuItem>())
        {
            item.IsChecked = item.Tag is ChartBarStyle style && style == ViewModel?.BarStyle;
        }
    }

    #endregion

    /// <summary>
    /// Rebuilds all menus for the current view model.
    /// </summary>
    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        FillTimeframeMenu();
        FillPeriodMenu();
        FillBarStyleMenu();
    }

    /// <summary>
    /// Marks the current timeframe before the timeframe menu opens.
    /// </summary>
    private void OnTimeframeMenuOpening(object? sender, EventArgs e)
    {
        CheckCurrentTimeframe();
    }

    /// <summary>
    /// Marks the current period before the period menu opens.
    /// </summary>
    private void OnPeriodMenuOpening(object? sender, EventArgs e)
    {
        CheckCurrentPeriod();
    }

    /// <summary>
    /// Rebuilds the bar style menu and marks the current bar style before it opens.
    /// </summary>
    private void OnBarStyleMenuOpening(object? sender, EventArgs e)
    {
        // Rebuilt on every opening, not only on data context changes, because the available styles
        // depend on IsBarStyleAvailable, which can change while the menu is closed.
        FillBarStyleMenu();
        CheckCurrentBarStyle();
    }
}
