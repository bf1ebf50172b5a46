using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// The members the view's constructor and row builders call: the view model, the context menu's
/// state at the clicked point, the chart's events the constructor leaves out, and the keys.
/// </summary>
public partial class ChartView
{
    /// <summary>
    /// This holds the view model that is subscribed to ViewResetRequested, so that subscription can
    /// be removed when DataContext changes. ViewModel, by contrast, reads DataContext live.
    /// </summary>
    private ChartViewModel? _viewModel;
    /// <summary>
    /// These fields are captured when the context menu opens and are read later by its Click
    /// handlers. A click then acts on the point where the menu was opened, not where the pointer is
    /// at click time.
    /// </summary>
    private string? _menuOrderLineId;
    private double? _menuOrderPrice;
    private double? _menuAlertPrice;
    private PriceAlertDto? _menuAlert;
    /// <summary>
    /// This is the pending save for the text flyout. Enter or Escape clears it, and a new edit
    /// replaces it.
    /// </summary>
    private Action<string>? _textEdit;

    private ChartViewModel? ViewModel => DataContext as ChartViewModel;

    /// <summary>
    /// These casts throw if the layout gives the button no flyout or one that is not a Flyout.
    /// </summary>
    private Flyout IndicatorsFlyout => (Flyout)IndicatorsButton.Flyout!;

    private Flyout TemplatesFlyout => (Flyout)TemplatesButton.Flyout!;

    private Flyout TextEditFlyout => (Flyout)FlyoutBase.GetAttachedFlyout(Chart)!;

    private void WireView()
    {
        ToolsList.ItemsPanel = CreateToolbarItemsPanel();
        ToolsList.ItemTemplate = new FuncDataTemplate<ChartToolItem>((_, _) => CreateToolbarButton());
        DrawingToolGroupsList.ItemTemplate = new FuncDataTemplate<ChartDrawingToolGroup>((_, _) => CreateDrawingToolsPanel());
        DrawingColorsList.ItemsPanel = CreateToolbarItemsPanel();
        DrawingColorsList.ItemTemplate = new FuncDataTemplate<ChartDrawingColorItem>((_, _) => BuildDrawingToolButton());
        LineWidthsList.ItemsPanel = CreateToolbarItemsPanel();
        LineWidthsList.ItemTemplate = new FuncDataTemplate<ChartDrawingLineOption>((_, _) => BuildLineWidthOption());
        LineStylesList.ItemsPanel = CreateToolbarItemsPanel();
        LineStylesList.ItemTemplate = new FuncDataTemplate<ChartDrawingLineOption>((_, _) => BuildLineDashOption());
        ChartIndicatorsList.ItemTemplate = new FuncDataTemplate<ChartIndicatorItem>((_, _) => BuildIndicatorLegendRow());
        IndicatorChoicesList.ItemTemplate = new FuncDataTemplate<IndicatorChoiceItem>((_, _) => BuildIndicatorPickerRow());
        TemplatesList.ItemTemplate = new FuncDataTemplate<ChartTemplateItemViewModel>((_, _) => BuildTemplateRow());

        Chart.DrawingCreated += OnDrawingCreated;
        Chart.DrawingTextEditRequested += OnDrawingTextEditRequested;
        Chart.IndicatorAction += OnIndicatorAction;
        TextEditBox.KeyDown += OnTextEditKeyDown;
        KeyDown += OnKeyDown;
    }

    /// <summary>
    /// The old view model is detached before the new one is attached, so a replaced DataContext no
    /// longer resets this chart.
    /// </summary>
    private void OnViewModelChanged()
    {
        if (_viewModel is not null)
            _viewModel.ViewResetRequested -= Chart.ResetView;
        _viewModel = ViewModel;
        if (_viewModel is not null)
            _viewModel.ViewResetRequested += Chart.ResetView;
    }

    /// <summary>
    /// The result is null when the menu was not opened at a chart point. Every price-based menu
    /// item treats null as unavailable.
    /// </summary>
    private double? GetMenuPrice() => Chart.MenuPoint is { } point ? Chart.GetPriceAt(point) : null;

