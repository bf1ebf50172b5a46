namespace CYRINO.Indicators.Sdk;

/// <summary>Which pane a script draws in: over the price chart or in its own separate pane.</summary>
public enum PaneKind
{
    /// <summary>Drawn over the price chart.</summary>
    Overlay,

    /// <summary>Drawn in its own pane below the price chart.</summary>
    Separate,

    /// <summary>Drawn in its own pane configured as a volume pane.</summary>
    Volume
}

/// <summary>Rendering kind of a plot.</summary>
public enum PlotKind
{
    /// <summary>A continuous line that may contain gaps (NaNs).</summary>
    Line,

    /// <summary>Vertical bars drawn from zero.</summary>
    Histogram,

    /// <summary>Two lines with the area between them filled.</summary>
    Band,

    /// <summary>Point markers drawn at the positions chosen by the script.</summary>
    Markers,

    /// <summary>A sparse set of horizontal lines (non-NaN values).</summary>
    Level
}

/// <summary>Stroke style of a line.</summary>
public enum LineStyle
{
    /// <summary>A continuous line.</summary>
    Solid,

    /// <summary>A dashed line.</summary>
    Dashed,

    /// <summary>A dotted line.</summary>
    Dotted
}

/// <summary>Shape of a marker.</summary>
public enum MarkerShape
{
    /// <summary>An upward-pointing triangle.</summary>
    TriangleUp,

    /// <summary>A downward-pointing triangle.</summary>
    TriangleDown,

    /// <summary>A circle.</summary>
    Circle,

    /// <summary>A square.</summary>
    Square,

    /// <summary>A cross.</summary>
    Cross
}

/// <summary>Where a marker is anchored.</summary>
public enum MarkerPosition
{
    /// <summary>Above the bar.</summary>
    AboveBar,

    /// <summary>Below the bar.</summary>
    BelowBar,

    /// <summary>At the bar's computed value.</summary>
    AtValue
}

/// <summary>Value kind of an input.</summary>
public enum InputKind
{
    /// <summary>An integer.</summary>
    Int,

    /// <summary>A decimal number.</summary>
    Double,

    /// <summary>A boolean.</summary>
    Bool
}
