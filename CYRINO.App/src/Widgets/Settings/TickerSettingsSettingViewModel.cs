using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Controls;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Helpers;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

namespace CYRINO.App.Widgets.Settings;

/// <summary>
/// A settings field holding a list of tickers (each resolved to an <see cref="CYRINO.Contracts.Dtos.Contracts.ContractDto"/>).
/// Adding a ticker resolves the symbol into a contract | enter a query like "MSFT" and pick the
/// correct contract from the suggestions, which remembers the pick in <see cref="IContractManager"/>'s
/// MRU and seeds the dropdown for the next query.
/// Removable rows | each entry can be removed; rows stay in place (no rewiring) | and
/// the "no tickers" empty state appears / disappears as entries are added and removed.
/// </summary>
public partial class TickerSettingsSettingViewModel : SettingItemViewModel
{
    private readonly IContractManager _contractManager;
    private readonly ILogger _logger;
    private readonly BrokerCapabilities _capabilities;

    public ObservableCollection<TickerSettingItemViewModel> Entries { get; } = [];

    public TickerSettingsSettingViewModel(
        IContractManager contractManager,
        IEnumerable<TickerSettingsDto> saved,
        ILogger logger,
        string title,
        string? description = null,
        string? keywords = null,
        BrokerCapabilities capabilities = BrokerCapabilities.All) : base(title, description, keywords)
    {
        _contractManager = contractManager;
        _logger = logger;
        _capabilities = capabilities;

        // Restore the persisted entries | each carries the full contract, and the contract is the
        // edit identity | and their chart-update choice.
        foreach (var entry in saved)
            Entries.Add(CreateItem(entry.Contract, entry.ChartLiveUpdateMode));

        // Keep the "no tickers" state in step with the count, so any add/remove notifies it.
        Entries.CollectionChanged += (_, _) =>
        {
            // Only HasEntries is raised here; Entries itself notifies its bindings through the
            // collection event.
            OnPropertyChanged(nameof(HasEntries));
        };
    }

    // The per-kind mode default | a ticker chart updates by polling. The add-row's mode is
    // derived from this, gated by the capabilities, so the flag lives in exactly one place.
    public static ChartLiveUpdateMode DefaultMode => ChartLiveUpdateMode.Auto;

    // The mode a newly added entry takes: the default, reconciled against what the capabilities
    // actually allow.
    public ChartLiveUpdateMode NewEntryMode => ChartLiveUpdateHelpers.GetEffectiveMode(DefaultMode, _capabilities);

    /// <summary>
    /// Whether the list has any entries | bound to the "no tickers" empty state, which shows
    /// when false and disappears once a ticker is added.
    /// </summary>
    public bool HasEntries => Entries.Count > 0;

    // The outcome of the last add | "… has no IB contract id." or "… is already in the list."
    // on a miss, an error message on failure, cleared on a hit.
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasStatus))] private string? status;

    public bool HasStatus => !string.IsNullOrEmpty(Status);

    /// <summary>
    /// Appends a ticker already resolved to <paramref name="contract"/> (a picked suggestion, or
    /// the symbol the resolver matched) | unless it has no IB contract id, or it's already in the list.
    /// </summary>
    public void Add(ContractDto contract)
    {
        // Unresolved contracts are rejected before the MRU is touched, so only resolved picks are
        // ever recorded as recent.
        if (!ContractHelpers.IsResolved(contract))
        {
            Status = $"{ContractHelpers.GetDisplayName(contract)} has no IB contract id.";
            return;
        }

        // Already in the list (same instrument)? Say so rather than doubling it.
        var id = ContractHelpers.GetInstrumentId(contract);

        // Duplicates are matched by instrument id, not by reference, so a freshly resolved
        // contract equal to a saved one is still caught.
        if (Entries.Any(x => ContractHelpers.GetInstrumentId(x.Contract) == id))
        {
            Status = $"{ContractHelpers.GetDisplayName(contract)} is already in the list.";
            return;
        }

        // Remember the pick | records the MRU so it shows in the dropdown next time | and seed the
        // new row's mode from the add-row's per-kind + capability-gated default.
        _contractManager.AddRecentContract(contract);
        Entries.Add(CreateItem(contract, NewEntryMode));
        Status = null;
    }

    /// <summary>
    /// Resolves <paramref name="text"/> (a ticker symbol from the add-box as typed, in any case) and
    /// appends the contract, reporting a miss or error in <see cref="Status"/>. The user normally
    /// picks a resolved ticker; this is the fallback that resolves the typed text directly.
    /// </summary>
    public async Task AddTickerAsync(string? text)
    {
        // Normalize the symbol's case.
        var ticker = text?.Trim().ToUpperInvariant() ?? string.Empty;

        // An empty or all-whitespace box returns without a lookup and leaves Status as it was.
        if (ticker.Length == 0)
            return;

        try
        {
            // No token is passed, so an in-flight resolve can't be cancelled from here; a result
            // that arrives late still goes through the same Add checks.
            var contract = await _contractManager.ResolveTickerAsync(ticker, CancellationToken.None);

            Add(contract);
        }
        catch (Exception ex)
        {
            // Any failure, including a resolve that finds nothing, is logged and shown as a status
            // message instead of being thrown to the caller.
            _logger.LogCaught(ex, LogLevel.Warning, nameof(AddTickerAsync));

            Status = ErrorMessageHelpers.ToUserMessage(ex);
        }
    }

    /// <summary>
    /// Removes a row in place | the other rows don't need rewiring since bindings are per-item | and
    /// clears the status, which may have read e.g. "already in the list" for a symbol the
    /// user has since removed.
    /// </summary>
    public void Remove(TickerSettingItemViewModel item)
    {
        Entries.Remove(item);
        // Clearing on every removal also drops an error that was about an unrelated symbol.
        Status = null;
    }

    /// <summary>
    /// Feeds the editor's autocomplete: contracts matching <paramref name="text"/> from the lookup.
    /// With nothing typed, the recent picks from <see cref="IContractManager"/>'s MRU.
    /// </summary>
    public Task<IEnumerable<object>> GetSuggestionsAsync(string? text, CancellationToken cancellationToken)
    {
        // Whitespace-only input is treated as empty, so the dropdown shows recent picks rather
        // than searching for blanks.
        return string.IsNullOrWhiteSpace(text)
            ? Task.FromResult<IEnumerable<object>>(GetRecentSuggestions())
            : ContractSuggestionItem.SearchAsync(_contractManager, text, cancellationToken);
    }

    /// <summary>
    /// The recent picks as suggestions | the dropdown's contents when nothing's typed.
    /// </summary>
    public IReadOnlyList<ContractSuggestionItem> GetRecentSuggestions()
    {
        return _contractManager.GetRecentContracts()
            .Select(x => new ContractSuggestionItem(x))
            .ToList();
    }

    /// <summary>Projects the current entries back onto save DTOs.</summary>
    public List<TickerSettingsDto> ToDtos()
    {
        // A row whose Mode has been set to null falls back to DefaultMode, so every saved DTO
        // carries a mode.
        return Entries.Select(x => new TickerSettingsDto
        {
            Contract = x.Contract,
            ChartLiveUpdateMode = x.Mode?.Mode ?? DefaultMode
        })
        .ToList();
    }

    private TickerSettingItemViewModel CreateItem(ContractDto contract, ChartLiveUpdateMode mode)
    {
        // The mode the entry already has is passed along with the capabilities, so a saved mode
        // keeps its picker choice when the broker's capabilities change.
        var modes = ChartLiveUpdateOption.GetOffered(_capabilities, mode);
        // The row gets this list method as its remove callback, so each row's command removes that
        // row from this list.
        return new TickerSettingItemViewModel(contract, ChartLiveUpdateOption.Find(modes, mode), Remove, modes);
    }
}

