/*
 * Keeps a list of named center views, each with its own layout tree, and works out the names, ids
 * and indexes the views need. Normalize repairs a stored list so that ids are unique, names are
 * cleaned and each widget id is placed in at most one view, leaving the tree work to the layout
 * helpers. The other methods are small calculations for naming, duplicating, cycling, moving and
 * closing views.
 */
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class CenterViewHelpers
{
    public static string NewId()
        => Guid.NewGuid().ToString("N");

    public static List<CenterViewDto> Normalize(IReadOnlyList<CenterViewDto>? views, CenterNodeDto? legacyCenter, string? selectedId, IReadOnlyCollection<string> centerIds)
    {
        // With no stored views, a single view named Main is built from the legacy single-layout
        // root.
        var result = views is { Count: > 0 } ? views.ToList() : [new CenterViewDto { Id = NewId(), Name = "Main", Root = legacyCenter }];
        var ids = new HashSet<string>();
        var seen = new HashSet<string>();
        foreach (var view in result)
        {
            if (string.IsNullOrEmpty(view.Id) || !ids.Add(view.Id))
                ids.Add(view.Id = NewId());
            view.Name = CleanName(view.Name) ?? GetNewName(result.Select(x => x.Name));
            // seen is shared by all views, so a widget already placed in an earlier view is pruned
            // from later ones.
            view.Root = CenterLayoutHelpers.Prune(view.Root, centerIds, seen);
        }
        // Widgets found in no view are added to the selected view, or to the first view when the
        // selected id is unknown.
        var selected = result.Find(x => x.Id == selectedId) ?? result[0];
        foreach (var id in centerIds.Where(x => !seen.Contains(x)))
            selected.Root = CenterLayoutHelpers.Insert(selected.Root, id);
        return result;
    }

    public static string GetSelectedId(IReadOnlyList<CenterViewDto> views, string? selectedId)
        => views.Any(x => x.Id == selectedId) ? selectedId! : views[0].Id;

    public static string GetNewName(IEnumerable<string> existing)
    {
        var names = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Numbering starts at 2 and ignores case, so the names Main and view 2 give View 3.
        for (var i = 2;; i++)
        {
            var name = $"View {i}";
            if (!names.Contains(name))
                return name;
        }
    }

    public static string GetDuplicateName(string? sourceName, IEnumerable<string> existing)
    {
        var names = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var source = CleanName(sourceName) ?? "Main";
        // Tries "Main copy", then "Main copy 2" and so on, cutting the source so the result fits
        // 40 characters: a 40-character source keeps its first 35 before " copy".
        for (var i = 1;; i++)
        {
            var suffix = i == 1 ? " copy" : $" copy {i}";
            var head = 40 - suffix.Length;
            var name = CleanName((source.Length > head ? source[..head].TrimEnd() : source) + suffix)!;
            if (!names.Contains(name))
                return name;
        }
    }

    public static CenterViewDto Duplicate(string? sourceName, CenterNodeDto? sourceRoot, IReadOnlyDictionary<string, string> widgetIds, IEnumerable<string> existingNames)
    {
        return new CenterViewDto
        {
            Id = NewId(),
            Name = GetDuplicateName(sourceName, existingNames),
            Root = CenterLayoutHelpers.Copy(sourceRoot, widgetIds)
        };
    }

    public static string? CleanName(string? name)
    {
        var value = name?.Trim();
        if (string.IsNullOrEmpty(value))
            return null;
        return value.Length <= 40 ? value : value[..40].TrimEnd();
    }

    public static int Cycle(int index, int count, int step)
        => count <= 0 ? 0 : ((index + step) % count + count) % count;

    public static int GetMoveIndex(int from, int slot, int count)
        => count <= 0 ? 0 : Math.Clamp(slot > from ? slot - 1 : slot, 0, count - 1);

    public static Dictionary<string, string> GetTransferIds(IEnumerable<string> widgetIds, IEnumerable<string> takenIds)
    {
        var taken = takenIds.ToHashSet();
        var ids = new Dictionary<string, string>();
        foreach (var id in widgetIds)
        {
            var next = WorkspaceHelpers.GetFreeId(id, taken);
            // Marking each chosen id as taken keeps the next lookup from handing it out again.
            taken.Add(next);
            ids[id] = next;
        }
        return ids;
    }

    public static string GetCloseDetail(int widgetCount)
    {
        return widgetCount switch
        {
            0 => "It has no widgets.",
            1 => "Its widget will be closed too.",
            _ => $"Its {widgetCount} widgets will be closed too."
        };
    }

    public static int GetIndexAfterClose(int closedIndex, int remainingCount)
        => Math.Clamp(closedIndex, 0, Math.Max(remainingCount - 1, 0));
}
