/*
 * Keeps price alerts in a list that is read from the repository on first use and guarded by one
 * lock. After every change the whole list is saved and AlertsChanged is raised once the lock is
 * released. OnPrice marks each untriggered alert of an instrument whose condition the price
 * crosses, then logs a message and raises AlertTriggered for each one. WatchAsync reacts to
 * AlertsChanged by recomputing which instruments to watch, cancelling feeds that are no longer
 * needed and starting WatchContractAsync for new ones. Each feed passes its quote prices back into
 * OnPrice, which raises AlertsChanged again and wakes the watch loop.
 */
using FluentValidation;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.PriceAlerts;
using DrabeTia.Exceptions;
using DrabeTia.Mapper.Domain;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Price alerts. Holds the alerts in memory (saved when they change) and checks every price it
/// gets. <see cref="WatchAsync"/> prices each contract that has live alerts and starts or stops a
/// contract's price feed when the alert list changes.
/// </summary>
public class PriceAlertManager : IPriceAlertManager
{
   private IPriceAlertRepository _repository;
   private IMarketDataManager _marketDataManager;
   private IMessageLogManager _messageLogManager;
   private TimeProvider _timeProvider;
   private ILogger<PriceAlertManager> _logger;
   /// <summary>
   /// Guards _alerts and every entity in it, including the fields that OnPrice and Move change in
   /// place.
   /// </summary>
   private readonly System.Threading.Lock _lock = new();
   /// <summary>
   /// Stays null until the Alerts property first reads it from the repository.
   /// </summary>
   private List<PriceAlertEntity> _alerts;

   public PriceAlertManager(IPriceAlertRepository repository, IMarketDataManager marketDataManager, IMessageLogManager messageLogManager, TimeProvider timeProvider, ILogger<PriceAlertManager> logger)
   {
      _repository = repository;
      _marketDataManager = marketDataManager;
      _messageLogManager = messageLogManager;
      _timeProvider = timeProvider;
      _logger = logger;
   }

   /// <summary>
   /// Raised with no arguments after a successful create, move, delete or trigger, always outside
   /// the lock; WatchAsync relies on it to wake up.
   /// </summary>
   public event Action AlertsChanged;
   public event Action<PriceAlertDto> AlertTriggered;

   /// <summary>
   /// The alerts, read from the repository the first time. Read and change them while holding the lock.
   /// </summary>
   private List<PriceAlertEntity> Alerts => _alerts ??= _repository.Get();

   public IReadOnlyList<PriceAlertDto> GetAlerts()
   {
      lock (_lock)
      {
         // Mapping happens inside the lock, so the result cannot mix states from a concurrent
         // change.
         return Alerts.ToMappedList<PriceAlertEntity, PriceAlertDto>();
      }
   }

   /// <summary>The alerts for one instrument.</summary>
   public IReadOnlyList<PriceAlertDto> GetAlerts(string instrumentId)
   {
      lock (_lock)
      {
         // Matches on the contract's instrument id, so an unknown id gives an empty list.
         return Alerts.Where(x => x.Contract.GetInstrumentId() == instrumentId).ToMappedList<PriceAlertEntity, PriceAlertDto>();
      }
   }

   public PriceAlertDto Create(CreatePriceAlertRequest request)
   {
      // Validation runs before the lock is taken, so a rejected request never touches the list.
      request.Validate();
      ContractDto contract = request.Contract;
      PriceAlertDto created;
      lock (_lock)
      {
         // GetLimitError returns null when the instrument may take another alert, and a message
         // otherwise.
         string limitError = PriceAlertHelpers.GetLimitError(Alerts, contract.GetInstrumentId());
         if (limitError is not null)
            throw new DrabeTiaBadRequestException(limitError);
         PriceAlertEntity entity = new()
         {
            Id = Guid.NewGuid().ToString("N"),
            Contract = contract.ToMapped<ContractDto, ContractEntity>(),
            Price = request.Price,
            Condition = request.Price.GetCondition(request.CurrentPrice!.Value),
            Note = string.IsNullOrWhiteSpace(request.Note) ? null : request.Note.Trim(),
            CreatedAt = _timeProvider.GetUtcNow()
         };
         // If Save throws, the new entity stays in memory but the exception propagates and
         // AlertsChanged is not raised.
         Alerts.Add(entity);
         _repository.Save(Alerts);
         created = entity.ToMapped<PriceAlertEntity, PriceAlertDto>();
      }
      // Raised after leaving the lock, so handlers run without holding it.
      AlertsChanged?.Invoke();
      return created;
   }

