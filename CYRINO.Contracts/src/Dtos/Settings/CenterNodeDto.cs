using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Settings;

/// <summary>
/// A node in the serialized center split tree. Leaves hold the id of a persisted center view;
/// branches hold an orientation and children weighted by <see cref="Size"/>.
/// </summary>
public class CenterNodeDto
{
    /// <summary>
    /// Id of the view to show, or null when this node is a split branch rather than a leaf.
    /// </summary>
    public string? WidgetId { get; set; }

    /// <summary>How a split branch's children are arranged; ignored on a leaf.</summary>
    public SplitOrientation Orientation { get; set; }

    /// <summary>True when this node is a leaf view (no split children).</summary>
    public bool IsLeaf => WidgetId is not null;

    /// <summary>Split children; empty on a leaf.</summary>
    public List<CenterNodeDto> Children { get; set; } = [];

    /// <summary>Relative weight among siblings for splitter resizing.</summary>
    public double Size { get; set; } = 1;
}
