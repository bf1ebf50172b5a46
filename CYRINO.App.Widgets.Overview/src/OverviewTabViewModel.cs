using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Overview;

/// <summary>one overview tab — a small VM owning the data and tooltip display for its page.</summary>
public abstract class OverviewTabViewModel : ViewModelBase, IDisposable
{
   /// <summary>which tab this is.</summary>
   public abstract OverviewTab Kind { get; }

   /// <summary>the tab's header text.</summary>
   public abstract string Header { get; }

   /// <summary>populate the tab for the active contract. <paramref name="load"/> cancels the load.</summary>
   public abstract void Show(ContractDto contract, ContractDetailsDto details, CancellationToken load);

   /// <summary>a live quote tick for the active contract.</summary>
   public virtual void OnQuote(QuoteDto quote) { }

   /// <summary>the user opened or closed this tab.</summary>
   public virtual void OnSelected(bool selected) { }

   /// <summary>the provider's connection state changed.</summary>
   public virtual void OnConnectionChanged(bool connected) { }

   /// <summary>which provider sources back the current data.</summary>
   public virtual void OnSourcesChanged(IReadOnlyCollection<string> sources) { }

   /// <summary>
   /// Nothing is released here; overrides that own subscriptions or timers must still call the base
   /// so the finalizer stays suppressed.
   /// </summary>
   public virtual void Dispose() => GC.SuppressFinalize(this);
}