   public PriceAlertDto Move(MovePriceAlertRequest request)
   {
      request.Validate();
      PriceAlertDto moved;
      lock (_lock)
      {
         // An unknown id is a bad request here, while Delete ignores it without error.
         PriceAlertEntity alert = Alerts.FirstOrDefault(x => x.Id == request.Id)
                                  ?? throw new DrabeTiaBadRequestException(ValidationCodes.PriceAlertValidationCodes.PriceAlertNotFound.GetValidationMessage());
         // A rearmed alert counts against its own instrument's limit again.
         if (alert.TriggeredAt.HasValue)
         {
            // The alert itself is left out so it is not counted twice; alerts that have not fired
            // skip this check because they already count toward the limit.
            List<PriceAlertEntity> others = new();
            others.AddRange(Alerts.Where(x => x != alert));
            string limitError = PriceAlertHelpers.GetLimitError(others, alert.Contract.GetInstrumentId());
            if (limitError is not null)
               throw new DrabeTiaBadRequestException(limitError);
         }
         alert.Price = request.Price;
         // Condition is recomputed from the new target and the current price, in the same way
         // Create sets it.
         alert.Condition = request.Price.GetCondition(request.CurrentPrice!.Value);
         // Clearing TriggeredAt and TriggerPrice rearms the alert, so OnPrice will test it again.
         alert.TriggeredAt = null;
         alert.TriggerPrice = null;
         _repository.Save(Alerts);
         moved = alert.ToMapped<PriceAlertEntity, PriceAlertDto>();
      }
      AlertsChanged?.Invoke();
      return moved;
   }

   public void Delete(string id)
   {
      lock (_lock)
      {
         // RemoveAll returns how many alerts matched; zero means nothing changed, so nothing is
         // saved and no event fires.
         if (Alerts.RemoveAll(x => x.Id == id) == 0)
            return;
         _repository.Save(Alerts);
      }
      AlertsChanged?.Invoke();
   }

   /// <summary>Removes the triggered alerts of one instrument, returns how many were removed.</summary>
   public int DeleteTriggered(string instrumentId)
   {
      int removed;
      lock (_lock)
      {
         // Only triggered alerts of this instrument are removed; live ones stay.
         removed = Alerts.RemoveAll(x => x.Contract.GetInstrumentId() == instrumentId && x.TriggeredAt.HasValue);
         if (removed == 0)
            return 0;
         _repository.Save(Alerts);
      }
      AlertsChanged?.Invoke();
      return removed;
   }

   public IReadOnlyList<PriceAlertDto> OnPrice(string instrumentId, double price)
   {
      // NaN, infinities, zero and negative prices are ignored without taking the lock.
      if (!double.IsFinite(price) || price <= 0)
         return Array.Empty<PriceAlertDto>();
      List<PriceAlertDto> triggered = new();
      lock (_lock)
      {
         // All alerts triggered by this one price share a single timestamp.
         DateTimeOffset now = _timeProvider.GetUtcNow();
         foreach (PriceAlertEntity alert in Alerts)
         {
            // Alerts that have already fired are skipped, so each one fires at most once until
            // Move rearms it.
            if (alert.TriggeredAt.HasValue)
               continue;
            if (alert.Contract.GetInstrumentId() != instrumentId)
               continue;
            if (!alert.Condition.IsCrossed(alert.Price, price))
               continue;
            alert.TriggeredAt = now;
            alert.TriggerPrice = price;
            triggered.Add(alert.ToMapped<PriceAlertEntity, PriceAlertDto>());
         }
         // If nothing crossed, the method returns without saving or raising events.
         if (triggered.Count == 0)
            return triggered;
         try
         {
            // A failed save is only logged; the triggered state stays in memory and the
            // notifications below still go out.
            _repository.Save(Alerts);
         }
         catch (Exception ex)
         {
            _logger.LogCaught(ex, LogLevel.Warning);
         }
      }
      // Message log entries and events are produced after the lock is released, one per triggered
      // alert.
      foreach (PriceAlertDto alert in triggered)
      {
         _messageLogManager.Add(MessageSeverity.Information, "Alerts", PriceAlertHelpers.GetTriggeredText(alert));
         AlertTriggered?.Invoke(alert);
      }
      AlertsChanged?.Invoke();
      return triggered;
   }

