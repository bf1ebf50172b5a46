/*
 * Recursive layout tree node with an optional widget id, child nodes split along an orientation,
 * and a relative size that defaults to 1.0.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class CenterNodeEntity {
  public string? WidgetId { get; set; }
  public SplitOrientation Orientation { get; set; }
  public List<CenterNodeEntity> Children { get; set; } = [];
  public double Size { get; set; } = 1.0;
}
