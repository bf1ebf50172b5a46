/*
 * Builds the chart toolbar's controls in code: a horizontal items panel, a tool button with an
 * icon and a label, and a bordered list of icon-only drawing-tool buttons. Each control takes its
 * state from its DataContext through path bindings. The data item must therefore expose IsActive,
 * IsEnabled, ToolTip and Icon, plus Label and Owner.SelectToolCommand for toolbar buttons, or
 * Command for drawing tools. Both button kinds carry the "chartTool" class, so they can share
 * styles.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Path = Avalonia.Controls.Shapes.Path;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartView : UserControl
{
    private static ITemplate<Panel> CreateToolbarItemsPanel()
    {
        return new FuncTemplate<Panel>(() => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2
        });
    }

    private static Control CreateToolbarButton()
    {
        var button = new Button();
        button.Classes.Add("chartTool");
        // The "active" class follows IsActive, which lets styles highlight the selected tool.
        button.BindClass("active", new Binding("IsActive"), null);
        button.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));
        button.Bind(Button.CommandProperty, new Binding("Owner.SelectToolCommand"));
        // With no path, the binding passes the whole data item as the command parameter. The
        // owner's single command can then tell which tool was clicked.
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Bind(ToolTip.TipProperty, new Binding("ToolTip"));

        var icon = new PathIcon { Width = 12, Height = 12 };
        icon.Bind(PathIcon.DataProperty, new Binding("Icon"));

        var label = new TextBlock { FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));

        button.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Children = { icon, label }
        };
        return button;
    }

    private static Control CreateDrawingToolsPanel()
    {
        var border = new Border();
        // The brush comes from the "PanelStroke" resource as an observable, so it follows later
        // changes to that resource. The thickness that follows draws only a bottom edge.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("PanelStroke"));
        border.BorderThickness = new Thickness(0, 0, 0, 1);
        border.Padding = new Thickness(0, 2, 0, 2);

        var tools = new ItemsControl();
        border.Child = tools;
        tools.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));
        // The template ignores both of its arguments. The new button's bindings resolve against
        // the ChartDrawingToolItem through its DataContext.
        tools.ItemTemplate = new FuncDataTemplate<ChartDrawingToolItem>((_, _) => CreateDrawingToolButton());

        return border;
    }

    private static Control CreateDrawingToolButton()
    {
        var button = new Button();
        button.Classes.Add("chartTool");
        button.Classes.Add("drawingTool");
        button.BindClass("active", new Binding("IsActive"), null);
        button.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));
        button.Bind(Button.CommandProperty, new Binding("Command"));
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Bind(ToolTip.TipProperty, new Binding("ToolTip"));
        ToolTip.SetPlacement(button, PlacementMode.Center);

        var icon = new Path();
        icon.Classes.Add("drawingIcon");
        icon.Bind(Path.DataProperty, new Binding("Icon"));
        // The icon's stroke is bound to the enclosing Button's Foreground, so its colour follows
        // whatever the button styles set.
        icon.Bind(Shape.StrokeProperty, new Binding("Foreground")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Button) }
        });

        // Icon geometry is laid out on a 24x24 canvas. The Viewbox scales it to 18x18, a factor of
        // 0.75.
        button.Content = new Viewbox
        {
            Width = 18,
            Height = 18,
            Child = new Canvas
            {
                Width = 24,
                Height = 24,
                Children = { icon }
            }
        };
        return button;
    }
}