   /// <summary>
   /// Prices the contracts that have live alerts. Each time the alert list changes, feeds are
   /// started for newly watched contracts and cancelled for contracts no longer watched. Runs until
   /// <paramref name="cancellationToken"/> is cancelled.
   /// </summary>
   public async Task WatchAsync(CancellationToken cancellationToken)
   {
      // Maps instrument id to the linked source of its running feed; only this loop reads or
      // changes it.
      Dictionary<string, CancellationTokenSource> watches = new();
      using SemaphoreSlim changed = new(0, 1);
      // The alert list fires this for every create/move/delete/trigger, which wakes the loop below.
      void OnAlertsChanged()
      {
         try
         {
            changed.Release();
         }
         catch (Exception ex) when (ex is SemaphoreFullException or ObjectDisposedException)
         {
            // Another wake-up is already waiting (or we're shutting down) — the loop recomputes
            // the contracts on the next pass. Nothing else to do.
            _logger.LogCaught(ex, LogLevel.Debug);
         }
      }
      try
      {
         // Subscribing before the first pass means a change made during that pass still queues a
         // wake-up.
         AlertsChanged += OnAlertsChanged;
         while (true)
         {
            Dictionary<string, ContractDto> contracts;
            lock (_lock)
            {
               // The helper decides which instruments count as watched, and DistinctBy keeps the
               // first alert's contract for each one.
               HashSet<string> watched = PriceAlertHelpers.GetWatchedInstrumentIds(Alerts);
               contracts = Alerts.Select(x => (Id: x.Contract.GetInstrumentId(), Contract: x.Contract))
                  .Where(x => watched.Contains(x.Id))
                  .DistinctBy(x => x.Id)
                  .ToDictionary(x => x.Id, x => x.Contract.ToMapped<ContractEntity, ContractDto>());
            }
            // ToList copies the keys so entries can be removed from the dictionary while looping.
            foreach (string id in watches.Keys.Where(x => !contracts.ContainsKey(x)).ToList())
            {
               // Cancelling the token ends that contract's WatchContractAsync loop.
               watches[id].Cancel();
               watches.Remove(id);
            }
            foreach ((string instrumentId, ContractDto contract) in contracts)
            {
               if (watches.ContainsKey(instrumentId))
                  continue;
               // The source is linked to the outer token, so stopping WatchAsync also cancels
               // every feed.
               CancellationTokenSource watch = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
               watches[instrumentId] = watch;
               CancellationToken token = watch.Token;
               // Started without awaiting; passing CancellationToken.None means Task.Run always
               // starts the delegate, which handles cancellation itself.
               _ = Task.Run(() => WatchContractAsync(contract, token), CancellationToken.None);
            }
            // With a maximum count of 1, several changes in a row collapse into one wake-up, and
            // the next pass reads the latest list anyway.
            await changed.WaitAsync(cancellationToken).ConfigureAwait(false);
         }
      }
      catch (OperationCanceledException ex)
      {
         _logger.LogCancelled(ex);
      }
      finally
      {
         // Unsubscribing first stops further Release calls on a semaphore that is about to be
         // disposed.
         AlertsChanged -= OnAlertsChanged;
         foreach (CancellationTokenSource watch in watches.Values)
            watch.Cancel();
      }
   }

   /// <summary>
   /// Prices one contract until cancelled. When the feed fails, a warning is logged and the feed is
   /// retried after a delay.
   /// </summary>
   private async Task WatchContractAsync(ContractDto contract, CancellationToken cancellationToken)
   {
      // The stream is opened again after it fails or ends, with a delay each time.
      while (!cancellationToken.IsCancellationRequested)
      {
         try
         {
            await foreach (QuoteDto quote in _marketDataManager.SubscribeQuotesAsync(contract, cancellationToken, owner: "Price alerts").ConfigureAwait(false))
            {
               // Quotes that have no usable price for the security type are skipped.
               if (quote.GetPrice(contract.SecurityType) is { } price)
                  OnPrice(contract.GetInstrumentId(), price);
            }
         }
         catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
         {
            // Cancellation of this feed is an expected stop, so it is only logged.
            _logger.LogCancelled(ex);
            return;
         }
         catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
         {
            // Any other error is written to the message log, together with the retry delay in
            // whole minutes.
            _messageLogManager.Add(MessageSeverity.Warning,
               "Alerts",
               $"{contract.GetDisplayName()}: alerts can't follow the price ({ex.Message}); trying again in {PriceAlertConstants.RetryDelay.TotalMinutes:0} min", ex);
         }
         try
         {
            // The wait goes through _timeProvider, so a replaced time provider controls it, and
            // cancelling during the wait ends the feed.
            await Task.Delay(PriceAlertConstants.RetryDelay, _timeProvider, cancellationToken).ConfigureAwait(false);
         }
         catch (OperationCanceledException ex)
         {
            _logger.LogCancelled(ex);
            return;
         }
      }
   }
}