/// <summary>
/// One ticker entry | the resolved contract (the editing identity). <see cref="Name"/> is the
/// friendly label, shown as the row's main text, with <see cref="Details"/>
/// (security type · listing exchange · currency) underneath, and <see cref="RemoveCommand"/> wired back
/// to the list.
/// </summary>
public partial class TickerSettingItemViewModel(
            ContractDto contract,
            ChartLiveUpdateOption mode,
            Action<TickerSettingItemViewModel> remove,
            IReadOnlyList<ChartLiveUpdateOption>? modes = null) : ObservableObject
{
    private readonly Action<TickerSettingItemViewModel> _remove = remove;

    public ContractDto Contract { get; } = contract;

    /// <summary>
    /// The chart live update choices offered for this row, bound to the row's mode picker;
    /// all options when none are given.
    /// </summary>
    public IReadOnlyList<ChartLiveUpdateOption> Modes { get; } = modes ?? ChartLiveUpdateOption.All;

    [ObservableProperty] private ChartLiveUpdateOption mode = mode;

    public string Name { get; } = ContractHelpers.GetDisplayName(contract);

    /// <summary>
    /// Missing parts are dropped before joining, so a contract with no exchange reads "STK · USD"
    /// and not "STK ·  · USD".
    /// </summary>
    public string Details { get; } = string.Join(" · ", new[]
    {
        contract.SecurityType,
        ContractHelpers.GetListingExchange(contract),
        contract.Currency
    }.Where(x => !string.IsNullOrEmpty(x)));

    [RelayCommand]
    private void Remove() => _remove(this);
}

/// <summary>
/// A time zone choice for the setting editors | Id null is system local time, else a zone
/// id | with Label the human readable line shown in the pickers.
/// </summary>
public sealed record TimeZoneOption(string? Id, string Label)
{
    /// <summary>
    /// Pickers that display items through ToString show the label, not the record's generated text.
    /// </summary>
    public override string ToString() => Label;

    /// <summary>
    /// The pickers' choices: system local, exchange time, every system zone, and the saved zone
    /// if it's valid but not among them.
    /// </summary>
    public static List<TimeZoneOption> CreateAll(string? savedId)
    {
        // System local always comes first, with a null Id; a blank or missing saved id selects it.
        var options = new List<TimeZoneOption>
        {
            new(null, "System local — " + TimeZoneInfo.Local.DisplayName)
        };

        // The exchange entry is added only when the host's time zone data knows this id; otherwise
        // the list goes straight from system local to the system zones.
        if (TimeZoneInfo.TryFindSystemTimeZoneById("America/New_York", out var exchangeZone))
            options.Add(new TimeZoneOption("America/New_York", "Exchange time — " + exchangeZone.DisplayName));

        // These ids can repeat the exchange entry's id; the exchange line is then offered twice,
        // under two labels.
        options.AddRange(TimeZoneInfo.GetSystemTimeZones().Select(x => new TimeZoneOption(x.Id, x.DisplayName)));

        // The saved zone is appended only if it is non-blank, not already offered and valid, so a
        // picker bound to it still finds a match even when the system list lacks it.
        if (!string.IsNullOrWhiteSpace(savedId)
            && options.All(x => x.Id != savedId)
            && DisplayTimeHelpers.IsValidZoneId(savedId))
        {
            options.Add(new TimeZoneOption(savedId, DisplayTimeHelpers.ResolveZone(savedId).DisplayName));
        }

        return options;
    }
}
