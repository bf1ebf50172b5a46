/*
 * Builds the workspace layout in code: a seven-column grid holding the left and right dock strips,
 * their hosts and splitters, and a center column with view tabs, widgets and the bottom dock. Item
 * lists and visibility bind to data-context properties.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CYRINO.App.Widgets.Onboarding;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Workspace;

public partial class WorkspaceView : UserControl
{
    internal Grid LayoutGrid = null!;
    internal Border LeftStrip = null!;
    internal ItemsControl LeftIcons = null!;
    internal Border LeftHost = null!;
    internal GridSplitter LeftSplitter = null!;
    internal Grid CenterColumn = null!;
    internal Border ViewTabStrip = null!;
    internal ItemsControl ViewTabs = null!;
    internal Panel CenterHost = null!;
    internal Panel CenterViews = null!;
    internal GridSplitter BottomSplitter = null!;
    internal Border BottomHost = null!;
    internal Border BottomStrip = null!;
    internal ItemsControl BottomIcons = null!;
    internal GridSplitter RightSplitter = null!;
    internal Border RightHost = null!;
    internal Border RightStrip = null!;
    internal ItemsControl RightIcons = null!;
    /// <summary>
    /// Spans all seven columns, but starts hidden and ignores hit tests, so it never takes pointer
    /// input.
    /// </summary>
    internal Canvas DropOverlay = null!;
    internal Border DropHighlight = null!;
    internal TextBlock DropLabel = null!;

    /// <summary>
    /// Every named element is registered in one name scope, which is attached and completed only
    /// after the whole tree exists.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        T Register<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        DataTemplates.Add(CreateWidgetItemTemplate());

        LayoutGrid = Register(new Grid(), "LayoutGrid");
        Content = LayoutGrid;
        LayoutGrid.ColumnDefinitions = new ColumnDefinitions("Auto,380,6,*,6,300,Auto");

        // Left dock
        LeftStrip = Register(new Border(), "LeftStrip");
        LayoutGrid.Children.Add(LeftStrip);
        AutomationProperties.SetAutomationId(LeftStrip, "Workspace.LeftDock");
        Grid.SetColumn(LeftStrip, 0);
        LeftStrip.Classes.Add("strip");
        LeftStrip.BorderThickness = new Thickness(0, 0, 1, 0);
        TutorialAnchors.SetAnchor(LeftStrip, TutorialAnchor.LeftDock);

        LeftIcons = Register(new ItemsControl(), "LeftIcons");
        LeftStrip.Child = LeftIcons;
        LeftIcons.Bind(ItemsControl.ItemsSourceProperty, new Binding("Left"));

        LeftHost = Register(new Border(), "LeftHost");
        LayoutGrid.Children.Add(LeftHost);
        AutomationProperties.SetAutomationId(LeftHost, "Workspace.LeftHost");
        Grid.SetColumn(LeftHost, 1);

        LeftSplitter = Register(new GridSplitter(), "LeftSplitter");
        LayoutGrid.Children.Add(LeftSplitter);
        AutomationProperties.SetAutomationId(LeftSplitter, "Workspace.LeftSplitter");
        Grid.SetColumn(LeftSplitter, 2);
        LeftSplitter.ResizeDirection = GridResizeDirection.Columns;
        LeftSplitter.Background = Brushes.Transparent;

        // Center column
        CenterColumn = Register(new Grid(), "CenterColumn");
        LayoutGrid.Children.Add(CenterColumn);
        Grid.SetColumn(CenterColumn, 3);
        CenterColumn.RowDefinitions = new RowDefinitions("Auto,*,6,0,Auto");

        ViewTabStrip = Register(new Border(), "ViewTabStrip");
        CenterColumn.Children.Add(ViewTabStrip);
        ViewTabStrip.Classes.Add("viewTabs");
        TutorialAnchors.SetAnchor(ViewTabStrip, TutorialAnchor.ViewTabs);

        var tabRow = new StackPanel { Orientation = Orientation.Horizontal };
        ViewTabStrip.Child = tabRow;

        ViewTabs = Register(new ItemsControl(), "ViewTabs");
        tabRow.Children.Add(ViewTabs);
        ViewTabs.Bind(ItemsControl.ItemsSourceProperty, new Binding("Views"));
        ViewTabs.ItemsPanel = CreateViewTabsPanelTemplate();
        ViewTabs.ItemTemplate = CreateCenterViewItemTemplate();

        var addViewButton = new Button();
        tabRow.Children.Add(addViewButton);
        AutomationProperties.SetAutomationId(addViewButton, "Workspace.AddView");
        addViewButton.Classes.Add("frameAction");
        addViewButton.Classes.Add("viewAdd");
        addViewButton.Bind(Button.CommandProperty, new Binding("AddViewCommand"));
        TutorialAnchors.SetAnchor(addViewButton, TutorialAnchor.AddView);
        ToolTip.SetTip(addViewButton, "New view");

        var addIcon = new PathIcon();
        addViewButton.Content = addIcon;
        if (this.TryFindResource("ViewAddIcon", out var addIconData) ||
            Application.Current?.TryFindResource("ViewAddIcon", out addIconData) == true)
            addIcon.Data = addIconData as Geometry;

        CenterHost = Register(new Panel(), "CenterHost");
        CenterColumn.Children.Add(CenterHost);
        AutomationProperties.SetAutomationId(CenterHost, "Workspace.Center");
        Grid.SetRow(CenterHost, 1);
        CenterHost.Margin = new Thickness(0, 8, 0, 8);
        TutorialAnchors.SetAnchor(CenterHost, TutorialAnchor.Center);

        CenterViews = Register(new Panel(), "CenterViews");
        CenterHost.Children.Add(CenterViews);

        var emptyHint = new TextBlock();
        CenterHost.Children.Add(emptyHint);
        emptyHint.Classes.Add("secondary");
        emptyHint.HorizontalAlignment = HorizontalAlignment.Center;
        emptyHint.VerticalAlignment = VerticalAlignment.Center;
        emptyHint.TextAlignment = TextAlignment.Center;
        AutomationProperties.SetAutomationId(emptyHint, "Workspace.EmptyHint");
        emptyHint.Text = "No widgets in this view.\nOpen one from the menu, or drag one here by its header.";
        emptyHint.Bind(Visual.IsVisibleProperty, new Binding("!HasCenterWidgets"));

        // Bottom dock
        BottomSplitter = Register(new GridSplitter(), "BottomSplitter");
        CenterColumn.Children.Add(BottomSplitter);
        AutomationProperties.SetAutomationId(BottomSplitter, "Workspace.BottomSplitter");
        Grid.SetRow(BottomSplitter, 2);
        BottomSplitter.ResizeDirection = GridResizeDirection.Rows;
        BottomSplitter.Background = Brushes.Transparent;

        BottomHost = Register(new Border(), "BottomHost");
        CenterColumn.Children.Add(BottomHost);
        AutomationProperties.SetAutomationId(BottomHost, "Workspace.BottomHost");
        Grid.SetRow(BottomHost, 3);

        BottomStrip = Register(new Border(), "BottomStrip");
        CenterColumn.Children.Add(BottomStrip);
        AutomationProperties.SetAutomationId(BottomStrip, "Workspace.BottomDock");
        Grid.SetRow(BottomStrip, 4);
        BottomStrip.Classes.Add("strip");
        BottomStrip.Classes.Add("horizontal");
        BottomStrip.BorderThickness = new Thickness(0, 1, 0, 0);
        BottomStrip.Bind(Visual.IsVisibleProperty, new Binding("HasBottomWidgets"));

        BottomIcons = Register(new ItemsControl(), "BottomIcons");
        BottomStrip.Child = BottomIcons;
        BottomIcons.Bind(ItemsControl.ItemsSourceProperty, new Binding("Bottom"));
        BottomIcons.ItemsPanel = CreateBottomIconsPanelTemplate();

        // Right dock
        RightSplitter = Register(new GridSplitter(), "RightSplitter");
        LayoutGrid.Children.Add(RightSplitter);
        AutomationProperties.SetAutomationId(RightSplitter, "Workspace.RightSplitter");
        Grid.SetColumn(RightSplitter, 4);
        RightSplitter.ResizeDirection = GridResizeDirection.Columns;
        RightSplitter.Background = Brushes.Transparent;

        RightHost = Register(new Border(), "RightHost");
        LayoutGrid.Children.Add(RightHost);
        AutomationProperties.SetAutomationId(RightHost, "Workspace.RightHost");
        Grid.SetColumn(RightHost, 5);

        RightStrip = Register(new Border(), "RightStrip");
        LayoutGrid.Children.Add(RightStrip);
        AutomationProperties.SetAutomationId(RightStrip, "Workspace.RightDock");
        Grid.SetColumn(RightStrip, 6);
        RightStrip.Classes.Add("strip");
        RightStrip.BorderThickness = new Thickness(1, 0, 0, 0);
        TutorialAnchors.SetAnchor(RightStrip, TutorialAnchor.RightDock);

        RightIcons = Register(new ItemsControl(), "RightIcons");
        RightStrip.Child = RightIcons;
        RightIcons.Bind(ItemsControl.ItemsSourceProperty, new Binding("Right"));

        // Drag-and-drop overlay
        DropOverlay = Register(new Canvas(), "DropOverlay");
        LayoutGrid.Children.Add(DropOverlay);
        Grid.SetColumnSpan(DropOverlay, 7);
        DropOverlay.IsVisible = false;
        DropOverlay.IsHitTestVisible = false;

        DropHighlight = Register(new Border(), "DropHighlight");
        DropOverlay.Children.Add(DropHighlight);
        DropHighlight.Classes.Add("dropTarget");

        DropLabel = Register(new TextBlock(), "DropLabel");
        DropHighlight.Child = DropLabel;
        DropLabel.HorizontalAlignment = HorizontalAlignment.Center;
        DropLabel.VerticalAlignment = VerticalAlignment.Center;
        DropLabel.FontWeight = FontWeight.SemiBold;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
