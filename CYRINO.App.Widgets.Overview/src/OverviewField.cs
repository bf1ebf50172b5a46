using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Overview;

/// <summary>one labeled value in an overview section. the value (and its tooltip) are observable so the row updates in place.</summary>
public partial class OverviewField(string label, string value, string? toolTip = null, string? description = null) : ObservableObject
{
   public string Label { get; } = label;
   public string? Description { get; } = description;

   /// <summary>
   /// Value has no NotifyPropertyChangedFor, so changing it leaves Tip alone; only ToolTip changes
   /// re-raise Tip.
   /// </summary>
   [ObservableProperty] public partial string Value { get; set; } = value;

   /// <summary>
   /// Tip is computed on read, so this attribute is what makes bindings re-read the merged hover
   /// text when ToolTip changes.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(Tip))]
   public partial string? ToolTip { get; set; } = toolTip;

   /// <summary>the description and the tooltip joined — the merged hover text the field row shows.</summary>
   public string? Tip => OverviewHelpers.JoinTip(Description, ToolTip);
}
