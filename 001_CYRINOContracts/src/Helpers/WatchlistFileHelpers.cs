using System.Text.Json;
using CYRINO.Contracts.DtoMappings.Contracts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Watchlists;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Requests.Watchlists;

namespace CYRINO.Contracts.Helpers;

/// <summary>Watchlist export files (JSON) and plain symbol lists.</summary>
public static class WatchlistFileHelpers
{
    public const string Format = "Watchlist";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public static string Serialize(WatchlistEntity watchlist) => JsonSerializer.Serialize(new WatchlistFileEntity
    {
        Format = Format,
        Version = 1,
        Name = watchlist.Name,
        Columns = [.. watchlist.Columns.Select(x => x.Name)],
        Items = [.. watchlist.Items.Select(item =>
        {
            var contract = new ContractDtoMapper().ToMapped(item);
            int pin = watchlist.Pinned.FindIndex(x => x.IsPinOf(contract));
            return new WatchlistFileItemEntity
            {
                Contract = item,
                Pin = pin < 0 ? null : pin,
                Values = watchlist.Columns.Select(c => (c.Name, Cell: c.Cells.FirstOrDefault(x => x.IsCellOf(contract))))
                    .Where(x => x.Cell != null).ToDictionary(x => x.Name, x => x.Cell!.Value),
            };
        })],
    }, JsonOptions);

    /// <summary>False for binary content (NUL or other control characters than whitespace).</summary>
    public static bool IsText(string content) => !content.Any(x => char.IsControl(x) && !char.IsWhiteSpace(x));

    public static bool IsJson(string content) => content.TrimStart().StartsWith('{');

    /// <summary>Null when the JSON is malformed.</summary>
    public static WatchlistFileEntity? Parse(string content)
    {
        try { return JsonSerializer.Deserialize<WatchlistFileEntity>(content, JsonOptions); }
        catch (JsonException) { return null; }
    }

    public static ImportWatchlistRequest ToRequest(this WatchlistFileEntity file) => new()
    {
        Format = file.Format,
        Name = file.Name,
        Columns = file.Columns ?? [],
        Items = [.. (file.Items ?? []).Select(x => new WatchlistImportItemDto
        {
            Contract = x?.Contract == null ? null : new ContractDtoMapper().ToMapped(x.Contract),
            Pin = x?.Pin,
            Values = x?.Values ?? new Dictionary<string, string>(),
        })],
    };

    /// <summary>True when importing needs symbol lookups: a symbol list, or a file with an entry not resolved yet.</summary>
    public static bool NeedsLookup(string content) =>
        !IsJson(content) || Parse(content)?.Items?.Any(x => x?.Contract == null || !new ContractDtoMapper().ToMapped(x.Contract).IsResolved()) != false;

    /// <summary>The entry's symbol, else its 1-based position.</summary>
    public static string DescribeItem(ContractDto? contract, int index) =>
        string.IsNullOrWhiteSpace(contract?.Symbol) ? $"Entry {index + 1}" : contract.Symbol.Trim();

    public static string JoinSymbols(IReadOnlyList<string> symbols, int max) =>
        string.Join(", ", symbols.Take(max)) + (symbols.Count > max ? $" and {symbols.Count - max} more" : string.Empty);

    public static WatchlistEntity ToEntity(ImportWatchlistRequest request, string name)
    {
        var items = request.Items.Where(x => x.Contract != null).ToList();
        return new WatchlistEntity
        {
            Name = name,
            Items = [.. items.Select(x => new ContractEntityMapper().ToMapped(x.Contract))],
            Pinned = [.. items.Where(x => x.Pin != null).OrderBy(x => x.Pin).Select(x => WatchlistHelpers.CreatePin(x.Contract))],
            Columns = [.. request.Columns.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Select(column => new WatchlistColumnEntity
            {
                Name = column.Trim(),
                Cells = [.. items.Where(x => x.Values.TryGetValue(column, out var value) && value.Length > 0)
                    .Select(x => WatchlistHelpers.CreateCell(x.Contract, x.Values[column]))],
            })],
        };
    }

    /// <summary>The file's own name when it has one, else the file name without its extension.</summary>
    public static string GetImportName(string? name, string fileName) =>
        !string.IsNullOrWhiteSpace(name) ? name.Trim()
        : Path.GetFileNameWithoutExtension(fileName).Trim() is { Length: > 0 } stem ? stem : "Imported";

    /// <summary>Symbols separated by line breaks, commas, semicolons, tabs or spaces, upper-cased, first occurrence kept.</summary>
    public static IReadOnlyList<string> ParseSymbols(string content) =>
        [.. content.Split([',', ';', '\n', '\r', '\t', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => x.ToUpperInvariant()).Distinct()];

    /// <summary>A ticker: letters, digits, '.', '-', '/' or '^', at most 12 characters.</summary>
    public static bool IsValidSymbol(string symbol) =>
        symbol.Length is > 0 and <= 12 && symbol.All(x => char.IsAsciiLetterOrDigit(x) || x is '.' or '-' or '/' or '^');

    public static string GetFileName(string watchlistName)
    {
        var invalid = Path.GetInvalidFileNameChars().Concat(['/', '\\', ':', '*', '?', '"', '<', '>', '|']).ToHashSet();
        string name = new([.. watchlistName.Trim().Select(x => invalid.Contains(x) ? '_' : x)]);
        return $"{(name.Length > 0 ? name : "watchlist")}.json";
    }
}
