/*
 * Builds the whole news widget in code. BuildLayout creates a DockPanel root, registers lazily
 * built brushes, icons and control themes on it, and installs the class-based styles from
 * AddStyles. It then stacks a header, provider chips, a notice line and status lines above a
 * three-column body holding the headline list, a splitter and the reader. Every changing part is a
 * binding by property-name path against the inherited DataContext, so commands, visibility, text
 * and selection all flow from that object. The view itself keeps only the BodyGrid reference. Row,
 * chip and ticker visuals come from builder methods handed to data templates, and they take their
 * look from the style classes defined in AddStyles.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace CYRINO.App.Widgets.News;

public partial class NewsView : UserControl
{
    /// <summary>
    /// Static and immutable, so every NewsView and every control can share the same instance. It
    /// backs the headline list, the splitter and plain rows. A non-null background, even a
    /// transparent one, makes Avalonia hit-test the whole area, so clicks and drags on empty space
    /// still land.
    /// </summary>
    private static readonly IBrush ClearBrush = new ImmutableSolidColorBrush(0x00FFFFFF);
    private static readonly IBrush WhiteBrush = new ImmutableSolidColorBrush(0xFFFFFFFF);
    /// <summary>
    /// A fixed brush for the filter box's hover stroke. Unlike the DynamicResource setters, it does
    /// not follow resource changes.
    /// </summary>
    private static readonly IBrush HoverStrokeBrush = new ImmutableSolidColorBrush(0xFF3A414C);

    /// <summary>
    /// Assigned only inside BuildLayout. Because of the null-forgiving initializer, any read before
    /// BuildLayout has run sees null despite the non-nullable type.
    /// </summary>
    private Grid BodyGrid = null!;

    /// <summary>
    /// Must run before anything reads BodyGrid or looks up the named grid, and each call replaces
    /// Content with a fresh tree. Children are added in a fixed order because DockPanel docks them
    /// in sequence and gives whatever space remains to the last child.
    /// </summary>
    private void BuildLayout()
    {
        var root = new DockPanel();
        Content = root;

        // AddDeferred stores a factory rather than a value, and each factory runs only when its
        // key is first looked up, so an unused brush or theme is never built. The entries sit on
        // root so both the lookups below and the DynamicResource setters in the styles find them
        // by walking up from any descendant.
        var resources = (ResourceDictionary)root.Resources;
        resources.AddDeferred("NewsWellBrush", _ => CreateBackgroundBrush());
        resources.AddDeferred("NewsFeedChipBrush", _ => CreateGoldSubtleBrush());
        resources.AddDeferred("NewsFeedChipHoverBrush", _ => CreateGoldMediumBrush());
        resources.AddDeferred("NewsFeedChipStrokeBrush", _ => CreateGoldStrongBrush());
        resources.AddDeferred("NewsFeedChipTextBrush", _ => CreateGoldTextBrush());
        resources.AddDeferred("NewsIbkrChipBrush", _ => CreateIndigoSubtleBrush());
        resources.AddDeferred("NewsIbkrChipHoverBrush", _ => CreateIndigoMediumBrush());
        resources.AddDeferred("NewsIbkrChipStrokeBrush", _ => CreateIndigoStrongBrush());
        resources.AddDeferred("NewsIbkrChipTextBrush", _ => CreateIndigoTextBrush());
        resources.AddDeferred("NewsRecentRowBrush", _ => CreateSkySubtleBrush());
        resources.AddDeferred("NewsRecentTimeBrush", _ => CreateSkyTextBrush());
        resources.AddDeferred("NewsSearchIcon", _ => CreateSearchIcon());
        resources.AddDeferred("NewsHideReaderIcon", _ => CreateChevronRightIcon());
        resources.AddDeferred("NewsShowReaderIcon", _ => CreateChevronLeftIcon());
        resources.AddDeferred("NewsSegment", _ => CreateFlatButtonTheme());
        resources.AddDeferred("NewsChip", _ => CreateFeedChipTheme());

        // Styles go onto root before any child exists, so every control added below matches them
        // as soon as it joins the tree.
        AddStyles(root.Styles);

        // Searches for a key starting at root. A missing key yields null, and the `as` casts that
        // follow then leave Theme or Data null instead of throwing.
        object? Resource(string key) => root.TryFindResource(key, out var value) ? value : null;

        // Header: mode segments, reader toggle, live marker, font size, matches filter, text filter.
        var header = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
        // Header docking order: the mode well docks left, then the reader toggle, live marker,
        // font buttons and matches toggle dock right, each one inward of the one before. The
        // filter box, added last, takes the width that remains between the mode segments and the
        // matches toggle.
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);

        var modeWell = new Border();
        modeWell.Classes.Add("well");
        DockPanel.SetDock(modeWell, Dock.Left);
        header.Children.Add(modeWell);

        var modes = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        modeWell.Child = modes;

        // ToggleButton.IsChecked binds two-way by default, so a click writes straight back to
        // IsLinkedMode, IsAllMode or IsSearchMode. Each segment reads and writes only its own
        // property.
        var linked = new ToggleButton { Theme = Resource("NewsSegment") as ControlTheme, Content = "Linked" };
        ToolTip.SetTip(linked, "News of the link group's symbol");
        linked.Bind(ToggleButton.IsCheckedProperty, new Binding("IsLinkedMode"));
        modes.Children.Add(linked);

        var allNews = new ToggleButton { Theme = Resource("NewsSegment") as ControlTheme, Content = "All news" };
        ToolTip.SetTip(allNews, "Every headline of the selected providers' broad feeds");
        allNews.Bind(ToggleButton.IsCheckedProperty, new Binding("IsAllMode"));
        modes.Children.Add(allNews);

        var search = new ToggleButton { Theme = Resource("NewsSegment") as ControlTheme, Content = "Search" };
        ToolTip.SetTip(search, "Search every headline kept in the news archive, all sources");
        search.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSearchMode"));
        modes.Children.Add(search);

        var readerWell = new Border { Margin = new Thickness(6, 0, 0, 0) };
        readerWell.Classes.Add("well");
        DockPanel.SetDock(readerWell, Dock.Right);
        header.Children.Add(readerWell);

        var readerToggle = new Button
        {
            Theme = Resource("NewsSegment") as ControlTheme,
            Padding = new Thickness(4, 0, 4, 0),
        };
        readerToggle.Bind(ToolTip.TipProperty, new Binding("ReaderToggleTip"));
        readerToggle.Bind(Button.CommandProperty, new Binding("ToggleReaderCommand"));
        readerWell.Child = readerToggle;

        // A plain Panel stacks both icons in the same cell. One binds to IsReaderOpen and the
        // other to its negation, so while that property holds a boolean only one chevron shows and
        // the button keeps a single size.
        var readerIcons = new Panel();
        readerToggle.Content = readerIcons;

        var hideReaderIcon = new PathIcon { Width = 14, Height = 14, Data = Resource("NewsHideReaderIcon") as Geometry };
        hideReaderIcon.Bind(IsVisibleProperty, new Binding("IsReaderOpen"));
        readerIcons.Children.Add(hideReaderIcon);

        var showReaderIcon = new PathIcon { Width = 14, Height = 14, Data = Resource("NewsShowReaderIcon") as Geometry };
        // A leading ! in a binding path negates the boolean it reads.
        showReaderIcon.Bind(IsVisibleProperty, new Binding("!IsReaderOpen"));
        readerIcons.Children.Add(showReaderIcon);

        var live = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            Margin = new Thickness(10, 0, 2, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        DockPanel.SetDock(live, Dock.Right);
        // When IsLive is false the marker collapses and takes no space, so the other right-docked
        // groups close up.
        live.Bind(IsVisibleProperty, new Binding("IsLive"));
        ToolTip.SetTip(live, "New headlines arrive as they are published");
        header.Children.Add(live);

        var liveDot = new Ellipse { Width = 6, Height = 6, VerticalAlignment = VerticalAlignment.Center };
        // Bound through DynamicResource, so the dot's fill follows the PositiveBrush found up the
        // tree, including later changes to it.
        liveDot.Bind(Shape.FillProperty, new DynamicResourceExtension("PositiveBrush"));
        live.Children.Add(liveDot);

        var liveText = new TextBlock { FontSize = 11, VerticalAlignment = VerticalAlignment.Center, Text = "Live" };
        liveText.Classes.Add("secondary");
        live.Children.Add(liveText);

        var fontWell = new Border { Margin = new Thickness(6, 0, 0, 0) };
        fontWell.Classes.Add("well");
        DockPanel.SetDock(fontWell, Dock.Right);
        header.Children.Add(fontWell);

        var fontButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        fontWell.Child = fontButtons;

        var smallerFont = new Button
        {
            Theme = Resource("NewsSegment") as ControlTheme,
            Padding = new Thickness(7, 0, 7, 0),
            FontSize = 10,
            Content = "A",
        };
        smallerFont.Bind(ToolTip.TipProperty, new Binding("DecreaseFontSizeTip"));
        // Without this, a button disabled by its command's CanExecute would show no tooltip; with
        // it, the bound tip text still appears.
        ToolTip.SetShowOnDisabled(smallerFont, true);
        smallerFont.Bind(Button.CommandProperty, new Binding("DecreaseFontSizeCommand"));
        fontButtons.Children.Add(smallerFont);

        // Both size buttons show "A". They differ only in font size (10 against 14) and padding (7
        // against 6 on each side), so the glyph itself signals which way the size moves.
        var largerFont = new Button
        {
            Theme = Resource("NewsSegment") as ControlTheme,
            Padding = new Thickness(6, 0, 6, 0),
            FontSize = 14,
            Content = "A",
        };
        largerFont.Bind(ToolTip.TipProperty, new Binding("IncreaseFontSizeTip"));
        ToolTip.SetShowOnDisabled(largerFont, true);
        largerFont.Bind(Button.CommandProperty, new Binding("IncreaseFontSizeCommand"));
        fontButtons.Children.Add(largerFont);

        var matchesWell = new Border { Margin = new Thickness(6, 0, 0, 0) };
        matchesWell.Classes.Add("well");
        DockPanel.SetDock(matchesWell, Dock.Right);
        header.Children.Add(matchesWell);

        var matches = new ToggleButton { Theme = Resource("NewsSegment") as ControlTheme, Content = "Matches" };
        ToolTip.SetTip(matches, "Only headlines matching the news alerts (keywords, watchlist symbols; Settings › Widgets › News)");
        matches.Bind(ToggleButton.IsCheckedProperty, new Binding("OnlyMatches"));
        matchesWell.Child = matches;

        // Added last to the header, so the DockPanel stretches it over the leftover width. The
        // "filter" class ties it to the filter styles in AddStyles.
        var filter = new TextBox
        {
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            InnerLeftContent = new PathIcon { Data = Resource("NewsSearchIcon") as Geometry },
        };
        filter.Classes.Add("filter");
        filter.Bind(TextBox.PlaceholderTextProperty, new Binding("FilterPlaceholder"));
        // TextBox.Text binds two-way by default, so each edit flows into FilterText.
        filter.Bind(TextBox.TextProperty, new Binding("FilterText"));
        header.Children.Add(filter);

        // Provider chips.
        var chips = new ItemsControl
        {
            Margin = new Thickness(0, 0, 0, 2),
            ItemsPanel = new FuncTemplate<Panel?>(CreateFeedChipsPanel),
            ItemTemplate = new FuncDataTemplate<NewsProviderChip>(CreateProviderChipView),
        };
        // The chip template is typed to NewsProviderChip, so it is used for items of that type in
        // Providers. CreateFeedChipsPanel supplies the panel that lays the chips out.
        DockPanel.SetDock(chips, Dock.Top);
        chips.Bind(ItemsControl.ItemsSourceProperty, new Binding("Providers"));
        // Chips are hidden while IsSearchMode is true, the same property the Search segment
        // toggles.
        chips.Bind(IsVisibleProperty, new Binding("!IsSearchMode"));
        root.Children.Add(chips);

        // Notice line with its action.
        var notice = new DockPanel { Margin = new Thickness(2, 0, 0, 4) };
        DockPanel.SetDock(notice, Dock.Top);
        // The whole notice row, action button included, appears only while HasXStatus is true.
        notice.Bind(IsVisibleProperty, new Binding("HasXStatus"));
        root.Children.Add(notice);

        var noticeAction = new Button
        {
            Theme = Resource("NewsSegment") as ControlTheme,
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(8, 0, 8, 0),
            Height = 20,
            FontSize = 11,
            BorderThickness = new Thickness(1),
        };
        // Docked right and added before the text, so the button keeps its natural width and the
        // wrapping text fills the rest of the row.
        DockPanel.SetDock(noticeAction, Dock.Right);
        noticeAction.Bind(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("PanelStroke"));
        noticeAction.Bind(ContentControl.ContentProperty, new Binding("XSettingsText"));
        noticeAction.Bind(Button.CommandProperty, new Binding("OpenXSettingsCommand"));
        notice.Children.Add(noticeAction);

        var noticeText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
        // The two class bindings take opposite values of IsXStatusProblem, so a boolean value
        // turns one of secondary or negative on and the other off.
        noticeText.BindClass("secondary", new Binding("!IsXStatusProblem"), null);
        noticeText.BindClass("negative", new Binding("IsXStatusProblem"), null);
        noticeText.Bind(TextBlock.TextProperty, new Binding("XStatusText"));
        notice.Children.Add(noticeText);

        // Status lines.
        var status = new StackPanel { Spacing = 2, Margin = new Thickness(2, 0, 0, 4) };
        DockPanel.SetDock(status, Dock.Top);
        root.Children.Add(status);

        var loading = new TextBlock { Text = "Loading…" };
        loading.Classes.Add("secondary");
        loading.Bind(IsVisibleProperty, new Binding("IsLoading"));
        status.Children.Add(loading);

        var statusText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        statusText.Classes.Add("secondary");
        statusText.Bind(TextBlock.TextProperty, new Binding("InfoText"));
        // IsNotNullOrEmpty hides the line for both null and an empty string, so a blank InfoText
        // takes no room in the status stack.
        statusText.Bind(IsVisibleProperty, new Binding("InfoText") { Converter = StringConverters.IsNotNullOrEmpty });
        status.Children.Add(statusText);

        var errorText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        errorText.Classes.Add("negative");
        errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        errorText.Bind(IsVisibleProperty, new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty });
        status.Children.Add(errorText);

        // Body: headline list, splitter, reader.
        var bodyGrid = new Grid { Name = "BodyGrid" };
        // Columns are 3*, 6 px and 2*. The splitter's fixed 6 px comes off first and the rest
        // splits 3:2, so a 506 px wide grid gives the list 300 px and the reader 200 px. Dragging
        // the splitter rewrites these widths.
        bodyGrid.ColumnDefinitions = new ColumnDefinitions
        {
            new ColumnDefinition(new GridLength(3, GridUnitType.Star)),
            new ColumnDefinition(new GridLength(6, GridUnitType.Pixel)),
            new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
        };
        root.Children.Add(bodyGrid);
        // Kept in a field so other members of this partial class can reach the grid directly,
        // without a name lookup.
        BodyGrid = bodyGrid;

        var listPanel = new DockPanel();
        // No Grid.Column is set on the list panel, so it sits in column 0 by default.
        bodyGrid.Children.Add(listPanel);

        var loadOlder = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 4, 0, 0),
            Content = "Load older",
        };
        DockPanel.SetDock(loadOlder, Dock.Bottom);
        loadOlder.Bind(Button.CommandProperty, new Binding("LoadOlderCommand"));
        loadOlder.Bind(IsVisibleProperty, new Binding("CanLoadOlder"));
        listPanel.Children.Add(loadOlder);

        var loadingOlder = new TextBlock { Margin = new Thickness(2, 4, 0, 0), Text = "Loading older…" };
        // Both status items dock to the bottom, and the one added first sits lowest. "Load older"
        // therefore ends up at the very bottom, "Loading older…" just above it, and the list fills
        // the space left.
        DockPanel.SetDock(loadingOlder, Dock.Bottom);
        loadingOlder.Classes.Add("secondary");
        loadingOlder.Bind(IsVisibleProperty, new Binding("IsLoadingOlder"));
        listPanel.Children.Add(loadingOlder);

        // The item template ignores its arguments and calls BuildNewsRow for every
        // NewsRowViewModel. Each built row takes its item as DataContext from the ListBoxItem that
        // hosts it.
        var rows = new ListBox
        {
            Background = ClearBrush,
            ItemTemplate = new FuncDataTemplate<NewsRowViewModel>((_, _) => BuildNewsRow()),
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        // SelectedItem binds two-way by default, so clicking a row sets SelectedRow, and changing
        // SelectedRow on the bound object moves the highlight.
        rows.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedRow"));
        // DoubleTapped bubbles up from anywhere inside the list, not only from a row, before
        // reaching this handler.
        rows.DoubleTapped += OnRowDoubleTapped;
        listPanel.Children.Add(rows);

        // The transparent background makes the full 6 px column catch the pointer for dragging.
        // Columns direction makes the drag resize the neighbouring columns 0 and 2.
        var splitter = new GridSplitter { ResizeDirection = GridResizeDirection.Columns, Background = ClearBrush };
        Grid.SetColumn(splitter, 1);
        splitter.Bind(IsVisibleProperty, new Binding("IsReaderOpen"));
        bodyGrid.Children.Add(splitter);

        var reader = new Border
        {
            BorderThickness = new Thickness(1, 0, 0, 0),
            Padding = new Thickness(10, 0, 0, 0),
        };
        Grid.SetColumn(reader, 2);
        reader.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("PanelStroke"));
        reader.Bind(IsVisibleProperty, new Binding("IsReaderOpen"));
        bodyGrid.Children.Add(reader);

        // The Panel overlays the hint and the story in one cell. Their visibility bindings to
        // !HasArticle and HasArticle show just one of them for a boolean value.
        var readerPanel = new Panel();
        reader.Child = readerPanel;

        var selectHint = new TextBlock { Text = "Select a headline to read it." };
        selectHint.Classes.Add("secondary");
        selectHint.Bind(IsVisibleProperty, new Binding("!HasArticle"));
        readerPanel.Children.Add(selectHint);

        var story = new DockPanel();
        story.Bind(IsVisibleProperty, new Binding("HasArticle"));
        readerPanel.Children.Add(story);

        var storyHeader = new StackPanel { Spacing = 4, Margin = new Thickness(0, 0, 0, 8) };
        DockPanel.SetDock(storyHeader, Dock.Top);
        story.Children.Add(storyHeader);

        var headline = new SelectableTextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        headline.Bind(TextBlock.FontSizeProperty, new Binding("ArticleTitleFontSize"));
        headline.Bind(TextBlock.TextProperty, new Binding("ArticleTitle"));
        storyHeader.Children.Add(headline);

        var meta = new TextBlock { TextWrapping = TextWrapping.Wrap };
        meta.Classes.Add("secondary");
        meta.Bind(TextBlock.TextProperty, new Binding("ArticleMeta"));
        storyHeader.Children.Add(meta);

        // The template matches NewsTickerStrip content and passes the strip to BuildTickerStrip.
        // When ArticleTickers is null, the control shows nothing.
        var tickers = new ContentControl
        {
            ContentTemplate = new FuncDataTemplate<NewsTickerStrip>((strip, _) => BuildTickerStrip(strip)),
        };
        tickers.Bind(ContentControl.ContentProperty, new Binding("ArticleTickers"));
        storyHeader.Children.Add(tickers);

        var readerLoading = new TextBlock { Text = "Loading…" };
        readerLoading.Classes.Add("secondary");
        readerLoading.Bind(IsVisibleProperty, new Binding("IsArticleLoading"));
        storyHeader.Children.Add(readerLoading);

        var readerError = new TextBlock { TextWrapping = TextWrapping.Wrap };
        readerError.Classes.Add("negative");
        readerError.Bind(TextBlock.TextProperty, new Binding("ArticleError"));
        readerError.Bind(IsVisibleProperty, new Binding("ArticleError") { Converter = StringConverters.IsNotNullOrEmpty });
        storyHeader.Children.Add(readerError);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        storyHeader.Children.Add(actions);

        var openDocument = new Button { Content = "Open document" };
        openDocument.Click += OnOpenDocumentClick;
        // Each action button appears only when its flag is true. When both flags are false, the
        // actions row stays empty.
        openDocument.Bind(IsVisibleProperty, new Binding("IsArticleDocument"));
        actions.Children.Add(openDocument);

        var openInBrowser = new Button { Content = "Open in browser" };
        // The tooltip shows the raw ArticleUrl, so the address is visible before it is opened.
        openInBrowser.Bind(ToolTip.TipProperty, new Binding("ArticleUrl"));
        openInBrowser.Click += OnOpenInBrowserClick;
        openInBrowser.Bind(IsVisibleProperty, new Binding("HasArticleUrl"));
        actions.Children.Add(openInBrowser);

        // With horizontal scrolling disabled, the text measures against the viewer's finite width.
        // With it allowed, the text would be offered unlimited width and would never wrap.
        var bodyScroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        story.Children.Add(bodyScroll);

        var body = new SelectableTextBlock { TextWrapping = TextWrapping.Wrap };
        // Binds to FontSize on the DataContext, not the control's own property, so the reading
        // size comes from the bound object. The headline above uses ArticleTitleFontSize instead.
        body.Bind(TextBlock.FontSizeProperty, new Binding("FontSize"));
        body.Bind(TextBlock.LineHeightProperty, new Binding("ArticleLineHeight"));
        body.Bind(TextBlock.TextProperty, new Binding("ArticleText"));
        bodyScroll.Content = body;

        // Setting Name on a control built in code does not register it anywhere. Registering
        // BodyGrid in a NameScope attached to this view lets name lookups from the view find it.
        // Complete comes last, after the registration, to mark the scope finished.
        var nameScope = new NameScope();
        nameScope.Register("BodyGrid", bodyGrid);
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Adds selector-based styles to the root. Several reach into control templates by part name,
    /// because the built-in themes paint hover, focus, pressed and disabled states on those parts
    /// rather than on the control. When two styles here match the same property, the one added
    /// later wins.
    /// </summary>
    private static void AddStyles(Styles styles)
    {
        // Borders with the well class get the shared grouped look: NewsWellBrush fill, PanelStroke
        // outline, 6 px corners and 2 px padding. The mode, reader, font and matches groups in the
        // header all use it.
        styles.Add(new Style(x => x.OfType<Border>().Class("well"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("NewsWellBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PanelStroke")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(6)),
                new Setter(Decorator.PaddingProperty, new Thickness(2)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            },
        });

        // Height is pinned to 28 and MinHeight reset to 0, so no minimum height coming from the
        // theme can push the box above the other header groups.
        styles.Add(new Style(x => x.OfType<TextBox>().Class("filter"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 28d),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(4, 0, 8, 0)),
                new Setter(TemplatedControl.FontSizeProperty, 12d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6)),
                new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            },
        });

        // The TextBox's visible frame is the template Border named PART_BorderElement, so fill and
        // stroke are set on that part rather than on the TextBox.
        styles.Add(new Style(x => x.OfType<TextBox>().Class("filter").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("NewsWellBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PanelStroke")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            },
        });

        // Repeats the NewsWellBrush fill for the hover state, so the fill stays put and only the
        // stroke switches to HoverStrokeBrush.
        styles.Add(new Style(x => x.OfType<TextBox>().Class("filter").Class(":pointerover").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("NewsWellBrush")),
                new Setter(Border.BorderBrushProperty, HoverStrokeBrush),
            },
        });

        // A focused filter keeps the same fill and 1 px thickness and takes the SystemAccentColor
        // resource as its stroke.
        styles.Add(new Style(x => x.OfType<TextBox>().Class("filter").Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("NewsWellBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("SystemAccentColor")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            },
        });

        // Sizes and tints the search glyph supplied as InnerLeftContent. Descendant matching means
        // any other PathIcon inside a filter TextBox gets the same setters.
        styles.Add(new Style(x => x.OfType<TextBox>().Class("filter").Descendant().OfType<PathIcon>())
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 13d),
                new Setter(Layoutable.HeightProperty, 13d),
                new Setter(Layoutable.MarginProperty, new Thickness(8, 0, 2, 0)),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("SecondaryText")),
            },
        });

        // Added after the base icon style, so while the box has focus the accent foreground
        // replaces SecondaryText.
        styles.Add(new Style(x => x.OfType<TextBox>().Class("filter").Class(":focus").Descendant().OfType<PathIcon>())
        {
            Setters =
            {
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("SystemAccentColor")),
            },
        });

        // Draws a 1 × 14 PanelStroke bar. The left margin of 4 and right margin of 8 leave more
        // room after the divider than before it, and the bottom margin of 4 lifts it.
        styles.Add(new Style(x => x.OfType<Border>().Class("chipDivider"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 1d),
                new Setter(Layoutable.HeightProperty, 14d),
                new Setter(Layoutable.MarginProperty, new Thickness(4, 0, 8, 4)),
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PanelStroke")),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            },
        });

        styles.Add(new Style(x => x.OfType<Border>().Class("badge"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(3)),
                new Setter(Decorator.PaddingProperty, new Thickness(4, 0, 4, 0)),
                new Setter(Layoutable.MarginProperty, new Thickness(6, 0, 6, 0)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            },
        });

        // Badge text is forced to 10 pt white, whatever fill the badge Border is given.
        styles.Add(new Style(x => x.OfType<Border>().Class("badge").Descendant().OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 10d),
                new Setter(TextBlock.ForegroundProperty, WhiteBrush),
            },
        });

        // A compact button for ticker symbols: no border, 10 pt semibold white text on the accent
        // fill, and a hand cursor. Focusable is false, so clicking one leaves keyboard focus where
        // it was.
        styles.Add(new Style(x => x.OfType<Button>().Class("ticker"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(4, 0, 4, 0)),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 4, 0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(3)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.FontSizeProperty, 10d),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("SystemAccentColor")),
                new Setter(TemplatedControl.ForegroundProperty, WhiteBrush),
            },
        });

        // Hover and pressed target PART_ContentPresenter, where the button theme paints those
        // states. They swap in the lighter and darker accent shades while keeping white text.
        styles.Add(new Style(x => x.OfType<Button>().Class("ticker").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("SystemAccentColorLight1")),
                new Setter(ContentPresenter.ForegroundProperty, WhiteBrush),
            },
        });

        styles.Add(new Style(x => x.OfType<Button>().Class("ticker").Class(":pressed").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("SystemAccentColorDark1")),
                new Setter(ContentPresenter.ForegroundProperty, WhiteBrush),
            },
        });

        // The disabled state keeps the normal accent fill and white text, so a disabled ticker
        // looks the same as an enabled one.
        styles.Add(new Style(x => x.OfType<Button>().Class("ticker").Class(":disabled").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("SystemAccentColor")),
                new Setter(ContentPresenter.ForegroundProperty, WhiteBrush),
            },
        });

        // A ticker that also has the pending class is dimmed to 40% opacity. Because this style
        // comes after the base ticker style, its arrow cursor replaces the hand.
        styles.Add(new Style(x => x.OfType<Button>().Class("ticker").Class("pending"))
        {
            Setters =
            {
                new Setter(Visual.OpacityProperty, 0.4),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Arrow)),
            },
        });

        // Marks the overflow tag: it has the same corner radius, padding and right margin as a
        // ticker, but an accent outline and no fill.
        styles.Add(new Style(x => x.OfType<Border>().Class("moreTickers"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(3)),
                new Setter(Decorator.PaddingProperty, new Thickness(4, 0, 4, 0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 4, 0)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("SystemAccentColor")),
            },
        });

        styles.Add(new Style(x => x.OfType<Border>().Class("moreTickers").Descendant().OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 10d),
            },
        });

        styles.Add(new Style(x => x.OfType<TextBlock>().Class("match"))
        {
            Setters =
            {
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            },
        });

        // Every ListBoxItem under this view loses its padding and minimum height, so a row's
        // spacing comes only from the row Border's padding of 6 horizontal and 3 vertical.
        styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MinHeightProperty, 0d),
            },
        });

        // A transparent fill keeps the whole row area hit-testable, not just the text inside it.
        styles.Add(new Style(x => x.OfType<Border>().Class("row"))
        {
            Setters =
            {
                new Setter(Decorator.PaddingProperty, new Thickness(6, 3, 6, 3)),
                new Setter(Border.BackgroundProperty, ClearBrush),
            },
        });

        // Rows that also have the recent class swap the transparent fill for NewsRecentRowBrush.
        styles.Add(new Style(x => x.OfType<Border>().Class("row").Class("recent"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("NewsRecentRowBrush")),
            },
        });

        // Only TextBlocks with the time class inside a recent row get NewsRecentTimeBrush; other
        // text in that row keeps its colour.
        styles.Add(new Style(x => x.OfType<Border>().Class("row").Class("recent").Descendant().OfType<TextBlock>().Class("time"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("NewsRecentTimeBrush")),
            },
        });
    }
}
