using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Validation.Contracts;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.ChartTemplates;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.ChartTemplates;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel
{
    #region Annotations

    [ObservableProperty]
    public partial bool ShowToolbox { get; set; } = true;

    /// <summary>
    /// The list of tools themselves — the source to bind a toolbox to.
    /// </summary>
    public IReadOnlyList<ChartToolItem> Tools =>
        field ??= CreateTools();

    /// <summary>
    /// The tool the chart's next press acts as; pressing the active tool
    /// again, pressing Esc, or a full use puts it away.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPlacingAlert))]
    public partial ChartTool? ActiveTool { get; set; }

    public bool IsPlacingAlert =>
        ActiveTool == ChartTool.Alert;

    [RelayCommand]
    public void ToggleToolbox() =>
        ShowToolbox = !ShowToolbox;

    /// <summary>
    /// Makes a tool active, or puts it away if it is the one already in use
    /// or it is unusable right now.
    /// </summary>
    [RelayCommand]
    public void SelectTool(ChartToolItem item)
    {
        if (item is null)
            return;

        // Selecting the active tool again, or one that is unusable now, leaves no tool active.
        ActiveTool = ActiveTool != item.Tool && CanUseTool(item.Tool)
            ? item.Tool
            : null;
    }

    /// <summary>
    /// Arms (or disarms) the Alert tool — the window's key shortcut.
    /// </summary>
    public void ToggleAlertTool()
    {
        // FirstOrDefault can yield null; SelectTool ignores a null item.
        ChartToolItem item = Tools.FirstOrDefault(x => x.Tool == ChartTool.Alert);

        SelectTool(item);
    }

    /// <summary>
    /// Puts the active tool away; returns if there was one.
    /// </summary>
    public bool CancelTool()
    {
        if (ActiveTool.HasValue)
        {
            ActiveTool = null;
            return true;
        }

        // Esc falls through to the drawing tools only when no annotation tool was active.
        return CancelDrawingTool();
    }

    /// <summary>
    /// The chart asking where the placing alert goes — null when the click
    /// hit no price (outside the chart or a non-linear scale).
    /// </summary>
    public void PlaceAlert(double? price)
    {
        if (!IsPlacingAlert)
            return;

        // The tool is cleared before adding, so a single click places exactly one alert.
        ActiveTool = null;
        AddAlert(price);
    }

    /// <summary>
    /// The tools track the same gates annotations do.
    /// </summary>
    private void RefreshTools()
    {
        foreach (ChartToolItem item in Tools)
        {
            item.IsEnabled = CanUseTool(item.Tool);
        }

        // An active tool whose gate has closed is put away as well as greyed out.
        if (ActiveTool is { } active && !CanUseTool(active))
        {
            ActiveTool = null;
        }

        RefreshDrawingTools();
    }

    /// <summary>
    /// Whether a tool can be used right now.
    /// </summary>
    private bool CanUseTool(ChartTool tool) =>
        tool switch
        {
            ChartTool.Alert => CanAddAlert,
            _               => false
        };

    private List<ChartToolItem> CreateTools()
    {
        List<ChartToolItem> tools =
        [
            new(this, ChartTool.Alert, "Alert", "Add a price alert: click the chart at its price (Esc cancels)",
                AlertToolIcon)
        ];

        foreach (ChartToolItem item in tools)
        {
            item.IsEnabled = CanUseTool(item.Tool);
        }

        return tools;
    }

    #endregion

    #region Bar filtering

    /// <summary>
    /// Propagated to the live cache first (which rebuilds when wanted), so
    /// the re-read shows prints appearing and disappearing as the flag moves.
    /// </summary>
    partial void OnFilterBadPrintsChanged(bool value)
    {
        if (_live is not null)
        {
            // The live cache takes the flag before the bars are re-read, so the re-read already
            // reflects it.
            _live.FilterBadPrints = value;
        }

        UpdateShownBars();
        ScheduleIndicators();
        // Part of the template settings, so a followed chart schedules a save.
        OnTemplateSettingsEdited();
    }

    #endregion

    #region Template follow

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAppliedTemplate))]
    [NotifyPropertyChangedFor(nameof(FollowStatus))]
    [NotifyPropertyChangedFor(nameof(FollowPrompt))]
    public partial string AppliedTemplateName { get; private set; }

    public bool HasAppliedTemplate =>
        AppliedTemplateName is { };

    [ObservableProperty]
    public partial bool FollowTemplate { get; private set; }

    [ObservableProperty]
    public partial bool IsConfirmingFollow { get; private set; }

    public string FollowStatus =>
        AppliedTemplateName ?? "No template";

    public string FollowPrompt =>
        $"This chart uses an outdated version of template \"{AppliedTemplateName}\". Following it first updates the chart to the latest version.";

    [RelayCommand]
    public void ToggleFollowTemplate()
    {
        IsConfirmingFollow = false;

        if (FollowTemplate)
        {
            StopFollowingTemplate();

            return;
        }

        ChartTemplateDto template = GetAppliedTemplate();

        if (template is null)
            return;

        // Following a chart that already matches starts at once; a diverged chart first asks,
        // because following overwrites it with the template.
        if (ChartTemplateHelpers.Matches(template.Settings, GetTemplateSettings()))
        {
            FollowTemplate = true;
        }
        else
        {
            IsConfirmingFollow = true;
        }
    }

    [RelayCommand]
    public void ConfirmFollow()
    {
        IsConfirmingFollow = false;

        ChartTemplateDto template = GetAppliedTemplate();

        if (template is null)
            return;

        // Applied before FollowTemplate is set, so the edits made by applying do not start a save
        // back to the template.
        ApplyTemplateSettings(template.Settings);
        FollowTemplate = true;
    }

    [RelayCommand]
    public void CancelFollow() =>
        IsConfirmingFollow = false;

    /// <summary>
    /// Writes an edited followed chart. A change that lost the template rather
    /// than editing it has already stopped following by the save, and is
    /// dropped.
    /// </summary>
    public void SaveFollowedTemplate()
    {
        // Stopped first so a save triggered directly does not run a second time when the timer
        // fires.
        _templateSaveTimer.Stop();

        if (!FollowTemplate || GetAppliedTemplate() is not { } template)
            return;

        ChartTemplateSettingsDto settings = GetTemplateSettings();

        // Nothing is written when the template already holds these settings, which avoids a round
        // trip that would come back through OnTemplateSaved.
        if (ChartTemplateHelpers.IsUpToDate(template.Settings, settings))
            return;

        try
        {
            // The chart's settings are merged over the stored ones rather than replacing them, so
            // fields the chart does not carry survive.
            _chartTemplateManager.UpdateSettings(
                new UpdateChartTemplateSettingsRequest
                {
                    Id       = template.Id,
                    Settings = ChartTemplateHelpers.Merge(template.Settings, settings)
                });
        }
        catch (Exception error)
        {
            string message = error.ToUserMessage();

            ShowTemplateError(message);
            _messageLogManager.Add(
                MessageSeverity.Warning,
                "Chart",
                $"{Title}: template {template.Name} not saved ({message})",
                error);
        }
    }

    /// <summary>
    /// Persists any debounced edit now — the timer would otherwise save it
    /// after the change that flushed it (moving to another template, dropping
    /// the one followed).
    /// </summary>
    private void FlushTemplateSave()
    {
        if (_templateSaveTimer.IsEnabled)
        {
            SaveFollowedTemplate();
        }
    }

    private void StopFollowingTemplate()
    {
        // A pending edit is written before following stops; after FollowTemplate is false the save
        // would drop it.
        FlushTemplateSave();

        IsConfirmingFollow = false;
        FollowTemplate     = false;
    }

    /// <summary>
    /// Starts or restarts the debounced save once an edit has finished
    /// applying — so a drag or a typed number saves once, not per step.
    /// </summary>
    private void OnTemplateSettingsEdited()
    {
        // Edits caused by applying a template, edits to an unfollowed chart, and edits after
        // disposal never start a save.
        if (_applyingTemplate || !FollowTemplate || _disposed)
            return;

        // Stop then Start restarts the interval, so each further edit pushes the save back.
        _templateSaveTimer.Stop();
        _templateSaveTimer.Start();
    }

    /// <summary>
    /// Takes a saved template: renames the chart's, and applies its settings
    /// if it is followed.
    /// </summary>
    private void OnTemplateSaved(ChartTemplateDto template)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            // Re-entered on the UI thread, since the handler may fire from whichever thread saved
            // the template and everything below touches bound properties.
            Dispatcher.UIThread.Post(() => OnTemplateSaved(template));

            return;
        }

        // A save of some other template, or one arriving after disposal, must not rename or
        // rewrite this chart.
        if (_disposed || template.Id != _templateId)
            return;

        AppliedTemplateName = template.Name;

        // A followed chart already matching the saved settings has nothing to apply; an unfollowed
        // one only takes the new name.
        if (!FollowTemplate ||
            ChartTemplateHelpers.Matches(template.Settings, GetTemplateSettings()))
            return;

        // Stopped before applying so a pending debounced save cannot write this chart's older
        // settings back over the version just saved.
        _templateSaveTimer.Stop();
        ApplyTemplateSettings(template.Settings);
    }

    /// <summary>
    /// The template the chart follows, dropping the reference — stopping
    /// FollowTemplate — when the template is gone.
    /// </summary>
    private ChartTemplateDto GetAppliedTemplate()
    {
        if (_templateId is null)
            return null;

        ChartTemplateDto template = _chartTemplateManager.GetTemplate(_templateId);

        // Called even on a hit, so a renamed template updates the shown name; on a miss it clears
        // the id and stops following.
        SetAppliedTemplate(template);

        if (template is null)
        {
            ShowTemplateError(ChartTemplateValidationCodes.NotFound.GetValidationMessage());
        }

        return template;
    }

    /// <summary>
    /// Names the template the chart shows — and drops FollowTemplate with a
    /// template that is gone (or none).
    /// </summary>
    private void SetAppliedTemplate(ChartTemplateDto template)
    {
        // The id and name are set together, so HasAppliedTemplate and _templateId never disagree.
        _templateId       = template?.Id;
        AppliedTemplateName = template?.Name;

        if (template is not null)
            return;

        // With no template there is nothing to save to, so any pending save and confirmation are
        // dropped along with following.
        _templateSaveTimer.Stop();

        IsConfirmingFollow = false;
        FollowTemplate     = false;
    }

    /// <summary>
    /// Reads the chart's template off its placement — applying the settings
    /// too when it is followed.
    /// </summary>
    private void LoadTemplateState(WidgetPlacementDto placement)
    {
        ChartTemplateDto template = placement.ChartTemplateId is { } id
            ? _chartTemplateManager.GetTemplate(id)
            : null;

        SetAppliedTemplate(template);

        // Settings are applied only for a followed chart; otherwise the chart keeps its own saved
        // state and just shows the name.
        if (template is null || !placement.ChartFollowTemplate)
            return;

        ApplyTemplateSettings(template.Settings);
        FollowTemplate = true;
    }

    #endregion

    #region Templates

    public ObservableCollection<ChartTemplateItemViewModel> Templates { get; } = new();

    public bool HasTemplates =>
        Templates.Count > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OverwritePrompt))]
    public partial string NewTemplateName { get; set; }

    [ObservableProperty]
    public partial bool IsConfirmingOverwrite { get; set; }

    public string OverwritePrompt =>
        $"Replace {NewTemplateName?.Trim()}?";

    [ObservableProperty]
    public partial string TemplateMessage { get; set; }

    [ObservableProperty]
    public partial bool IsTemplateMessageError { get; set; }

    public void RefreshTemplates()
    {
        IsConfirmingOverwrite = false;
        IsConfirmingFollow    = false;
        TemplateMessage = null;

        LoadTemplates();
    }

    public ChartTemplateSettingsDto GetTemplateSettings() =>
        new()
        {
            Timeframe            = SelectedTimeframe.Value,
            Period               = SelectedPeriod.Value,
            RightMargin          = RightMargin,
            Indicators           = _indicators.ToList(),
            ShowEconomicEvents   = ShowEconomicEvents,
            UseRegularTradingHours = UseRegularTradingHours,
            ShowPreviousClose    = ShowPreviousClose,
            FilterBadPrints      = FilterBadPrints
        };

    [RelayCommand]
    public void SaveTemplate()
    {
        string name = NewTemplateName ?? string.Empty;

        // An unused name saves straight away; an existing one waits for ConfirmOverwrite.
        if (_chartTemplateManager.FindByName(name) is null)
        {
            Save(overwrite: false);

            return;
        }

        TemplateMessage = null;

        IsConfirmingOverwrite = true;
    }

    [RelayCommand]
    public void ConfirmOverwrite() =>
        Save(overwrite: true);

    [RelayCommand]
    public void CancelOverwrite() =>
        IsConfirmingOverwrite = false;

    private void Save(bool overwrite)
    {
        IsConfirmingOverwrite = false;

        // The followed template's pending edit is written first, since the save below moves the
        // chart to another template.
        FlushTemplateSave();

        ChartTemplateDto saved = null;

        if (!RunTemplateChange(() =>
            {
                saved = _chartTemplateManager.Save(
                    new SaveChartTemplateRequest
                    {
                        Name      = NewTemplateName ?? string.Empty,
                        Settings  = GetTemplateSettings(),
                        Overwrite = overwrite
                    });
            }))
        {
            return;
        }

        // The chart now shows the template just saved; following is left unchanged.
        SetAppliedTemplate(saved);

        // Reported before the name field is cleared, which the message reads from.
        ShowTemplateResult($"Saved {NewTemplateName?.Trim()}");

        NewTemplateName = null;

        LoadTemplates();
    }

    public void ApplyTemplate(string id)
    {
        ChartTemplateDto template = _chartTemplateManager.GetTemplate(id);

        // A template that has vanished refreshes the list instead of applying.
        if (template is null)
        {
            LoadTemplates();

            return;
        }

        // Flushed before applying so the pending edit goes to the template it was made against.
        FlushTemplateSave();

        ApplyTemplateSettings(template.Settings);

        // Set after applying, so a flush or save during the apply still targets the previous
        // template.
        SetAppliedTemplate(template);
    }

    private void ApplyTemplateSettings(ChartTemplateSettingsDto settings)
    {
        // Both flags are set before any setter runs: each setter's edit hook and reload request
        // see them and defer, so a template with several changes saves nothing and reads once.
        _applyingTemplate  = true;
        _reloadAfterTemplate = false;

        try
        {
            if (settings.Timeframe is { } timeframe)
                SetTimeframe(timeframe);

            if (settings.Period is { } period)
                SetPeriod(period);

            if (settings.RightMargin is { } rightMargin)
                RightMargin = Math.Max(0, rightMargin);

            if (settings.Indicators is { } indicators)
            {
                _indicators = ChartTemplateHelpers.CopyIndicators(indicators);
                // Old results are cleared because they belong to the replaced indicator list and
                // would otherwise show until the recalculation finishes.
                IndicatorResults = System.Array.Empty<IndicatorResultDto>();

                OnIndicatorsEdited();
            }

            if (settings.ShowEconomicEvents is { } showEconomicEvents)
                ShowEconomicEvents = showEconomicEvents;

            if (settings.UseRegularTradingHours is { } useRegularTradingHours)
                UseRegularTradingHours = useRegularTradingHours;

            if (settings.ShowPreviousClose is { } showPreviousClose)
                ShowPreviousClose = showPreviousClose;

            if (settings.FilterBadPrints is { } filterBadPrints)
                FilterBadPrints = filterBadPrints;
        }
        finally
        {
            // Cleared in finally so a throwing setter cannot leave later edits permanently ignored
            // by the debounced save.
            _applyingTemplate = false;
        }

        // The reload runs after the flag is cleared, and only if some setter asked for one while
        // the template was applying.
        if (_reloadAfterTemplate)
        {
            Reload();
        }
    }

    /// <summary>
    /// A settings change that needs a read — deferred until the template
    /// finishes applying, so however many the template ships with, the chart
    /// reads once at its end.
    /// </summary>
    private void ReloadUnlessApplyingTemplate()
    {
        if (_applyingTemplate)
        {
            _reloadAfterTemplate = true;

            return;
        }

        Reload();
    }

    [RelayCommand]
    private void ToggleDefaultTemplate(ChartTemplateItemViewModel item)
    {
        // Toggling the current default clears it; any other item becomes the default.
        if (RunTemplateChange(() => _chartTemplateManager.SetDefault(
                item.IsDefault
                    ? null
                    : item.Id)))
        {
            LoadTemplates();
        }
    }

    [RelayCommand]
    private void BeginRenameTemplate(ChartTemplateItemViewModel item)
    {
        // Only one row at a time may be renaming or confirming a delete.
        foreach (ChartTemplateItemViewModel other in Templates)
        {
            other.IsConfirmingDelete = false;
            other.IsRenaming         = false;
        }

        item.RenameText  = item.Name;
        item.IsRenaming  = true;
    }

    [RelayCommand]
    private void CommitRenameTemplate(ChartTemplateItemViewModel item)
    {
        if (!item.IsRenaming)
            return;

        item.IsRenaming = false;

        // A name unchanged apart from surrounding spaces is not sent as a rename.
        if (item.RenameText.Trim() == item.Name)
            return;

        if (RunTemplateChange(
                () => _chartTemplateManager.Rename(
                    new RenameChartTemplateRequest
                    {
                        Id   = item.Id,
                        Name = item.RenameText
                    })))
        {
            LoadTemplates();
        }
        else
        {
            // Keep the text being edited so the error can be fixed and retried.
            item.IsRenaming = true;
        }
    }

    [RelayCommand]
    private void CancelRenameTemplate(ChartTemplateItemViewModel item)
    {
        item.IsRenaming      = false;
        TemplateMessage      = null;
    }

    [RelayCommand]
    private void AskDeleteTemplate(ChartTemplateItemViewModel item)
    {
        // Only one row at a time may be renaming or confirming a delete.
        foreach (ChartTemplateItemViewModel other in Templates)
        {
            other.IsConfirmingDelete = false;
            other.IsRenaming         = false;
        }

        item.IsConfirmingDelete = true;
    }

    [RelayCommand]
    private void ConfirmDeleteTemplate(ChartTemplateItemViewModel item)
    {
        RunTemplateChange(() => _chartTemplateManager.Delete(item.Id));

        // Reloaded even when the delete failed.
        LoadTemplates();
    }

    [RelayCommand]
    private void CancelDeleteTemplate(ChartTemplateItemViewModel item) =>
        item.IsConfirmingDelete = false;

    #endregion

    #region Template exchange

    public string ExportTemplates(string id) =>
        _chartTemplateManager.Export(
            id is null
                ? null
                : [id]);

    public string GetTemplateFileName(string id) =>
        ChartTemplateHelpers.GetFileName(
            id is not null && _chartTemplateManager.GetTemplate(id) is { } template
                ? template.Name
                : "chart-templates");

    public void OnTemplatesExported(string fileName, int count, Exception error = null)
    {
        if (error is not null)
        {
            ShowTemplateError(error.ToUserMessage(), error);

            return;
        }

        ShowTemplateResult(
            count == 1
                ? $"Exported to {fileName}"
                : $"Exported {count} templates to {fileName}");
    }

    public void ImportTemplates(string json)
    {
        // Starts empty so the result is defined even though it is only read on success.
        IReadOnlyList<ChartTemplateDto> imported = System.Array.Empty<ChartTemplateDto>();

        if (!RunTemplateChange(
                () => imported = _chartTemplateManager.Import(json)))
        {
            return;
        }

        LoadTemplates();

        ShowTemplateResult(
            imported.Count == 1
                ? $"Imported {imported[0].Name}"
                : $"Imported {imported.Count} templates");
    }

    public void ShowTemplateError(string message, Exception error = null)
    {
        if (error is not null)
        {
            LogHelpers.LogCaught(Logger, error, LogLevel.Warning, nameof(ShowTemplateError));
        }

        TemplateMessage          = message;
        IsTemplateMessageError   = true;
    }

    private void ShowTemplateResult(string message)
    {
        TemplateMessage        = message;
        IsTemplateMessageError = false;
    }

    /// <summary>
    /// Runs a template change, reporting a failure instead of letting it throw
    /// into the UI.
    /// </summary>
    private bool RunTemplateChange(Action change)
    {
        try
        {
            change();

            // Success clears any earlier error shown for a previous attempt.
            TemplateMessage = null;

            return true;
        }
        catch (Exception error)
        {
            LogHelpers.LogCaught(Logger, error, LogLevel.Warning, nameof(RunTemplateChange));

            ShowTemplateError(error.ToUserMessage());

            return false;
        }
    }

    private void LoadTemplates()
    {
        // Rows are rebuilt from the manager, so any rename or delete in progress is discarded.
        Templates.Clear();

        IReadOnlyList<ChartTemplateDto> templates = _chartTemplateManager.GetTemplates();

        foreach (ChartTemplateDto template in templates)
        {
            Templates.Add(new ChartTemplateItemViewModel(this, template));
        }

        OnPropertyChanged(nameof(HasTemplates));

        // The applied template is re-resolved so a rename shows and a deleted one stops following.
        if (_templateId is not null)
        {
            SetAppliedTemplate(templates.FirstOrDefault(x => x.Id == _templateId));
        }
    }

    #endregion
}
