namespace CYRINO.Contracts.Entities;

/// <summary>
/// A single drawing change, recording the pre-change version, the post-change version (either may be
/// <see langword="null"/>) and the index the drawing was at.
/// </summary>
public sealed record ChartDrawingChange(ChartDrawingEntity? Before, ChartDrawingEntity? After, int Index);
