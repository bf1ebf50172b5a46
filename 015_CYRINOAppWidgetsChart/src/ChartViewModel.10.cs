using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Exceptions;
using CYRINO.App.Controls;
using CYRINO.App.ExceptionHandling;
using CYRINO.App.Reference;
using CYRINO.App.Services;
using CYRINO.App.Theming;
using CYRINO.App.ViewModels;
using CYRINO.App.Views;
using CYRINO.App.Views.Charts;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Alerts;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.EconomicEvents;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using DrabeTia.Validation.Contracts;
using Logs;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ILinkable, ITickerTitled, ITickerDropTarget, IWidgetSources
{
    partial void OnBarStyleChanged(ChartBarStyle oldValue, ChartBarStyle newValue)
    {
        OnFootprintBarStyleChanged(oldValue, newValue);
        // Bars are rebuilt when either the old or the new style transforms them, so switching back
        // to a plain style also restores the untransformed bars.
        if (ChartBarStyleHelpers.IsTransformed(oldValue) || ChartBarStyleHelpers.IsTransformed(newValue))
        {
            RebuildStyledBars();
        }

        _status.Rebuild();
    }

    partial void OnSelectedTimeframeChanged(TimeframeOption value)
    {
        // The view reset is deferred to the next load, because the bars for the new timeframe are
        // not here yet.
        _resetViewOnLoad = true;
        ReloadUnlessApplyingTemplate();
        OnTemplateSettingsEdited();
    }

    partial void OnSelectedPeriodChanged(PeriodOption value)
    {
        // When the loaded bars already cover the new period it is applied in place and only the
        // view resets; otherwise bars are reloaded and the view resets once they arrive.
        if (ApplyPeriodToLoadedBars())
        {
            ResetView();
        }
        else
        {
            _resetViewOnLoad = true;
            ReloadUnlessApplyingTemplate();
        }

        OnTemplateSettingsEdited();
    }

    partial void OnUseRegularTradingHoursChanged(bool value)
    {
        ReloadUnlessApplyingTemplate();
        OnTemplateSettingsEdited();
    }

    partial void OnBarsChanged(IReadOnlyList<BarDto> oldValue, IReadOnlyList<BarDto> newValue)
    {
        OnBarStyleBarsChanged(oldValue, newValue);
        UpdateShownBars();
        // Indicator plots are kept only when the new bars continue the old series; otherwise old
        // plots would be drawn against unrelated bars until the next indicator run.
        if (!IsContinuation(oldValue, newValue))
        {
            IndicatorResults = [.. IndicatorResults.Select(IndicatorChartHelpers.WithoutPlots)];
        }
        ScheduleIndicators();
        RefreshTools();
        UpdateEconomicEvents();
        // A period end lies inside the data once the last bar reaches it, so the period filter is
        // reapplied to the freshly loaded bars instead of waiting for another reload.
        if (_periodEnd is { } periodEnd && newValue.Count > 0 && newValue[^1].Time >= periodEnd)
        {
            ApplyPeriodToLoadedBars();
        }
    }

    partial void OnIsIntradayChanged(bool value)
    {
        if (!value)
        {
            StopEconomicEvents();
        }
    }

    partial void OnRightMarginChanged(double value) => OnTemplateSettingsEdited();

    partial void OnIndicatorSearchChanged(string value) => RefreshIndicatorChoices();

    partial void OnDrawingsChanged(IReadOnlyList<ChartDrawingDto> value)
    {
        var selectedId = SelectedDrawingId;
        // A selection that points at a drawing which is gone or hidden is cleared, so editing
        // commands never target an invisible drawing.
        if (selectedId is not null && value.All(x => x.Id != selectedId || x.IsHidden))
        {
            SelectedDrawingId = null;
        }

        // With no drawings left there is nothing to confirm removing, so a pending confirmation is
        // dropped.
        if (value.Count == 0)
        {
            IsConfirmingRemoveAllDrawings = false;
        }

        RefreshSelectedDrawing();
        RefreshDrawingActions();
    }

    partial void OnDrawingMagnetChanged(bool value) => RefreshDrawingActions();

    partial void OnKeepDrawingToolChanged(bool value) => RefreshDrawingActions();

    partial void OnIsDrawingModeChanged(bool value)
    {
        DrawingModeItem.IsActive = value;
        RefreshSelectedDrawing();
        if (value)
        {
            return;
        }

        // Leaving drawing mode drops any drawing tool, selection, and pending removal.
        ActiveDrawingKind = null;
        SelectedDrawingId = null;
        IsConfirmingRemoveAllDrawings = false;
    }

    partial void OnActiveDrawingKindChanged(ChartDrawingKind? value)
    {
        foreach (var item in DrawingToolItems.Where(x => x.IsTool))
        {
            item.IsActive = item.Kind == value;
        }

        // New drawings inherit their kind's defaults.
        ActiveDrawingStyle = value is { } kind ? _chartDrawingManager.GetDefaultStyle(kind) : null;
        RefreshSelectedDrawing();

        // Picking a drawing tool leaves the other tools.
        if (value.HasValue)
        {
            ActiveTool = null;
            SelectedDrawingId = null;
            DrawingsHidden = false;
        }
    }

    partial void OnSelectedDrawingIdChanged(string? value)
    {
        RefreshSelectedDrawing();
        RefreshDrawingActions();
    }

    /// <summary>
    /// Locking or hiding all drawings clears the selection, since a selected drawing could
    /// otherwise still be edited or deleted.
    /// </summary>
    partial void OnDrawingsLockedChanged(bool value)
    {
        if (value)
        {
            SelectedDrawingId = null;
        }

        RefreshSelectedDrawing();
        RefreshDrawingActions();
    }

    partial void OnDrawingsHiddenChanged(bool value)
    {
        if (value)
        {
            SelectedDrawingId = null;
        }

        RefreshSelectedDrawing();
        RefreshDrawingActions();
    }

    partial void OnShowEconomicEventsChanged(bool value)
    {
        UpdateEconomicEvents();
        OnTemplateSettingsEdited();
        SourcesChanged?.Invoke();
    }

    partial void OnShowPreviousCloseChanged(bool value)
    {
        UpdatePreviousClose();
        OnTemplateSettingsEdited();
    }

    partial void OnShowQuickTradeChanged(bool value) => UpdateQuickTrade();

    partial void OnQuickTradeQuantityTextChanged(string? value)
    {
        // Only a quantity typed by the user is tied to the current contract; text set by code
        // while _settingQuickQuantity is on keeps the previous binding.
        if (!_settingQuickQuantity)
        {
            _quickQuantityInstrumentId = _quickContractId;
        }

        RefreshQuickTrade();
    }

    partial void OnIsPlacingQuickTradeChanged(bool value) => RefreshQuickTrade();

    partial void OnShowToolboxChanged(bool value)
    {
        if (!value)
        {
            ActiveTool = null;
        }
    }

    partial void OnActiveToolChanged(ChartTool? value)
    {
        foreach (var item in Tools)
        {
            item.IsActive = item.Tool == value;
        }

        // Tools and drawing kinds exclude each other; this clears the drawing kind and
        // OnActiveDrawingKindChanged clears the tool, and each only clears when its own value is
        // set, so they never loop.
        if (value.HasValue)
        {
            ActiveDrawingKind = null;
        }
    }

    [RelayCommand]
    private void RemoveTriggeredAlerts()
    {
        // The list is copied first because removing alerts may change Alerts while it is being
        // iterated.
        foreach (var alert in Alerts.Where(x => x.IsTriggered).ToList())
        {
            _session.Alerts.RemoveAlert(alert.Id);
        }
    }

    [RelayCommand]
    private void ToggleTradingHours() => UseRegularTradingHours = !UseRegularTradingHours;

    [RelayCommand]
    private void Reload()
    {
        if (CanLoad)
        {
            LoadBars(false);
        }
    }

    [RelayCommand]
    private void ToggleDrawingMode() => IsDrawingMode = !IsDrawingMode;

    [RelayCommand]
    private void SelectDrawingTool(ChartDrawingToolItem? item)
    {
        if (item?.Kind is null)
        {
            return;
        }

        var kind = item.Kind.Value;
        // Picking the active tool again switches it off.
        ActiveDrawingKind = ActiveDrawingKind == kind ? null : kind;
    }

    [RelayCommand]
    private void DeleteSelectedDrawing()
    {
        // Selection is cleared before deleting so nothing refreshes against an id that no longer
        // exists.
        if (DrawingsLocked || SelectedDrawingId is not { } id)
        {
            return;
        }

        SelectedDrawingId = null;
        _session.ChartDrawings.DeleteDrawing(id);
    }

    [RelayCommand]
    private void AskRemoveAllDrawings() => IsConfirmingRemoveAllDrawings = true;

    [RelayCommand]
    private void ConfirmRemoveAllDrawings()
    {
        // The confirmation closes whether or not anything is removed, so the prompt never stays
        // open on a locked or empty chart.
        IsConfirmingRemoveAllDrawings = false;
        if (DrawingsLocked || Drawings.Count == 0)
        {
            return;
        }

        SelectedDrawingId = null;
        _session.ChartDrawings.DeleteAllDrawings();
    }

    [RelayCommand]
    private void CancelRemoveAllDrawings() => IsConfirmingRemoveAllDrawings = false;

    [RelayCommand]
    private void ToggleDrawingsLocked() => DrawingsLocked = !DrawingsLocked;

    [RelayCommand]
    private void ToggleDrawingsHidden() => DrawingsHidden = !DrawingsHidden;

    [RelayCommand]
    private void ToggleDrawingMagnet() => DrawingMagnet = !DrawingMagnet;

    [RelayCommand]
    private void ToggleKeepDrawingTool() => KeepDrawingTool = !KeepDrawingTool;

    [RelayCommand]
    private void UndoDrawing() => _session.ChartDrawings.UndoDrawing();

    [RelayCommand]
    private void RedoDrawing() => _session.ChartDrawings.RedoDrawing();

    [RelayCommand]
    private void SetSelectedDrawingColor(string? color)
    {
        if (EditableSelectedDrawingId is null || color is not { Length: > 0 })
        {
            return;
        }

        ApplySelectedDrawingColor(color, remember: true);
    }

    [RelayCommand]
    private void ApplySelectedDrawingColorText() => ApplySelectedDrawingColorText(remember: true);

    [RelayCommand]
    private void SetSelectedDrawingLineWidth(ChartDrawingLineOption? option)
    {
        if (EditableSelectedDrawingId is null || option is null || option.Width == SelectedDrawingLineWidth)
        {
            return;
        }

        ApplySelectedDrawingLineStyle(option.Width, SelectedDrawingLineStyle, remember: true);
    }

    [RelayCommand]
    private void SetSelectedDrawingLineStyle(ChartDrawingLineOption? option)
    {
        if (EditableSelectedDrawingId is null || option is null || option.Style == SelectedDrawingLineStyle)
        {
            return;
        }

        ApplySelectedDrawingLineStyle(SelectedDrawingLineWidth, option.Style, remember: true);
    }

    [RelayCommand]
    private void ToggleSelectedDrawingLocked() => SelectedDrawingIsLocked = !SelectedDrawingIsLocked;

    [RelayCommand]
    private void HideSelectedDrawing() => SelectedDrawingIsHidden = !SelectedDrawingIsHidden;

    [RelayCommand]
    private void ShowHiddenDrawings() => DrawingsHidden = false;

    [RelayCommand]
    private void CopySelectedDrawing()
    {
        if (SelectedDrawingId is not { } id)
        {
            return;
        }

        _session.ChartDrawings.CopyDrawing(id);
        _ = RefreshDrawingClipboardAsync();
    }

    [RelayCommand]
    private void BeginEditFibLevels()
    {
        if (EditableSelectedDrawingId is null || SelectedDrawingFibRatios is not { Length: > 0 } ratios)
        {
            return;
        }

        var negativeExtensions = SelectedDrawingProperties?.FibExtensionShowNegative
            ?? ChartDrawingPropertiesDto.DefaultFibExtensionShowNegative;

        FibLevelItems.Clear();
        foreach (var ratio in ratios)
        {
            // An extension level gets its negative flag when it is below zero or negatives are
            // already shown; retracement levels never do.
            FibLevelItems.Add(new ChartFibLevelItem(ratio, IsFibExtension && (ratio < 0 || negativeExtensions)));
        }
        IsEditingFibLevels = true;
    }

    [RelayCommand]
    private void AddFibLevel()
    {
        FibLevelItems.Add(new ChartFibLevelItem(0.5m));
        // A new level may be placed anywhere, so negative extensions are switched on to keep it
        // from being filtered out on apply.
        FibNegativeExtensions = true;
    }

    [RelayCommand]
    private void RemoveFibLevel(ChartFibLevelItem? item)
    {
        if (item is not null)
        {
            FibLevelItems.Remove(item);
        }
    }

    [RelayCommand]
    private void ResetFibLevels()
    {
        var ratios = IsFibExtension ? ChartDrawingManager.FibExtensionRatios : ChartDrawingManager.FibRetracementRatios;
        FibLevelItems.Clear();
        foreach (var ratio in ratios)
        {
            FibLevelItems.Add(new ChartFibLevelItem(ratio, IsFibExtension));
        }
    }

    [RelayCommand]
    private void ApplyFibLevelsEdit()
    {
        if (EditableSelectedDrawingId is not { } id)
        {
            return;
        }

        var negativeExtensions = IsFibExtension && FibNegativeExtensions;
        // Without negative extensions, extension levels must be at least 0 and retracement levels
        // between 0 and 1; duplicates are merged and the rest sorted, e.g. 0.618, 0.5, 0.5, 1.2 on
        // a retracement gives 0.5, 0.618.
        var ratios = FibLevelItems
            .Select(x => x.Ratio)
            .Where(x => negativeExtensions || (IsFibExtension ? x >= 0 : x is >= 0 and <= 1))
            .Distinct()
            .Order()
            .ToArray();
        IsEditingFibLevels = false;

        var properties = (SelectedDrawingProperties ?? new ChartDrawingPropertiesDto()) with
        {
            FibLevels = ratios,
            FibExtensionShowNegative = negativeExtensions,
        };
        // The current drawing colour is saved along with the levels so any colour edit made while
        // the level editor was open is not lost.
        var style = SelectedDrawing?.Style with { LineColor = CurrentDrawingColor };
        _session.ChartDrawings.UpdateDrawingStyleAndProperties(id, style, properties, remember: true);
    }

    [RelayCommand(CanExecute = nameof(CanAnswerOrderMove))]
    private void RevertOrderMove() => RevertPendingOrderMove();

    [RelayCommand(CanExecute = nameof(CanAnswerOrderMove))]
    private async Task ConfirmOrderMoveAsync() => await ConfirmPendingOrderMoveAsync();

    [RelayCommand(CanExecute = nameof(CanQuickSell))]
    private async Task QuickSellAsync() => await QuickSellAtMarketAsync();

    [RelayCommand(CanExecute = nameof(CanQuickBuy))]
    private async Task QuickBuyAsync() => await QuickBuyAtMarketAsync();

    [RelayCommand]
    private void ToggleFollowTemplate()
    {
        // Following a diverged template would overwrite local settings, so the user confirms
        // first.
        if (IsTemplateDivergent)
        {
            // Decide instead of applying silently — the template may have changed while it was diverged.
            IsConfirmingFollow = true;
            return;
        }

        FollowTemplate = !FollowTemplate;
    }

    [RelayCommand]
    private void ConfirmFollow()
    {
        IsConfirmingFollow = false;
        FollowTemplate = true;
    }
}
