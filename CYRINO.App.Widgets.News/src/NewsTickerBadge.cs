using System;
using System.Collections.ObjectModel;
using System.Linq;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Helpers;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;


namespace CYRINO.App.Widgets.News;

public partial class NewsTickerBadge(string ticker, Action<ContractDto> open) : ObservableObject
{
   private readonly Action<ContractDto> _open = open;

   public string Ticker { get; } = ticker;

   [ObservableProperty]
   [NotifyCanExecuteChangedFor(nameof(OpenCommand))]
   [NotifyPropertyChangedFor(nameof(Tip))]
   public partial ContractDto? Contract { get; private set; }

   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(Tip))]
   public partial bool IsPending { get; private set; } = true;

   public bool IsMissing => !IsPending && Contract == null;

   /// <summary>
   /// This text shows while pending and also after a ticker fails to resolve, though missing badges
   /// are hidden.
   /// </summary>
   public string Tip => Contract is null ? $"Looking up {Ticker}…" :
      $"{ContractHelpers.GetDisplayName(Contract)}: click to show it in the link group, drag it onto a chart";


   public void Resolve(ContractDto? contract)
   {
      Contract  = contract;
      IsPending = false;
      // IsMissing is computed from both properties, so it has to be raised by hand after they
      // change.
      OnPropertyChanged(nameof(IsMissing));
   }


   private bool CanOpen => Contract is not null;

   [RelayCommand(CanExecute = nameof(CanOpen))]
   private void Open()
   {
      // Contract is read into a local so the check and the call see the same value.
      ContractDto? contract = Contract;
      if (contract is not null)
         _open(contract);
   }
}


/// <summary>
/// The tickers of a <see cref="NewsDto">news item</see>, resolved as contracts and shown as a
/// strip of links. Whatever doesn't fit goes behind the "+N" button.
/// </summary>
public partial class NewsTickerStrip : ObservableObject
{
   private readonly System.Collections.Generic.List<NewsTickerBadge> _badges;
   private readonly int                                               _max;

   public ObservableCollection<NewsTickerBadge> Shown { get; } = [];

   /// <summary>Tickers that didn't resolve at all don't take a strip slot or count towards "+N".</summary>
   public NewsTickerStrip(System.Collections.Generic.IReadOnlyList<string> tickers, int max, Func<string, Task<ContractDto?>> resolve, Action<ContractDto> open)
   {
      _max    = max;
      _badges = [.. tickers.Select(x => new NewsTickerBadge(x, open))];

      foreach (NewsTickerBadge badge in _badges)
      {
         // Resolve at once when the lookup already completed; otherwise on the UI thread once it does.
         Task<ContractDto?> task = resolve(badge.Ticker);
         // The constructor runs synchronously, so a finished lookup resolves here; a faulted one
         // counts as missing rather than throwing from Result.
         if (task.IsCompleted)
            badge.Resolve(task.IsCompletedSuccessfully ? task.Result : null);
         else
            task.ContinueWith(x => Dispatcher.UIThread.Post(() => { if (!x.IsCanceled) { badge.Resolve(x.IsCompletedSuccessfully ? x.Result : null); Update(); } }), TaskScheduler.Default);
      }

      Update();
   }

   public int  Count    => _badges.Count;

   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(HasMore), nameof(MoreText))]
   public partial int MoreCount { get; private set; }

   public bool   HasMore  => MoreCount > 0;
   public string MoreText => $"+{MoreCount}";

   [ObservableProperty]
   public partial string? MoreTip { get; private set; }

   public bool HasAny => Shown.Count > 0;


   // Lookups arrive one at a time, so rebuild the shown badges only when they changed.
   private void Update()
   {
      // Pending badges count as found, so a slot is held until its lookup ends; a missing one then
      // frees it for the next ticker.
      var found = _badges.Where(x => !x.IsMissing).ToList();
      var shown = found.Take(_max).ToList();

      // SequenceEqual compares badge references, so a Resolve on an already shown badge causes no
      // Clear and no flicker.
      if (!shown.SequenceEqual(Shown))
      {
         Shown.Clear();
         foreach (var x in shown) Shown.Add(x);
         OnPropertyChanged(nameof(HasAny));
      }

      // With 7 found and a max of 5, MoreCount is 2 and MoreTip lists the sixth and seventh
      // tickers.
      MoreCount = found.Count - shown.Count;
      MoreTip   = MoreCount > 0 ? string.Join(", ", found.Skip(_max).Select(x => x.Ticker)) : null;
   }
}
