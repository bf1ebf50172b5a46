/*
 * Builds the main window's whole visual tree in code and wires it to a view model through path
 * bindings resolved against the window's DataContext. InitializeComponent drives the build. It
 * sets the window size and title, then asks the Build helpers for the title-bar menu, the update
 * and privacy controls, the bottom status bar and two top banners. Finally it stacks a dock
 * layout, a hidden full-screen layer and a tutorial overlay in one Panel. Several sub-trees rebind
 * DataContext to a child object (Update, LicenseBanner, CurrentPage, Onboarding), so paths inside
 * them are relative to that object. Actions run either through bound commands or through Click
 * handlers attached here, and icons and brushes come from resource keys looked up on the window.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CYRINO.App.Controls;
using CYRINO.App.Pages.TradingPage;
using CYRINO.App.Widgets.ConnectionBar;
using CYRINO.App.Widgets.Onboarding;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Shell;

public partial class MainWindow : AppWindow, IFullscreenHost
{
    /// <summary>
    /// Assigned in InitializeComponent; the null! initializer only silences nullable warnings, so
    /// reading it before that call yields null.
    /// </summary>
    private TradingPageView Page = null!;
    /// <summary>
    /// Sits above the dock layout in the root Panel and is created hidden; once visible it covers
    /// the whole layout, with 8 units of padding.
    /// </summary>
    private Border FullscreenLayer = null!;

    /// <summary>
    /// DockPanel order matters: the status bar docks to the bottom, then the license notice and the
    /// broker banner dock to the top in that order, so the notice sits above the banner, and Page,
    /// added last, fills the remaining space. In the root Panel later children draw on top, so
    /// FullscreenLayer covers the layout and the tutorial overlay covers both. Setting Name on a
    /// code-built control does not register it, hence the explicit NameScope holding Page and
    /// FullscreenLayer so name lookups on the window find them. The flush style class follows
    /// Appearance.IsFlush.
    /// </summary>
    private void InitializeComponent()
    {
        Bind(TitleProperty, new Binding("Title"));
        Width = 1440;
        Height = 900;
        MinWidth = 1100;
        MinHeight = 680;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ScalesSizeWithUi = false;
        this.BindClass("flush", new Binding("Appearance.IsFlush"), null!);

        TitleBarLeftContent = BuildMenuButton();
        TitleBarRightContent = BuildTitleBarRight();

        var layout = new DockPanel();
        layout.Children.Add(BuildStatusBar());
        layout.Children.Add(BuildNotice());
        layout.Children.Add(BuildBrokerBanner());

        Page = new TradingPageView { Name = "Page" };
        Page.Bind(DataContextProperty, new Binding("CurrentPage"));
        layout.Children.Add(Page);

        FullscreenLayer = new Border { Name = "FullscreenLayer", Padding = new Thickness(8), IsVisible = false };
        BindResource(FullscreenLayer, Border.BackgroundProperty, "SystemRegionBrush");

        var overlay = new TutorialOverlay();
        overlay.Bind(DataContextProperty, new Binding("Onboarding"));

        Content = new Panel { Children = { layout, FullscreenLayer, overlay } };

        var names = new NameScope();
        names.Register("Page", Page);
        names.Register("FullscreenLayer", FullscreenLayer);
        NameScope.SetNameScope(this, names);
        names.Complete();
    }

    /// <summary>
    /// Returns the title-bar menu button; its MenuFlyout shows entries top to bottom in insertion
    /// order, split into groups by separators.
    /// </summary>
    private Button BuildMenuButton()
    {
        // BottomEdgeAlignedLeft opens the flyout below the button with their left edges lined up.
        var menu = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedLeft };
        // Log in runs a Click handler, while Log out runs a command read through the
        // ConnectionBar.LogOutCommand path from the item's data context.
        menu.Items.Add(MenuEntry("Menu.LogIn", "Log in…", "MenuLogInIcon", click: OnGatewayClick));
        menu.Items.Add(MenuEntry("Menu.LogOut", "Log out", "MenuLogOutIcon", command: "ConnectionBar.LogOutCommand"));
        menu.Items.Add(new Separator());
        // KeyGesture.Parse turns the gesture text, here F5, into the InputGesture shown beside the
        // header; a malformed string would throw while the menu is built.
        menu.Items.Add(MenuEntry("Menu.RefreshAll", "Refresh all", "MenuRefreshIcon", command: "RefreshAllCommand", gesture: "F5"));
        menu.Items.Add(MenuEntry("Menu.NewWindow", "New window", "MenuNewWindowIcon", command: "NewWindowCommand", gesture: "Ctrl+Shift+N"));

        // The widgets entry receives the broker capabilities by binding and reports choices
        // through two events, routed to OnToolClicked and OnFullscreenClicked.
        var widgets = new WidgetsMenuItem();
        widgets.Bind(WidgetsMenuItem.CapabilitiesProperty, new Binding("Broker.Capabilities"));
        widgets.ToolClicked += OnToolClicked;
        widgets.FullscreenClicked += OnFullscreenClicked;
        menu.Items.Add(widgets);

        menu.Items.Add(MenuEntry("Menu.ExportLayout", "Export layout…", "MenuExportIcon", click: OnExportLayoutClick));
        menu.Items.Add(MenuEntry("Menu.ImportLayout", "Import layout…", "MenuImportIcon", click: OnImportLayoutClick));
        menu.Items.Add(new Separator());
        // A null automation id, as here and for the telemetry viewer, leaves the entry without an
        // AutomationId.
        menu.Items.Add(MenuEntry(null, "Check for updates", "MenuUpdateIcon", command: "Update.CheckCommand"));
        menu.Items.Add(MenuEntry("Menu.PatchNotes", "Patch notes", "MenuPatchNotesIcon", click: OnPatchNotesClick));
        menu.Items.Add(MenuEntry("Menu.Tutorial", "Tutorial", "MenuTutorialIcon", click: OnTutorialClick));
        menu.Items.Add(MenuEntry("Menu.ReportIssue", "Report an issue…", "MenuTicketIcon", click: OnOpenTicketClick));
        menu.Items.Add(MenuEntry("Menu.ExportLogs", "Export logs…", "MenuExportIcon", click: OnExportLogsClick));
        menu.Items.Add(MenuEntry("Menu.OpenLogsFolder", "Open logs folder", "MenuFolderIcon", click: OnOpenLogsFolderClick));
        menu.Items.Add(MenuEntry(null, "Open telemetry viewer", "MenuTelemetryIcon", click: OnOpenTelemetryViewerClick));
        menu.Items.Add(MenuEntry("Menu.Settings", "Settings…", "MenuSettingsIcon", click: OnSettingsClick, gesture: "Ctrl+OemComma"));
        menu.Items.Add(new Separator());
        menu.Items.Add(MenuEntry("Menu.Exit", "Exit", "MenuExitIcon", click: OnExitClick));

        // The path data draws three bars, each 18 units wide and 2 tall, starting at y 6, 11 and
        // 16.
        var button = new Button
        {
            Flyout = menu,
            Content = new PathIcon { Data = Geometry.Parse("M3,6H21V8H3Z M3,11H21V13H3Z M3,16H21V18H3Z") },
        };
        AutomationProperties.SetAutomationId(button, "Main.Menu");
        button.Classes.Add("tool");
        ToolTip.SetTip(button, "Menu");
        // Registers the button as the TutorialAnchor.Menu target for the tutorial overlay.
        TutorialAnchors.SetAnchor(button, TutorialAnchor.Menu);
        return button;
    }

    /// <summary>
    /// Click, command and gesture are each applied only when non-null, so an entry can have a
    /// handler, a command, both or neither. The icon comes from IconData and stays empty when the
    /// key does not resolve to a Geometry.
    /// </summary>
    private MenuItem MenuEntry(string? automationId, string header, string iconKey,
        EventHandler<RoutedEventArgs>? click = null, string? command = null, string? gesture = null)
    {
        var icon = new PathIcon { Data = IconData(iconKey) };
        icon.Classes.Add("menu");

        var item = new MenuItem { Header = header, Icon = icon };
        if (automationId is not null) AutomationProperties.SetAutomationId(item, automationId);
        if (gesture is not null) item.InputGesture = KeyGesture.Parse(gesture);
        if (click is not null) item.Click += click;
        // The command is a binding path, so a missing property leaves the item without a command
        // rather than failing during construction.
        if (command is not null) item.Bind(MenuItem.CommandProperty, new Binding(command));
        return item;
    }

    /// <summary>
    /// Builds the right side of the title bar: an update button whose flyout shows version,
    /// download and install state, followed by the privacy toggle.
    /// </summary>
    private StackPanel BuildTitleBarRight()
    {
        var headline = new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        // Paths inside updatePanel, such as VersionsText, Progress and ErrorText, are relative to
        // Update because of the DataContext binding set on the panel.
        headline.Bind(TextBlock.TextProperty, new Binding("VersionsText"));

        var whatsNew = new HyperlinkButton { Padding = new Thickness(0), Content = "What's new" };
        whatsNew.Bind(Visual.IsVisibleProperty, new Binding("ReleasePageUrl") { Converter = ObjectConverters.IsNotNull });
        whatsNew.Click += OnReleaseNotesClick;

        var progress = new ProgressBar();
        progress.Bind(Visual.IsVisibleProperty, new Binding("IsDownloading"));
        progress.Bind(RangeBase.ValueProperty, new Binding("Progress"));

        var error = new TextBlock { TextWrapping = TextWrapping.Wrap };
        BindResource(error, TextBlock.ForegroundProperty, "NegativeBrush");
        // ErrorText drives both visibility and text, so the line appears exactly while an error
        // message is set and hides when it goes back to null.
        error.Bind(Visual.IsVisibleProperty, new Binding("ErrorText") { Converter = ObjectConverters.IsNotNull });
        error.Bind(TextBlock.TextProperty, new Binding("ErrorText"));

        var detail = new TextBlock { TextWrapping = TextWrapping.Wrap };
        detail.Classes.Add("secondary");
        detail.Bind(Visual.IsVisibleProperty, new Binding("CannotInstallReason") { Converter = ObjectConverters.IsNotNull });
        detail.Bind(TextBlock.TextProperty, new Binding("CannotInstallReason"));

        var install = new Button { HorizontalAlignment = HorizontalAlignment.Right, Content = "Install and restart" };
        install.Classes.Add("accent");
        install.Bind(Button.CommandProperty, new Binding("InstallCommand"));

        // The fixed 320 width makes the wrapping text blocks wrap inside the flyout instead of
        // widening it.
        var updatePanel = new StackPanel { Width = 320, Spacing = 10, Children = { headline, whatsNew, progress, error, detail, install } };
        updatePanel.Bind(DataContextProperty, new Binding("Update"));

        var update = new Button
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Flyout = new Flyout { Placement = PlacementMode.BottomEdgeAlignedRight, Content = updatePanel },
        };
        update.Classes.Add("update");
        // These paths keep the Update prefix because the button itself still uses the window's
        // DataContext; only updatePanel was rebound.
        update.Bind(Visual.IsVisibleProperty, new Binding("Update.IsVisible"));
        update.Bind(ContentControl.ContentProperty, new Binding("Update.ButtonText"));

        var shown = new PathIcon { Data = IconData("PrivacyShownIcon") };
        // The leading ! negates the bound bool, so exactly one of the two icons is visible at a
        // time.
        shown.Bind(Visual.IsVisibleProperty, new Binding("!Privacy.IsSensitiveHidden"));

        var hidden = new PathIcon { Data = IconData("PrivacyHiddenIcon") };
        hidden.Bind(Visual.IsVisibleProperty, new Binding("Privacy.IsSensitiveHidden"));

        var privacy = new ToggleButton
        {
            VerticalAlignment = VerticalAlignment.Center,
            Content = new Panel { Children = { shown, hidden } },
        };
        AutomationProperties.SetAutomationId(privacy, "Main.Privacy");
        privacy.Classes.Add("privacy");
        // This is a two-way binding: toggling the button writes Privacy.IsSensitiveHidden, which in turn
        // swaps the icons above.
        privacy.Bind(ToggleButton.IsCheckedProperty, new Binding("Privacy.IsSensitiveHidden"));
        ToolTip.SetTip(privacy, "Hide sensitive values (accounts, balances, P&L, quantities)");

        return new StackPanel { Orientation = Orientation.Horizontal, Children = { update, privacy } };
    }

    /// <summary>
    /// Both right-docked items are added first, so the clock text takes the far right edge and the
    /// UI-scale box sits to its left. The connection, accounts and market data row fills the rest.
    /// </summary>
    private Border BuildStatusBar()
    {
        var status = new TextBlock();
        DockPanel.SetDock(status, Dock.Right);
        status.Classes.Add("secondary");
        status.Bind(TextBlock.TextProperty, new Binding("CurrentTimeText"));

        var uiScale = new ComboBox { Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center };
        DockPanel.SetDock(uiScale, Dock.Right);
        AutomationProperties.SetAutomationId(uiScale, "StatusBar.UiScale");
        uiScale.Classes.Add("statusItem");
        uiScale.Bind(ItemsControl.ItemsSourceProperty, new Binding("UiScale.Options"));
        // SelectedItem binds both ways by default, so picking an option writes it back to
        // UiScale.Selected.
        uiScale.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("UiScale.Selected"));
        ToolTip.SetTip(uiScale, "UI scale: make everything in the app bigger or smaller");

        var connection = new ConnectionBarView { VerticalAlignment = VerticalAlignment.Center };
        TutorialAnchors.SetAnchor(connection, TutorialAnchor.Connection);
        connection.Bind(DataContextProperty, new Binding("ConnectionBar"));

        var accounts = new SensitiveTextBlock { VerticalAlignment = VerticalAlignment.Center };
        accounts.Classes.Add("secondary");
        AutomationProperties.SetAutomationId(accounts, "StatusBar.Accounts");
        accounts.Bind(TextBlock.TextProperty, new Binding("AccountsText"));

        var marketData = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        marketData.Classes.Add("secondary");
        AutomationProperties.SetAutomationId(marketData, "StatusBar.MarketData");
        marketData.Bind(TextBlock.TextProperty, new Binding("MarketDataText"));

        // The market data summary doubles as a button; TopEdgeAlignedLeft opens the streams table
        // above it.
        var streams = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            Flyout = new Flyout { Placement = PlacementMode.TopEdgeAlignedLeft, Content = BuildMarketDataStreams() },
            Content = marketData,
        };
        streams.Classes.Add("statusItem");
        ToolTip.SetTip(streams, "Show the market data streams in use");

        var items = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16, Children = { connection, accounts, streams } };

        var border = new Border
        {
            Padding = new Thickness(10, 4, 10, 4),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = new DockPanel { Children = { status, uiScale, items } },
        };
        // Docks to the bottom of the window layout; the single top border line separates it from
        // the page.
        DockPanel.SetDock(border, Dock.Bottom);
        BindResource(border, Border.BorderBrushProperty, "PanelStroke");
        return border;
    }

    /// <summary>
    /// The header grid and every row use the same column string so cells line up. At the panel's
    /// 640 width the fixed 70 and 60 columns take 130, leaving 510 for 4.8 stars, or 106.25 per
    /// star. That gives 212.5 for Contract, 127.5 for Stream and 170 for Opened by.
    /// </summary>
    private DockPanel BuildMarketDataStreams()
    {
        var title = new TextBlock { FontWeight = FontWeight.SemiBold };
        title.Bind(TextBlock.TextProperty, new Binding("MarketDataText"));

        var hint = new TextBlock { TextWrapping = TextWrapping.Wrap };
        hint.Classes.Add("secondary");
        // HasMarketDataStreams turns the owner hint and the column headers on and the empty
        // message off, and the reverse when no streams are open.
        hint.Bind(Visual.IsVisibleProperty, new Binding("HasMarketDataStreams"));
        hint.Bind(TextBlock.TextProperty, new Binding("MarketDataOwnersText"));

        var empty = new TextBlock { Text = "No market data streams open." };
        empty.Classes.Add("secondary");
        empty.Bind(Visual.IsVisibleProperty, new Binding("!HasMarketDataStreams"));

        var heading = new StackPanel { Spacing = 4, Margin = new Thickness(0, 0, 0, 8), Children = { title, hint, empty } };
        DockPanel.SetDock(heading, Dock.Top);

        var columns = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2*,1.2*,1.6*,70,60"),
            Margin = new Thickness(0, 0, 0, 4),
        };
        DockPanel.SetDock(columns, Dock.Top);
        columns.Bind(Visual.IsVisibleProperty, new Binding("HasMarketDataStreams"));

        string[] headers = ["Contract", "Stream", "Opened by", "Since", "Open for"];
        for (var i = 0; i < headers.Length; i++)
        {
            var header = new TextBlock { Text = headers[i] };
            header.Classes.Add("secondary");
            // Only the last header, Open for, is right-aligned, matching the right-aligned age
            // cell in each row.
            if (i == headers.Length - 1) header.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetColumn(header, i);
            columns.Children.Add(header);
        }

        // The FuncDataTemplate builds one row grid for each MarketDataStreamRowViewModel in
        // MarketDataStreams.
        var rows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<MarketDataStreamRowViewModel>((row, _) => BuildMarketDataStreamRow(row)),
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("MarketDataStreams"));

        var panel = new DockPanel
        {
            Width = 640,
            Children = { heading, columns, new ScrollViewer { MaxHeight = 420, Content = rows } },
        };
        AutomationProperties.SetAutomationId(panel, "Main.MarketDataStreams");
        return panel;
    }

    /// <summary>
    /// The body is rebound to LicenseBanner, so RenewText, PortalUri, Text and DismissCommand are
    /// read from that object. The outer border still uses the full LicenseBanner.IsVisible path.
    /// </summary>
    private Border BuildNotice()
    {
        var link = new HyperlinkButton { Padding = new Thickness(0), VerticalAlignment = VerticalAlignment.Center };
        link.Bind(ContentControl.ContentProperty, new Binding("RenewText"));
        link.Bind(HyperlinkButton.NavigateUriProperty, new Binding("RenewUri"));
        // Both links share ShowLicenseLinks, so they appear together, while the dismiss button
        // shows whenever the notice does.
        link.Bind(Visual.IsVisibleProperty, new Binding("ShowLicenseLinks"));

        var manage = new HyperlinkButton { Padding = new Thickness(0), VerticalAlignment = VerticalAlignment.Center, Content = "Manage subscription" };
        manage.Bind(HyperlinkButton.NavigateUriProperty, new Binding("PortalUri"));
        manage.Bind(Visual.IsVisibleProperty, new Binding("ShowLicenseLinks"));

        var dismiss = new Button { VerticalAlignment = VerticalAlignment.Center, Content = "✕" };
        dismiss.Classes.Add("tool");
        dismiss.Bind(Button.CommandProperty, new Binding("DismissCommand"));
        ToolTip.SetTip(dismiss, "Hide until the next start");

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Children = { link, manage, dismiss } };
        // The actions dock right before the message is added, so the message fills and wraps in
        // the space to their left.
        DockPanel.SetDock(actions, Dock.Right);

        var message = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        BindResource(message, TextBlock.ForegroundProperty, "NegativeBrush");
        message.Bind(TextBlock.TextProperty, new Binding("Text"));

        var body = new DockPanel { Children = { actions, message } };
        body.Bind(DataContextProperty, new Binding("LicenseBanner"));

        var border = new Border
        {
            Padding = new Thickness(12, 6, 12, 6),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = body,
        };
        DockPanel.SetDock(border, Dock.Top);
        BindResource(border, Border.BackgroundProperty, "PanelBackground");
        BindResource(border, Border.BorderBrushProperty, "NegativeBrush");
        border.Bind(Visual.IsVisibleProperty, new Binding("LicenseBanner.IsVisible"));
        return border;
    }

    /// <summary>
    /// Unlike the notice, this banner does not rebind DataContext, so every path carries the
    /// Onboarding prefix. Both buttons act through Click handlers, and the accent button takes its
    /// caption from BrokerBannerAction.
    /// </summary>
    private Border BuildBrokerBanner()
    {
        var changeBroker = new Button { VerticalAlignment = VerticalAlignment.Center, Content = "Choose another broker…" };
        AutomationProperties.SetAutomationId(changeBroker, "Onboarding.ChangeBroker");
        changeBroker.Bind(Visual.IsVisibleProperty, new Binding("Onboarding.CanChangeBroker"));
        changeBroker.Click += OnChangeBrokerClick;

        var action = new Button { VerticalAlignment = VerticalAlignment.Center };
        action.Classes.Add("accent");
        AutomationProperties.SetAutomationId(action, "Onboarding.BannerAction");
        action.Bind(ContentControl.ContentProperty, new Binding("Onboarding.BrokerBannerAction"));
        action.Click += OnBrokerBannerClick;

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { changeBroker, action } };
        DockPanel.SetDock(buttons, Dock.Right);

        var text = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        AutomationProperties.SetAutomationId(text, "Onboarding.BannerText");
        text.Bind(TextBlock.TextProperty, new Binding("Onboarding.BrokerBannerText"));

        var border = new Border
        {
            Padding = new Thickness(12, 6, 12, 6),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = new DockPanel { Children = { buttons, text } },
        };
        DockPanel.SetDock(border, Dock.Top);
        BindResource(border, Border.BackgroundProperty, "PanelBackground");
        BindResource(border, Border.BorderBrushProperty, "TutorialHighlightBrush");
        border.Bind(Visual.IsVisibleProperty, new Binding("Onboarding.IsBrokerBannerVisible"));
        return border;
    }

    /// <summary>
    /// The first four cells copy their text once when the row is built, so later changes to those
    /// row properties do not reach the grid. Only AgeText is bound and refreshes in place.
    /// </summary>
    private static Grid BuildMarketDataStreamRow(MarketDataStreamRowViewModel row)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,1.2*,1.6*,70,60"), Margin = new Thickness(0, 2) };
        string[] cells = [row.ContractText, row.KindText, row.OwnerText, row.SinceText];
        for (var i = 0; i < cells.Length; i++)
        {
            // CharacterEllipsis trims text that overflows its column with an ellipsis instead of
            // running into the next column.
            var cell = new TextBlock { Text = cells[i], TextTrimming = TextTrimming.CharacterEllipsis };
            Grid.SetColumn(cell, i);
            grid.Children.Add(cell);
        }
        var age = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        age.Bind(TextBlock.TextProperty, new Binding(nameof(MarketDataStreamRowViewModel.AgeText)));
        Grid.SetColumn(age, 4);
        grid.Children.Add(age);
        return grid;
    }

    /// <summary>
    /// A missing key, or a resource that is not a Geometry, yields null, which leaves the PathIcon
    /// empty.
    /// </summary>
    private Geometry? IconData(string resourceKey) => this.FindResource(resourceKey) as Geometry;

    /// <summary>
    /// GetResourceObservable pushes the current value and every later change, so brushes follow
    /// resource updates instead of being read once.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string resourceKey) =>
        control.Bind(property, control.GetResourceObservable(resourceKey));
}
