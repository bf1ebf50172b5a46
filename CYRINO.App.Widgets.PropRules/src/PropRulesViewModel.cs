/*
 * Keeps a row per prop-rule account in step with the rule manager and runs an add, edit and delete
 * editor for those rules. Manager changes and display-time zone changes only set a flag. A
 * one-second dispatcher timer refreshes when that flag is set, or otherwise on every fifth tick,
 * so a burst of events becomes one refresh. Save and Delete refresh at once, and Dispose stops the
 * timer and unsubscribes both handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;

namespace CYRINO.App.Widgets.PropRules;

public partial class PropRulesViewModel : ViewModelBase, IDisposable
{
    public ObservableCollection<PropAccountRowViewModel> Accounts { get; } = [];
    public PropAccountEditorViewModel Editor { get; } = new();

    // Mirrors AccountStore's connected accounts.
    public ObservableCollection<string> ConnectedAccounts => _accountStore.Accounts;

    public static IReadOnlyList<PropChoice<Contracts.Enums.PropProgramme>> Programmes
        => PropAccountEditorViewModel.Programmes;
    public static IReadOnlyList<PropChoice<Contracts.Enums.PropAccountType>> AccountTypes
        => PropAccountEditorViewModel.AccountTypes;

    [ObservableProperty] private bool hasAccounts;
    [ObservableProperty] private bool isEditing;

    private const int TicksPerRefresh = 5;
    private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(1);

    private readonly IPropRuleManager _propRuleManager;
    private readonly AccountStore _accountStore;
    private readonly DisplayTimeStore _displayTime;
    private readonly Microsoft.Extensions.Logging.ILogger<PropRulesViewModel> _logger;
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// 1 once a change event has arrived since the last Refresh, else 0; OnChanged and Refresh
    /// change it through Interlocked.
    /// </summary>
    private int _dirty;
    /// <summary>
    /// Ticks since the last timer-driven refresh; it is reset whenever Tick refreshes.
    /// </summary>
    private int _ticks;

    public PropRulesViewModel(
        IPropRuleManager propRuleManager,
        AccountStore accountStore,
        DisplayTimeStore displayTime,
        Microsoft.Extensions.Logging.ILogger<PropRulesViewModel> logger)
    {
        _propRuleManager = propRuleManager;
        _accountStore = accountStore;
        _displayTime = displayTime;
        _logger = logger;

        propRuleManager.Changed += OnChanged;
        displayTime.ZoneChanged += OnChanged;
        // Both handlers are attached before this first Refresh, so an event raised during it still
        // marks the view dirty for a later tick.
        Refresh();

        _timer = new DispatcherTimer(TickInterval, DispatcherPriority.Background, (_, _) => Tick());
        _timer.Start();
    }

    public void Refresh()
    {
        // The flag is cleared before statuses are read, so a change that lands mid-refresh sets it
        // again and is caught on a later tick instead of being lost.
        Interlocked.Exchange(ref _dirty, 0);
        IReadOnlyList<Contracts.Dtos.PropRules.PropAccountStatusDto> statuses = _propRuleManager.GetStatuses();
        HashSet<string> keep = statuses.Select(x => x.Config.Account).ToHashSet(StringComparer.Ordinal);

        // Walks backwards so that RemoveAt does not shift rows that have not been checked yet.
        for (int i = Accounts.Count - 1; i >= 0; i--)
            if (!keep.Contains(Accounts[i].Account))
                Accounts.RemoveAt(i);

        for (int i = 0; i < statuses.Count; i++)
        {
            Contracts.Dtos.PropRules.PropAccountStatusDto status = statuses[i];
            PropAccountRowViewModel? row = Accounts.FirstOrDefault(x => x.Account == status.Config.Account);
            if (row == null)
            {
                row = new PropAccountRowViewModel(status.Config.Account);
                // Existing rows keep their places, and a new row goes in at its status index,
                // clamped to the count. For example, with two rows and i = 5, it is appended at
                // index 2.
                Accounts.Insert(Math.Min(i, Accounts.Count), row);
            }

            row.Apply(status, _displayTime);
        }

        HasAccounts = Accounts.Count > 0;
    }

    [RelayCommand]
    private void Add()
    {
        HashSet<string> taken = [.. Accounts.Select(x => x.Account)];
        string? connected = _accountStore.SelectedAccount;

        // Pre-pick the selected account if it doesn't already have a rule; otherwise the first one free.
        string? start = connected != null && !taken.Contains(connected)
            ? connected
            : _accountStore.Accounts.FirstOrDefault(x => !taken.Contains(x));

        Editor.Load(null, start);
        IsEditing = true;
    }

    [RelayCommand]
    private void Edit(PropAccountRowViewModel row)
    {
        Editor.Load(_propRuleManager.GetConfig(row.Account), row.Account);
        IsEditing = true;
    }

    [RelayCommand]
    private void Save()
    {
        try
        {
            _propRuleManager.SaveConfig(Editor.ToRequest());
            IsEditing = false;
            Refresh();
        }
        catch (Exception ex)
        {
            // On failure IsEditing stays true, so the editor remains open and shows the message.
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(Save));
            Editor.ErrorMessage = ex.ToUserMessage();
        }
    }

    [RelayCommand]
    private void Delete()
    {
        // The key is the editor's account text with whitespace trimmed.
        _propRuleManager.DeleteConfig(Editor.Account.Trim());
        IsEditing = false;
        Refresh();
    }

    [RelayCommand]
    private void CancelEdit() => IsEditing = false;

    public void Dispose()
    {
        _timer.Stop();
        _propRuleManager.Changed -= OnChanged;
        _displayTime.ZoneChanged -= OnChanged;
        GC.SuppressFinalize(this);
    }

    private void OnChanged() => Interlocked.Exchange(ref _dirty, 1);

    private void Tick()
    {
        // CompareExchange with 0 and 0 reads the flag without clearing it, and Refresh clears it.
        // When the flag is set, short-circuiting skips ++_ticks. With no events, a refresh comes
        // on the fifth tick, about every five seconds.
        if (Interlocked.CompareExchange(ref _dirty, 0, 0) == 1 || ++_ticks >= TicksPerRefresh)
        {
            _ticks = 0;
            Refresh();
        }
    }
}