    private void FillApplyTemplateMenu()
    {
        var menu = this.FindControl<MenuItem>("ApplyTemplateMenuItem")!;
        menu.Items.Clear();
        // Templates are refreshed before they are read, so the submenu lists what is saved now. An
        // empty list disables the submenu.
        ViewModel?.RefreshTemplates();
        foreach (var item in ViewModel?.Templates ?? [])
        {
            var entry = new MenuItem { Header = item.Name, DataContext = item };
            entry.Click += OnTemplatePicked;
            menu.Items.Add(entry);
        }

        menu.IsEnabled = menu.Items.Count > 0;
    }

    private void FillAlertMenu()
    {
        _menuAlertPrice = GetMenuPrice();
        _menuAlert = Chart.MenuPoint is { } point ? Chart.GetAlertAt(point) : null;
        // Add alert needs both a price at the clicked point and the view model's permission.
        this.FindControl<MenuItem>("AddAlertMenuItem")!.IsEnabled = _menuAlertPrice is not null && ViewModel?.CanAddAlert == true;
        this.FindControl<MenuItem>("RemoveAlertMenuItem")!.IsVisible = _menuAlert is not null;
    }

    private void FillDrawingMenu()
    {
        var drawing = Chart.MenuPoint is { } point ? Chart.GetDrawingAt(point) : null;
        // The drawing under the click becomes the selected one, so Duplicate acts on it through
        // DuplicateSelectedDrawing.
        if (drawing is not null && ViewModel is { } vm)
            vm.SelectedDrawingId = drawing.Id;
        this.FindControl<MenuItem>("DuplicateDrawingMenuItem")!.IsVisible = drawing is not null;
        this.FindControl<MenuItem>("PasteDrawingMenuItem")!.IsEnabled = ViewModel?.CanPasteDrawing == true;
    }

    private void FillOrderMenu()
    {
        var line = Chart.MenuPoint is { } point ? Chart.GetOrderLineAt(point) : null;
        // An order line is kept only if the view model allows editing it; otherwise Edit stays
        // hidden.
        _menuOrderLineId = line is not null && ViewModel?.CanEditOrder(line.Id) == true ? line.Id : null;
        _menuOrderPrice = GetMenuPrice();
        this.FindControl<MenuItem>("EditOrderMenuItem")!.IsVisible = _menuOrderLineId is not null;
        // Buy and Sell share this loop. A null click order disables the item, and its label is
        // still computed from the same price.
        foreach (var (name, action) in new[] { ("BuyMenuItem", OrderAction.Buy), ("SellMenuItem", OrderAction.Sell) })
        {
            var item = this.FindControl<MenuItem>(name)!;
            item.Header = ViewModel?.GetClickOrderLabel(action, _menuOrderPrice);
            item.IsEnabled = ViewModel?.GetClickOrder(action, _menuOrderPrice) is not null;
        }
    }

    /// <summary>
    /// Passing true places the flyout at the pointer instead of anchoring it to the chart's bounds.
    /// </summary>
    private void ShowAtPointer(PopupFlyoutBase flyout) => flyout.ShowAt(Chart, true);

    private void OnTemplatesOpening() => ViewModel?.RefreshTemplates();

    private void ReopenTemplates() => TemplatesFlyout.ShowAt(TemplatesButton);

    private void DuplicateDrawing() => ViewModel?.DuplicateSelectedDrawing(Chart.GetPasteOffsetPrice());

    private void PasteDrawing() => ViewModel?.PasteDrawing(Chart.GetPasteOffsetPrice());

    private void OnTemplatePicked(object? sender, RoutedEventArgs e)
    {
        // Both the row's apply button and the context-menu entries carry the template item as
        // DataContext, so they share this handler.
        if ((sender as Control)?.DataContext is not ChartTemplateItemViewModel item)
            return;

        TemplatesFlyout.Hide();
        ViewModel?.ApplyTemplate(item.Id);
    }

    private void OnApplyFibLevelsClick(object? sender, RoutedEventArgs e)
    {
        // The enclosing popup closes only when applying succeeded; on failure it stays open.
        if (ViewModel?.ApplyFibLevels() == true && sender is Control control)
            control.FindLogicalAncestorOfType<Popup>()?.SetCurrentValue(Popup.IsOpenProperty, false);
    }

