/*
 * Builds in code the visual tree for one day cell of the board calendar: a classed Border around a
 * vertical stack holding a header, a warning line, a "No reports" placeholder and a list of
 * sessions. Each binding names a property path on the cell's data context, so the day view model
 * must expose IsToday, IsPast, IsInRange, DayName, DayText, CountText, Warning, HasWarning,
 * IsEmpty and Sessions. Session rows come from BuildBoardSession, which passes the work to the
 * CalendarView given as the service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CYRINO.App.Widgets.Calendar;

public partial class CalendarView
{
    private partial class BoardDayTemplate
    {
        /// <summary>
        /// Returns a new tree on each call, so every day item gets its own controls; d is carried
        /// into the session template for later casting.
        /// </summary>
        public static object BuildBoardDay(IServiceProvider d)
        {
            var dayBorder = new Border();
            dayBorder.Classes.Add("boardDay");
            // BindClass adds or removes each class as the bound boolean changes, so styles for
            // these classes apply only while the value is true.
            dayBorder.BindClass("today", new Binding("IsToday"), null);
            dayBorder.BindClass("past", new Binding("IsPast"), null);
            // The "!" negates IsInRange in the binding, so the outside style applies to every day
            // not in the month.
            dayBorder.BindClass("outside", new Binding("!IsInRange"), null);

            var content = new StackPanel();
            content.Spacing = 4;
            // Hiding the whole stack for out-of-range days leaves only the empty border, styled
            // through the outside class.
            content.Bind(Visual.IsVisibleProperty, new Binding("IsInRange"));
            dayBorder.Child = content;

            var header = new StackPanel();
            header.Margin = new Thickness(1.0, 0.0, 1.0, 2.0);
            content.Children.Add(header);

            var titleRow = new StackPanel();
            titleRow.Orientation = Orientation.Horizontal;
            titleRow.Spacing = 4;
            header.Children.Add(titleRow);

            var dayName = new TextBlock();
            dayName.Classes.Add("dayName");
            dayName.FontWeight = FontWeight.SemiBold;
            dayName.Bind(TextBlock.TextProperty, new Binding("DayName"));
            titleRow.Children.Add(dayName);

            var dateLabel = new TextBlock();
            dateLabel.Classes.Add("secondary");
            dateLabel.FontSize = 11;
            dateLabel.VerticalAlignment = VerticalAlignment.Bottom;
            dateLabel.Bind(TextBlock.TextProperty, new Binding("DayText"));
            titleRow.Children.Add(dateLabel);

            var todayPill = new Border();
            todayPill.Classes.Add("todayPill");
            todayPill.Bind(Visual.IsVisibleProperty, new Binding("IsToday"));
            titleRow.Children.Add(todayPill);

            var todayText = new TextBlock();
            todayText.FontSize = 9;
            // uint.MaxValue sets every ARGB byte to 0xFF, giving opaque white text on the pill.
            todayText.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
            todayText.Text = "Today";
            todayPill.Child = todayText;

            var summary = new TextBlock();
            summary.Classes.Add("secondary");
            summary.FontSize = 10;
            summary.Bind(TextBlock.TextProperty, new Binding("CountText"));
            header.Children.Add(summary);

            var warning = new TextBlock();
            warning.Classes.Add("warning");
            warning.FontSize = 10;
            warning.TextWrapping = TextWrapping.Wrap;
            warning.Bind(TextBlock.TextProperty, new Binding("Warning"));
            // The text stays bound while hidden; HasWarning alone decides whether the line shows.
            warning.Bind(Visual.IsVisibleProperty, new Binding("HasWarning"));
            content.Children.Add(warning);

            var noReports = new TextBlock();
            noReports.Classes.Add("secondary");
            noReports.FontSize = 11;
            noReports.Margin = new Thickness(1.0, 4.0, 0.0, 0.0);
            noReports.Text = "No reports";
            // IsEmpty and the Sessions list are bound separately, so the view model must keep
            // IsEmpty true only when Sessions is empty, or both could show at once.
            noReports.Bind(Visual.IsVisibleProperty, new Binding("IsEmpty"));
            content.Children.Add(noReports);

            var sessions = new ItemsControl();
            sessions.Bind(ItemsControl.ItemsSourceProperty, new Binding("Sessions"));
            // Each session is built by BuildBoardSession with the same service provider; the template's own
            // arguments are ignored.
            sessions.ItemTemplate = new FuncDataTemplate<EarningsBoardSessionViewModel>((_, _) => (Control)BuildBoardSession(d));
            content.Children.Add(sessions);

            return dayBorder;
        }

        /// <summary>
        /// Casts the provider to CalendarView, so d must be that view or the cast throws
        /// InvalidCastException.
        /// </summary>
        private static object BuildBoardSession(IServiceProvider d) => ((CalendarView)d).BuildSessionGroup();
    }
}
