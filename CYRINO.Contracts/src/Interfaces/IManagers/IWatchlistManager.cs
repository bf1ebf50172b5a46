/*
 * Contract for watchlists: list them, get or set the active one, save a name through a request,
 * suggest a new name, and delete one by id. Within a watchlist it adds, removes, pins and unpins
 * contracts, manages named columns and their cells, exports to a string, and imports
 * asynchronously from file content and a file name. Changed is an event with no data.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Watchlists;
using CYRINO.Contracts.Requests.Watchlists;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IWatchlistManager
{
    event Action? Changed;
    IReadOnlyList<WatchlistDto> GetWatchlists();
    WatchlistDto GetActive();
    void SetActive(string id);
    WatchlistDto SaveName(SaveWatchlistNameRequest request);
    string GetNewName();
    void Delete(string id);
    IReadOnlyList<ContractDto> GetItems(string watchlistId);
    void Add(string watchlistId, ContractDto contract);
    void Remove(string watchlistId, ContractDto contract);
    IReadOnlyList<ContractDto> GetPinned(string watchlistId);
    void Pin(string watchlistId, ContractDto contract);
    void Unpin(string watchlistId, ContractDto contract);
    IReadOnlyList<WatchlistColumnDto> GetColumns(string watchlistId);
    WatchlistColumnDto SaveColumn(SaveWatchlistColumnRequest request);
    string GetNewColumnName(string watchlistId);
    void DeleteColumn(string watchlistId, string columnId);
    void SetCell(SetWatchlistCellRequest request);
    string Export(string watchlistId);
    Task<WatchlistImportResultDto> ImportAsync(string content, string fileName, CancellationToken cancellationToken = default);
}
