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
using CommunityToolkit.Mvvm.Messaging;
using CYRINO.App.Widgets.Core.Messages;
using CYRINO.Contracts.Calendar;
using CYRINO.Widgets.Calendar.ViewModels;

namespace CYRINO.App.Widgets.Calendar;

public partial class CalendarView : UserControl
{
    public CalendarView()
    {
        InitializeComponent();
    }

    // one earnings card: symbol, company, time, reported figures, estimate and a note line
    Control BuildCard()
    {
        var card = new Border();
        card.Classes.Add("earningsCard");
        // BindClass adds the class while the bound value is true and removes it otherwise. The
        // null argument means no converter is used.
        card.BindClass("past", new Binding("IsPast"), null);
        card.BindClass("fresh", new Binding("IsFresh"), null);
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
        // The time is docked right. The symbol is the last child and fills the remaining width, so
        // a long symbol is trimmed before the time is pushed out.
        DockPanel.SetDock(time, Dock.Right);
        time.Classes.Add("cardFigure");
        time.Classes.Add("dim");
        time.Bind(TextBlock.TextProperty, new Binding("TimeLabel"));

        var symbol = new TextBlock { FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        header.Children.Add(symbol);
        symbol.Classes.Add("dim");
        symbol.Bind(TextBlock.TextProperty, new Binding("Primary.Symbol"));

        var company = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        body.Children.Add(company);
        company.Classes.Add("secondary");
        company.Classes.Add("dim");
        company.Bind(TextBlock.TextProperty, new Binding("Primary.CompanyName"));

        var figures = new DockPanel();
        body.Children.Add(figures);
        // The whole figures row, including the estimate, is hidden when the row has no figures.
        figures.Bind(Visual.IsVisibleProperty, new Binding("HasFigures"));

        var reported = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        figures.Children.Add(reported);
        // Reported figures keep their natural width on the right. The estimate, added last, takes
        // what is left and trims with an ellipsis.
        DockPanel.SetDock(reported, Dock.Right);

        var actual = new TextBlock();
        reported.Children.Add(actual);
        actual.Classes.Add("cardFigure");
        actual.Bind(TextBlock.TextProperty, new Binding("ActualText"));
        // Actual and surprise share the HasActual flag, so a surprise never shows without its
        // actual.
        actual.Bind(Visual.IsVisibleProperty, new Binding("HasActual"));

        var surprise = new TextBlock();
        reported.Children.Add(surprise);
        surprise.Classes.Add("cardFigure");
        surprise.BindClass("positive", new Binding("IsBeat"), null);
        surprise.BindClass("negative", new Binding("IsMiss"), null);
        surprise.Bind(TextBlock.TextProperty, new Binding("SurpriseText"));
        surprise.Bind(Visual.IsVisibleProperty, new Binding("HasActual"));

        var filing = new Button { Content = "8-K" };
        reported.Children.Add(filing);
        filing.Classes.Add("filing");
        filing.Bind(Visual.IsVisibleProperty, new Binding("HasFiling"));
        filing.Click += OnFilingClick;
        ToolTip.SetTip(filing, "Reported: the company's earnings release (8-K) is on SEC EDGAR; click to open it. The EPS fills in when a source has it.");

        var estimate = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        figures.Children.Add(estimate);
        estimate.Classes.Add("cardFigure");
        estimate.Classes.Add("secondary");
        estimate.Classes.Add("estimate");
        // The bound text is prefixed, e.g. "1.23" shows as "Est 1.23".
        estimate.Bind(TextBlock.TextProperty, new Binding("EstimateText") { StringFormat = "Est {0}" });

        var note = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        body.Children.Add(note);
        note.Classes.Add("secondary");
        note.Classes.Add("dim");
        note.Bind(TextBlock.TextProperty, new Binding("Primary.Note"));
        note.Bind(Visual.IsVisibleProperty, new Binding("HasNote"));

        return card;
    }

    void OnEventDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Only rows with a primary event id send the request. The tap is marked handled either
        // way.
        if (sender is Control ctl && ctl.DataContext is CalendarCardRow { PrimaryEventId: string id })
            WeakReferenceMessenger.Default.Send(new OpenEventRequestedEvent(id));
        e.Handled = true;
    }

    async void OnCardPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // only the primary mouse button (or a pen tip / any touch) opens it, so the card's own context-menu
        // click, hover etc. don't land here
        if (e.InitialPressMouseButton != MouseButton.Left) return;

        e.Handled = true; // stop the list / keyboard handler from firing too
        // The release is marked handled before these checks, so a card without a row or without
        // details still swallows the click.
        if (sender is not Control ctl || ctl.DataContext is not CalendarCardRow row || row.Details is not { Count: > 0 }) return;
        if (DataContext is not CalendarViewModel vm) return;

        // Parallel lists: actions[i] is the action run for itemLabels[i]. Their order follows
        // row.Details.
        var actions = new List<Func<Task>>();
        var itemLabels = new List<string>();
        foreach (var d in row.Details)
        {
            var det = d; // capture by value for the closure (d is an iteration variable)
            // A URL takes precedence over an Action when a detail has both. Details with neither
            // are skipped, so actions and itemLabels always grow together and stay index-aligned
            // for the menu.
            if (det.Url is { Length: > 0 } u)
            {
                // Opening the URL is marshalled onto the UI thread. The wrapper returns a
                // completed task so it fits the same Func<Task> list as the async actions.
                actions.Add(() => { Dispatcher.UIThread.Invoke(() => vm.OpenCardDetailUrl(u)); return Task.CompletedTask; });
                itemLabels.Add(det.Label);
            }
            else if (det.Action is not null)
            {
                // No cancellation token is passed, so once started the detail action runs to
                // completion even if the card goes away.
                actions.Add(() => vm.ExecuteCardDetailAsync(det, CancellationToken.None));
                itemLabels.Add(det.Label);
            }
        }

        // exactly one action (e.g. Reported + a playbook launch): run it straight away, don't throw up a one-item menu
        if (actions.Count == 1) { var only = actions[0]; await only(); return; }

        // The popup is placed relative to the window root. This is null if the view is not
        // attached to a visual tree.
        var host = this.GetVisualRoot() as Control;
        await CYRINO.Widgets.Core.RowActionMenu.PopupNextToAsync(host, ctl, actions, itemLabels);
        ctl.ContextMenu?.Open(); // ContextMenu.OnPointerReleased sees this release is off-control and closes the menu; reopen it
    }

    void OnRowContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        // A right-click on a card without a primary event id does nothing here.
        if (sender is not Control ctl || ctl.DataContext is not CalendarCardRow { PrimaryEventId: string id }) return;
        WeakReferenceMessenger.Default.Send(new OpenHistoryRequestedEvent(id));
        e.Handled = true;
    }

    // "History" context-menu item
    void OnHistoryClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control ctl || ctl.DataContext is not CalendarCardRow { PrimaryEventId: string id }) return;
        WeakReferenceMessenger.Default.Send(new OpenHistoryRequestedEvent(id));
        e.Handled = true;
    }

    // the SEC "filing" button on a reported card: open the company's 8-K on EDGAR
    void OnFilingClick(object? sender, RoutedEventArgs e)
    {
        // The open request is sent only when the button's Tag holds a string. The click is marked
        // handled either way.
        if (sender is Button { Tag: string url })
            WeakReferenceMessenger.Default.Send(new OpenEventRequestedEvent(url));
        e.Handled = true;
    }
}
