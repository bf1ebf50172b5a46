using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.BuiltIns;

/// <summary>
/// Relative volume in its own pane: each bar's volume against the same
/// bar on previous sessions. With Cumulative on (intraday only) it is
/// cumulative volume up to the bar against the same cumulative volume of
/// the average session. With Cumulative off it is the bar's own volume
/// against the average volume of that same time slot.
/// </summary>
public sealed class RelativeVolumeIndicator : Indicator
{
    public RelativeVolumeIndicator()
    {
        Name = "Relative volume";
        ShortName = "RVOL";
        Pane = PaneKind.Separate;
        Decimals = 0;
    }

    protected override void Compute()
    {
        // Days is how many prior sessions feed each slot average: a bar in session 15 with Days 10
        // averages sessions 5 to 14.
        int days = Input("Days", 10, 1, 100);
        // Cumulative compares cumulative volume, which is not defined for
        // daily bars - those fall back to the plain per bar volume.
        bool cumulative = Input("Cumulative", true) && IsIntraday;

        (double[] relativeVolume, double[] averageVolume) = Calculate(
            Time, Volume.ToArray(), IsIntraday, SessionTimeZone, days, cumulative);

        if (cumulative)
        {
            Plot("Today", relativeVolume, Colors.Teal, 1.5);
            Plot("Average", averageVolume, Colors.Orange, 1.5);
            return;
        }

        // Per bar values, coloured by whether the bar is above or below its
        // average.
        double[] above = new double[relativeVolume.Length];
        double[] below = new double[relativeVolume.Length];

        for (int i = 0; i < relativeVolume.Length; i++)
        {
            // A NaN on either side compares false, so the bar goes to the below series.
            bool up = relativeVolume[i] > averageVolume[i];

            above[i] = up ? relativeVolume[i] : double.NaN;
            below[i] = up ? double.NaN : relativeVolume[i];
        }

        Histogram("Volume", below, Colors.Gray.WithOpacity(0.6));
        Histogram("Above average", above, Colors.Green.WithOpacity(0.8));
        Plot("Average", averageVolume, Colors.Orange, 1.5);
    }

    /// <summary>
    /// The relative volume and its prior session average for each bar.
    /// Intraday it walks the bars session by session, adding every bar of a
    /// session into a per time slot average; daily every bar is its own
    /// session and all bars share one slot. For each bar the average is
    /// taken before today's session is summed in, so it always comes from
    /// prior days. Each time slot keeps a running sum, so each bar is added
    /// and removed once: linear also when every bar of a two year 1 minute
    /// history gets its own time slot.
    /// </summary>
    public static (double[] Relative, double[] Average) Calculate(
        IReadOnlyList<DateTimeOffset> time,
        double[] volume,
        bool isIntraday,
        TimeZoneInfo sessionTimeZone,
        int days,
        bool cumulative)
    {
        int count = volume.Length;
        double[] relative = new double[count];
        double[] average = new double[count];

        Dictionary<long, Slot> slots = [];
        Dictionary<long, double> session = [];

        // Starts at -1 so the first bar, which always opens a session, makes it session 0.
        int currentSession = -1;
        DateTime? sessionDate = null;
        double cumulated = 0;

        for (int i = 0; i < count; i++)
        {
            DateTimeOffset t = isIntraday
                ? TimeZoneInfo.ConvertTime(time[i], sessionTimeZone)
                : time[i];

            // Daily bars open a new session on every bar, so each prior bar lands in the single
            // slot as its own session.
            if (!isIntraday || t.Date != sessionDate)
            {
                // The session changed: fold the last session into the slot
                // averages and start a new session for this bar.
                foreach ((long key, double sessionValue) in session)
                {
                    if (!slots.TryGetValue(key, out Slot? sessionSlot))
                    {
                        slots[key] = sessionSlot = new Slot();
                    }

                    // Sessions are folded in only when the next one starts, so the running session
                    // never counts towards its own average.
                    sessionSlot.Add(currentSession, sessionValue);
                }

                session.Clear();
                currentSession++;
                sessionDate = t.Date;
                cumulated = 0;
            }

            // A negative volume is treated as no reading and becomes NaN.
            double value = volume[i] >= 0 ? volume[i] : double.NaN;

            if (cumulative)
            {
                if (!double.IsNaN(value))
                {
                    cumulated += value;
                }

                // In cumulative mode a missing reading adds nothing but the bar still shows the
                // running total, so it is never NaN here.
                relative[i] = cumulated;
            }
            else
            {
                relative[i] = value;
            }

            // Intraday bars are keyed by time of day in the session time zone, so 09:35 on each
            // day shares one slot; daily bars all share key 0.
            long slotKey = isIntraday ? t.TimeOfDay.Ticks : 0L;

            // A bar with no volume reading is left out of the averages.
            if (!double.IsNaN(relative[i]))
            {
                // TryAdd keeps the first value when two bars of one session share a time of day.
                session.TryAdd(slotKey, relative[i]);
            }

            // A time of day never seen in a prior session has no slot and gets NaN.
            average[i] = slots.TryGetValue(slotKey, out Slot? slot)
                ? slot.Average(currentSession - days)
                : double.NaN;
        }

        return (relative, average);
    }

    /// <summary>The history of one time of day (the same time on every
    /// prior session), or for daily bars of all prior bars.</summary>
    private sealed class Slot
    {
        // One entry per session the slot traded in, oldest first.
        private readonly Queue<(int Session, double Value)> _values = new();
        private double _sum;

        public void Add(int session, double value)
        {
            _values.Enqueue((session, value));
            _sum += value;
        }

        /// <summary>The plain average of the values from the given session
        /// on. The current session is not added yet, so a bar gets only the
        /// values of prior sessions.</summary>
        /// <remarks>NaN when no session in range traded in this slot.</remarks>
        public double Average(int firstSession)
        {
            // Sessions drop out of the window for good, which is only right because the first
            // session passed in never decreases across calls.
            while (_values.Count > 0 && _values.Peek().Session < firstSession)
            {
                _sum -= _values.Dequeue().Value;
            }

            // Example: values 100, 200, 300 left in the window give 600 / 3 = 200.
            return _values.Count > 0 ? _sum / _values.Count : double.NaN;
        }
    }
}
