/*
 * Wraps one chart template DTO for the widget menu, deriving display text from it and holding
 * observable rename and delete-confirm flags that together decide IsIdle.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.ChartTemplates;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// Template entry shown in the widget menu. Owns its own rename / delete-confirm
/// state machine, and exposes display-formatted properties (summary line, tooltip,
/// prompt) so the view needs no converters.
/// </summary>
public partial class ChartTemplateItemViewModel(ChartViewModel owner, ChartTemplateDto template) : ObservableObject
{
  public ChartViewModel Owner { get; } = owner;
  public string Id => template.Id;

  public string Name => template.Name;
  public bool IsDefault => template.IsDefault;

  public string DefaultToolTip =>
    template.IsDefault ? "Applied to new charts — click to stop" : "Apply to every new chart";

  public string Summary
  {
    get
    {
      // Absent timeframe or indicator list adds no part, so both missing gives an empty string; a
      // timeframe plus three indicators gives its display name, " · ", "3 indicators".
      var parts = new List<string>();
      if (template.Settings.Timeframe is { } tf)
        parts.Add(tf.GetDisplayName());
      if (template.Settings.Indicators is { } indicators)
        parts.Add(indicators.Count switch { 0 => "no indicators", 1 => "1 indicator", _ => $"{indicators.Count} indicators" });
      return string.Join(" · ", parts);
    }
  }

  public string DeletePrompt => "Delete " + template.Name + "?";

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(IsIdle))]
  public partial bool IsRenaming { get; set; }

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(IsIdle))]
  public partial bool IsConfirmingDelete { get; set; }

  /// <summary>
  /// Both flags raise a change notice for this, so bindings re-read it whenever either toggles.
  /// </summary>
  public bool IsIdle => !IsRenaming && !IsConfirmingDelete;

  /// <summary>
  /// Seeded once from the template's name at construction.
  /// </summary>
  [ObservableProperty]
  public partial string RenameText { get; set; } = template.Name;
}
