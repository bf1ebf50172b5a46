/*
 * Edits a layout tree whose leaves each hold one widget id and whose inner nodes split their
 * children horizontally or vertically, with each child's Size as its relative share. Insert,
 * Remove and Prune change the nodes they are given in place, and return the root to use, which may
 * be another node or null. Remove, Prune and Copy pass each split they touch to Simplify, which
 * drops empty splits, replaces one-child splits by their child and merges child splits of the same
 * orientation into their parent.
 */
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class CenterLayoutHelpers
{
    /// <summary>
    /// Depth-first search that returns the first matching leaf in child order, so with duplicate
    /// ids the earliest one wins.
    /// </summary>
    private static CenterNodeDto? Find(CenterNodeDto node, string widgetId)
    {
        return !node.IsLeaf
            ? node.Children.Select(x => Find(x, widgetId)).FirstOrDefault(x => x is not null)
            : node.WidgetId == widgetId ? node : null;
    }

    public static CenterNodeDto Leaf(string widgetId)
        => new() { WidgetId = widgetId };

    public static IEnumerable<string> GetWidgetIds(this CenterNodeDto? node)
    {
        return node is null
            ? Array.Empty<string>()
            : node.IsLeaf ? [node.WidgetId!] : node.Children.SelectMany(GetWidgetIds);
    }

    public static CenterNodeDto Insert(CenterNodeDto? root, string widgetId, string? targetId = null, DropEdge edge = DropEdge.Right)
    {
        var node = Leaf(widgetId);
        if (root is null)
            return node;

        var orientation = edge is DropEdge.Left or DropEdge.Right ? SplitOrientation.Horizontal : SplitOrientation.Vertical;
        var prepend = edge is DropEdge.Left or DropEdge.Top;
        var target = targetId is null ? null : Find(root, targetId);
        // An unknown or absent target sends the widget to the right end of the whole layout,
        // whatever edge was asked for.
        if (target is null)
        {
            target = root;
            orientation = SplitOrientation.Horizontal;
            prepend = false;
        }
        var parent = FindParent(root, target);
        // The parent already splits in this direction, so the target gives up half its share:
        // dropping right of a target of size 1 leaves two siblings of 0.5, with the new one just
        // after it.
        if (parent?.Orientation == orientation)
        {
            node.Size = target.Size / 2;
            target.Size /= 2;
            var index = parent.Children.IndexOf(target);
            parent.Children.Insert(prepend ? index : index + 1, node);
            return root;
        }
        // Reached when the root itself is the target; the widget joins the root's children at the
        // start or end with their average share instead of halving a sibling.
        if (target == root && !root.IsLeaf && root.Orientation == orientation)
        {
            node.Size = root.Children.Average(x => x.Size);
            root.Children.Insert(prepend ? 0 : root.Children.Count, node);
            return root;
        }
        // Otherwise the target is wrapped in a new split that takes over its share, and both
        // halves restart at equal sizes of 1.
        var split = new CenterNodeDto { Orientation = orientation, Size = target.Size };
        split.Children = prepend ? [node, target] : [target, node];
        var replacement = split;
        target.Size = 1;
        node.Size = 1;
        if (parent is null)
            return replacement;

        parent.Children[parent.Children.IndexOf(target)] = replacement;
        return root;
    }

    public static CenterNodeDto? Remove(CenterNodeDto? root, string widgetId)
    {
        if (root is null)
            return null;

        if (root.IsLeaf)
            return root.WidgetId == widgetId ? null : root;

        // The index steps back after a removal so the child shifted into this slot is not skipped.
        for (var i = 0; i < root.Children.Count; i++)
        {
            var child = Remove(root.Children[i], widgetId);
            if (child is null)
                root.Children.RemoveAt(i--);
            else
                root.Children[i] = child;
        }
        return Simplify(root);
    }

    public static CenterNodeDto? Normalize(CenterNodeDto? root, IReadOnlyCollection<string> centerIds)
    {
        // Prune first drops unknown and repeated ids, then every id still missing is appended at
        // the right end of the root.
        root = Prune(root, centerIds, []);
        var present = GetWidgetIds(root).ToHashSet();
        foreach (var id in centerIds.Where(x => !present.Contains(x)))
            root = Insert(root, id);
        return root;
    }

    public static CenterNodeDto? Copy(CenterNodeDto? node, IReadOnlyDictionary<string, string> widgetIds)
    {
        if (node is null)
            return null;

        if (node.IsLeaf)
            return widgetIds.TryGetValue(node.WidgetId!, out var id) ? new CenterNodeDto { WidgetId = id, Size = node.Size } : null;

        return Simplify(new CenterNodeDto
        {
            Orientation = node.Orientation,
            Size = node.Size,
            Children = node.Children.Select(x => Copy(x, widgetIds)).OfType<CenterNodeDto>().ToList()
        });
    }

    public static bool Contains(CenterNodeDto? root, string widgetId)
        => root is not null && Find(root, widgetId) is not null;

    public static CenterNodeDto? Prune(CenterNodeDto? node, IReadOnlyCollection<string> centerIds, HashSet<string> seen)
    {
        if (node is null)
            return null;

        if (node.IsLeaf)
            return centerIds.Contains(node.WidgetId!) && seen.Add(node.WidgetId!) ? node : null;

        node.Children = node.Children.Select(x => Prune(x, centerIds, seen)).OfType<CenterNodeDto>().ToList();
        return Simplify(node);
    }

    private static CenterNodeDto? Simplify(CenterNodeDto split)
    {
        if (split.Children.Count == 0)
            return null;
        if (split.Children.Count == 1)
        {
            // The child inherits the split's share, so its siblings keep their proportions.
            var child = split.Children[0];
            child.Size = split.Size;
            return child;
        }

        var children = new List<CenterNodeDto>();
        foreach (var child in split.Children)
        {
            // A child with the same orientation is dissolved into this split, and its children are
            // rescaled to fill the child's share: a child of size 2 holding children of 1 and 3
            // gives 0.5 and 1.5.
            if (!child.IsLeaf && child.Orientation == split.Orientation)
            {
                var total = child.Children.Sum(x => x.Size);
                foreach (var grandchild in child.Children)
                {
                    grandchild.Size = child.Size * grandchild.Size / total;
                    children.Add(grandchild);
                }
                continue;
            }
            children.Add(child);
        }
        split.Children = children;
        return split;
    }

    /// <summary>
    /// Returns the split whose Children list contains child, matched by Equals; for the root this
    /// gives null.
    /// </summary>
    private static CenterNodeDto? FindParent(CenterNodeDto node, CenterNodeDto child)
    {
        return !node.IsLeaf
            ? node.Children.Contains(child)
                ? node
                : node.Children.Select(x => FindParent(x, child)).FirstOrDefault(x => x is not null)
            : null;
    }
}
