using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;

namespace CYRINO.App.Widgets.Calendar;

public partial class CalendarView : IServiceProvider
{
    /// <summary>
    /// Any type the view is assignable to, such as the view itself or an interface it implements,
    /// resolves to this view; every other type resolves to null.
    /// </summary>
    object? IServiceProvider.GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

    /// <summary>
    /// Each call builds a new brush instance, so callers never share one.
    /// </summary>
    private static IBrush CreateEarningsCardBrush() => new SolidColorBrush(Color.Parse("#22262D"));

    private static IBrush CreateEarningsColumnBrush() => new SolidColorBrush(Color.Parse("#171A1F"));

    private static IBrush CreateImpactLowBrush() => new SolidColorBrush(Color.Parse("#E3C34A"));

    /// <summary>
    /// The range icons repeat the same calendar frame subpaths and differ only in the final marker.
    /// Keep the frame identical so the icons line up when switching ranges.
    /// </summary>
    private static Geometry CreateRangeTodayIcon() => StreamGeometry.Parse(
        "M3,5 H21 V9 H3 Z M3,9 H5 V21 H3 Z M19,9 H21 V21 H19 Z M5,19 H19 V21 H5 Z M7,2 H9 V5 H7 Z M15,2 H17 V5 H15 Z M7,11 H12 V16 H7 Z");

    private static Geometry CreateRangeThisWeekIcon() => StreamGeometry.Parse(
        "M3,5 H21 V9 H3 Z M3,9 H5 V21 H3 Z M19,9 H21 V21 H19 Z M5,19 H19 V21 H5 Z M7,2 H9 V5 H7 Z M15,2 H17 V5 H15 Z M7,12.5 H17 V15.5 H7 Z");

    private static Geometry CreateRangeNextWeekIcon() => StreamGeometry.Parse(
        "M3,5 H21 V9 H3 Z M3,9 H5 V21 H3 Z M19,9 H21 V21 H19 Z M5,19 H19 V21 H5 Z M7,2 H9 V5 H7 Z M15,2 H17 V5 H15 Z M7,13 H12.5 V10.5 L17,14 L12.5,17.5 V15 H7 Z");

    private static Geometry CreateRangeThisMonthIcon() => StreamGeometry.Parse(
        "M3,5 H21 V9 H3 Z M3,9 H5 V21 H3 Z M19,9 H21 V21 H19 Z M5,19 H19 V21 H5 Z M7,2 H9 V5 H7 Z M15,2 H17 V5 H15 Z M7,11 H9 V13 H7 Z M11,11 H13 V13 H11 Z M15,11 H17 V13 H15 Z M7,15 H9 V17 H7 Z M11,15 H13 V17 H11 Z M15,15 H17 V17 H15 Z");

    private static Geometry CreateEventEarningsIcon() => StreamGeometry.Parse(
        "M7,15H9C9,16.08 10.37,17 12,17C13.63,17 15,16.08 15,15C15,13.9 13.96,13.5 11.76,12.97C9.64,12.44 7,11.78 7,9C7,7.21 8.47,5.69 10.5,5.18V3H13.5V5.18C15.53,5.69 17,7.21 17,9H15C15,7.92 13.63,7 12,7C10.37,7 9,7.92 9,9C9,10.1 10.04,10.5 12.24,11.03C14.36,11.56 17,12.22 17,15C17,16.79 15.53,18.31 13.5,18.82V21H10.5V18.82C8.47,18.31 7,16.79 7,15Z");

    private static Geometry CreateEventEconomicIcon() => StreamGeometry.Parse(
        "M12,1.5 L22,6.5 V8.5 H2 V6.5 Z M4,10 H7 V17 H4 Z M10.5,10 H13.5 V17 H10.5 Z M17,10 H20 V17 H17 Z M2,18.5 H22 V21.5 H2 Z");

    /// <summary>
    /// The F0 prefix selects even-odd fill, so the circle cuts a hole in the tag shape instead of
    /// filling it.
    /// </summary>
    private static Geometry CreateEventOtherIcon() => StreamGeometry.Parse(
        "F0 M2,2 H11.5 L22,12.5 L12.5,22 L2,11.5 Z M7,4.5 A2.5,2.5 0 1 0 7,9.5 A2.5,2.5 0 1 0 7,4.5 Z");

    /// <summary>Icons the row and session builders look up on the view itself.</summary>
    private static void AddIcons(IResourceDictionary resources)
    {
        // These keys are looked up by name with FindResource. A renamed key makes the `as
        // Geometry` lookup yield null, and that icon draws nothing.
        resources["ChartEventIcon"] = StreamGeometry.Parse("M3,3 H5 V19 H21 V21 H3 Z M7,13 L11,9 L14,12 L20,6 L21.4,7.4 L14,14.8 L11,11.8 L8.4,14.4 Z");
        resources["WarningIcon"] = StreamGeometry.Parse("M1,21 H23 L12,2 Z M13,18 H11 V16 H13 Z M13,14 H11 V10 H13 Z");
        resources["OutsideHoursIcon"] = StreamGeometry.Parse("M12,3 A9,9 0 1 0 21,12 A7,7 0 0 1 12,3 Z");
        resources["BeforeOpenIcon"] = StreamGeometry.Parse("M12,7 A5,5 0 1 1 12,17 A5,5 0 1 1 12,7 Z");
    }

    /// <summary>One board row: the week's days side by side, each built by the board day template.</summary>
    private Control BuildBoardWeek()
    {
        // Every binding here resolves against the week's DataContext, which must expose Title,
        // ShowsTitle, Days and Columns.
        var panel = new StackPanel { Margin = new Avalonia.Thickness(0, 0, 0, 8) };
        var title = new TextBlock { FontWeight = FontWeight.SemiBold, Margin = new Avalonia.Thickness(0, 0, 0, 4) };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Bind(IsVisibleProperty, new Binding("ShowsTitle"));
        panel.Children.Add(title);
        var days = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<EarningsBoardDayViewModel>((_, _) => (Control)BoardDayTemplate.BuildBoardDay(this)),
        };
        days.ItemsPanel = new FuncTemplate<Panel?>(() =>
        {
            // Rows = 1 keeps all days of the week on one line; Columns comes from the week's
            // DataContext, not the day count.
            var grid = new Avalonia.Controls.Primitives.UniformGrid { Rows = 1 };
            grid.Bind(Avalonia.Controls.Primitives.UniformGrid.ColumnsProperty, new Binding("Columns"));
            return grid;
        });
        days.Bind(ItemsControl.ItemsSourceProperty, new Binding("Days"));
        panel.Children.Add(days);
        return panel;
    }
}
