/*
 * Builds toolbar option buttons that preview a chart line style by drawing a sample line as their
 * content. Each button and its line bind to the option item in the DataContext, reading IsActive,
 * Command, ToolTip, Width and, for dash options, Dashes. The line's stroke follows the enclosing
 * button's Foreground.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartView : UserControl
{
    private static Button BuildLineWidthOption()
    {
        var button = CreateOptionButton();
        var canvas = CreateSampleCanvas(button);

        var line = CreateSampleLine(canvas);
        // The item's Width drives the sample's thickness, so each option previews its own width.
        line.Bind(Shape.StrokeThicknessProperty, new Binding("Width"));
        line.Bind(Shape.StrokeProperty, CreateButtonForegroundBinding());

        return button;
    }

    private static Button BuildLineDashOption()
    {
        var button = CreateOptionButton();
        var canvas = CreateSampleCanvas(button);

        var line = CreateSampleLine(canvas);
        line.Bind(Shape.StrokeThicknessProperty, new Binding("Width"));
        line.Bind(Shape.StrokeDashArrayProperty, new Binding("Dashes"));
        line.Bind(Shape.StrokeProperty, CreateButtonForegroundBinding());

        return button;
    }

    private static Button CreateOptionButton()
    {
        var button = new Button();
        button.Classes.Add("chartTool");
        // The "active" style class is added while the item's IsActive is true and removed when it
        // is false.
        button.BindClass("active", new Binding("IsActive"), null);
        button.Height = 22d;
        button.HorizontalAlignment = HorizontalAlignment.Left;
        button.Bind(Button.CommandProperty, new Binding("Command"));
        // A path-less binding passes the whole option item to the command as its parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Bind(ToolTip.TipProperty, new Binding("ToolTip"));
        return button;
    }

    private static Canvas CreateSampleCanvas(Button button)
    {
        var canvas = new Canvas
        {
            Width = 72d,
            Height = 10d
        };
        button.Content = canvas;
        return canvas;
    }

    private static Line CreateSampleLine(Canvas canvas)
    {
        var line = new Line();
        canvas.Children.Add(line);
        // The line runs the full 72-unit canvas width at y = 5, the middle of the 10-unit height.
        line.StartPoint = new Point(0d, 5d);
        line.EndPoint = new Point(72d, 5d);
        return line;
    }

    private static Binding CreateButtonForegroundBinding()
    {
        // The binding finds the nearest Button ancestor, so any style that changes the button's
        // Foreground also recolors the line.
        return new Binding("Foreground")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Button)
            }
        };
    }
}
