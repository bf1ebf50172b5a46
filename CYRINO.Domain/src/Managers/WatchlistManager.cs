/*
 * Manages named watchlists that all live inside one settings object read from and written back to
 * the settings repository; the class keeps no other state besides the Changed event. Each mutating
 * call loads fresh settings, checks its input and throws a bad-request exception on a broken rule,
 * edits the loaded entities in place, then saves the whole settings object, and most such calls
 * then raise Changed. Paths that find nothing to change return before saving. Reads map stored
 * entities to DTOs. Import resolves contracts through the contract manager before it loads the
 * settings it will save.
 */
using DrabeTia.Exceptions;
using DrabeTia.Mapper.Domain;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Watchlists;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Watchlists;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Provides operations for watchlists.
/// </summary>
public class WatchlistManager(ISettingsRepository settingsRepository, IContractManager contractManager, ILogger<WatchlistManager> logger) : IWatchlistManager
{
    // --- CRUD ---

    /// <inheritdoc />
    public event Action? Changed;

    /// <inheritdoc />
    public IReadOnlyList<WatchlistDto> GetWatchlists() =>
        WatchlistHelpers.LoadSettings(settingsRepository).Watchlists.ToMappedList<WatchlistEntity, WatchlistDto>();

    /// <inheritdoc />
    public WatchlistDto GetActive() =>
        WatchlistHelpers.GetActive(WatchlistHelpers.LoadSettings(settingsRepository)).ToMapped<WatchlistEntity, WatchlistDto>();

    /// <inheritdoc />
    public void SetActive(string id)
    {
        var settings = WatchlistHelpers.LoadSettings(settingsRepository);

        // An unknown id is rejected before the active id is touched, so the stored active id
        // always names an existing watchlist after this call.
        if (settings.Watchlists.All(x => x.Id != id))
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());

