/*
 * Builds the calendar widget's control tree in code: InitializeComponent creates a DockPanel, puts
 * brushes and icons into resources, adds the styles from AddStyles, and binds each control by
 * property path to whatever the data context supplies. Toolbar buttons and filter tiles come from
 * ToolbarButton and Tile, and both take their glyph from Icon, a PathIcon whose geometry follows a
 * resource key. The Day board and the event list share one Panel, and opposite bindings on
 * IsBoardVisible let only one show at a time. Many styles match class names that controls get here
 * or in the item templates, so a class string and its style have to be renamed together.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// Calendar widget. A DockPanel: a toolbar (refresh, settings, the range tiles Today, This week, Next week,
/// This month and the event-kind tiles Earnings, Economic, Other) with a status line, a warning line and an error
/// line, a notice banner, an empty-state line, then either the Day board (per-week columns) or the grouped event list.
/// </summary>
public partial class CalendarView : UserControl
{
    /// <summary>
    /// Set once by InitializeComponent, which also registers it under the same name in the view's
    /// name scope; null until InitializeComponent has run.
    /// </summary>
    private Border Notice;
    private ScrollViewer Board;
    private ItemsControl BoardWeeks;
    private ListBox EventList;

    /// <summary>
    /// Order matters here. The header, notice and empty line are docked Top in the order they are
    /// added, and the content Panel is added last without a dock, so DockPanel's default last-child
    /// fill gives it the remaining space. Status binds StatusText three times: as text, as a
    /// tooltip so an ellipsised line can still be read in full, and through IsNotNullOrEmpty so an
    /// empty string hides it. EventList binds "!IsBoardVisible", the negated path, and picks one of
    /// three templates by each row's runtime type. The name scope is completed only after all four
    /// names are registered.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new DockPanel();
        Content = root;

        root.Resources["EarningsCardBrush"] = CreateEarningsCardBrush();
        root.Resources["EarningsColumnBrush"] = CreateEarningsColumnBrush();
        root.Resources["ImpactLowBrush"] = CreateImpactLowBrush();
        root.Resources["RangeTodayIcon"] = CreateRangeTodayIcon();
        root.Resources["RangeThisWeekIcon"] = CreateRangeThisWeekIcon();
        root.Resources["RangeNextWeekIcon"] = CreateRangeNextWeekIcon();
        root.Resources["RangeThisMonthIcon"] = CreateRangeThisMonthIcon();
        root.Resources["EventEarningsIcon"] = CreateEventEarningsIcon();
        root.Resources["EventEconomicIcon"] = CreateEventEconomicIcon();
        root.Resources["EventOtherIcon"] = CreateEventOtherIcon();

        AddIcons(Resources);
        AddStyles(root.Styles);

        var header = new StackPanel { Spacing = 2, Margin = new Thickness(0, 0, 0, 6) };
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);

        var toolbar = new DockPanel();
        header.Children.Add(toolbar);

        var actions = new StackPanel
        {
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Orientation = Orientation.Horizontal,
            Spacing = 2
        };
        DockPanel.SetDock(actions, Dock.Right);
        toolbar.Children.Add(actions);
        actions.Children.Add(ToolbarButton("Refresh", "RefreshCommand", "MenuRefreshIcon"));
        actions.Children.Add(ToolbarButton(
            "Settings → Widgets → Calendar: switch Nasdaq, Forex Factory and IB Wall Street Horizon on or off (also on the widget's source button)",
            "OpenSettingsCommand", "MenuSettingsIcon"));

        var filters = new WrapPanel();
        toolbar.Children.Add(filters);

        var tiles = new StackPanel
        {
            Margin = new Thickness(0, 0, 10, 0),
            Orientation = Orientation.Horizontal,
            Spacing = 2
        };
        filters.Children.Add(tiles);
        tiles.Children.Add(Tile("Today: today's events (New York date); clicking a checked range scrolls back to now", "IsTodayRange", "RangeTodayIcon"));
        tiles.Children.Add(Tile("This week (Monday to Sunday)", "IsThisWeekRange", "RangeThisWeekIcon"));
        tiles.Children.Add(Tile("Next week (Monday to Sunday)", "IsNextWeekRange", "RangeNextWeekIcon"));
        tiles.Children.Add(Tile("This month", "IsThisMonthRange", "RangeThisMonthIcon"));
        tiles.Children.Add(new Border { Classes = { "toolbarDivider" } });
        tiles.Children.Add(Tile("Earnings: earnings dates only", "ShowEarnings", "EventEarningsIcon"));
        tiles.Children.Add(Tile("Economic: GDP, inflation, jobs, central bank speeches, bond auctions, holidays (Nasdaq)", "ShowEconomic", "EventEconomicIcon"));
        tiles.Children.Add(Tile("Other: corporate events other than earnings, e.g. ex-dividend dates, splits, conferences, meetings", "ShowOther", "EventOtherIcon"));

        var status = new TextBlock
        {
            Classes = { "secondary" },
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        status.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        status.Bind(ToolTip.TipProperty, new Binding("StatusText"));
        status.Bind(IsVisibleProperty, new Binding("StatusText") { Converter = StringConverters.IsNotNullOrEmpty });
        filters.Children.Add(status);

        var warning = new TextBlock
        {
            Classes = { "warning" },
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap
        };
        warning.Bind(TextBlock.TextProperty, new Binding("WarningText"));
        warning.Bind(IsVisibleProperty, new Binding("HasWarning"));
        header.Children.Add(warning);

        var error = new TextBlock
        {
            Classes = { "negative" },
            TextWrapping = TextWrapping.Wrap
        };
        error.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        error.Bind(IsVisibleProperty, new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty });
        header.Children.Add(error);

        Notice = new Border { Name = "Notice" };
        DockPanel.SetDock(Notice, Dock.Top);
        Notice.Bind(IsVisibleProperty, new Binding("HasNotice"));
        root.Children.Add(Notice);

        var noticeBody = new StackPanel { Spacing = 4 };
        Notice.Child = noticeBody;

        var noticeTitle = new TextBlock { FontWeight = FontWeight.SemiBold };
        noticeTitle.Bind(TextBlock.ForegroundProperty, noticeTitle.GetResourceObservable("WarningBrush"));
        noticeTitle.Bind(TextBlock.TextProperty, new Binding("NoticeTitle"));
        noticeBody.Children.Add(noticeTitle);

        var noticeText = new SelectableTextBlock { TextWrapping = TextWrapping.Wrap };
        noticeText.Bind(TextBlock.TextProperty, new Binding("NoticeText"));
        noticeBody.Children.Add(noticeText);

        var empty = new TextBlock
        {
            Classes = { "secondary" },
            Margin = new Thickness(0, 8, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        DockPanel.SetDock(empty, Dock.Top);
        empty.Bind(TextBlock.TextProperty, new Binding("EmptyText"));
        empty.Bind(IsVisibleProperty, new Binding("IsEmpty"));
        root.Children.Add(empty);

        var content = new Panel();
        root.Children.Add(content);

        Board = new ScrollViewer
        {
            Name = "Board",
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        Board.Bind(IsVisibleProperty, new Binding("IsBoardVisible"));
        content.Children.Add(Board);

        BoardWeeks = new ItemsControl
        {
            Name = "BoardWeeks",
            ItemTemplate = new FuncDataTemplate<EarningsBoardWeekViewModel>((week, scope) => BuildBoardWeek())
        };
        BoardWeeks.Bind(ItemsControl.ItemsSourceProperty, new Binding("BoardWeeks"));
        Board.Content = BoardWeeks;

        EventList = new ListBox { Name = "EventList" };
        EventList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        EventList.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedRow"));
        EventList.Bind(IsVisibleProperty, new Binding("!IsBoardVisible"));
        EventList.DataTemplates.Add(new FuncDataTemplate<CalendarDayHeaderViewModel>((day, scope) => BuildDayHeader()));
        EventList.DataTemplates.Add(new FuncDataTemplate<CalendarNowMarkerViewModel>((marker, scope) => BuildNowIndicator()));
        EventList.DataTemplates.Add(new FuncDataTemplate<CalendarEventRowViewModel>((row, scope) => BuildEventRow()));
        content.Children.Add(EventList);

        var nameScope = new NameScope();
        nameScope.Register("Notice", Notice);
        nameScope.Register("Board", Board);
        nameScope.Register("BoardWeeks", BoardWeeks);
        nameScope.Register("EventList", EventList);
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Makes an icon-only command button; the tip is its only text label.
    /// </summary>
    private static Button ToolbarButton(string tip, string commandPath, string iconKey)
    {
        // Having both frameAction and toolbarIcon makes the icon match the 14×14 style added in
        // AddStyles.
        var button = new Button { Classes = { "frameAction", "toolbarIcon" }, Content = Icon(iconKey) };
        ToolTip.SetTip(button, tip);
        // The path is resolved against the inherited DataContext, e.g. "RefreshCommand" on the
        // view model.
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Makes a toggle tile whose checked state mirrors a boolean on the view model, such as
    /// IsTodayRange or ShowEarnings.
    /// </summary>
    private static ToggleButton Tile(string tip, string isCheckedPath, string iconKey)
    {
        var tile = new ToggleButton { Classes = { "tile" }, Content = Icon(iconKey) };
        ToolTip.SetTip(tile, tip);
        // ToggleButton.IsChecked binds two-way by default, so a click writes the new state back to
        // the bound property.
        tile.Bind(ToggleButton.IsCheckedProperty, new Binding(isCheckedPath));
        return tile;
    }

    /// <summary>
    /// Returns a PathIcon whose Data tracks the resource at key instead of copying it once.
    /// </summary>
    private static PathIcon Icon(string key)
    {
        var icon = new PathIcon();
        // GetResourceObservable searches upward from the icon itself, so the key resolves once the
        // icon sits under root or the view, where InitializeComponent puts the geometries, and it
        // follows later changes to that resource.
        icon.Bind(PathIcon.DataProperty, icon.GetResourceObservable(key));
        return icon;
    }

    /// <summary>
    /// Shorthand that keeps the long setter lists in AddStyles readable; the value is fixed when
    /// the style is built.
    /// </summary>
    private static Setter Set(AvaloniaProperty property, object value) => new(property, value);

    /// <summary>
    /// A DynamicResourceExtension makes the value follow the resource wherever the styled control
    /// can see it, so a theme brush that is replaced at runtime repaints without rebuilding the
    /// style.
    /// </summary>
    private static Setter SetResource(AvaloniaProperty property, string key) =>
        new(property, new DynamicResourceExtension(key));

    /// <summary>
    /// The OpenType "tnum" feature makes every digit the same width, so numbers in stacked rows
    /// line up by place value; each call returns a new collection.
    /// </summary>
    private static FontFeatureCollection TabularFigures() => new() { FontFeature.Parse("+tnum") };

    /// <summary>
    /// Styles are added to root.Styles and therefore reach every descendant, including controls
    /// that the item templates create later. When two styles set the same property on one control,
    /// the one added later wins, so several variants below depend on coming after their base style.
    /// </summary>
    private static void AddStyles(Styles styles)
    {
        // One cursor instance is shared by every clickable style below.
        var hand = new Cursor(StandardCursorType.Hand);

        // Base look of a 24×24 filter tile: no padding or border, a transparent background and
        // secondary text colour until a state style overrides them.
        styles.Add(new Style(x => x.OfType<ToggleButton>().Class("tile"))
        {
            Setters =
            {
                Set(WidthProperty, 24d),
                Set(HeightProperty, 24d),
                Set(MinHeightProperty, 0d),
                Set(TemplatedControl.PaddingProperty, new Thickness(0)),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(5)),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                Set(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                SetResource(TemplatedControl.ForegroundProperty, "SecondaryText"),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)
            }
        });
        // Shrinks the glyph to 14×14 inside the 24×24 tile, which leaves a 5-pixel ring for the
        // hover and checked fill.
        styles.Add(new Style(x => x.OfType<ToggleButton>().Class("tile").Descendant().OfType<PathIcon>())
        {
            Setters = { Set(WidthProperty, 14d), Set(HeightProperty, 14d) }
        });
        // Template() targets the presenter inside the button's template, because that presenter,
        // not the transparent button, draws the visible fill for each state.
        styles.Add(new Style(x => x.OfType<ToggleButton>().Class("tile").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                SetResource(ContentPresenter.BackgroundProperty, "FrameActionHoverBrush"),
                Set(ContentPresenter.ForegroundProperty, Brushes.White)
            }
        });
        styles.Add(new Style(x => x.OfType<ToggleButton>().Class("tile").Class(":pressed").Template().OfType<ContentPresenter>())
        {
            Setters = { SetResource(ContentPresenter.BackgroundProperty, "PanelStroke") }
        });
        // A checked tile gets an accent fill with a white glyph.
        styles.Add(new Style(x => x.OfType<ToggleButton>().Class("tile").Class(":checked").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                SetResource(ContentPresenter.BackgroundProperty, "SystemAccentColor"),
                Set(ContentPresenter.ForegroundProperty, Brushes.White)
            }
        });
        // Added after both the checked style and the hover style, so a checked tile under the
        // pointer takes the lighter accent instead of the hover brush, while its white foreground
        // still comes from the checked style.
        styles.Add(new Style(x => x.OfType<ToggleButton>().Class("tile").Class(":checked").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { SetResource(ContentPresenter.BackgroundProperty, "SystemAccentColorLight1") }
        });
        // A 1×16 vertical rule that separates the range tiles from the event-kind tiles.
        styles.Add(new Style(x => x.OfType<Border>().Class("toolbarDivider"))
        {
            Setters =
            {
                Set(WidthProperty, 1d),
                Set(HeightProperty, 16d),
                Set(MarginProperty, new Thickness(4, 0, 4, 0)),
                SetResource(Border.BackgroundProperty, "PanelStroke"),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        styles.Add(new Style(x => x.OfType<Button>().Class("frameAction").Class("toolbarIcon").Descendant().OfType<PathIcon>())
        {
            Setters = { Set(WidthProperty, 14d), Set(HeightProperty, 14d) }
        });
        // A small rounded label; its text is styled separately at 10 points.
        styles.Add(new Style(x => x.OfType<Border>().Class("badge"))
        {
            Setters =
            {
                SetResource(Border.BackgroundProperty, "PanelStroke"),
                Set(Border.CornerRadiusProperty, new CornerRadius(3)),
                Set(Border.PaddingProperty, new Thickness(4, 0, 4, 0)),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center),
                Set(HorizontalAlignmentProperty, HorizontalAlignment.Left)
            }
        });
        // A 4×12 bar coloured by impact; the plain class uses secondary text colour, and the high,
        // medium and low classes below override it.
        styles.Add(new Style(x => x.OfType<Border>().Class("impact"))
        {
            Setters =
            {
                Set(WidthProperty, 4d),
                Set(HeightProperty, 12d),
                Set(Border.CornerRadiusProperty, new CornerRadius(1)),
                Set(MarginProperty, new Thickness(0, 0, 8, 0)),
                Set(HorizontalAlignmentProperty, HorizontalAlignment.Right),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center),
                SetResource(Border.BackgroundProperty, "SecondaryText")
            }
        });
        // Needs both classes on one Border; because it is added after the base impact style, its
        // colour replaces the default.
        styles.Add(new Style(x => x.OfType<Border>().Class("impact").Class("high"))
        {
            Setters = { SetResource(Border.BackgroundProperty, "NegativeBrush") }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("impact").Class("medium"))
        {
            Setters = { SetResource(Border.BackgroundProperty, "WarningBrush") }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("impact").Class("low"))
        {
            Setters = { SetResource(Border.BackgroundProperty, "ImpactLowBrush") }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("badge").Descendant().OfType<TextBlock>())
        {
            Setters =
            {
                Set(TextBlock.FontSizeProperty, 10d),
                SetResource(TextBlock.ForegroundProperty, "SecondaryText")
            }
        });
        // The binding in this setter resolves against each item's own DataContext, so a row whose
        // IsSelectable is false takes no pointer input and cannot be clicked into selection.
        styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                Set(TemplatedControl.PaddingProperty, new Thickness(6, 3, 6, 3)),
                Set(MinHeightProperty, 0d),
                Set(IsHitTestVisibleProperty, new Binding("IsSelectable"))
            }
        });
        // Only controls marked "dim" inside a past event panel fade, and the rest of the row keeps
        // full strength. Opacity multiplies down the tree: if such a panel sits inside a past day
        // panel at 0.6, dimmed parts end up at 0.6 × 0.45 = 0.27.
        styles.Add(new Style(x => x.OfType<StackPanel>().Class("event").Class("past").Descendant().Is<Control>().Class("dim"))
        {
            Setters = { Set(OpacityProperty, 0.45) }
        });
        // A text-sized link-like button in warning colour with the hand cursor.
        styles.Add(new Style(x => x.OfType<Button>().Class("filing"))
        {
            Setters =
            {
                Set(TemplatedControl.PaddingProperty, new Thickness(2, 0, 2, 0)),
                Set(MinHeightProperty, 0d),
                Set(TemplatedControl.FontSizeProperty, 11d),
                Set(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                SetResource(TemplatedControl.ForegroundProperty, "WarningBrush"),
                Set(CursorProperty, hand),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        // Tabular digits plus right alignment and a 38-pixel minimum width keep values in stacked
        // rows aligned on their last digit.
        styles.Add(new Style(x => x.OfType<TextBlock>().Class("move"))
        {
            Setters =
            {
                Set(TextBlock.FontSizeProperty, 10d),
                Set(TextBlock.LineHeightProperty, 11d),
                Set(MinWidthProperty, 38d),
                Set(TextBlock.FontFeaturesProperty, TabularFigures()),
                Set(TextBlock.TextAlignmentProperty, TextAlignment.Right)
            }
        });
        styles.Add(new Style(x => x.OfType<TextBlock>().Class("moveLabel"))
        {
            Setters =
            {
                Set(TextBlock.FontSizeProperty, 9d),
                Set(MarginProperty, new Thickness(0, 0, 3, 0)),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center),
                SetResource(TextBlock.ForegroundProperty, "SecondaryText")
            }
        });
        // Same flat, hand-cursor look as chartToggle, with no forced font size or colour.
        styles.Add(new Style(x => x.OfType<Button>().Class("moveWarning"))
        {
            Setters =
            {
                Set(TemplatedControl.PaddingProperty, new Thickness(2, 0, 2, 0)),
                Set(MinHeightProperty, 0d),
                Set(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                Set(CursorProperty, hand),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        styles.Add(new Style(x => x.OfType<Button>().Class("chartToggle"))
        {
            Setters =
            {
                Set(TemplatedControl.PaddingProperty, new Thickness(3, 0, 3, 0)),
                Set(MinHeightProperty, 0d),
                Set(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                Set(CursorProperty, hand),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        // An untoggled chart button shows a faded glyph at 0.4.
        styles.Add(new Style(x => x.OfType<Button>().Class("chartToggle").Descendant().OfType<PathIcon>())
        {
            Setters =
            {
                SetResource(TemplatedControl.ForegroundProperty, "SecondaryText"),
                Set(OpacityProperty, 0.4)
            }
        });
        // With the "on" class the glyph goes to full opacity in warning colour; it is added after
        // the faded style so it wins.
        styles.Add(new Style(x => x.OfType<Button>().Class("chartToggle").Class("on").Descendant().OfType<PathIcon>())
        {
            Setters =
            {
                SetResource(TemplatedControl.ForegroundProperty, "WarningBrush"),
                Set(OpacityProperty, 1d)
            }
        });
        // Hovering restores full opacity whether or not the toggle is on, which previews the glyph
        // at its active strength.
        styles.Add(new Style(x => x.OfType<Button>().Class("chartToggle").Class(":pointerover").Descendant().OfType<PathIcon>())
        {
            Setters = { Set(OpacityProperty, 1d) }
        });
        // Fades a whole past day block in the grouped list, header and events together.
        styles.Add(new Style(x => x.OfType<StackPanel>().Class("day").Class("past"))
        {
            Setters = { Set(OpacityProperty, 0.6) }
        });
        // On today's block both the title and the rule take the accent colour.
        styles.Add(new Style(x => x.OfType<StackPanel>().Class("day").Class("today").Descendant().OfType<TextBlock>().Class("dayTitle"))
        {
            Setters = { SetResource(TextBlock.ForegroundProperty, "SystemAccentColor") }
        });
        styles.Add(new Style(x => x.OfType<StackPanel>().Class("day").Class("today").Descendant().OfType<Border>().Class("dayRule"))
        {
            Setters = { SetResource(Border.BackgroundProperty, "SystemAccentColor") }
        });
        // One board column per day: column brush, outlined card and a 6-pixel gap on its right.
        styles.Add(new Style(x => x.OfType<Border>().Class("boardDay"))
        {
            Setters =
            {
                SetResource(Border.BackgroundProperty, "EarningsColumnBrush"),
                SetResource(Border.BorderBrushProperty, "PanelStroke"),
                Set(Border.BorderThicknessProperty, new Thickness(1)),
                Set(Border.CornerRadiusProperty, new CornerRadius(5)),
                Set(Border.PaddingProperty, new Thickness(5, 5, 5, 6)),
                Set(MarginProperty, new Thickness(0, 0, 6, 0))
            }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("boardDay").Class("today"))
        {
            Setters = { SetResource(Border.BorderBrushProperty, "SystemAccentColor") }
        });
        // Days outside the chosen range keep their column width but draw neither fill nor outline.
        styles.Add(new Style(x => x.OfType<Border>().Class("boardDay").Class("outside"))
        {
            Setters =
            {
                Set(Border.BackgroundProperty, Brushes.Transparent),
                Set(Border.BorderBrushProperty, Brushes.Transparent)
            }
        });
        // Added after the "outside" style; opacity is a different property, so a day can be both
        // outside and past and get both effects.
        styles.Add(new Style(x => x.OfType<Border>().Class("boardDay").Class("past"))
        {
            Setters = { Set(OpacityProperty, 0.75) }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("boardDay").Class("today").Descendant().OfType<TextBlock>().Class("dayName"))
        {
            Setters = { SetResource(TextBlock.ForegroundProperty, "SystemAccentColor") }
        });
        // An accent pill that marks today, 6 pixels after its neighbour.
        styles.Add(new Style(x => x.OfType<Border>().Class("todayPill"))
        {
            Setters =
            {
                SetResource(Border.BackgroundProperty, "SystemAccentColor"),
                Set(Border.CornerRadiusProperty, new CornerRadius(3)),
                Set(Border.PaddingProperty, new Thickness(4, 0, 4, 0)),
                Set(MarginProperty, new Thickness(6, 0, 0, 0)),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        styles.Add(new Style(x => x.OfType<TextBlock>().Class("sessionTitle"))
        {
            Setters =
            {
                Set(TextBlock.FontSizeProperty, 10d),
                Set(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                SetResource(TextBlock.ForegroundProperty, "SecondaryText"),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        // A transparent 1-pixel border is reserved so the selected and fresh outlines do not
        // change the card's size.
        styles.Add(new Style(x => x.OfType<Border>().Class("earningsCard"))
        {
            Setters =
            {
                SetResource(Border.BackgroundProperty, "EarningsCardBrush"),
                Set(Border.BorderBrushProperty, Brushes.Transparent),
                Set(Border.BorderThicknessProperty, new Thickness(1)),
                Set(Border.CornerRadiusProperty, new CornerRadius(4)),
                Set(Border.PaddingProperty, new Thickness(6, 4, 6, 4)),
                Set(CursorProperty, hand)
            }
        });
        styles.Add(new Style(x => x.OfType<Border>().Class("earningsCard").Class(":pointerover"))
        {
            Setters = { SetResource(Border.BackgroundProperty, "FrameActionHoverBrush") }
        });
        // Selection only recolours the border, so it combines with the hover background.
        styles.Add(new Style(x => x.OfType<Border>().Class("earningsCard").Class("selected"))
        {
            Setters = { SetResource(Border.BorderBrushProperty, "SystemAccentColor") }
        });
        // Added after the hover and selected styles, so a fresh card keeps the fresh background
        // when hovered and shows a warning border even when selected.
        styles.Add(new Style(x => x.OfType<Border>().Class("earningsCard").Class("fresh"))
        {
            Setters =
            {
                SetResource(Border.BackgroundProperty, "FreshResultBrush"),
                SetResource(Border.BorderBrushProperty, "WarningBrush")
            }
        });
        // Past cards dim only their "dim" children to 0.55, so the parts not marked dim stay
        // readable.
        styles.Add(new Style(x => x.OfType<Border>().Class("earningsCard").Class("past").Descendant().Is<Control>().Class("dim"))
        {
            Setters = { Set(OpacityProperty, 0.55) }
        });
        // Tabular digits keep figures on stacked cards the same width.
        styles.Add(new Style(x => x.OfType<TextBlock>().Class("cardFigure"))
        {
            Setters =
            {
                Set(TextBlock.FontSizeProperty, 11d),
                Set(TextBlock.FontFeaturesProperty, TabularFigures()),
                Set(VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        // Stretches across its column with centred text, so the whole width can be clicked.
        styles.Add(new Style(x => x.OfType<Button>().Class("more"))
        {
            Setters =
            {
                Set(TemplatedControl.PaddingProperty, new Thickness(4, 1, 4, 1)),
                Set(MinHeightProperty, 0d),
                Set(TemplatedControl.FontSizeProperty, 11d),
                Set(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                SetResource(TemplatedControl.ForegroundProperty, "SecondaryText"),
                Set(HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(CursorProperty, hand)
            }
        });
        // As with the tiles, the hover fill is set on the template's presenter.
        styles.Add(new Style(x => x.OfType<Button>().Class("more").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                SetResource(ContentPresenter.BackgroundProperty, "FrameActionHoverBrush"),
                Set(ContentPresenter.ForegroundProperty, Brushes.White)
            }
        });
        // Matched by the Name that InitializeComponent gives the notice Border: a warning outline
        // and padding around the title and text.
        styles.Add(new Style(x => x.OfType<Border>().Name("Notice"))
        {
            Setters =
            {
                SetResource(Border.BackgroundProperty, "PanelBackground"),
                SetResource(Border.BorderBrushProperty, "WarningBrush"),
                Set(Border.BorderThicknessProperty, new Thickness(1)),
                Set(Border.CornerRadiusProperty, new CornerRadius(4)),
                Set(Border.PaddingProperty, new Thickness(10, 8, 10, 8))
            }
        });
    }
}
