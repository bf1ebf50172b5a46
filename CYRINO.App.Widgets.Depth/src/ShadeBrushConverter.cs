using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.Contracts.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CYRINO.App.Widgets.Depth;

/// <summary>Paints a bar at <c>base</c>, mixed toward <c>tint</c> by the intensity from 0 to 1.</summary>
public sealed class ShadeBrushConverter : IMultiValueConverter
{
    /// <summary>Gets the one instance, since there is nothing to configure.</summary>
    public static ShadeBrushConverter Instance { get; } = new();

    /// <inheritdoc />
    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Expects intensity, tint and base brush in that order; anything else takes the fallback
        // below.
        if (values is { Count: 3 } &&
            values[0] is double intensity &&
            values[1] is ISolidColorBrush tint &&
            values[2] is ISolidColorBrush baseBrush)
        {
            // Full intensity reuses the tint brush itself instead of blending a new one.
            if (intensity >= 1)
            {
                return tint;
            }

            // A new brush per call, since blended colors vary by row and cannot be shared.
            return new ImmutableSolidColorBrush(
                Color.FromUInt32(ColorHelpers.Blend(baseBrush.Color.ToUInt32(), tint.Color.ToUInt32(), intensity))
            );
        }

        // Falls back to the tint alone, without the shade
        return values.Count > 1 && values[1] is IBrush fallback
            ? fallback
            : AvaloniaProperty.UnsetValue;
    }
}