        settings.ActiveWatchlistId = id;
        settingsRepository.Save(settings);
    }

    /// <inheritdoc />
    public WatchlistDto SaveName(SaveWatchlistNameRequest request)
    {
        request.Validate();

        // The name is trimmed before the duplicate check, so " Tech " and an existing "tech"
        // collide.
        var name = request.Name.Trim();
        var settings = WatchlistHelpers.LoadSettings(settingsRepository);

        // The watchlist being renamed is skipped, so renaming a watchlist to its own name in a
        // different case passes.
        if (settings.Watchlists.Any(x => x.Id != request.Id && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistDuplicate.GetValidationMessage(name));

        WatchlistEntity watchlist;
        // A null Id means create; any other Id means rename the matching watchlist.
        if (request.Id == null)
        {
            watchlist = new WatchlistEntity { Name = name };
            settings.Watchlists.Add(watchlist);
            // A newly created watchlist becomes the active one straight away, using the Id its new
            // entity carries.
            settings.ActiveWatchlistId = watchlist.Id;
        }
        else
        {
            // A rename with an Id that matches no watchlist throws instead of creating one.
            watchlist = settings.Watchlists.FirstOrDefault(x => x.Id == request.Id)
                         ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());
            watchlist.Name = name;
        }

        // Saving happens only after every check has passed, so a rejected request leaves the
        // stored settings unchanged.
        settingsRepository.Save(settings);
        Changed?.Invoke();
        return watchlist.ToMapped<WatchlistEntity, WatchlistDto>();
    }

    /// <inheritdoc />
    public string GetNewName() =>

        WatchlistHelpers.GetNewName(WatchlistHelpers.LoadSettings(settingsRepository).Watchlists.Select(x => x.Name));

    /// <inheritdoc />
    public void Delete(string id)
    {
        var settings = WatchlistHelpers.LoadSettings(settingsRepository);

        // The count is checked before removal, so with a single watchlist even an unknown id
        // throws; this guard guarantees at least one watchlist is left after removal.
        if (settings.Watchlists.Count <= 1)
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.CannotDeleteLastWatchlist.GetValidationMessage());

        // An id that matches nothing removes nothing and returns without saving or raising
        // Changed.
        if (settings.Watchlists.RemoveAll(x => x.Id == id) == 0)
            return;

        // If the active watchlist was deleted, the first remaining one becomes active; the guard
        // above ensures index 0 exists.
        if (settings.ActiveWatchlistId == id)
            settings.ActiveWatchlistId = settings.Watchlists[0].Id;

        settingsRepository.Save(settings);
        Changed?.Invoke();
    }

    // --- List ---

    /// <inheritdoc />
    public IReadOnlyList<ContractDto> GetItems(string watchlistId)
    {
        var watchlist = WatchlistHelpers.Find(WatchlistHelpers.LoadSettings(settingsRepository), watchlistId)
              ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());

        return watchlist.Items.ToMappedList<ContractEntity, ContractDto>();
    }

    /// <inheritdoc />
    public void Add(string watchlistId, ContractDto contract)
    {
        if (!contract.IsResolved())
            throw new DrabeTiaBadRequestException(ValidationCodes.ContractValidationCodes.CannotResolveContractDescription.GetValidationMessage());

        var settings = WatchlistHelpers.LoadSettings(settingsRepository);
        var items = WatchlistHelpers.Find(settings, watchlistId)?.Items
                    ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());

        // Each stored entity is mapped to a DTO so IsSameListing can compare it with the incoming
        // contract; this check runs before the limit, so re-adding a listed contract to a full
        // list reports the duplicate.
        if (items.Any(x => x.ToMapped<ContractEntity, ContractDto>().IsSameListing(contract)))
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.ContractAlreadyListed.GetValidationMessage(contract.GetDisplayName()));

        // A list holding 199 items accepts one more and reaches 200; at 200 any further add
        // throws.
        if (items.Count >= 200)
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistItemLimit.GetValidationMessage(200));

        items.Add(contract.ToMapped<ContractDto, ContractEntity>());
        settingsRepository.Save(settings);
        Changed?.Invoke();
    }

    /// <inheritdoc />
    public void Remove(string watchlistId, ContractDto contract)
    {
        var settings = WatchlistHelpers.LoadSettings(settingsRepository);

        // Unlike Add, an unknown watchlist is ignored here without error.
        if (WatchlistHelpers.Find(settings, watchlistId) is not { } watchlist)
            return;

        // Removing a contract also removes its pins and its cells in every column, so no orphaned
        // pin or cell data is left behind.
        var items = watchlist.Items.RemoveAll(x => x.ToMapped<ContractEntity, ContractDto>().IsSameListing(contract));
        var pins = watchlist.Pinned.RemoveAll(x => x.IsPinOf(contract));
        // Each column's RemoveAll count is summed, so cells spread over several columns all count
        // toward the total.
        var cells = watchlist.Columns.Sum(column => column.Cells.RemoveAll(x => x.IsCellOf(contract)));

        // Nothing matched anywhere, so nothing is saved and Changed is not raised.
        if (items + pins + cells == 0)
            return;

        settingsRepository.Save(settings);
        Changed?.Invoke();
    }

    // --- Pinned ---

    /// <inheritdoc />
    public IReadOnlyList<ContractDto> GetPinned(string watchlistId)
    {
        var watchlist = WatchlistHelpers.Find(WatchlistHelpers.LoadSettings(settingsRepository), watchlistId)
              ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());

        var items = watchlist.Items.ToMappedList<ContractEntity, ContractDto>();

        // Pins are resolved against the current items in pin order; a pin whose contract is no
        // longer listed yields null and is dropped by OfType.
        return watchlist.Pinned
                        .Select(pin => items.FirstOrDefault(x => pin.IsPinOf(x)))
                        .OfType<ContractDto>()
                        .ToList();
    }

    /// <inheritdoc />
    public void Pin(string watchlistId, ContractDto contract)
    {
        var settings = WatchlistHelpers.LoadSettings(settingsRepository);

        var watchlist = WatchlistHelpers.Find(settings, watchlistId)
             ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());

        // Only contracts already in the list can be pinned.
        if (!watchlist.Items.Any(x => x.ToMapped<ContractEntity, ContractDto>().IsSameListing(contract)))
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.ContractNotInWatchlist.GetValidationMessage(contract.GetDisplayName()));

        // Pinning an already pinned contract is a no-op without a save.
        if (watchlist.Pinned.Any(x => x.IsPinOf(contract)))
            return;

        watchlist.Pinned.Add(WatchlistHelpers.CreatePin(contract));
        settingsRepository.Save(settings);
        Changed?.Invoke();
    }

    /// <inheritdoc />
    public void Unpin(string watchlistId, ContractDto contract)
    {
        var settings = WatchlistHelpers.LoadSettings(settingsRepository);

        // The || short-circuits, so RemoveAll runs only when the watchlist exists; either a
        // missing watchlist or no removed pin returns without saving.
        if (WatchlistHelpers.Find(settings, watchlistId) is not { } watchlist ||
            watchlist.Pinned.RemoveAll(x => x.IsPinOf(contract)) == 0)
            return;

        settingsRepository.Save(settings);
        Changed?.Invoke();
    }

    // --- Columns ---

    /// <inheritdoc />
    public IReadOnlyList<WatchlistColumnDto> GetColumns(string watchlistId)
    {
        var watchlist = WatchlistHelpers.Find(WatchlistHelpers.LoadSettings(settingsRepository), watchlistId)
              ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());

        return watchlist.Columns.ToMappedList<WatchlistColumnEntity, WatchlistColumnDto>();
    }

    /// <inheritdoc />
    public WatchlistColumnDto SaveColumn(SaveWatchlistColumnRequest request)
    {
        request.Validate();

        var name = request.Name.Trim();
        var settings = WatchlistHelpers.LoadSettings(settingsRepository);
        var watchlist = WatchlistHelpers.Find(settings, request.WatchlistId)
        ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());

        // Column names must be unique only within this watchlist, case-insensitively, with the
        // column being renamed excluded.
        if (watchlist.Columns.Any(x => x.Id != request.ColumnId && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.ColumnDuplicate.GetValidationMessage(name));

        WatchlistColumnEntity column;

        if (request.ColumnId == null)
        {
            // The 10-column limit applies only when adding; renaming an existing column bypasses
            // it.
            if (watchlist.Columns.Count >= 10)
                throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.ColumnLimit.GetValidationMessage(10));

            column = new WatchlistColumnEntity { Name = name };
            watchlist.Columns.Add(column);
        }
        else
        {
            column = watchlist.Columns.FirstOrDefault(x => x.Id == request.ColumnId)
                ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistColumnNotFound.GetValidationMessage());
            column.Name = name;
        }

        settingsRepository.Save(settings);
        Changed?.Invoke();
        return column.ToMapped<WatchlistColumnEntity, WatchlistColumnDto>();
    }

    /// <inheritdoc />
    public string GetNewColumnName(string watchlistId) =>
        WatchlistHelpers.GetNewColumnName(GetColumns(watchlistId).Select(x => x.Name));

    /// <inheritdoc />
    public void DeleteColumn(string watchlistId, string columnId)
    {
        var settings = WatchlistHelpers.LoadSettings(settingsRepository);

        // Deleting an unknown column or a column of an unknown watchlist returns silently without
        // saving.
        if (WatchlistHelpers.Find(settings, watchlistId) is not { } watchlist ||
            watchlist.Columns.RemoveAll(x => x.Id == columnId) == 0)
            return;

        settingsRepository.Save(settings);
        Changed?.Invoke();
    }

    /// <inheritdoc />
    public void SetCell(SetWatchlistCellRequest request)
    {
        request.Validate();

        // A null value is treated as empty, and an empty value after trimming means clear the
        // cell.
        var value = request.Value?.Trim() ?? string.Empty;

        var settings = WatchlistHelpers.LoadSettings(settingsRepository);

        var watchlist = WatchlistHelpers.Find(settings, request.WatchlistId)
                        ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());

        var column = watchlist.Columns.FirstOrDefault(x => x.Id == request.ColumnId)
                     ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistColumnNotFound.GetValidationMessage());

        // Cells can only be set for contracts that are in the watchlist.
        if (!watchlist.Items.Any(x => x.ToMapped<ContractEntity, ContractDto>().IsSameListing(request.Contract)))
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.ContractNotInWatchlist.GetValidationMessage(request.Contract.GetDisplayName()));

        var cell = column.Cells.FirstOrDefault(x => x.IsCellOf(request.Contract));

        // An unchanged value skips the save; for example an existing cell "buy" and a request of "
        // buy " trim to equal strings and return here.
        if ((cell?.Value ?? string.Empty) == value)
            return;

        // When value is empty, the check above has already returned for a missing cell (null
        // becomes empty, which equals empty), so cell is non-null here.
        if (value.Length == 0)
            column.Cells.Remove(cell!);
        else if (cell != null)
            cell.Value = value;
        else
            column.Cells.Add(WatchlistHelpers.CreateCell(request.Contract, value));

        settingsRepository.Save(settings);
        Changed?.Invoke();
    }

    // --- File ---

    /// <inheritdoc />
    public string Export(string watchlistId)
    {
        var watchlist = WatchlistHelpers.Find(WatchlistHelpers.LoadSettings(settingsRepository), watchlistId)
              ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistNotFound.GetValidationMessage());

        // Unknown watchlists throw from the lookup above, so serialization only ever sees a stored
        // watchlist.
        return WatchlistFileHelpers.Serialize(watchlist);
    }

    /// <inheritdoc />
    public async Task<WatchlistImportResultDto> ImportAsync(string content, string fileName, CancellationToken cancellationToken = default)
    {
        // The limit is 1,048,576 characters of the string (UTF-16 code units), not bytes.
        if (content.Length > 1024 * 1024)
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.FileTooLarge.GetValidationMessage(1));

        if (!WatchlistFileHelpers.IsText(content))
            throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.FileCorrupted.GetValidationMessage());

        // Descriptions of entries that could not be resolved collect here in both branches and are
        // returned with the result, so a partial import still succeeds.
        var notFound = new List<string>();

        WatchlistEntity entity;
        // JSON content is read as a structured watchlist file; any other text is read as a plain
        // list of symbols.
        if (WatchlistFileHelpers.IsJson(content))
        {
            // Resolve and validate first: input errors take precedence over settings. Symbol
            // search can be slow, so the file is checked before the watchlist is loaded
            var file = WatchlistFileHelpers.Parse(content) ?? throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.FileCorrupted.GetValidationMessage());
            var request = file.ToRequest();
            request.Validate();

            var items = new List<WatchlistImportItemDto>();
            for (var i = 0; i < request.Items.Count; i++)
            {
                var item = request.Items[i];

                // Items whose stored contract is already resolved are kept as they are without a
                // lookup.
                if (item.Contract is { } stored && stored.IsResolved())
                {
                    items.Add(item);
                    continue;
                }

                ContractDto? contract = null;
                try
                {
                    var reference = item.Contract;
                    var matches = await contractManager.FindAsync(item.Contract, cancellationToken);
                    // PickMatch chooses among the search results using the item's own stored
                    // contract as the reference.
                    contract = ContractHelpers.PickMatch(reference, matches);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    // Failures other than cancellation are logged as warnings and the item counts
                    // as not found; cancellation propagates and aborts the whole import.
                    logger.LogCaught(exception, LogLevel.Warning);
                }

                // The item's index is passed along so that entries without a usable symbol can
                // still be described in the not-found list.
                if (contract == null)
                    notFound.Add(WatchlistFileHelpers.DescribeItem(item.Contract, i));
                else
                {
                    item.Contract = contract;
                    items.Add(item);
                }
            }

            // An import in which nothing resolved is rejected, and the not-found descriptions go
            // into the error message.
            if (items.Count == 0)
                throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistEmpty.GetValidationMessage(WatchlistFileHelpers.JoinSymbols(notFound, 10)));

            // Only resolved items are kept; unresolved ones are dropped from the request before it
            // becomes an entity.
            request.Items = items;
            // The watchlist name comes from GetImportName, given the file's own name and the file
            // name.
            entity = WatchlistFileHelpers.ToEntity(request, WatchlistFileHelpers.GetImportName(request.Name, fileName));
        }
        else
        {
            var request = new ImportWatchlistSymbolsRequest { Symbols = WatchlistFileHelpers.ParseSymbols(content) };
            request.Validate();

            var contracts = new List<ContractDto>();
            foreach (var symbol in request.Symbols)
            {
                ContractDto? contract = null;
                try
                {
                    var matches = await contractManager.SearchSymbolAsync(symbol, cancellationToken);
                    // The first search result is taken as the match for the symbol.
                    contract = matches.FirstOrDefault()?.Contract;
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    logger.LogCaught(exception, LogLevel.Warning);
                }

                // Unresolved symbols go to the not-found list, while repeats of an already added
                // listing are skipped without being reported.
                if (contract == null || !contract.IsResolved())
                    notFound.Add(symbol);
                else if (!contracts.Any(x => x.IsSameListing(contract)))
                    contracts.Add(contract);
            }

            if (contracts.Count == 0)
                throw new DrabeTiaBadRequestException(ValidationCodes.WatchlistValidationCodes.WatchlistEmpty.GetValidationMessage(WatchlistFileHelpers.JoinSymbols(notFound, 10)));

            // Plain symbol lists carry no columns or pins, so only the name and items are set.
            entity = new WatchlistEntity
            {
                Name = WatchlistFileHelpers.GetImportName(null, fileName),
                Items = contracts.Select(x => x.ToMapped<ContractDto, ContractEntity>()).ToList()
            };
        }

        // Save last – a failed import must not change the settings. Checked against the
        // freshest settings: resolving the items awaited the API and the watchlist could
        // have changed in the meantime
        var settings = WatchlistHelpers.LoadSettings(settingsRepository);
        // The name is adjusted against the current names so that the import never duplicates an
        // existing watchlist name.
        entity.Name = WatchlistHelpers.GetFreeName(entity.Name, settings.Watchlists.Select(x => x.Name));

        settings.Watchlists.Add(entity);
        // The imported watchlist becomes active, as a newly created one does in SaveName.
        settings.ActiveWatchlistId = entity.Id;
        settingsRepository.Save(settings);
        Changed?.Invoke();

        // NotFound lets the caller report skipped entries even though the import itself succeeded.
        return new WatchlistImportResultDto
        {
            Watchlist = entity.ToMapped<WatchlistEntity, WatchlistDto>(),
            NotFound = notFound
        };
    }
}
