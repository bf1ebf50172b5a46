/*
 * Lets the user restyle, lock, hide, copy and duplicate chart drawings, edit Fibonacci levels,
 * choose the widget's data sources, load economic events and start or stop the footprint feed.
 * Most drawing commands read SelectedDrawing, build an UpdateChartDrawingPropertiesRequest and
 * pass it to UpdateSelectedDrawing. That method calls the drawing manager, shows a rejected
 * request in ErrorMessage and reloads Drawings in every case. Fib editing uses FibLevelItems as a
 * buffer: BeginEditFibLevels fills it, the add, remove and reset commands change it, and nothing
 * reaches the manager until ApplyFibLevels. Economic events and footprint data each keep their own
 * cancellation source, which is cancelled and disposed before it is replaced or cleared.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.ChartDrawings;
using DrabeTia.Exceptions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace CYRINO.App.Widgets.Chart;

/// <summary>The charting widget: one instrument, its candles, and how they're drawn.</summary>
public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, IWidgetSources
{
    /// <summary>
    /// Built once on first read through the field-backed getter. There is one option per
    /// ChartDrawingLineStyle value, each with width 2 and bound to the line-style command.
    /// RefreshSelectedDrawing flags the option that matches the selection.
    /// </summary>
    public IReadOnlyList<ChartDrawingLineOption> DrawingLineStyles => field ??=
        [.. Enum.GetValues<ChartDrawingLineStyle>()
            .Select(x => new ChartDrawingLineOption(x.ToString(), 2, x, SetSelectedDrawingLineStyleCommand))];

    /// <summary>
    /// Edit buffer for the Fib dialog; changes here do nothing to the drawing until ApplyFibLevels
    /// sends them.
    /// </summary>
    public ObservableCollection<ChartFibLevelItem> FibLevelItems { get; } = [];

    [ObservableProperty]
    public partial string? NewFibLevelText { get; set; }

    [ObservableProperty]
    public partial string? FibLevelsError { get; set; }

    [RelayCommand]
    public void SetSelectedDrawingColor(string color)
    {
        // A null color from the command parameter is ignored, so the current color stays.
        if (SelectedDrawing is not { } selectedDrawing || color is null)
        {
            return;
        }

        UpdateSelectedDrawing(new UpdateChartDrawingPropertiesRequest
        {
            Id = selectedDrawing.Id,
            Style = WithStyle(selectedDrawing.Style, color: color)
        });
    }

    [RelayCommand]
    public void ApplySelectedDrawingColorText()
    {
        if (SelectedDrawing is not { } selectedDrawing ||
            string.IsNullOrWhiteSpace(SelectedDrawingColorText))
        {
            return;
        }

        // The typed text is trimmed but otherwise sent as entered; if the manager rejects it, the
        // message lands in ErrorMessage.
        UpdateSelectedDrawing(new UpdateChartDrawingPropertiesRequest
        {
            Id = selectedDrawing.Id,
            Style = WithStyle(selectedDrawing.Style, color: SelectedDrawingColorText.Trim())
        });
    }

    [RelayCommand]
    public void SetSelectedDrawingLineWidth(ChartDrawingLineOption option)
    {
        if (option is null || SelectedDrawing is not { } selectedDrawing)
        {
            return;
        }

        UpdateSelectedDrawing(new UpdateChartDrawingPropertiesRequest
        {
            Id = selectedDrawing.Id,
            Style = WithStyle(selectedDrawing.Style, width: option.Width)
        });
    }

    [RelayCommand]
    public void SetSelectedDrawingLineStyle(ChartDrawingLineOption option)
    {
        if (option is null || SelectedDrawing is not { } selectedDrawing)
        {
            return;
        }

        var request = new UpdateChartDrawingPropertiesRequest { Id = selectedDrawing.Id };

        request.Style = WithStyle(selectedDrawing.Style, lineStyle: option.LineStyle);

        UpdateSelectedDrawing(request);
    }

    [RelayCommand]
    public void ToggleSelectedDrawingLocked()
    {
        if (SelectedDrawing is not { } drawing)
        {
            return;
        }

        // The new value is the opposite of the lock state in the current SelectedDrawing snapshot.
        UpdateSelectedDrawing(new UpdateChartDrawingPropertiesRequest
        {
            Id = drawing.Id,
            IsLocked = !drawing.IsLocked
        });
    }

    [RelayCommand]
    public void HideSelectedDrawing()
    {
        if (SelectedDrawing is not { } drawing)
        {
            return;
        }

        UpdateSelectedDrawing(new UpdateChartDrawingPropertiesRequest { Id = drawing.Id, IsHidden = true });
    }

    [RelayCommand]
    public void ShowHiddenDrawings()
    {
        // The hidden flag is cleared even with no contract. Drawings are reloaded only when
        // ShowHidden returns a count above zero.
        DrawingsHidden = false;

        if (_contract is { } contract &&
            _chartDrawingManager.ShowHidden(contract.GetInstrumentId()) > 0)
        {
            LoadDrawings();
        }
    }

    [RelayCommand]
    public void CopySelectedDrawing()
    {
        if (SelectedDrawing is { } drawing)
        {
            _drawingClipboard.Drawing = drawing;
        }
    }

    /// <summary>
    /// Pasting needs both a drawing on the clipboard and a state where CanDraw is true.
    /// </summary>
    public bool CanPasteDrawing => _drawingClipboard.Drawing is not null && CanDraw;

    /// <summary>
    /// Adds a copy of the copied drawing to the active instrument,
    /// shifted along the price by <paramref name="priceShift"/>.
    /// </summary>
    public ChartDrawingDto? PasteDrawing(double priceShift)
    {
        if (_drawingClipboard.Drawing is not { } source)
        {
            return null;
        }

        // A null from AddCopy means no contract, drawing disabled or a rejected create; the
        // clipboard then keeps its old drawing.
        if (AddCopy(source, priceShift) is not { } drawing)
        {
            return null;
        }

        // Later pastes chain off the new drawing.
        _drawingClipboard.Drawing = drawing;
        return drawing;
    }

    /// <summary>Adds a copy of the selected drawing, shifted along the price by <paramref name="priceShift"/>.</summary>
    public ChartDrawingDto? DuplicateSelectedDrawing(double priceShift)
    {
        return SelectedDrawing is { } drawing ? AddCopy(drawing, priceShift) : null;
    }

    /// <summary>
    /// Creates the copy on the current contract from the source's kind, text and style, with its
    /// points run through OffsetPoints. Fib levels are copied only for Fib kinds. SelectedTimeframe
    /// is assumed non-null here, since the null-forgiving operator throws if it has no value. On
    /// success the new drawing becomes the selection.
    /// </summary>
    private ChartDrawingDto? AddCopy(ChartDrawingDto source, double priceShift)
    {
        if (_contract is not { } contract || !CanDraw)
        {
            return null;
        }

        // Clears any active drawing tool so the copy isn't followed by tool input.
        ActiveDrawingKind = null;

        try
        {
            var created = _chartDrawingManager.Create(new CreateChartDrawingRequest
            {
                Broker = contract.Broker,
                InstrumentKey = contract.InstrumentKey,
                ConId = contract.ConId,
                Kind = source.Kind,
                Points = ChartDrawingHelpers.OffsetPoints(
                    source.Points, Bars, SelectedTimeframe!.Value.GetBarLength(), 3, priceShift),
                Text = source.Text,
                Style = source.Style,
                FibLevels = source.Kind.IsFib() ? source.FibLevels : null
            });

            // Reload before setting the id so that a lookup of that id in Drawings, as
            // RefreshSelectedDrawing does, finds the new drawing.
            LoadDrawings();
            SelectedDrawingId = created.Id;
            return created;
        }
        catch (DrabeTiaBadRequestException ex)
        {
            Logger.LogCaught(ex, LogLevel.Information, nameof(AddCopy));
            ErrorMessage = ex.ToUserMessage();
            return null;
        }
    }

    [RelayCommand]
    public void BeginEditFibLevels()
    {
        // The buffer and messages are reset before the kind check, so a non-Fib selection opens an
        // empty editor.
        FibLevelItems.Clear();
        FibLevelsError = null;
        NewFibLevelText = null;

        if (SelectedDrawing is not { } drawing || !drawing.Kind.IsFib())
        {
            return;
        }

        foreach (var level in drawing.FibLevels)
        {
            FibLevelItems.Add(ToItem(level));
        }
    }

    [RelayCommand]
    public void AddFibLevel()
    {
        // On a parse failure the typed text is left in place so the user can correct it.
        if (!ChartDrawingHelpers.TryParseFibLevel(NewFibLevelText, out var value))
        {
            FibLevelsError = "Type a level, like 0.65 or 65%.";
            return;
        }

        // Keep the list sorted from the lowest level up.
        var index = FibLevelItems.TakeWhile(x => !ChartDrawingHelpers.TryParseFibLevel(x.ValueText, out var existing) || existing < value).Count();
        // New levels start visible with no color of their own.
        FibLevelItems.Insert(index, new ChartFibLevelItem(this, FormatLevel(value), true, null));
        NewFibLevelText = null;
        FibLevelsError = null;
    }

    [RelayCommand]
    public void RemoveFibLevel(ChartFibLevelItem item)
    {
        if (item is not null)
        {
            FibLevelItems.Remove(item);
        }
    }

    [RelayCommand]
    public void ResetFibLevels()
    {
        if (SelectedDrawing is not { } drawing)
        {
            return;
        }

        // Fills the buffer with the defaults for the drawing's kind. These are only sent when
        // ApplyFibLevels runs.
        FibLevelItems.Clear();

        foreach (var level in ChartDrawingHelpers.GetDefaultFibLevels(drawing.Kind))
        {
            FibLevelItems.Add(ToItem(level));
        }

        FibLevelsError = null;
    }

    /// <summary>
    /// Every item must parse before anything is sent; the first bad one sets FibLevelsError and
    /// returns false without a request or reload. An empty buffer sends an empty list. Once the
    /// request is made, Drawings is reloaded whether it succeeds or is rejected.
    /// </summary>
    public bool ApplyFibLevels()
    {
        if (SelectedDrawing is not { } drawing)
        {
            return false;
        }

        var levels = new List<ChartDrawingFibLevelDto>();

        foreach (var item in FibLevelItems)
        {
            if (!ChartDrawingHelpers.TryParseFibLevel(item.ValueText, out var value))
            {
                FibLevelsError = $"\"{item.ValueText}\" isn't a level.";
                return false;
            }

            levels.Add(new ChartDrawingFibLevelDto
            {
                Value = value,
                IsVisible = item.IsVisible,
                Color = item.SelectedColor.Hex
            });
        }

        try
        {
            _chartDrawingManager.UpdateProperties(new UpdateChartDrawingPropertiesRequest
            {
                Id = drawing.Id,
                FibLevels = levels
            });

            FibLevelsError = null;
            return true;
        }
        catch (DrabeTiaBadRequestException ex)
        {
            Logger.LogCaught(ex, LogLevel.Information, nameof(ApplyFibLevels));
            FibLevelsError = ex.ToUserMessage();
            return false;
        }
        finally
        {
            LoadDrawings();
        }
    }

    [RelayCommand]
    private void ApplyFibLevelsEdit()
    {
        // Command wrapper for the view; the success flag is dropped, and any error shows through
        // FibLevelsError.
        ApplyFibLevels();
    }

    private ChartFibLevelItem ToItem(ChartDrawingFibLevelDto level)
    {
        return new ChartFibLevelItem(this, FormatLevel(level.Value), level.IsVisible, level.Color);
    }

    private static string FormatLevel(double value)
    {
        // Up to four decimals with trailing zeros dropped, using the invariant culture, so 0.61803
        // becomes "0.618" and 0.5 becomes "0.5" on any locale.
        return value.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns a new style DTO: each argument left null keeps the value from the given style, so
    /// one command changes one field.
    /// </summary>
    private static ChartDrawingStyleDto WithStyle(
        ChartDrawingStyleDto style,
        string? color = null,
        double? width = null,
        ChartDrawingLineStyle? lineStyle = null)
    {
        return new ChartDrawingStyleDto
        {
            Color = color ?? style.Color,
            LineWidth = width ?? style.LineWidth,
            LineStyle = lineStyle ?? style.LineStyle
        };
    }

    private void UpdateSelectedDrawing(UpdateChartDrawingPropertiesRequest request)
    {
        try
        {
            // A rejected update is shown in ErrorMessage. Drawings are reloaded even then, so the
            // view matches the manager's state.
            _chartDrawingManager.UpdateProperties(request);
        }
        catch (DrabeTiaBadRequestException ex)
        {
            Logger.LogCaught(ex, LogLevel.Information, nameof(UpdateSelectedDrawing));
            ErrorMessage = ex.ToUserMessage();
        }
        finally
        {
            LoadDrawings();
        }
    }

    private void RefreshSelectedDrawing()
    {
        // Resolves the stored id against the freshly loaded Drawings; if the drawing is gone, the
        // selection becomes null.
        var selectedId = SelectedDrawingId;
        var selected = selectedId is null
            ? null
            : Drawings.FirstOrDefault(x => x.Id == selectedId);

        SelectedDrawing = selected;
        SelectedDrawingColorText = selected?.Style.Color;
        // The style bar shows only with a selection, drawing mode on, no active tool, and drawings
        // neither locked nor hidden.
        IsStyleBarVisible = selected is not null && IsDrawingMode && ActiveDrawingKind is null && !DrawingsLocked && !DrawingsHidden;

        foreach (var option in DrawingLineWidths)
        {
            // Widths match within 0.01, so 2 and 2.005 count as the same option.
            option.IsActive = selected is not null && Math.Abs(option.Width - selected.Style.LineWidth) < 0.01;
        }

        foreach (var option in DrawingLineStyles)
        {
            option.IsActive = selected is not null && option.LineStyle == selected.Style.LineStyle;
        }
    }

    [ObservableProperty] public partial bool ShowEconomicEvents { get; set; } = true;
    public IReadOnlyList<WidgetSourceDto> Sources =>
    [
        WidgetSourceHelpers.CreateBroker(ActiveBroker, IsConnected, isRequired: true),
        WidgetSourceHelpers.CreateNasdaqEconomicEvents()
    ];
    /// <summary>
    /// The broker id is always present; the economic feed id is added only while ShowEconomicEvents
    /// is on.
    /// </summary>
    public IReadOnlyCollection<string> SelectedSources =>
        !ShowEconomicEvents
            ? ["ibkr"]
            : ["ibkr", "nasdaq-economic"];

    /// <summary>Raised when this widget's sources change.</summary>
    public event Action? SourcesChanged;

    public void SetSourceSelected(string id, bool selected)
    {
        // Only the economic feed can be toggled; other ids, the required broker among them, are
        // ignored.
        if (id == "nasdaq-economic")
        {
            ShowEconomicEvents = selected;
        }
    }

    [ObservableProperty] public partial IReadOnlyList<ChartEconomicEventDto> EconomicEvents { get; private set; } = [];

    /// <summary>
    /// Stops and clears events when they are off or the chart isn't intraday. Otherwise it loads
    /// only when the range from the bars and current time differs from the last one, which prevents
    /// repeat fetches.
    /// </summary>
    private void UpdateEconomicEvents()
    {
        if (_disposed)
        {
            return;
        }

        if (!ShowEconomicEvents || !IsIntraday)
        {
            StopEconomicEvents();
            return;
        }

        if (!CanLoad)
        {
            return;
        }

        if (ChartEconomicEventHelpers.GetRange(Bars, _timeProvider.GetUtcNow()) is not { } range ||
            _economicRange == range)
        {
            return;
        }

        _economicRange = range;
        // The previous load is cancelled and disposed before its source is replaced. The new load
        // runs without being awaited.
        _economicLoad?.Cancel();
        _economicLoad?.Dispose();
        _economicLoad = new CancellationTokenSource();
        _ = LoadEconomicEventsAsync(range.From, range.To, _economicLoad.Token);
    }

    /// <summary>
    /// Acts only while a load is in flight. Clearing the range lets the next UpdateEconomicEvents
    /// start again, while loaded releases and shown events are kept.
    /// </summary>
    private void StopEconomicEventsLoad()
    {
        if (!_economicLoading)
        {
            return;
        }

        _economicLoad?.Cancel();
        _economicLoad?.Dispose();
        _economicLoad = null;
        _economicRange = null;
        _economicLoading = false;
    }

    /// <summary>
    /// Full reset: cancels any load, drops cached releases and shown events, and rebuilds the
    /// status text.
    /// </summary>
    private void StopEconomicEvents()
    {
        _economicLoad?.Cancel();
        _economicLoad?.Dispose();
        _economicLoad = null;
        _economicRange = null;
        _economicLoading = false;
        _economicReachedDay = null;
        _economicError = null;
        _economicReleases = [];
        EconomicEvents = [];
        _status.Rebuild();
    }

    private void OnEconomicEventsToggled()
    {
        if (_disposed || _economicRange is null)
        {
            return;
        }

        // Rebuilds from the cached releases with the store's IsShown filter, without fetching
        // again.
        EconomicEvents = ChartEconomicEventHelpers.BuildEvents(_economicReleases, _economicEventStore.IsShown);
    }

    private string GetEconomicEventsStatus()
    {
        if (_economicRange is not { } range)
        {
            // No range means nothing has been requested, so there is no status to show.
            return string.Empty;
        }

        return ChartEconomicEventHelpers.FormatStatus(
            _economicLoading,
            _economicReachedDay,
            _economicError,
            range.From,
            range.Complete);
    }

    [ObservableProperty] public partial ChartFootprint? Footprint { get; set; }
    [ObservableProperty] public partial int FootprintVersion { get; set; }
    [ObservableProperty] public partial double FootprintImbalanceRatio { get; set; }

    private void OnFootprintBarStyleChanged(
        CYRINO.Contracts.Enums.ChartBarStyle oldValue,
        CYRINO.Contracts.Enums.ChartBarStyle newValue)
    {
        var oldUses = oldValue.UsesTrades();
        var newUses = newValue.UsesTrades();

        // Starts only when switching from a style without trades to one that uses them. Moving
        // between two trade-based styles changes nothing.
        if (newUses && !oldUses)
        {
            StartFootprint();
        }
        else if (!newUses)
        {
            StopFootprint();
        }
    }

    private void StartFootprint()
    {
        // Needs finished loaded data, a live load token and a contract.
        if (IsLoading || _loaded is null || _load is null || _contract is not { } contract)
        {
            return;
        }

        // A live run supplies the token. When disconnected, the bar load token is used. When
        // connected without a live run, nothing starts.
        if (_liveRun is { } run)
        {
            _ = LoadFootprintAsync(CreateBarsRequest(contract), run.Token);
        }
        else if (!IsConnected)
        {
            _ = LoadFootprintAsync(CreateBarsRequest(contract), _load.Token);
        }
    }

    private void StopFootprint()
    {
        // Cancels the footprint load and disposes the current footprint before clearing the
        // request, paging and error state.
        _footprintLoad?.Cancel();
        _footprintLoad?.Dispose();
        _footprintLoad = null;

        _footprintRequest = null;
        _footprintPaging = null;
        Footprint?.Dispose();
        Footprint = null;
        _footprintLiveError = null;
        _footprintQuotesError = null;
        _footprintUnavailable = null;
    }
}
