using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Controls;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.ViewModels;

// Editable contract-ticker title. The ticker is the title: click it to pick
// another contract or type a ticker directly; a committed ticker re-charts the
// widget in place through the callbacks it is constructed with.
public class TickerTitleEditor(
    IContractManager contractManager,
    Func<bool> isConnected,
    Func<string, Task> openTicker,
    Action<ContractDto> openContract)
    : ObservableObject
{
    private bool _isEditing;

    public bool IsEditing
    {
        get => _isEditing;
        private set => SetProperty(ref _isEditing, value);
    }

    public void Begin() => IsEditing = true;

    public void Cancel() => IsEditing = false;

    // Returns to the title before re-charting.
    public Task CommitAsync(string? text)
    {
        IsEditing = false;

        var value = text?.Trim().ToUpperInvariant() ?? string.Empty;

        return value.Length == 0 ? Task.CompletedTask : openTicker(value);
    }

    // A suggestion pick charts the widget over the full contract, its own
    // security type included, rather than a bare-ticker subscription.
    public void Pick(ContractDto contract)
    {
        IsEditing = false;

        openContract(contract);
    }

    public IReadOnlyList<ContractSuggestionItem> GetRecentSuggestions()
        => contractManager.GetRecentContracts()
            .Select(x => new ContractSuggestionItem(x, null, null))
            .ToList();

    /// <summary>
    /// Empty input lists the recent contracts even while disconnected; typed text searches only
    /// while connected and yields nothing otherwise.
    /// </summary>
    public Task<IEnumerable<object>> GetSuggestionsAsync(string? text, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return Task.FromResult<IEnumerable<object>>(GetRecentSuggestions());
        }

        if (!isConnected())
        {
            return Task.FromResult(Enumerable.Empty<object>());
        }

        return ContractSuggestionItem.SearchAsync(contractManager, text, cancellationToken);
    }
}
