using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CYRINO.App.Helpers;

namespace CYRINO.App.Controls;

/// <summary>
/// Symbol-search combo. Enter picks the selected suggestion or submits the
/// typed text; Esc raises <c>Cancelled</c> and is handled only when there's
/// something to cancel (<c>ConsumesEscape</c>). Programmatic closes are
/// ignored via <see cref="_ignoreClose"/>; any other close picks the selected row.
/// </summary>
public partial class ContractSearchBox : UserControl
{
    /// <summary>Text the displayed <see cref="AutoCompleteBox.ItemsSource"/> is for; Enter commits an exact match. </summary>
    private string _suggestedFor = string.Empty;
    private bool _ignoreClose;

    public ContractSearchBox()
    {
        InitializeComponent();

        Box.AsyncPopulator = PopulateAsync;
        // Subscribe PREVIEW (tunnel) so Esc reaches us before the box's own
        // handling can close its popup.
        Box.AddHandler(KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
        Box.DropDownClosed += OnDropDownClosed;
        // Any edit clears a leftover ignore flag, so the next user-driven close can pick again.
        Box.TextChanged += (_, _) => _ignoreClose = false;
    }

    //// -------------------------------------------------------------- surface

    public Func<string, CancellationToken, Task<IEnumerable<object>>>? Suggest { get; set; }

    public string? Placeholder
    {
        get => Box.PlaceholderText;
        set => Box.PlaceholderText = value;
    }

    /// <summary>Opens or closes the dropdown directly.</summary>
    public bool IsDropDownOpen
    {
        get => Box.IsDropDownOpen;
        set => Box.IsDropDownOpen = value;
    }

    /// <summary>Lets Esc be consumed even with no dropdown open.</summary>
    public bool PassesIdleEscape { get; set; }

    public string? Text => Box.Text;

    public bool HasFocus => Box.IsKeyboardFocusWithin;

    public event Action<ContractSuggestionItem>? Picked;

    public event Action<string>? Entered;

    public event Action? Cancelled;

    /// <summary>Clear to the idle "Search by symbol" state. Does NOT move keyboard focus (use <see cref="FocusBox"/>).</summary>
    public void Reset(IReadOnlyList<ContractSuggestionItem>? items = null)
    {
        Box.SelectedItem = null;
        Box.Text = string.Empty;
        // Idle must show candidates, not "No results", even before any text —
        // the host passes its cached portfolio/place suggestions.
        Box.ItemsSource = items ?? Array.Empty<ContractSuggestionItem>();
        _suggestedFor = string.Empty;
        // The programmatic close below must not raise Picked.
        _ignoreClose = true;
        Box.IsDropDownOpen = false;
    }

    public void FocusBox()
    {
        Box.Focus();
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter:
            {
                var typed = Box.Text?.Trim() ?? string.Empty;
                _ignoreClose = true;
                // The selection only counts when the suggestions were built for the trimmed text
                // now in the box, ignoring case. A stale row left over from an earlier query falls
                // through to Entered instead. For example, suggestions built for "aapl" and the
                // box reading " AAPL " count as a match.
                if (Box.SelectedItem is ContractSuggestionItem selected &&
                    string.Equals(_suggestedFor, typed, StringComparison.OrdinalIgnoreCase))
                {
                    this.Picked?.Invoke(selected);
                }
                else if (typed.Length > 0)
                {
                    this.Entered?.Invoke(typed);
                }
                // Committing consumes the key.
                e.Handled = true;
                break;
            }
            case Key.Escape:
            {
                // Consume only when there's something to cancel.
                var consume = ContractSearchBoxHelpers.ConsumesEscape(
                    Box.Text, Box.IsDropDownOpen, this.PassesIdleEscape);
                // Set even when the key is not consumed, so the close this Escape causes is never
                // treated as a pick.
                _ignoreClose = true;
                this.Cancelled?.Invoke();
                // Cancelled fires every time. Only whether the key keeps routing to the host
                // depends on ConsumesEscape.
                e.Handled = consume;
                break;
            }
        }
    }

    private void OnDropDownClosed(object? sender, EventArgs e)
    {
        // Set by Enter, Escape and Reset so that a close they cause doesn't fire Picked a second
        // time. The flag is consumed by the first close it sees.
        if (_ignoreClose)
        {
            _ignoreClose = false;
            return;
        }
        // Deferred so the close finishes and SelectedItem has settled before Picked runs; handlers
        // therefore see the state after the dropdown is gone.
        Dispatcher.UIThread.Post(() =>
        {
            if (Box.SelectedItem is ContractSuggestionItem selected)
            {
                Picked?.Invoke(selected);
            }
        });
    }

    private async Task<IEnumerable<object>> PopulateAsync(string? text, CancellationToken cancellationToken)
    {
        if (this.Suggest is null)
        {
            return Array.Empty<object>();
        }
        var items = await this.Suggest(text!, cancellationToken);
        // Recorded only after Suggest completes. If it throws or is cancelled, _suggestedFor keeps
        // the previous text, so Enter will not commit a row for it.
        _suggestedFor = text?.Trim() ?? string.Empty;
        return items;
    }
}

/// <summary>Suggestion row model: contract + pre-computed DISPLAY fields for the ItemTemplate.</summary>
public class ContractSuggestionItem
{
    public ContractSuggestionItem(CYRINO.Contracts.Dtos.Contracts.ContractDto contract, string? name = null, string? category = null)
    {
        Contract = contract;
        Name = name;
        Category = category;
    }

    public CYRINO.Contracts.Dtos.Contracts.ContractDto Contract { get; }

    private string? Name { get; }

    private string? Category { get; }

    public string Symbol => Contract.Symbol;

    /// <summary>Secondary line: name · [category] · exchange · currency (nulls skipped).</summary>
    public string Description
    {
        get
        {
            var showCategory = ShowsCategory(Contract);
            // Empty and null parts are skipped, so there are no doubled separators. For example,
            // "EUR.USD · Forex · IDEALPRO · USD".
            return string.Join(" · ", new[]
                {
                    CYRINO.Contracts.Helpers.ContractHelpers.GetDisplayName(Contract) is var name && name != Contract.Symbol ? name : null,
                    Name,
                    showCategory ? Category : null,
                    CYRINO.Contracts.Helpers.ContractHelpers.GetListingExchange(Contract),
                    Contract.Currency,
                }.Where(x => !string.IsNullOrEmpty(x)));
        }
    }

    /// <summary>
    /// Category is shown only for these security types.
    /// </summary>
    private static bool ShowsCategory(CYRINO.Contracts.Dtos.Contracts.ContractDto contract) =>
        contract.SecurityType is "CASH" or "CFD" or "CRYPTO";

    public override string ToString() => Symbol;

    /// <summary>Resilient remote symbol search; degrades to "No results".</summary>
    public static async Task<IEnumerable<object>> SearchAsync(
        CYRINO.Contracts.Interfaces.IManagers.IContractManager contractManager,
        string? text,
        CancellationToken cancellationToken)
    {
        try
        {
            var results = await contractManager.SearchSymbolAsync(text, cancellationToken);
            return results
                .Take(20)
                .Select(x => new ContractSuggestionItem(x.Contract, x.LongName, x.Category))
                .ToList();
        }
        catch
        {
            return Array.Empty<object>();
        }
    }
}
