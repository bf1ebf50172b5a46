/*
 * Hooks that run when chart view-model properties change, using the CommunityToolkit.Mvvm partial
 * change-method pattern. Each hook reloads or restyles bars, schedules indicators, refreshes
 * drawing and quick-trade state, or records a template edit. Several hooks set other observed
 * properties, so their hooks run in turn. Active drawing kind and active chart tool exclude each
 * other: setting one to a value clears the other, and the cleared side's hook only reacts to a
 * non-null value, so the chain stops there.
 */
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Exceptions;
using CYRINO.App.Controls;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using DrabeTia.Validation.Contracts;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ILinkable, ITickerTitled, ITickerDropTarget, IWidgetSources
{
    partial void OnBarStyleChanged(ChartBarStyle oldValue, ChartBarStyle newValue)
    {
        OnFootprintBarStyleChanged(oldValue, newValue);
        // Bars are rebuilt when leaving or entering a transformed style, because the bars shown in
        // either of those styles need rebuilding.
        if (ChartBarStyleHelpers.IsTransformed(oldValue) || ChartBarStyleHelpers.IsTransformed(newValue))
        {
            RebuildStyledBars();
        }

        _status.Rebuild();
    }

    partial void OnSelectedTimeframeChanged(TimeframeOption value)
    {
        // The flag is set before reloading so the view is reset once the new timeframe's bars
        // arrive.
        _resetViewOnLoad = true;
        ReloadUnlessApplyingTemplate();
        OnTemplateSettingsEdited();
    }

    partial void OnSelectedPeriodChanged(PeriodOption value)
    {
        // When the loaded bars already cover the new period, the view resets at once. Otherwise a
        // reload is needed, and the reset waits for it.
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
        // A non-continuation (a different series, not an extension) strips existing plots so stale
        // lines never sit over new bars until ScheduleIndicators recomputes them.
        if (!IsContinuation(oldValue, newValue))
        {
            IndicatorResults = [.. IndicatorResults.Select(IndicatorChartHelpers.WithoutPlots)];
        }
        ScheduleIndicators();
        RefreshTools();
        UpdateEconomicEvents();
        // Once the newest bar reaches the period end, the period is re-applied to the updated
        // bars.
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
        // All is true for an empty list, so an empty drawing list clears the selection too. A
        // drawing that still exists but is hidden also clears it.
        if (selectedId is not null && value.All(x => x.Id != selectedId || x.IsHidden))
        {
            SelectedDrawingId = null;
        }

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
        // RefreshSelectedDrawing runs before the early return, so entering drawing mode still
        // refreshes it.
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
        // Only tool items carry a kind to highlight. Other entries in the list are left alone.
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
            // Clearing ActiveTool runs its hook with null, which leaves ActiveDrawingKind
            // untouched.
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

    partial void OnDrawingsLockedChanged(bool value)
    {
        // A locked drawing can't be edited, so any selection is dropped.
        if (value)
        {
            SelectedDrawingId = null;
        }

        RefreshSelectedDrawing();
        RefreshDrawingActions();
    }

    partial void OnDrawingsHiddenChanged(bool value)
    {
        // Hidden drawings can't stay selected.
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
        // Economic events count as a data source, so listeners re-read the sources.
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
        // The flag marks programmatic quantity sets. Only a user edit binds the typed quantity to
        // the current contract.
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
            // Hiding the toolbox leaves no tool active that the user can no longer see.
            ActiveTool = null;
        }
    }

    partial void OnActiveToolChanged(ChartTool? value)
    {
        foreach (var item in Tools)
        {
            item.IsActive = item.Tool == value;
        }

        // A chosen tool clears the drawing kind. A null tool does not, which keeps the two hooks
        // from clearing each other.
        if (value.HasValue)
        {
            ActiveDrawingKind = null;
        }
    }
}
