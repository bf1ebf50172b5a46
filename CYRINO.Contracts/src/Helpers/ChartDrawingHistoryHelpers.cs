using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure (DrabeTia-free) clone / replay / stacking helpers for drawing utility-bar history.
/// The change Index space is the per-instrument enumeration order of the drawings.
/// </summary>
public static class ChartDrawingHistoryHelpers
{
    /// <summary>Deep-clones one drawing. Null children in point/fib lists pass through as null.</summary>
    public static ChartDrawingEntity Clone(this ChartDrawingEntity drawing)
    {
        return new ChartDrawingEntity
        {
            Id = drawing.Id,
            Broker = drawing.Broker,
            InstrumentKey = drawing.InstrumentKey,
            ConId = drawing.ConId,
            Kind = drawing.Kind,
            Points = drawing.Points.Select(x => x is null ? null : new ChartDrawingPointEntity { Time = x.Time, Price = x.Price }).ToList(),
            Text = drawing.Text,
            Style = drawing.Style is null ? null : new ChartDrawingStyleEntity { Color = drawing.Style.Color, LineStyle = drawing.Style.LineStyle, LineWidth = drawing.Style.LineWidth },
            IsLocked = drawing.IsLocked,
            IsHidden = drawing.IsHidden,
            FibLevels = drawing.FibLevels?.Select(x => x is null ? null : new ChartDrawingFibLevelEntity { Value = x.Value, IsVisible = x.IsVisible, Color = x.Color }).ToList()
        };
    }

    /// <summary>Per-instrument contract index (0..n-1) of the drawing with the given id in the
    /// given list (rows counted within the drawing's instrument, list order).
    /// Returns -1 when absent.</summary>
    public static int GetContractIndex(IReadOnlyList<ChartDrawingEntity> drawings, string id)
    {
        var target = drawings.FirstOrDefault(x => x.Id == id);
        if (target is null) return -1;

        int index = 0;
        var targetInstrument = ChartDrawingHelpers.GetInstrumentId(target);
        foreach (var drawing in drawings)
        {
            // Reference equality finds the first row with the id, so duplicate ids never count the
            // later copies.
            if (ReferenceEquals(drawing, target))
            {
                return index;
            }

            if (ChartDrawingHelpers.GetInstrumentId(drawing) == targetInstrument)
            {
                index++;
            }
        }
        return -1;
    }

    /// <summary>Applies one atomic step (forward: each change's After; undo: its Before) to the
    /// live list. Inserts preserve the change's Index space (non-decreasing within the step).</summary>
    public static void Apply(List<ChartDrawingEntity> drawings, IReadOnlyList<ChartDrawingChange> step, bool undo)
    {
        var inserts = new List<(ChartDrawingEntity Drawing, int Index)>();
        foreach (var change in step)
        {
            // Undo swaps the roles, so the change's After is treated as the current state and its
            // Before as the target.
            var before = undo ? change.After : change.Before;
            var after = undo ? change.Before : change.After;
            // At least one side is expected to be non-null; a change with both null would throw
            // here.
            var id = (after ?? before)!.Id;
            var i = drawings.FindIndex(x => x.Id == id);
            // A null target means the drawing is deleted; a missing id is ignored, so replaying a
            // delete twice is harmless.
            if (after is null)
            {
                if (i >= 0) drawings.RemoveAt(i);
            }
            else if (i >= 0)
            {
                drawings[i] = Clone(after);
            }
            else
            {
                inserts.Add((Clone(after), change.Index));
            }
        }

        // Inserts are deferred until all removals and replacements in the step are done, then
        // applied in ascending Index order, so each index refers to the group as it stands after
        // earlier inserts; out of order, a later insert would shift an earlier one.
        foreach (var (drawing, index) in inserts.OrderBy(x => x.Index))
        {
            Insert(drawings, drawing, index);
        }
    }

    /// <summary>Pushes a recorded step to the undo stack, clears the redo stack, and enforces the cap.</summary>
    public static void Push(List<IReadOnlyList<ChartDrawingChange>> undo, List<IReadOnlyList<ChartDrawingChange>> redo, IReadOnlyList<ChartDrawingChange> step, int max)
    {
        // An empty step is dropped without clearing redo, so a no-op edit keeps the redo history.
        if (step.Count == 0)
        {
            return;
        }

        undo.Add(step);
        if (undo.Count > max)
        {
            // Trims the oldest steps; with max 50 and 53 entries, the first 3 are removed.
            undo.RemoveRange(0, undo.Count - max);
        }

        redo.Clear();
    }

    // Insert at index within the drawing's instrument group (appended when past the group's end).
    private static void Insert(List<ChartDrawingEntity> drawings, ChartDrawingEntity drawing, int index)
    {
        int count = 0;
        var instrumentId = ChartDrawingHelpers.GetInstrumentId(drawing);
        for (int i = 0; i < drawings.Count; i++)
        {
            if (ChartDrawingHelpers.GetInstrumentId(drawings[i]) != instrumentId) continue;
            if (count == index)
            {
                drawings.Insert(i, drawing);
                return;
            }
            count++;
        }

        // An index at or past the group's size appends at the end of the whole list.
        drawings.Add(drawing);
    }
}
