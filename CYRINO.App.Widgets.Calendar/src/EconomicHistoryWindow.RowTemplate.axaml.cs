/*
 * Builds in code one row of the economic history list: a six-column grid holding date, time,
 * actual, consensus, previous and a strip of move and range stats, plus a tooltip with a title, a
 * price sparkline, fixed axis labels, a summary and an optional warning. No binding sets a source,
 * so every value resolves by property name against the DataContext the row inherits.
 * CreateMoveStat and CreateRangeStat build the stat cells that Build places in the last column.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.Calendar;

public partial class EconomicHistoryWindow : AppWindow
{
    private static partial class HistoryRowTemplate
    {
        /// <summary>
        /// Each call returns a new, independent control tree, so one row object is made per
        /// realized item, and any item exposing these property names can fill it.
        /// </summary>
        public static object Build(IServiceProvider? services)
        {
            // Date and time get fixed widths of 130 and 64, Auto sizes the stats strip to its
            // content, and the three star columns share what is left equally; for a 700-wide row
            // with 190 of stats, each figure column gets (700-130-64-190)/3 = 105. The transparent
            // background makes the whole row hit-testable, so the tooltip opens over gaps as well
            // as text.
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("130,64,*,*,*,Auto"),
                Background = Brushes.Transparent
            };

            // MaxWidth 320 bounds the wrap width of the summary and warning and leaves room for
            // the 300-wide sparkline and axis.
            var tip = new StackPanel { MaxWidth = 320, Spacing = 4 };
            ToolTip.SetTip(row, tip);

            var title = new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 12 };
            title.Bind(TextBlock.TextProperty, new Binding("StatsTitle"));
            tip.Children.Add(title);

            var sparkline = new PriceMoveSparkline
            {
                Width = 300,
                Height = 70,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            sparkline.Bind(PriceMoveSparkline.BarsProperty, new Binding("Path"));
            sparkline.Bind(PriceMoveSparkline.MomentProperty, new Binding("Moment"));
            sparkline.Bind(PriceMoveSparkline.ReferencePriceProperty, new Binding("ReferencePrice"));
            // The chart and its axis are hidden together through the same HasPath binding, so the
            // axis labels never show without a chart.
            sparkline.Bind(Visual.IsVisibleProperty, new Binding("HasPath"));
            tip.Children.Add(sparkline);

            // The axis shares the sparkline's width of 300 and left alignment, so its star column
            // pushes the end label to the chart's right edge.
            var axis = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Width = 300,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            axis.Bind(Visual.IsVisibleProperty, new Binding("HasPath"));

            // Both axis labels are fixed text rather than bindings, so they will not follow any
            // change in the span the sparkline draws.
            var axisStart = new TextBlock { FontSize = 10, Text = "−15m" };
            axisStart.Classes.Add("secondary");
            axis.Children.Add(axisStart);

            var axisEnd = new TextBlock { FontSize = 10, Text = "+30m" };
            Grid.SetColumn(axisEnd, 1);
            axisEnd.Classes.Add("secondary");
            axis.Children.Add(axisEnd);

            tip.Children.Add(axis);

            var summary = new TextBlock { FontSize = 11, TextWrapping = TextWrapping.Wrap };
            summary.Classes.Add("secondary");
            summary.Bind(TextBlock.TextProperty, new Binding("MomentText"));
            tip.Children.Add(summary);

            var warning = new TextBlock { FontSize = 11, TextWrapping = TextWrapping.Wrap };
            warning.Classes.Add("warning");
            warning.Bind(TextBlock.TextProperty, new Binding("StatsNote"));
            // The warning's visibility comes from its own flag, not from whether StatsNote has
            // text.
            warning.Bind(Visual.IsVisibleProperty, new Binding("HasStatsNote"));
            tip.Children.Add(warning);

            var date = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            date.Bind(TextBlock.TextProperty, new Binding("DateText"));
            row.Children.Add(date);

            var time = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(time, 1);
            time.Classes.Add("secondary");
            time.Bind(TextBlock.TextProperty, new Binding("TimeText"));
            // The time cell carries its own tooltip binding, separate from the row-level tip.
            time.Bind(ToolTip.TipProperty, new Binding("TimeToolTip"));
            row.Children.Add(time);

            var actual = new TextBlock { FontWeight = FontWeight.SemiBold };
            Grid.SetColumn(actual, 2);
            actual.Classes.Add("figure");
            actual.Bind(TextBlock.TextProperty, new Binding("ActualText"));
            row.Children.Add(actual);

            var forecast = new TextBlock();
            Grid.SetColumn(forecast, 3);
            forecast.Classes.Add("figure");
            forecast.Bind(TextBlock.TextProperty, new Binding("ConsensusText"));
            row.Children.Add(forecast);

            var previous = new TextBlock();
            Grid.SetColumn(previous, 4);
            previous.Classes.Add("figure");
            previous.Classes.Add("secondary");
            previous.Bind(TextBlock.TextProperty, new Binding("PreviousText"));
            row.Children.Add(previous);

            // The left margin of 10 keeps the stats strip apart from the previous-value column.
            var stats = new StackPanel
            {
                Margin = new Thickness(10, 0, 0, 0),
                Orientation = Orientation.Horizontal
            };
            Grid.SetColumn(stats, 5);
            // The order of these stats sets their left-to-right display order. Range15 sits
            // after the 15-minute change and Range30 after the 30-minute one.
            stats.Children.Add(CreateMoveStat("PriorDayText", "IsPriorDayUp", "IsPriorDayDown"));
            stats.Children.Add(CreateMoveStat("DayText", "IsDayUp", "IsDayDown"));
            stats.Children.Add(CreateMoveStat("Change15Text", "IsChange15Up", "IsChange15Down"));
            stats.Children.Add(CreateRangeStat("Range15Text"));
            stats.Children.Add(CreateMoveStat("Change30Text", "IsChange30Up", "IsChange30Down"));
            stats.Children.Add(CreateRangeStat("Range30Text"));
            row.Children.Add(stats);

            return row;
        }

        /// <summary>
        /// The two boolean paths switch the positive and negative classes independently: when both
        /// are false the cell gets neither class, and when both are true it gets both.
        /// </summary>
        private static TextBlock CreateMoveStat(string textPath, string positivePath, string negativePath)
        {
            var stat = new TextBlock();
            stat.Classes.Add("stat");
            stat.BindClass("positive", new Binding(positivePath), null);
            stat.BindClass("negative", new Binding(negativePath), null);
            stat.Bind(TextBlock.TextProperty, new Binding(textPath));
            return stat;
        }

        /// <summary>
        /// Range cells have fixed classes and no up or down class binding, so their styling never
        /// reflects direction.
        /// </summary>
        private static TextBlock CreateRangeStat(string textPath)
        {
            var stat = new TextBlock();
            stat.Classes.Add("stat");
            stat.Classes.Add("range");
            stat.Bind(TextBlock.TextProperty, new Binding(textPath));
            return stat;
        }
    }
}
