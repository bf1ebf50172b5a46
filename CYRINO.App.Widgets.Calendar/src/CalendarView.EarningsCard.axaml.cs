/*
 * Builds one earnings card in code. Every text, visibility flag and style class on it is bound to
 * the card's inherited DataContext, so the same tree can serve any item. User input is routed to
 * handler methods of the CalendarView partial class: pointer release and context requests on the
 * card, the History menu item, and the filing button. The layout stacks a header row, a company
 * line, an optional figures row and an optional note line.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace CYRINO.App.Widgets.Calendar;

public partial class CalendarView : UserControl
{
    // one earnings card: symbol, company, time, reported figures, estimate and a note line
    Control BuildCard()
    {
        var card = new Border();
        card.Classes.Add("earningsCard");
        // BindClass adds or removes the style class as the bound boolean changes, so one card can
        // carry past, fresh and selected at the same time.
        card.BindClass("past", new Binding("IsPast"), null);
        card.BindClass("fresh", new Binding("IsActualFresh"), null);
        card.BindClass("selected", new Binding("IsSelected"), null);
        card.Bind(ToolTip.TipProperty, new Binding("ToolTipText"));
        card.PointerReleased += OnCardPointerReleased;
        card.ContextRequested += OnRowContextRequested;

        var historyItem = new MenuItem { Header = "History" };
        historyItem.Click += OnHistoryClick;
        card.ContextMenu = new ContextMenu { Items = { historyItem } };

        var body = new StackPanel { Spacing = 1 };
        card.Child = body;

        var header = new DockPanel();
        body.Children.Add(header);

        var time = new TextBlock { Margin = new Thickness(6, 0, 0, 0) };
        header.Children.Add(time);
        // Time is docked right and added before the symbol. The symbol, as the last child, fills
        // the remaining width, so a long symbol is trimmed while the time stays whole.
        DockPanel.SetDock(time, Dock.Right);
        time.Classes.Add("cardFigure");
        time.Classes.Add("dim");
        time.Bind(TextBlock.TextProperty, new Binding("TimeText"));

        var symbol = new TextBlock { FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        header.Children.Add(symbol);
        symbol.Classes.Add("dim");
        symbol.Bind(TextBlock.TextProperty, new Binding("Event.Symbol"));

        var company = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        body.Children.Add(company);
        company.Classes.Add("secondary");
        company.Classes.Add("dim");
        company.Bind(TextBlock.TextProperty, new Binding("Event.Company"));

        var figures = new DockPanel();
        body.Children.Add(figures);
        // Hiding this row collapses the actual, surprise, filing button and estimate together,
        // whatever their own visibility bindings say.
        figures.Bind(Visual.IsVisibleProperty, new Binding("ShowsFigures"));

        var reported = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        figures.Children.Add(reported);
        // Docking the reported group right leaves the estimate, added last, to fill the left side
        // and be ellipsis-trimmed first when space runs short.
        DockPanel.SetDock(reported, Dock.Right);

        var actual = new TextBlock();
        reported.Children.Add(actual);
        actual.Classes.Add("cardFigure");
        actual.Bind(TextBlock.TextProperty, new Binding("ActualText"));
        // Actual and surprise share the IsReported flag, so they appear or disappear as a pair.
        actual.Bind(Visual.IsVisibleProperty, new Binding("IsReported"));

        var surprise = new TextBlock();
        reported.Children.Add(surprise);
        surprise.Classes.Add("cardFigure");
        surprise.BindClass("positive", new Binding("IsBeat"), null);
        // When IsBeat and IsMiss are both false, neither colour class applies and the surprise
        // shows in the plain figure style.
        surprise.BindClass("negative", new Binding("IsMiss"), null);
        surprise.Bind(TextBlock.TextProperty, new Binding("SurpriseText"));
        surprise.Bind(Visual.IsVisibleProperty, new Binding("IsReported"));

        var filing = new Button { Content = "8-K" };
        reported.Children.Add(filing);
        filing.Classes.Add("filing");
        filing.Bind(Visual.IsVisibleProperty, new Binding("ShowsFilingLink"));
        filing.Click += OnFilingLinkClick;
        ToolTip.SetTip(filing, "Reported: the company's earnings release (8-K) is on SEC EDGAR; click to open it. The EPS fills in when a source has it.");

        var estimate = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        figures.Children.Add(estimate);
        estimate.Classes.Add("cardFigure");
        estimate.Classes.Add("secondary");
        estimate.Classes.Add("estimate");
        // The format wraps the bound value. For example, an EstimateText of 1.25 displays as "Est
        // 1.25".
        estimate.Bind(TextBlock.TextProperty, new Binding("EstimateText") { StringFormat = "Est {0}" });

        var note = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        body.Children.Add(note);
        note.Classes.Add("secondary");
        note.Classes.Add("dim");
        note.Bind(TextBlock.TextProperty, new Binding("Event.Detail"));
        // Without this binding, an empty Detail would still take up a line in the card.
        note.Bind(Visual.IsVisibleProperty, new Binding("HasDetail"));

        return card;
    }
}
