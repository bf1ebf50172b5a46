/*
 * Builds, in code, the per-item controls for the chart's indicator legend, its indicator picker
 * and its drawing-tool palette. Each builder returns a fresh control tree whose text, visibility
 * and commands come from bindings resolved against whatever DataContext the control later
 * receives, so one builder serves every item. Legend and picker rows send clicks to
 * OnIndicatorRemoveClick and OnIndicatorPicked, while the tool button takes its command and
 * parameter from the item.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
///     A UserControl that hosts main chart view.
/// </summary>
public partial class ChartView : UserControl
{
    /// <summary>
    ///     Builds a legend row for an indicator shown on the chart.
    /// </summary>
    private Control BuildIndicatorLegendRow()
    {
        // The label column takes the remaining width and the marker and button columns size to
        // content; MinHeight keeps the row height steady when the marker is collapsed.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 8,
            MinHeight = 26
        };

        var name = new TextBlock
        {
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        name.Bind(TextBlock.TextProperty, new Binding("Label"));
        row.Children.Add(name);

        var hidden = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Text = "hidden"
        };
        hidden.Classes.Add("secondary");
        Grid.SetColumn(hidden, 1);
        // The leading "!" negates the item's IsVisible, so the "hidden" marker shows only while
        // the indicator itself is not visible.
        hidden.Bind(IsVisibleProperty, new Binding("!IsVisible"));
        row.Children.Add(hidden);

        var removeButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        removeButton.Classes.Add("frameAction");
        removeButton.Classes.Add("close");
        Grid.SetColumn(removeButton, 2);
        ToolTip.SetTip(removeButton, "Remove from this chart");
        // No DataContext is set on the button, so it inherits the row's item when the handler
        // runs.
        removeButton.Click += OnIndicatorRemoveClick;
        // If the resource is missing or is not a Geometry, the "as" cast yields null and the icon
        // is left empty instead of throwing.
        removeButton.Content = new PathIcon
        {
            Data = this.FindResource("FrameCloseIcon") as Geometry
        };
        row.Children.Add(removeButton);

        return row;
    }

    /// <summary>
    ///     Builds a row of the indicator picker.
    /// </summary>
    private Control BuildIndicatorPickerRow()
    {
        // The whole row is one button, so a click anywhere on it picks the item; stretching the
        // content lets the header grid span the width and push the category to the right edge.
        var rowButton = new Button
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        rowButton.Classes.Add("pickerRow");
        rowButton.Click += OnIndicatorPicked;

        var stack = new StackPanel
        {
            Spacing = 1
        };

        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8
        };

        var name = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        header.Children.Add(name);

        var category = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        category.Classes.Add("secondary");
        Grid.SetColumn(category, 1);
        category.Bind(TextBlock.TextProperty, new Binding("Kind"));
        header.Children.Add(category);

        stack.Children.Add(header);

        var error = new TextBlock
        {
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        error.Classes.Add("negative");
        error.Bind(TextBlock.TextProperty, new Binding("Error"));
        // The error line is collapsed unless HasError is true, so rows without an error keep a
        // single line of height.
        error.Bind(IsVisibleProperty, new Binding("HasError"));
        stack.Children.Add(error);

        rowButton.Content = stack;
        return rowButton;
    }

    /// <summary>
    ///     Builds the panel that lays out the drawing tools.
    /// </summary>
    private static Panel BuildToolPanel()
    {
        // WrapPanel flows tool buttons onto a new line once the available width runs out.
        return new WrapPanel();
    }

    /// <summary>
    ///     Builds a drawing tool button with its colour swatch.
    /// </summary>
    private Control BuildDrawingToolButton()
    {
        var toolButton = new Button();
        toolButton.Classes.Add("chartTool");
        toolButton.Classes.Add("drawingTool");
        toolButton.Bind(Button.CommandProperty, new Binding("Command"));
        // Hex serves both as the value passed to the bound command and as the tooltip text.
        toolButton.Bind(Button.CommandParameterProperty, new Binding("Hex"));
        toolButton.Bind(ToolTip.TipProperty, new Binding("Hex"));

        var swatch = new Border
        {
            Width = 18,
            Height = 18,
            CornerRadius = new CornerRadius(3),
            BorderThickness = new Thickness(1)
        };
        // The resource observable follows later changes to PanelStroke, such as a theme switch,
        // unlike the one-time FindResource lookup used for the close icon.
        swatch.Bind(Border.BorderBrushProperty, swatch.GetResourceObservable("PanelStroke"));
        swatch.Bind(Border.BackgroundProperty, new Binding("Brush"));

        toolButton.Content = swatch;
        return toolButton;
    }
}
