using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Stores;

/// <summary>
/// A widget's membership in a single <see cref="LinkGroup"/>, driven by the chain header link button.
/// While a member, the widget's content follows the group's shared ETF underlying instead of its own contract,
/// and a contract the widget selects is published to the rest of the group.
/// <para>Set <see cref="Group"/> — on creation from a layout snapshot and whenever the user changes the header
/// link button — to keep this sharing in step.</para>
/// </summary>
public partial class ContractLink : ObservableObject, IDisposable
{
    private readonly LinkGroupStore _store;
    private readonly Func<ContractDto?> _current;
    private bool _publishing;

    public ContractLink(LinkGroupStore store, Func<ContractDto?> current)
    {
        _store = store;
        _current = current;
        // The store holds this handler until Dispose, so a link that is never disposed stays
        // subscribed and keeps receiving group changes.
        store.ContractChanged += OnContractChanged;
    }

    /// <summary>The group this widget is linked to.</summary>
    [ObservableProperty] public partial LinkGroup Group { get; set; } = LinkGroup.Red;

    /// <summary>Raised when the linked group shows a new underlying, including immediately on joining.</summary>
    public event Action<ContractDto>? ContractReceived;

    /// <summary>The widget's own contract changed while linked — share it with the rest of the group.</summary>
    public void Publish(ContractDto contract)
    {
        // The flag makes OnContractChanged skip the synchronous echo of this Set; the finally
        // clears it even when a handler throws, so later group updates still arrive.
        _publishing = true;
        try
        {
            _store.Set(Group, contract);
        }
        finally
        {
            _publishing = false;
        }
    }

    public void Dispose()
    {
        _store.ContractChanged -= OnContractChanged;
        GC.SuppressFinalize(this);
    }

    private void OnContractChanged(LinkGroup group, ContractDto contract)
    {
        // The echo of this widget's own publish is ignored — it keeps the instrument it just selected.
        if (group == Group && !_publishing)
        {
            ContractReceived?.Invoke(contract);
        }
    }

    /// <summary>
    /// Generated setter hook, so it runs only when the value actually changes; setting the same
    /// group again neither re-adopts nor re-publishes.
    /// </summary>
    partial void OnGroupChanged(LinkGroup value)
    {
        _store.ReportJoined(value);
        // Reading before publishing matters: an existing group underlying wins over the widget's
        // own contract, so joining never overwrites what other members show.
        var contract = _store.Get(value);
        if (contract is not null)
        {
            // Already following the group — adopt its underlying.
            ContractReceived?.Invoke(contract);
        }
        else if (_current() is { } own)
        {
            // First member of the group — its underlying becomes the group's.
            Publish(own);
        }

        // Nothing selected yet — the widget leaves its content alone until one is picked.
    }
}
