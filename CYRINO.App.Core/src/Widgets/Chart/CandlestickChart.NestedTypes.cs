/*
 * Holds the nested types the chart uses: a copyable record for a drawing already drawn, the
 * mutable state of a drawing under edit, a frame that bundles footprint layout values with rows
 * keyed by timestamp, and a value-type viewport.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    private sealed partial record DrawnDrawing
    {
        /// <summary>
        /// A user-written copy constructor replaces the record's generated one, so a with
        /// expression carries over only these four members; any member added to the record must be
        /// copied here as well.
        /// </summary>
        private DrawnDrawing(DrawnDrawing original)
        {
            Drawing = original.Drawing;
            Points = original.Points;
            TextBox = original.TextBox;
            Paint = original.Paint;
        }
    }

    private sealed class DrawingEdit
    {
        public required ChartDrawingDto Drawing { get; init; }

        public required int Anchor { get; init; }

        public required Point PressedAt { get; init; }

        public required double StartPosition { get; init; }

        public required double StartPrice { get; init; }

        /// <summary>
        /// Init-only, so the starting points stay fixed for the whole edit, while Current is
        /// settable and can be replaced with a new list.
        /// </summary>
        public required (double BarPosition, double Price)[] Original { get; init; }

        public required List<ChartDrawingPointDto> Current { get; set; }

        public bool Moved { get; set; }
    }

    private sealed record FootprintFrame(
        ChartFootprint Footprint,
        int TicksPerRow,
        bool ShowsText,
        double ColumnWidth,
        Dictionary<DateTimeOffset, IReadOnlyList<FootprintRowDto>> Rows);

    /// <summary>
    /// Being a readonly record struct, a viewport is copied by value and compares member by member,
    /// with X compared through the delegate's own Equals.
    /// </summary>
    private readonly record struct Viewport(int Start, int End, double BarSpacing, Func<int, double> X, int First);
}
