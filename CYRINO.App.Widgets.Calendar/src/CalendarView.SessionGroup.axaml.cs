/*
 * Builds in code the visual tree for one session group: a header row with two status icons, a
 * trimmed title and a count, then a list of event cards, then a "more" button. Every part binds by
 * name to the DataContext it inherits, so one tree serves whichever group object is assigned.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;

namespace CYRINO.App.Widgets.Calendar;

public partial class CalendarView : UserControl
{
    /// <summary>
    /// Creates a fresh tree on every call and keeps no reference to it.
    /// </summary>
    private Control BuildSessionGroup()
    {
        var root = new StackPanel
        {
            Margin = new Thickness(0, 2, 0, 4),
            Spacing = 3
        };

        // Neither icon sets a column, so both share auto column 0. The star column gives the title
        // whatever width is left, so a long title is trimmed with an ellipsis while the count in
        // column 2 stays whole.
        var header = new Grid
        {
            Margin = new Thickness(1, 0, 1, 0),
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        root.Children.Add(header);

        var beforeOpenIcon = new PathIcon
        {
            Width = 10,
            Height = 10,
            Margin = new Thickness(0, 0, 4, 0),
            Data = this.FindResource("BeforeOpenIcon") as Geometry
        };
        // Binding through the resource observable keeps the brush updated when the resource
        // changes, whereas the geometry above is read once and is null if the lookup fails.
        beforeOpenIcon.Bind(TemplatedControl.ForegroundProperty, beforeOpenIcon.GetResourceObservable("WarningBrush"));
        beforeOpenIcon.Bind(Visual.IsVisibleProperty, new Binding("IsBeforeOpen"));
        header.Children.Add(beforeOpenIcon);

        var outsideHoursIcon = new PathIcon
        {
            Width = 10,
            Height = 10,
            Margin = new Thickness(0, 0, 4, 0),
            Data = this.FindResource("OutsideHoursIcon") as Geometry
        };
        outsideHoursIcon.Bind(TemplatedControl.ForegroundProperty, outsideHoursIcon.GetResourceObservable("CurrentFrameBrush"));
        outsideHoursIcon.Bind(Visual.IsVisibleProperty, new Binding("IsAfterClose"));
        header.Children.Add(outsideHoursIcon);

        var title = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(title, 1);
        title.Classes.Add("sessionTitle");
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        header.Children.Add(title);

        var time = new TextBlock
        {
            Margin = new Thickness(4, 0, 0, 0),
            FontWeight = FontWeight.Normal
        };
        Grid.SetColumn(time, 2);
        time.Classes.Add("sessionTitle");
        time.Bind(TextBlock.TextProperty, new Binding("CountText"));
        header.Children.Add(time);

        // BuildCard runs once for each item the template realizes, and the panel reuses the root's
        // 3-pixel spacing.
        var events = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 3 }),
            ItemTemplate = new FuncDataTemplate<CalendarEventRowViewModel>((_, _) => BuildCard())
        };
        events.Bind(ItemsControl.ItemsSourceProperty, new Binding("Shown"));
        root.Children.Add(events);

        var more = new Button();
        more.Classes.Add("more");
        more.Bind(ContentControl.ContentProperty, new Binding("MoreText"));
        more.Bind(Button.CommandProperty, new Binding("ToggleExpandedCommand"));
        // The button is hidden unless the group reports HasMore, and its label and command come
        // from the same group.
        more.Bind(Visual.IsVisibleProperty, new Binding("HasMore"));
        root.Children.Add(more);

        return root;
    }
}
