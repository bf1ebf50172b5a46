/*
 * Shows the executions of the current account as rows whose times are formatted in the display
 * time zone, with a header summary and a stale-data banner. While connected, the base session runs
 * LoadAsync on a fixed interval. While offline, ShowOffline loads once from the snapshot account.
 * Each load rebuilds the rows, keeps the selection by ExecId and rewrites both texts. Choosing a
 * row or dragging one hands out its contract only when that contract is resolved and the data is
 * not stale. The zone and account handlers attached in the constructor are detached in Dispose.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Executions;

public partial class ExecutionsViewModel : ConnectedViewModelBase, CYRINO.App.Workspace.ILinkable, CYRINO.App.Workspace.ITickerDragSource
{
    private readonly IExecutionManager _executionManager;
    private readonly AccountStore _accountStore;
    private readonly DisplayTimeStore _displayTime;
    private readonly ZonedText _updatedText;
    private readonly ZonedText _staleText;

    public ObservableCollection<ExecutionRowViewModel> Executions { get; } = new();

    public ExecutionsViewModel(
        IExecutionManager executionManager,
        IConnectionManager connectionManager,
        AccountStore accountStore,
        LinkGroupStore linkGroupStore,
        DisplayTimeStore displayTime,
        ILogger<ExecutionsViewModel> logger)
        : base(connectionManager, logger)
    {
        _executionManager = executionManager;
        _accountStore = accountStore;
        _displayTime = displayTime;
        // The ZonedText callbacks write into the observable properties, so every text they produce
        // reaches the view through the usual property notifications.
        _updatedText = new ZonedText((string text) =>
        {
            UpdatedText = text;
        });
        _staleText = new ZonedText((string text) =>
        {
            StaleText = text;
        });

        // The contract is fetched on demand from the current selection through GetLinkContract, so
        // linking applies the same resolved-and-not-stale filter as dragging.
        Link = new ContractLink(linkGroupStore, () => GetLinkContract(SelectedExecution?.Execution));

        displayTime.ZoneChanged += OnZoneChanged;
        _accountStore.PropertyChanged += OnAccountChanged;

        // The first load is posted to the UI dispatcher instead of running inside the constructor;
        // ShowOffline returns at once if a session is already connected.
        Dispatcher.UIThread.Post(ShowOffline);
    }

    public ContractLink Link { get; }

    [ObservableProperty]
    private ExecutionRowViewModel? _selectedExecution;

    [ObservableProperty]
    private string? updatedText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsStale))]
    private string? staleText;

    public bool IsStale => StaleText != null;

    /// <summary>
    /// This flag is true only while ShowExecutions restores the selection after a rebuild, so that
    /// restore does not publish the contract to the link group again.
    /// </summary>
    private bool _restoringSelection;

    [RelayCommand]
    public void Refresh()
    {
        RestartSession();
    }

    public override void Dispose()
    {
        _displayTime.ZoneChanged -= OnZoneChanged;
        _accountStore.PropertyChanged -= OnAccountChanged;
        Link.Dispose();
        base.Dispose();
    }

    protected override void OnConnected(CancellationToken session)
    {
        RunPeriodicAsync(LoadAsync, AccountConstants.ExecutionsRefreshInterval, session);
    }

    protected override void OnDisconnected()
    {
        // On disconnect the live rows are dropped and replaced by an offline load from the
        // snapshot account.
        Executions.Clear();
        ShowOffline();
    }

    private void OnZoneChanged()
    {
        // The rows are rebuilt from their own DTOs so the time column is reformatted in the new
        // zone. The two texts are then rebuilt as well.
        ShowExecutions(Executions
            .Select(x => x.Execution)
            .ToList());
        _updatedText.Rebuild();
        _staleText.Rebuild();
    }

    private void ShowExecutions(IEnumerable<ExecutionDto> executions)
    {
        // The id is captured before the rows are replaced. If no new row has that ExecId, the
        // selection becomes null.
        var selectedId = SelectedExecution?.Execution.ExecId;

        Executions.Clear();

        foreach (var execution in executions)
        {
            Executions.Add(new ExecutionRowViewModel(execution,
                execution.Time is { } time ? _displayTime.Format(time, "HH:mm:ss") : "—"));
        }

        _restoringSelection = true;
        // The finally block clears the flag even if a handler on the selection setter throws.
        try
        {
            SelectedExecution = Executions
                .FirstOrDefault(x => x.Execution.ExecId == selectedId);
        }
        finally
        {
            _restoringSelection = false;
        }
    }

    private void OnAccountChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(AccountStore.SelectedAccount))
            return;

        // After an account switch the session restarts. ShowOffline then loads the snapshot data
        // only if no connection is active.
        RestartSession();
        ShowOffline();
    }

    private async void ShowOffline()
    {
        if (IsConnected)
            return;

        try
        {
            // The offline load has no session token. Its errors are logged and shown in
            // ErrorMessage here because an async void method has no caller to observe them.
            await LoadAsync(CancellationToken.None);
        }
        catch (Exception x)
        {
            Logger.LogCaught(x);
            ErrorMessage = x.ToUserMessage();
        }
    }

    private async Task LoadAsync(CancellationToken cancellationToken)
    {
        // Live data uses the selected account, and offline data uses the snapshot account.
        var account = IsConnected
            ? _accountStore.SelectedAccount
            : _accountStore.SnapshotAccount;

        var result = await _executionManager.GetExecutionsAsync(account, cancellationToken);
        ShowExecutions(result.Value);

        if (result.IsStale)
        {
            // The banner text is built by a delegate so it can be rebuilt on zone changes. A null
            // account is passed as an empty string.
            _staleText.Set(() => CacheHelpers.FormatStale(
                _displayTime.ToDisplay(result.FetchedAt),
                _displayTime.Now,
                account ?? "",
                result.Error));
        }
        else
        {
            _staleText.Clear();
        }

        // Header summary: count + last refresh time. Stay quiet when stale —
        // the banner line already tells the user what's happening.
        if (result.IsStale)
        {
            // Stale data gets a zone-independent count only, for example "12 fills", because the
            // banner already explains the staleness.
            _updatedText.SetFixed($"{result.Value.Count} fills");
        }
        else if (IsConnected)
        {
            // This produces text such as "12 fills today · updated 14:03:05", with the time in the
            // display zone.
            _updatedText.Set(() => $"{result.Value.Count} fills today · updated {_displayTime.Format(result.FetchedAt, "HH:mm:ss")}");
        }
        else
        {
            // Fresh data while offline clears the header text.
            _updatedText.Clear();
        }
    }

    public ContractDto? GetDragContract(object? item)
    {
        return GetLinkContract((item as ExecutionRowViewModel)?.Execution);
    }

    private ContractDto? GetLinkContract(ExecutionDto? execution)
    {
        // Returns null when the row has no contract, when the contract is unresolved, or when the
        // list is stale, so stale rows can be neither linked nor dragged.
        if (execution?.Contract is not { } contract
            || !contract.IsResolved() || IsStale)
            return null;

        return contract;
    }

    partial void OnSelectedExecutionChanged(ExecutionRowViewModel? value)
    {
        if (_restoringSelection)
            return;

        // A deselection, or a row without a usable contract, publishes nothing and leaves the link
        // group as it was.
        if (GetLinkContract(value?.Execution) is { } contract)
            Link.Publish(contract);
    }
}
