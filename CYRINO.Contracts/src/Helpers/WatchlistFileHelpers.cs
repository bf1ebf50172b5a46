using System.Text.Json;
using System.Text.RegularExpressions;
using CYRINO.Contracts.DtoMappings.Contracts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Watchlists;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Requests.Watchlists;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Watchlist files: the JSON export of one watchlist (items, pins, custom columns and their
/// cells), or plain text with one symbol per entry.
/// </summary>
public static partial class WatchlistFileHelpers
{
    public const string Format = "LimitlessTrading.Watchlist";

    public static string GetFileName(string name)
    {
        HashSet<char> invalid = Path.GetInvalidFileNameChars().Concat(['/', '\\', ':', '*', '?', '"', '<', '>', '|']).ToHashSet();
        string safe = new(name.Trim().Select(x => invalid.Contains(x) ? '_' : x).ToArray());
        return $"{(safe.Length > 0 ? safe : "watchlist")}.json";
    }

    public static string Serialize(WatchlistEntity watchlist)
    {
        ContractDtoMapper mapper = new();
        return JsonSerializer.Serialize(new WatchlistFileEntity
        {
            Format = Format,
            Version = 1,
            Name = watchlist.Name,
            Columns = watchlist.Columns.Select(x => x.Name).ToList(),
            Items = watchlist.Items.Select(item =>
            {
                ContractDto contract = mapper.ToMapped(item);
                int pin = watchlist.Pinned.FindIndex(x => x.IsPinOf(contract));
                return new WatchlistFileItemEntity
                {
                    Contract = item,
                    Pin = pin < 0 ? null : pin,
                    Values = watchlist.Columns
                        .Select(column => (column.Name, Cell: column.Cells.FirstOrDefault(x => x.IsCellOf(contract))))
                        .Where(x => !string.IsNullOrEmpty(x.Cell?.Value))
                        .GroupBy(x => x.Name)
                        .ToDictionary(x => x.Key, x => x.First().Cell!.Value),
                };
            }).ToList(),
        }, ChartTemplateHelpers.FileJsonOptions);
    }

    /// <summary>False for content with control characters other than line breaks and tabs, such as a binary file.</summary>
    public static bool IsText(string content) => !content.Any(x => char.IsControl(x) && x is not ('\r' or '\n' or '\t'));

    public static bool IsJson(string content) => content.TrimStart().StartsWith('{');

    /// <summary>Null for malformed JSON.</summary>
    public static WatchlistFileEntity? Parse(string content)
    {
        try { return JsonSerializer.Deserialize<WatchlistFileEntity>(content, ChartTemplateHelpers.FileJsonOptions); }
        catch (JsonException) { return null; }
    }

    public static ImportWatchlistRequest ToRequest(this WatchlistFileEntity file)
    {
        ContractDtoMapper mapper = new();
        return new ImportWatchlistRequest
        {
            Format = file.Format,
            Name = file.Name,
            Columns = file.Columns ?? [],
            Items = (file.Items ?? []).Where(x => x is not null).Select(x => new WatchlistImportItemDto
            {
                Contract = x.Contract is null ? new ContractDto() : mapper.ToMapped(x.Contract),
                Pin = x.Pin,
                Values = x.Values ?? [],
            }).ToList(),
        };
    }

    /// <summary>The items in file order; pins in their saved order; one column per name with its non-empty cells.</summary>
    public static WatchlistEntity ToEntity(ImportWatchlistRequest request, string name)
    {
        ContractEntityMapper mapper = new();
        return new WatchlistEntity
        {
            Name = name,
            Items = request.Items.Select(x => mapper.ToMapped(x.Contract)).ToList(),
            Pinned = request.Items.Where(x => x.Pin is not null).OrderBy(x => x.Pin).Select(x => WatchlistHelpers.CreatePin(x.Contract)).ToList(),
            Columns = request.Columns.Distinct().Select(column => new WatchlistColumnEntity
            {
                Name = column,
                Cells = request.Items
                    .Where(x => x.Values.TryGetValue(column, out string? value) && !string.IsNullOrEmpty(value))
                    .Select(x => WatchlistHelpers.CreateCell(x.Contract, x.Values[column]))
                    .ToList(),
            }).ToList(),
        };
    }

    /// <summary>The file's own name, else the file name without its extension.</summary>
    public static string GetImportName(string? name, string fileName)
    {
        string result = string.IsNullOrWhiteSpace(name) ? Path.GetFileNameWithoutExtension(fileName).Trim() : name.Trim();
        return result.Length > 0 ? result : "Watchlist";
    }

    /// <summary>How a not-found entry is named: its symbol, or its position when it has none.</summary>
    public static string DescribeItem(ContractDto? contract, int index)
    {
        string symbol = contract is null ? string.Empty : contract.LocalSymbol is { Length: > 0 } local ? local : contract.Symbol;
        return string.IsNullOrWhiteSpace(symbol) ? $"item {index + 1}" : symbol.Trim();
    }

    public static string JoinSymbols(IEnumerable<string> symbols, int max)
    {
        List<string> list = symbols.ToList();
        string joined = string.Join(", ", list.Take(max));
        return list.Count > max ? $"{joined} and {list.Count - max} more" : joined;
    }

    /// <summary>Symbols separated by line breaks, commas, semicolons or tabs; lines starting with # are skipped.</summary>
    public static IReadOnlyList<string> ParseSymbols(string content)
    {
        return content.Split(['\r', '\n', ',', ';', '\t'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(x => !x.StartsWith('#'))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static bool IsValidSymbol(string symbol) => SymbolRegex().IsMatch(symbol);

    /// <summary>Whether an import must search symbols: a text file, or a JSON file with an unresolved item.</summary>
    public static bool NeedsLookup(string content)
    {
        if (!IsJson(content))
            return true;
        ContractDtoMapper mapper = new();
        return Parse(content)?.Items?.Any(x => x?.Contract is null || !mapper.ToMapped(x.Contract).IsResolved()) == true;
    }

    [GeneratedRegex(@"^[A-Za-z0-9][A-Za-z0-9.\-/ ]{0,19}$")]
    private static partial Regex SymbolRegex();
}
