/*
 * Builds two calendar pieces in code: a day header and a "Now" marker line. Each returns a new
 * control whose text, classes and visibility come from bindings, so it shows data only once it
 * sits under a DataContext with the bound properties. Brushes are looked up as resources by key.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace CYRINO.App.Widgets.Calendar;

public partial class CalendarView : UserControl
{
    private static Control BuildDayHeader()
    {
        var day = new StackPanel
        {
            Margin = new Thickness(0, 6, 0, 0)
        };
        day.Classes.Add("day");
        // The "today" and "past" classes are switched on and off by the bound flags, so styles can
        // target those states.
        day.BindClass("today", new Binding("IsToday"), null);
        day.BindClass("past", new Binding("IsPast"), null);

        // The title takes the remaining width, while the count text is sized to its content at the
        // right edge.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };

        var title = new TextBlock
        {
            FontWeight = FontWeight.SemiBold
        };
        title.Classes.Add("dayTitle");
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        header.Children.Add(title);

        var subtitle = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Bottom
        };
        Grid.SetColumn(subtitle, 1);
        subtitle.Classes.Add("secondary");
        subtitle.Bind(TextBlock.TextProperty, new Binding("CountText"));
        header.Children.Add(subtitle);

        day.Children.Add(header);

        var warning = new TextBlock
        {
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap
        };
        warning.Classes.Add("warning");
        warning.Bind(TextBlock.TextProperty, new Binding("Warning"));
        // The warning stays hidden unless HasWarning is true, and it wraps instead of widening the
        // day.
        warning.Bind(Visual.IsVisibleProperty, new Binding("HasWarning"));
        day.Children.Add(warning);

        var rule = new Border
        {
            Height = 1,
            Margin = new Thickness(0, 3, 0, 0)
        };
        rule.Classes.Add("dayRule");
        // The brush is read from the PanelStroke resource through an observable, which follows
        // that resource if it changes.
        rule.Bind(Border.BackgroundProperty, rule.GetResourceObservable("PanelStroke"));
        day.Children.Add(rule);

        return day;
    }

    private static Control BuildNowIndicator()
    {
        var indicator = new DockPanel
        {
            Margin = new Thickness(0, 1, 0, 1)
        };

        var label = new TextBlock
        {
            Margin = new Thickness(0, 0, 6, 0),
            FontSize = 10,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Text = "Now"
        };
        // The label is docked left and the line is added last, so the line takes the width the
        // label leaves.
        DockPanel.SetDock(label, Dock.Left);
        label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("SystemAccentColor"));
        indicator.Children.Add(label);

        var line = new Border
        {
            Height = 1,
            VerticalAlignment = VerticalAlignment.Center
        };
        line.Bind(Border.BackgroundProperty, line.GetResourceObservable("SystemAccentColor"));
        indicator.Children.Add(line);

        return indicator;
    }
}
