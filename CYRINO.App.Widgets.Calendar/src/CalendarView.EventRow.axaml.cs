/*
 * Builds in code the control tree for one calendar event row, whose text, visibility, tooltips and
 * style classes all come from bindings to whatever data context the row is given. BuildEventRow
 * wraps a seven-column grid in a Border and calls BuildMoveGroup twice to build the 15m and 30m
 * move columns from property-path prefixes. Clicks and context requests go to
 * OnRowContextRequested, OnHistoryClick and OnChartToggleClick on the same partial class. Some
 * grid columns hold more than one control, and their visibility bindings decide which one shows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CYRINO.App.Controls;
using System.Diagnostics.CodeAnalysis;

namespace CYRINO.App.Widgets.Calendar;

[SuppressMessage("AvaloniaXaml", "XAML1003:Invalid qualifier for AXAML and XAML files", Justification = "nameof refers to a C# property, not Xaml.")]
public partial class CalendarView : UserControl
{
    /// <summary>
    /// Each call returns a new row with its own bindings. All paths are relative, so the data
    /// context must expose the named properties (IsPast, Event.Symbol, Up15 and so on); a path that
    /// does not resolve leaves its target at the default value.
    /// </summary>
    private Control BuildEventRow()
    {
        var row = new Border();
        // Registered as a routed-event handler on the outer Border, so a context request raised
        // anywhere inside the row reaches OnRowContextRequested.
        row.AddHandler(ContextRequestedEvent, OnRowContextRequested);

        var historyItem = new MenuItem { Header = "History" };
        historyItem.Click += OnHistoryClick;
        var menu = new ContextMenu();
        menu.Items.Add(historyItem);
        row.ContextMenu = menu;

        // A transparent background, unlike a null one, makes the whole panel hit-testable, so the
        // row tooltip also shows over the gaps between children.
        var panel = new StackPanel { Background = Brushes.Transparent };
        panel.Classes.Add("event");
        // BindClass adds the "past" class while IsPast is true and removes it otherwise. The same
        // pattern drives "on", "high", "medium", "low", "positive" and "negative" below.
        panel.BindClass("past", new Binding("IsPast"), null);
        panel.Bind(ToolTip.TipProperty, new Binding("ToolTipText"));
        row.Child = panel;

        // The fixed widths 20, 24, 92 and 64 hold the toggle, flag, badge or impact marker, and
        // time. The star column gives the title all remaining width, and the two Auto columns size
        // to the details and to the move, warning and outside-hours controls.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("20,24,92,64,*,Auto,Auto") };
        panel.Children.Add(grid);

        var chartToggle = new Button { HorizontalAlignment = HorizontalAlignment.Left };
        Grid.SetColumn(chartToggle, 0);
        chartToggle.Classes.Add("chartToggle");
        chartToggle.BindClass("on", new Binding("IsOnChart"), null);
        chartToggle.Bind(IsVisibleProperty, new Binding("HasChartToggle"));
        chartToggle.Bind(ToolTip.TipProperty, new Binding("ChartToggleToolTip"));
        chartToggle.Click += OnChartToggleClick;
        chartToggle.Content = new PathIcon
        {
            Width = 11,
            Height = 11,
            Data = this.FindResource("ChartEventIcon") as Geometry
        };
        grid.Children.Add(chartToggle);

        var flag = new CountryFlag
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(flag, 1);
        flag.Classes.Add("dim");
        flag.Bind(CountryFlag.CodeProperty, new Binding("FlagCode"));
        flag.Bind(IsVisibleProperty, new Binding("HasFlag"));
        flag.Bind(ToolTip.TipProperty, new Binding("Event.TypeName"));
        grid.Children.Add(flag);

        var badge = new Border();
        Grid.SetColumn(badge, 2);
        badge.Classes.Add("badge");
        badge.Classes.Add("dim");
        badge.Bind(IsVisibleProperty, new Binding("ShowsFigures"));
        var badgeText = new TextBlock();
        badgeText.Bind(TextBlock.TextProperty, new Binding("Event.Symbol"));
        badge.Child = badgeText;
        grid.Children.Add(badge);

        // Shares column 2 with the badge. ShowsFigures and HasImpact decide which of the two is
        // visible; if both are true, the two overlap.
        var impact = new Border();
        Grid.SetColumn(impact, 2);
        impact.Classes.Add("impact");
        impact.Classes.Add("dim");
        impact.BindClass("high", new Binding("IsHighImpact"), null);
        impact.BindClass("medium", new Binding("IsMediumImpact"), null);
        impact.BindClass("low", new Binding("IsLowImpact"), null);
        impact.Bind(IsVisibleProperty, new Binding("HasImpact"));
        impact.Bind(ToolTip.TipProperty, new Binding("ImpactText"));
        grid.Children.Add(impact);

        var time = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(time, 3);
        time.Classes.Add("dim");
        time.Bind(TextBlock.TextProperty, new Binding("TimeText"));
        grid.Children.Add(time);

        var title = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(title, 4);
        title.Classes.Add("dim");
        title.Bind(TextBlock.TextProperty, new Binding("Event.Company"));
        grid.Children.Add(title);

        var details = new StackPanel
        {
            Margin = new Thickness(8, 0, 0, 0),
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        Grid.SetColumn(details, 5);
        details.Classes.Add("dim");
        // HasDetail hides the whole details panel, including the type name, and is bound again on
        // the detail text inside it.
        details.Bind(IsVisibleProperty, new Binding("HasDetail"));

        var country = new TextBlock { FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
        country.Bind(TextBlock.TextProperty, new Binding("Event.Detail"));
        country.Bind(IsVisibleProperty, new Binding("HasDetail"));
        details.Children.Add(country);

        var currency = new TextBlock { FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
        currency.Classes.Add("secondary");
        currency.Bind(TextBlock.TextProperty, new Binding("Event.TypeName"));
        // The same Event.TypeName also serves as the flag tooltip in column 1.
        currency.Bind(IsVisibleProperty, new Binding("ShowsTypeName"));
        details.Children.Add(currency);
        grid.Children.Add(details);

        var moves = new StackPanel
        {
            Margin = new Thickness(8, 0, 0, 0),
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(moves, 6);
        moves.Bind(IsVisibleProperty, new Binding("ShowsMoveAverages"));
        // Each group gets path prefixes, not values. For example, "Up15" becomes the bindings
        // Up15.IsUp and Up15.Text inside BuildMoveGroup.
        moves.Children.Add(BuildMoveGroup("15m", "Move15ToolTip", "Up15", "Down15"));
        moves.Children.Add(BuildMoveGroup("30m", "Move30ToolTip", "Up30", "Down30"));
        grid.Children.Add(moves);

        // Shares column 6 with the move averages and the outside-hours marker. Right alignment
        // places it at the cell's end when more than one of them is visible.
        var moveWarning = new Button
        {
            Margin = new Thickness(8, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        Grid.SetColumn(moveWarning, 6);
        moveWarning.Classes.Add("moveWarning");
        moveWarning.Bind(IsVisibleProperty, new Binding("ShowsMoveWarning"));
        moveWarning.Bind(ToolTip.TipProperty, new Binding("MoveWarningText"));
        // Uses the same handler as the History context-menu item, so clicking the warning has the
        // same effect.
        moveWarning.Click += OnHistoryClick;
        var warningIcon = new PathIcon
        {
            Width = 12,
            Height = 12,
            Data = this.FindResource("WarningIcon") as Geometry
        };
        // A resource observable, unlike a one-time lookup, updates Foreground whenever
        // WarningBrush changes, such as when the theme changes.
        warningIcon.Bind(ForegroundProperty, warningIcon.GetResourceObservable("WarningBrush"));
        moveWarning.Content = warningIcon;
        grid.Children.Add(moveWarning);

        var outsideHours = new Border
        {
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(2, 0, 2, 0),
            Background = Brushes.Transparent,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(outsideHours, 6);
        outsideHours.Bind(IsVisibleProperty, new Binding("ShowsOutsideHours"));
        outsideHours.Bind(ToolTip.TipProperty, new Binding("OutsideHoursText"));
        var outsideHoursIcon = new PathIcon
        {
            Width = 12,
            Height = 12,
            Data = this.FindResource("OutsideHoursIcon") as Geometry
        };
        outsideHoursIcon.Bind(ForegroundProperty, outsideHoursIcon.GetResourceObservable("SecondaryText"));
        outsideHours.Child = outsideHoursIcon;
        grid.Children.Add(outsideHours);

        return row;
    }

    /// <summary>
    /// Static, because it only builds controls and bindings from the given label and paths: a label
    /// beside a vertical stack with the up value above the down value.
    /// </summary>
    private static Control BuildMoveGroup(string label, string toolTipPath, string upPath, string downPath)
    {
        var group = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Background = Brushes.Transparent
        };
        group.Bind(ToolTip.TipProperty, new Binding(toolTipPath));

        var labelText = new TextBlock { Text = label };
        labelText.Classes.Add("moveLabel");
        group.Children.Add(labelText);

        var values = new StackPanel();

        var up = new TextBlock();
        up.Classes.Add("move");
        // Only the up line can get "positive" and only the down line "negative". Each class reads
        // a different flag, IsUp or IsDown, on its own path.
        up.BindClass("positive", new Binding(upPath + ".IsUp"), null);
        up.Bind(TextBlock.TextProperty, new Binding(upPath + ".Text"));
        values.Children.Add(up);

        var down = new TextBlock();
        down.Classes.Add("move");
        down.BindClass("negative", new Binding(downPath + ".IsDown"), null);
        down.Bind(TextBlock.TextProperty, new Binding(downPath + ".Text"));
        values.Children.Add(down);

        group.Children.Add(values);
        return group;
    }
}
