namespace CYRINO.App.Widgets.Overview;

/// <summary>a group of fields under one heading. fixed at construction.</summary>
public class OverviewSection
{
   /// <summary>
   /// The list is stored as given, not copied; the section never adds or removes rows, only each
   /// field's value changes.
   /// </summary>
   public OverviewSection(string title, IReadOnlyList<OverviewField> fields)
   {
      Title = title;
      Fields = fields;
   }

   public string Title { get; }
   public IReadOnlyList<OverviewField> Fields { get; }
}