    private void OnDrawingCreated(ChartDrawingKind kind, IReadOnlyList<ChartDrawingPointDto> points)
    {
        // A text note needs its text before it can be saved.
        if (kind == ChartDrawingKind.Text)
            EditText(string.Empty, text => ViewModel?.AddDrawing(kind, points, text));
        else
            ViewModel?.AddDrawing(kind, points);
    }

    private void OnDrawingTextEditRequested(string id)
    {
        if (ViewModel?.GetDrawing(id) is { } drawing)
            EditText(drawing.Text ?? string.Empty, text => ViewModel?.UpdateDrawing(id, drawing.Points, text));
    }

    private void EditText(string text, Action<string> save)
    {
        // A new edit replaces any earlier pending save, and that earlier edit is dropped unsaved.
        _textEdit = save;
        TextEditBox.Text = text;
        ShowAtPointer(TextEditFlyout);
        TextEditBox.Focus();
    }

    private void OnTextEditKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key is not (Key.Enter or Key.Escape))
            return;

        // The save is taken and cleared before hiding, so one edit can save at most once. Escape,
        // or empty or whitespace text, saves nothing. A new text note is then never added.
        e.Handled = true;
        var save = _textEdit;
        _textEdit = null;
        TextEditFlyout.Hide();
        if (e.Key == Key.Enter && !string.IsNullOrWhiteSpace(TextEditBox.Text))
            save?.Invoke(TextEditBox.Text);
    }

    /// <summary>
    /// This is async void because it is an event handler. The settings dialog is modal only when a
    /// Window owns this view.
    /// </summary>
    private async void OnIndicatorAction(string instanceId, ChartIndicatorAction action)
    {
        if (ViewModel is not { } vm)
            return;

        switch (action)
        {
            case ChartIndicatorAction.ToggleVisibility:
                vm.ToggleIndicator(instanceId);
                break;
            case ChartIndicatorAction.Remove:
                vm.RemoveIndicator(instanceId);
                break;
            case ChartIndicatorAction.OpenSettings:
                var (definition, instance) = vm.GetIndicator(instanceId);
                // The dialog's callback writes new inputs back by instanceId, not through the
                // instance object.
                var dialog = new IndicatorSettingsWindow(definition, instance, x => vm.UpdateIndicatorInputs(instanceId, x));
                if (TopLevel.GetTopLevel(this) is Window owner)
                    await dialog.ShowDialog(owner);
                else
                    dialog.Show();
                break;
        }
    }

    /// <summary>
    /// The chart's own shortcuts, also taken from the title bar: the alert tool and drawing mode.
    /// </summary>
    public static bool OnToolboxButtonShortcut(KeyEventArgs e, ChartViewModel? viewModel)
    {
        // The result reports whether the key was consumed, so the caller can mark the event
        // handled.
        if (viewModel is null)
            return false;

        if (ChartShortcuts.IsToggleAlertTool(e.Key, e.KeyModifiers))
            viewModel.ToggleAlertTool();
        else if (ChartShortcuts.IsToggleDrawingMode(e.Key, e.KeyModifiers))
            viewModel.ToggleDrawingMode();
        else
            return false;

        return true;
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Keys typed into any TextBox are ignored, so Delete, Z or Escape while editing text never
        // trigger chart actions.
        if (ViewModel is not { } vm || e.Source is TextBox)
            return;

        // Meta counts as Control so the shortcuts also work with the Command key. Shift is not
        // checked.
        var ctrl = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        if (OnToolboxButtonShortcut(e, vm))
            e.Handled = true;
        else if (ChartShortcuts.IsToggleToolbox(e.Key, e.KeyModifiers))
        {
            vm.ToggleToolbox();
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
            e.Handled = Chart.CancelDrawing() || vm.CancelOrderMove() || vm.CancelTool();
        else if (e.Key == Key.Delete && vm.DeleteSelectedDrawingCommand.CanExecute(null))
        {
            vm.DeleteSelectedDrawingCommand.Execute(null);
            e.Handled = true;
        }
        else if (ctrl && e.Key is Key.Z or Key.Y)
        {
            (e.Key == Key.Z ? vm.UndoDrawingCommand : vm.RedoDrawingCommand).Execute(null);
            e.Handled = true;
        }
    }
}
