using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CYRINO.App.Controls;
using CYRINO.App.Workspace;
using System;

namespace CYRINO.App.Shell;

public partial class MainWindow : AppWindow, IFullscreenHost
{
    #region Nested types

    /// <summary>
    /// Builds the row layout of a list shown in the main window.
    /// </summary>
    private static class MainWindowBuilder
    {
        /// <summary>
        /// Creates the row grid with its five bound columns.
        /// </summary>
        /// <param name="serviceProvider">Service provider of the template host.</param>
        /// <returns>The root grid of the row.</returns>
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            // The fixed columns take 70 and 60 pixels and the star columns split the rest
            // 2:1.2:1.6. For a 610-pixel row that leaves 480 pixels at 100 per star, giving 200,
            // 120 and 160.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("2*,1.2*,1.6*,70,60"),
                Margin = new Thickness(0d, 2d, 0d, 2d)
            };

            grid.Children.Add(CreateCell(0, "Title", trimText: true, showToolTip: true));
            grid.Children.Add(CreateCell(1, "Category", trimText: true, showToolTip: false));
            grid.Children.Add(CreateCell(2, "Detail", trimText: true, showToolTip: true));
            grid.Children.Add(CreateCell(3, "Timestamp", trimText: false, showToolTip: false));

            var valueCell = CreateCell(4, "Value", trimText: false, showToolTip: false);
            // The text block shrinks to its content, so the value sits against the right edge of
            // its 60-pixel column.
            valueCell.HorizontalAlignment = HorizontalAlignment.Right;
            grid.Children.Add(valueCell);

            return grid;
        }

        /// <summary>
        /// Creates a text cell bound to the given property.
        /// </summary>
        /// <param name="column">Grid column of the cell.</param>
        /// <param name="path">Binding path of the displayed value.</param>
        /// <param name="trimText">Whether overflowing text ends with an ellipsis.</param>
        /// <param name="showToolTip">Whether the full value is shown as a tooltip.</param>
        /// <returns>The bound text block.</returns>
        private static TextBlock CreateCell(int column, string path, bool trimText, bool showToolTip)
        {
            var textBlock = new TextBlock();
            // Column indexes must stay within the five definitions, 0 to 4.
            Grid.SetColumn(textBlock, column);

            if (trimText)
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            textBlock.Bind(TextBlock.TextProperty, new Binding(path));

            // The tooltip binds to the same path, so it shows the untrimmed value.
            if (showToolTip)
                textBlock.Bind(ToolTip.TipProperty, new Binding(path));

            return textBlock;
        }
    }

    #endregion
}
